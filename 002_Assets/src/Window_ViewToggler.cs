/*
 * Shows one view object at a time, chosen through a parallel button array: button i selects view
 * i, takes the selected color, and every other button takes the unselected color. Awake wires each
 * button and applies defaultSelected, and onViewSelected listeners receive each new index, with -1
 * meaning none. With allowNoneSelected set, pressing the current button clears the selection and
 * shows nonSelectedObject.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class Window_ViewToggler : MonoBehaviour
    {
        [SerializeField] private MH_Button[] buttons;
        [SerializeField] private GameObject[] viewObjects;
        [SerializeField] private GameObject nonSelectedObject;
        [SerializeField] private Color selectedButtonColor;
        [SerializeField] private Color unselectedButtonColor;
        [SerializeField] private bool allowNoneSelected = false;
        [SerializeField] private int defaultSelected = 0;

        /// <summary>
        /// -2 matches neither a button index nor the -1 used for no selection.
        /// </summary>
        private int selectedViewIndex = -2;

        public UnityEvent<int> onViewSelected { get; private set; } = new UnityEvent<int>();

        private void Awake()
        {
            for (int i =0; i < buttons.Length; i++)
            {
                // A per-iteration copy, since a lambda capturing the loop variable itself would
                // see its final value, buttons.Length.
                int ii = i;
                buttons[i].onInteracted.AddListener(() => on_ButtonPressed(ii));
            }

            do_SelectView(defaultSelected);
        }

        private void do_SelectView(int index)
        {
            // Any negative index, including -1 from deselecting, shows this placeholder.
            if (nonSelectedObject)
                nonSelectedObject.SetActive(index < 0);

            selectedViewIndex = index;
            for(int i = 0; i < buttons.Length; i++)
                buttons[i].Do_SetDefaultColor(i == index ? selectedButtonColor : unselectedButtonColor);
            
            for (int i =0; i < viewObjects.Length; i++)
                viewObjects[i].SetActive(i == index);

            onViewSelected?.Invoke(index);
        }

        private void on_ButtonPressed(int index)
        {
            if(allowNoneSelected && index == selectedViewIndex)
            {
                do_SelectView(-1);
                return;
            }

            do_SelectView(index);
        }
    } 
}
