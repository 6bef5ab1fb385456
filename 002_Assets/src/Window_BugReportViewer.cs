/*
 * Window listing submitted bug reports. When shown without the from-above animation, it fetches
 * every BugReportNode with a global-admin query and then builds the view, and a slider filters the
 * listings by Visibility level. Opening a report downloads its attached save and deserializes it;
 * on success it closes the window and hands the report and save to GameManager_BugReportViewer.
 */
using System.Collections.Generic;

using Telrevia.DataCraft.Lib;

using Telrevia.DataCraft.NodeModels;

using Telrevia.DataCraft.Unity;

using MiriNor;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public partial class Window_BugReportViewer : Window
    {
        /// <summary>
        /// Slider values map by position: 1 is All, 2 Unhidden and 3 Unhandled; the slider's 1 to 3
        /// range leaves NONE (0) out of reach.
        /// </summary>
        public enum Visibility
        {
            NONE, All, Unhidden, Unhandled
        }

        #region Data

        [Header("Bug Report Viewer")]
        [SerializeField] protected Window_BugReportViewer_Listing listingPrefab;
        [SerializeField] protected SimpleLayout listingLayout;
        [SerializeField] protected Slider visibilitySlider;
        [SerializeField] protected TextMeshProUGUI visibilityText;
        /// <summary>
        /// Static, so the last fetched nodes are shared by every instance of the window.
        /// </summary>
        private static IEnumerable<BugReportNode> nodes = null;
        private List<Window_BugReportViewer_Listing> listings = new List<Window_BugReportViewer_Listing>( );
        private Visibility visibility = Visibility.Unhandled;

        #endregion

        #region Initialization

        protected override void Awake( )
        {
            base.Awake( );

            visibilitySlider.wholeNumbers = true;
            visibilitySlider.onValueChanged.AddListener(on_VisibilitySlider);
            visibilitySlider.minValue = 1;
            visibilitySlider.maxValue = 3;
            visibility = Visibility.Unhandled;
            // Sets the slider to 3 without firing the listener, which matches the Unhandled
            // default.
            visibilitySlider.SetValueWithoutNotify((int)visibility);
        }

        public override void Do_ShowWindow( bool delay, bool animateFromUp )
        {
            if (animateFromUp == false)
            {
                do_LoadNodes( );
            }            

            base.Do_ShowWindow(delay, animateFromUp);
        }

        /// <summary>
        /// async void, so the caller does not wait; the view is built only once the fetch
        /// completes.
        /// </summary>
        async void do_LoadNodes( )
        {
            nodes = await DataCraft.GetNodesAsync<BugReportNode>(q => {
                q.BrowseAllAsGlobalAdmin( );
            });

            do_BuildView( );
        }

        async Awaitable<SaveFile> get_SaveFile( BugReportNode bugReport )
        {
            if (bugReport != null && bugReport.Save.HasFile)
            {
                var rawData = await bugReport.Save.DownloadByteArrayAsync( );

                // An empty download counts as no save, just like a missing report or a report
                // without a file.
                if (rawData.Get_IsEmptyCollection( ))
                {
                    return null;
                }

                return SaveFile.Do_DeserializeFromBytes(rawData);
            }

            return null;
        }

        async void on_OpenSaveFile( BugReportNode bugReport )
        {
            SaveFile saveFile = await get_SaveFile(bugReport);

            if (saveFile == null)
            {
                Window_Popup.Show(LocString.SKIP("SaveFile is null"), false);
                return;
            }

            do_Close( );
            GameManager_BugReportViewer.Do_LoadSaveFile(bugReport, saveFile);
        }

        #endregion Initialization

        void on_VisibilitySlider( float value )
        {
            // Rounds and casts the value, so 2.0 becomes Unhidden. Each listing then reapplies the
            // filter, and the layout is rebuilt because rows may have switched on or off.
            int visibility = Mathf.RoundToInt(value);

            this.visibility = (Visibility)visibility;
            this.visibilityText.text = this.visibility.ToString();
            
            for (int i = 0; i < listings.Count; i++)
            {
                listings[i].Do_SetVisibility(this.visibility);
            }

            listingLayout.BuildLayout( );
        }
    }
}
