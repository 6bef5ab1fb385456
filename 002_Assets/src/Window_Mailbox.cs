/*
 * Shows delivered mail either as a list or as one open letter, swapping between the two views
 * inside one window. Each listing opens its letter by index into the delivered-mail collection,
 * and the open letter's index is kept so delete acts on it. Deleting, cleaning up and going back
 * all rebuild the list, which also refreshes read state.
 */
using MiriNor;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Mailbox : Window_Building
    {
        [Header("Mailbox")]
        [SerializeField] private GameObject overviewObject;
        [SerializeField] private Window_Mailbox_Listing listingPrefab;
        [SerializeField] private SimpleLayout listingLayout;
        [SerializeField] private GameObject noMailObject;
        [SerializeField] private UnityEngine.UI.ScrollRect scrollRect;
        [SerializeField] private MH_Interactable cleanUpButton;

        [Space]
        [SerializeField] private GameObject letterviewObject;
        [SerializeField] private TextMeshProUGUI senderText;
        [SerializeField] private LocalizationText dateText;
        [SerializeField] private LocalizationText letterText;
        [SerializeField] private MH_Interactable deleteButton;
        [SerializeField] private MH_Interactable backButton;


        private List<Window_Mailbox_Listing> listings = new List<Window_Mailbox_Listing>();

        private Instance_Mailbox mailbox;
        /// <summary>
        /// Index into ScheduleManager_Mail's delivered mail of the letter now open, set by
        /// do_OpenLetter.
        /// </summary>
        private int mailIndex;


        protected override void Awake()
        {
            base.Awake();
            cleanUpButton.onInteracted.AddListener(on_CleanUpButton);
            deleteButton.onInteracted.AddListener(on_DeleteButton);
            backButton.onInteracted.AddListener(on_BackButton);
        }

        public void Do_SetWindow(Instance_Mailbox mailbox)
        {
            base.Do_SetWindow(mailbox);
            this.mailbox = mailbox;
            do_SetOverview();
        }

        private void do_SetOverview()
        {
            var mail = ScheduleManager_Mail.Instance.Get_DeliveredMail();
            Recycler.MatchCount(mail.Count(), ref listings, listingPrefab, listingLayout.RectTransform);

            for (int i = 0; i < listings.Count; i++)
            {
                // Rows are filled in reverse so the last delivered letter comes first; with three
                // letters, row 0 shows index 2 and row 2 shows index 0. j is a new local on each
                // pass, so every lambda keeps its own index.
                int j = listings.Count - 1 - i;
                listings[i].Do_SetListing(mail.ElementAt(j), () => do_OpenLetter(j));
            }

            listingLayout.BuildLayout();
            noMailObject.SetActive(listings.Count == 0);

            overviewObject.SetActive(true);
            letterviewObject.SetActive(false);
            // A normalized position of 1 scrolls the list back to the top.
            scrollRect.verticalNormalizedPosition = 1;
        }

        private void do_OpenLetter(int index)
        {
            // The letter is fetched again by index rather than passed in, so the index must still
            // match the collection order.
            var letter = ScheduleManager_Mail.Instance.Get_DeliveredMail().ElementAt(index);
            letter.Do_Read();
            // After the letter is marked read, the mailbox is asked to check for unread mail
            // again.
            mailbox.Do_CheckUnreadMail();

            mailIndex = index;
            senderText.text = letter.SenderName;
            dateText.Do_SetText(letter.DeliveredDate.Get_Text());
            letterText.Do_SetText(letter.Get_LocString());

            overviewObject.SetActive(false);
            letterviewObject.SetActive(true);
        }

        // ================================================================================================================

        private void on_CleanUpButton()
        {
            var question = new LocString("Localization_Windows", "[WIN_MAIL_CLEAN_CONFIRM]");

            Window_Popup.Show(question, () =>
            {
                ScheduleManager_Mail.Instance.Do_CleanUpMail();
                do_SetOverview();
            }, null);
        }

        private void on_DeleteButton()
        {
            var letter = ScheduleManager_Mail.Instance.Get_DeliveredMail().ElementAt(mailIndex);

            // Read letters are deleted without asking; unread ones need the popup to be confirmed.
            // Either path deletes and returns to the list.
            if (letter.Status == LetterStatus.Read)
            {
                delete();
                return;
            }

            var question = new LocString("Localization_Windows", "[WIN_MAIL_DELETE_CONFIRM]");

            Window_Popup.Show(question, delete, null);

            void delete()
            {
                ScheduleManager_Mail.Instance.Do_DeleteLetter(letter);
                do_SetOverview();
            }
        }

        private void on_BackButton()
        {
            do_SetOverview();
        }

    }
}
