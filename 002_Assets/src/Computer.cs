/*
 * Empty MonoBehaviour with no fields or behaviour of its own.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable CS0649

namespace SELTAVEL
{
    public class Computer : MonoBehaviour { }
}
