using UnityEngine;

namespace SELTAVEL
{
    /// <summary>A camera-roll change waiting in the upload queue: a new photo, new name/description, or a delete.</summary>
    public class ScreenshotEditData
    {
        public Texture2D Texture;
        public string Name;
        public string Description;
        public string AppId;
        public bool EditDirty;
        /// <summary>
        /// Which of upload, rename or delete this queued entry stands for.
        /// </summary>
        public ScreenshotEditMode EditMode;
    }
}
