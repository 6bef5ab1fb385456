/*
 * Declares a MonoBehaviour with no members of its own.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL
{
    public class GridObjectAnchor : MonoBehaviour
    {
        
    }
}
