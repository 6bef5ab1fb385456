/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class GridAreaAnchorTest : MonoBehaviour
    {

    }
}
