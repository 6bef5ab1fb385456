/*
 * Delegate signature for a handler that is passed one Texture2D.
 */
using UnityEngine;

namespace Telrevia.DataCraft.Unity
{
    public delegate void DownloadTexture2DCallback(Texture2D texture);
}
