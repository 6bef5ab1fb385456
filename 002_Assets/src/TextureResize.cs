/*
 * Declares an empty component that also runs in edit mode and has no behaviour.
 */
using UnityEngine;

namespace SELTAVEL
{
    [ExecuteInEditMode]
    public class TextureResize : MonoBehaviour
    {

    }
}
