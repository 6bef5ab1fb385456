/*
 * Sizes the news window around its page. On each show it sets a placeholder page height of 400,
 * awaits NewsPage.Do_ShowNews, and then resizes to the page's minimum height. The window is kept
 * 100 units taller than the page, so a 400 page gives a 500 window.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class Window_News : Window
    {
        [SerializeField] private RectTransform windowRectT;

        [SerializeField] private RectTransform newsPageRectT;
        [SerializeField] private NewsPage newsPage;

        public override void Do_ShowWindow(bool delay, bool animateFromUp)
        {
            base.Do_ShowWindow(delay, animateFromUp);

            do_SetHeight();
        }

        /// <summary>
        /// This is async void, so Do_ShowWindow returns at once and the final resize happens only
        /// after the news has loaded.
        /// </summary>
        private async void do_SetHeight()
        {
            do_SetHeight(400);

            await newsPage.Do_ShowNews();

            do_SetHeight(newsPage.Get_MinHeight());
        }

        private void do_SetHeight(float height)
        {
            newsPageRectT.sizeDelta = new Vector2(newsPageRectT.sizeDelta.x, height);
            windowRectT.sizeDelta = new Vector2(windowRectT.sizeDelta.x, height + 100);
        }
    }
}
