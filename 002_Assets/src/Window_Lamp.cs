/*
 * Building window for lamps, adding nothing to the Window_Building base.
 */
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Lamp : Window_Building
    {
    }
}
