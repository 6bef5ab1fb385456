/*
 * Rebuilds the bug report list: matches the listing count to the loaded reports, fills one listing
 * per report, then lays them out once.
 */
using System.Linq;
using MiriNor;

namespace SELTAVEL
{
    public partial class Window_BugReportViewer
    {
        /// <summary>One listing per loaded bug report, then the layout.</summary>
        void do_BuildView( )
        {
            // Null nodes counts as no reports, giving zero listings.
            var reports = nodes == null ? new BugReportNode[0] : nodes.ToArray( );

            Recycler.MatchCount(reports.Length, ref listings, listingPrefab, listingLayout.RectTransform);

            for (int i = 0; i < reports.Length; i++)
            {
                listings[i].Do_SetBugReport(reports[i], visibility, on_OpenSaveFile, ( ) => listingLayout.BuildLayout( ));
            }

            listingLayout.BuildLayout( );
        }
    }
}
