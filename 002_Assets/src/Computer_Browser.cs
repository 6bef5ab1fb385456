using MiriNor;
using TMPro;
using UnityEngine;

#pragma warning disable CS0649

namespace SELTAVEL
{
    public class Computer_Browser : Computer_Screen
    {
        [Header("Browser")]
        [SerializeField] private Window_ViewToggler viewToggler = null;
        [SerializeField] private TextMeshProUGUI urlText = null;

        /// <summary>
        /// Indexed by the view index from viewToggler, so views can only be numbered from 0 to 5.
        /// </summary>
        private readonly string[] urls = { "stablesuccess.nl", "fribble.nl", "pinchirp.com", "snaplo.op", "swipester.com", "marketingbureau.nl" };

        protected override void Awake()
        {
            base.Awake();

            viewToggler.onViewSelected.AddListener(on_ViewSelected);
        }

        private void on_ViewSelected(int index)
        {
            urlText.text = "<color=grey>https://www.</color>" + urls[index];
        }
    }
}
