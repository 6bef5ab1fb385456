/*
 * Kind of queued screenshot change: new upload, data edit, or delete.
 */
namespace SELTAVEL
{
    public enum ScreenshotEditMode
    {
        UploadNew = 0,
        EditData = 1,
        Delete = 2
    }
}
