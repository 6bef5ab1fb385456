/*
 * Declares an empty component with no fields or behaviour.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class PaddockCreator : MonoBehaviour
    {

    }
}
