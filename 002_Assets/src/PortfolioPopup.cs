/*
 * Confirmation popup that starts hidden, opens with caller callbacks for its ok button and an
 * optional no button, and closes itself through the close button.
 */
using MiriNor;
using UnityEngine;
using UnityEngine.Events;

namespace SELTAVEL
{
    public class PortfolioPopup : MonoBehaviour
    {
        // PRIVATE

        [SerializeField] private MH_Button closeButton = null;
        [SerializeField] private MH_Button okButton = null;
        [SerializeField] private MH_Button noButton = null;

        private void Start()
        {
            this.gameObject.SetActive(false);
        }

        public void Show(UnityAction ok)
        {
            // Clearing first stops listeners from earlier Show calls from firing again. The ok
            // button runs only the given callback and does not hide the popup.
            closeButton.onInteracted.RemoveAllListeners();
            closeButton.onInteracted.AddListener(() =>
            {
                Hide();
            });
            
            okButton.onInteracted.RemoveAllListeners();
            okButton.onInteracted.AddListener(ok);
            
            gameObject.SetActive(true);
        }

        public void Show(UnityAction ok, UnityAction no)
        {
            Show(ok);
            
            // The one-argument Show leaves this button's listeners alone, so only this overload
            // replaces them.
            noButton.onInteracted.RemoveAllListeners();
            noButton.onInteracted.AddListener(no);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
