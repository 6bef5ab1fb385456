/*
 * Fills a rider customer's window with the character's name and the localized text of the date
 * they joined.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Customer_Rider : Window
    {
        [Header("Customer Rider")]
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private LocalizationText joinedText;

        public void Do_SetWindow(CustomerData customerData)
        {
            nameText.text = customerData.CharacterName;
            joinedText.Do_SetText(customerData.JoinedDate.Get_Text());
        }
    }
}
