/*
 * Declares an empty MonoBehaviour component with no members.
 */
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public class ApplyAnimationFrame : MonoBehaviour
    {

    }
}
