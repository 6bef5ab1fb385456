/*
 * A settings window with no behaviour beyond the base Window class.
 */
using MiriNor;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class Window_ApplicationSettings : Window
    {
        public Window_ApplicationSettings()
        {
        }
    }
}
