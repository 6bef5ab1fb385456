/*
 * Contract for objects that react to a rotation given as an int.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    public interface IRotatable
    {
        // On Rotate Action
        public void On_Rotate(int rotation);
    }
}
