/*
 * Handler signature that receives a screen width and height as ints.
 */
namespace MiriNor
{
    public delegate void ScreenSizeChangedDelegate(int width, int height);
}
