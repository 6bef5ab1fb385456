/*
 * Runs a Unity portfolio screen: it loads lessons, portfolio items and their judgements through
 * LessonUtility, fills the sidebar with one coloured entry per lesson, and shows the selected
 * lesson's content, attachments and rounds of evidence. OpenPortfolioAsync is the entry point; it
 * calls LoadAllNodes and then LoadViews. LoadViews sets currentLesson, currentLessonIndex and
 * currentPortfolioItems, which the start, save, turn-in and delete actions read later. Those
 * actions work on the last portfolio item of the current lesson, which acts as the active round.
 * Status colours come from statusColorLibrary and depend on whether a lesson is sent, busy,
 * started or not started, and on its score.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.NodeModels;
using Telrevia.DataCraft.Unity;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL.PortfolioApp
{
    [AddComponentMenu("SELTAVEL/PortfolioV2/Controllers/PortfolioController")]
    public class PortfolioController : ViewController
    {
        /// <summary>
        /// Key under which ImageCache may hold a pending screenshot; OpenPortfolioAsync attaches it
        /// to the newest portfolio item after the views load.
        /// </summary>
        public const string imageCacheKey = "portfolio_pic";
        
        [Header("References")]
        [SerializeField, Required]
        SidebarView sidebarView;

        [SerializeField, Required]
        TabGroupView tabGroupView;

        [SerializeField, Required]
        LessonContentView lessonContentView;

        [SerializeField, Required]
        public BewijslastView bewijslastView;

        [SerializeField, Required]
        public BijlagenView bijlagenView;

        [SerializeField, Required]
        StatusColorLibrary statusColorLibrary;

        [SerializeField, Required]
        TabView bewijsLastTabView;
        [SerializeField, Required]
        Image statusLine;
        
        [SerializeField, Required]
        GameObject errorOverlay;
        
        [SerializeField, Required]
        OverlayView loadingOverlayView;

        [Header("Asset References")]
        [SerializeField, Required]
        PortfolioDataAsset portfolioDataAsset;

        public PortfolioDataAsset PortfolioDataAsset => portfolioDataAsset;
        
        [SerializeField, Required]
        PortfolioPopup savePopup;

        /// <summary>
        /// The four lists are filled by LoadAllNodes and serialized through their backing fields,
        /// so they show in the inspector; the private setters let only this class swap them out.
        /// </summary>
        [field: SerializeField]
        public List<LesNode> Lessons { get; private set; } = new List<LesNode>();

        [field: SerializeField]
        public List<PortfolioItemNode> PortfolioItems { get; private set; } = new List<PortfolioItemNode>();
        
        [field: SerializeField]
        public List<PortfolioItemJudgementNode> PortfolioItemsJudgements { get; private set; } = new List<PortfolioItemJudgementNode>();

        /// <summary>
        /// Lessons that LessonUtility.GetCompletedLessons counts as done; it is used for
        /// requirement locks.
        /// </summary>
        [field: SerializeField]
        public List<LesNode> CompletedLessons { get; private set; } = new List<LesNode>();

        private LesNode currentLesson;
        /// <summary>
        /// Portfolio items of currentLesson in list order; the last one is the active round.
        /// Rebuilt by each LoadViews call and extended by EnsureCreatedPortfolioItemNode.
        /// </summary>
        private List<PortfolioItemNode> currentPortfolioItems = new List<PortfolioItemNode>();

        /// <summary>
        /// Static, so the last selected lesson index outlives this component instance, and a
        /// reopened portfolio starts on that lesson.
        /// </summary>
        static int currentLessonIndex = 0;

        /// <summary>
        /// Loads every node the screen needs, in a fixed order: the lessons, then the portfolio
        /// items of those lessons, then the judgements of those items, then the completed lessons
        /// derived from all three. Each fetch depends on the one before it. The loading overlay
        /// stays up until all of them finish.
        /// </summary>
        public async Awaitable LoadAllNodes(bool showLoadingOverlay)
        {
            tabGroupView.gameObject.SetActive(false);
            errorOverlay.SetActive(false);
            loadingOverlayView.gameObject.SetActive(true);
            
            Lessons = await LessonUtility.FetchAllLessonNodesAsync();
            // A null or empty lesson list ends loading here and shows the error overlay, so the
            // later fetches never run with nothing to query.
            if (Lessons == null || Lessons.Count == 0)
            {
                // No lessons found, maybe an error occurred or the database is empty.
                tabGroupView.gameObject.SetActive(false);
                loadingOverlayView.gameObject.SetActive(false);
                errorOverlay.SetActive(true);
                return;
            }
            
            PortfolioItems = await LessonUtility.FetchAllPortfolioItemNodesAsync(Lessons);

            PortfolioItemsJudgements = await LessonUtility.FetchAllUserPortfolioItemJudgementNodesAsync(1000, PortfolioItems);

            // 50f matches the threshold the colour methods use to split resultGreener from
            // resultRed.
            CompletedLessons = LessonUtility.GetCompletedLessons(
                50f,
                Lessons,
                PortfolioItems,
                PortfolioItemsJudgements);
            
            loadingOverlayView.gameObject.SetActive(false);
            tabGroupView.gameObject.SetActive(true);
        }

        public async Awaitable OpenPortfolioAsync()
        {
            // The evidence view is initialized before any data loads, so LoadViews can later fill
            // its rounds bar and screenshot areas.
            bewijslastView.Do_Initialize();
            await LoadAllNodes(true);
            // The sidebar is rebuilt from scratch, so its item positions match indices into
            // Lessons; sidebarView.Do_SetItemSelected and LoadViews rely on that.
            sidebarView.ClearItems();
            for (int i = 0; i < Lessons.Count; i++)
            {
                LesNode lessonNode = Lessons[i];
                SidebarItemView sidebarItemView = sidebarView.Add(Lessons[i].Index, Lessons[i].Theme, Lessons[i].Title);
                StatusViewColorPair statusColor = GetStatusViewColorPairForLesson(i, out bool notStarted);
                // A custom status colour is flagged only for lessons the user has started in some
                // way, so not-started entries keep their default look.
                sidebarItemView.HasCustomStatusColor = !notStarted;
                sidebarItemView.SetStatusColor(statusColor);
                // A teacher lock takes precedence over a requirements lock; a lesson locked both
                // ways shows only the teacher state.
                if(lessonNode.IsLockedForUser(PortfolioInstance.Instance.UserNode))
                {
                    sidebarItemView.SetLockedByTeacherState(true);
                }
                else if (Lessons[i].IsLockedByRequirements(CompletedLessons))
                {
                    sidebarItemView.SetLockedState(true);
                }
            }

            if (Lessons == null || Lessons.Count == 0)
            {
                return;
            }

            // Reopens the lesson from the static currentLessonIndex on the tab that TabGroupView
            // last recorded.
            await LoadViews(currentLessonIndex, true, TabGroupView.selectedTabIndex);

            sidebarView.Do_SetItemSelected(currentLessonIndex);
            StatusViewColorPair colorPair = GetStatusViewColorPairForLesson(currentLessonIndex, out bool isNotStarted);
            // A not-started lesson gets a fixed light grey line instead of the notStarted pair's
            // background.
            statusLine.color = isNotStarted 
                ? new Color(0.94f, 0.94f, 0.94f, 1f)
                : colorPair.BackgroundColor;

            // A cached screenshot is only attached when the selected lesson already has a
            // portfolio item to receive it.
            if (currentPortfolioItems != null && currentPortfolioItems.Count != 0 
                && ImageCache.Get_CachedImage(imageCacheKey, out Texture2D cachedImage))
            {
                await bewijslastView.Do_AddNewScreenshot(currentPortfolioItems.Last(), cachedImage);
            }
        }

        /// <summary>
        /// Picks the colour pair for a lesson by checking sent, then busy, then started, and falls
        /// back to notStarted. isNotStarted is true only in that final case. An index outside
        /// Lessons throws before the out value is assigned.
        /// </summary>
        public StatusViewColorPair GetStatusViewColorPairForLesson(int lessonIndex, out bool isNotStarted)
        {
            if (lessonIndex < 0 || lessonIndex >= Lessons.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(lessonIndex));
            }

            isNotStarted = false;
            
            // Retrieve node data for this lesson
            LesNode lessonNode = Lessons[lessonIndex];
            if (lessonNode.IsSent(PortfolioItems))
            {
                float? score = lessonNode.GetPortfolioScore(PortfolioItems, PortfolioItemsJudgements);
                // score is a nullable float, so a null score fails both comparisons. Example: 72
                // gives resultGreener, 30 gives resultRed, and null or a negative score gives the
                // plain sent colour.
                if (score >= 50)
                {
                    return statusColorLibrary.resultGreener;
                }
                else if (score >= 0)
                {
                    return statusColorLibrary.resultRed;
                }

                return statusColorLibrary.sent;
            }
            else if (lessonNode.IsBusy(PortfolioItems))
            {
                return statusColorLibrary.busy;
            }
            else if (lessonNode.IsStarted(PortfolioInstance.Instance.UserNode))
            {
                return statusColorLibrary.started;
            }
            else
            {
                isNotStarted = true;
                return statusColorLibrary.notStarted;
            }
        }

        /// <summary>
        /// Colour for a single round button, using the same thresholds as the lesson status. Null
        /// means no result colour: the score is missing or negative.
        /// </summary>
        public Color? GetStatusColor(float? score)
        {
            if (score >= 50)
            {
                return statusColorLibrary.resultGreener.BackgroundColor;
            }
            else if (score >= 0)
            {
                return statusColorLibrary.resultRed.BackgroundColor;
            }

            return null;
        }

        /// <summary>
        /// Starts the current lesson when it is not busy or has no items, and is locked neither for
        /// the user nor by requirements. It is async void and called from the UI, so failures are
        /// caught and logged here.
        /// </summary>
        public async void StartSelectedLesson()
        {
            try
            {
                if (!currentLesson.IsBusy(currentPortfolioItems) || currentPortfolioItems.Count == 0)
                {
                    if (!currentLesson.IsLockedForUser(PortfolioInstance.Instance.UserNode)
                        && !currentLesson.IsLockedByRequirements(CompletedLessons))
                    {
                        // The lesson is started on the server before the UI switches to the
                        // started state and before a portfolio item is created, so a failed start
                        // leaves the screen unchanged.
                        await LessonUtility.StartLesson(currentLesson);

                        lessonContentView.SetLessonStartButtonActive(false);
                        lessonContentView.SetLessonStartButtonText("Les is gestart");

                        bewijsLastTabView.SetDisabledState(false);
                        sidebarView.SelectedSidebarItem.HasCustomStatusColor = true;
                        sidebarView.SelectedSidebarItem.SetStatusColor(statusColorLibrary.busy);
                        statusLine.color = statusColorLibrary.busy.BackgroundColor;
                        // LoadViews runs after the item exists, so the rounds bar includes the new
                        // round; tab 0 is passed but not selected because selectLessonContent is
                        // false.
                        await EnsureCreatedPortfolioItemNode();
                        await LoadViews(currentLessonIndex, false, 0);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);;
            }
        }

        /// <summary>
        /// Adds a new round (a portfolio item) for the current lesson when one is due and the
        /// lesson is not locked. Callers must have run LoadViews first, because it relies on
        /// currentLesson, currentLessonIndex and currentPortfolioItems matching.
        /// </summary>
        private async Awaitable EnsureCreatedPortfolioItemNode()
        {
            if (!(currentLesson.IsLocked(PortfolioInstance.Instance.UserNode, CompletedLessons)))
            {
                var lastPortfolioItem = currentPortfolioItems.LastOrDefault();
                // The first round is due when the lesson has no portfolio item yet and the user's
                // StartedLessons already references this lesson.
                bool startNewRound = 
                    lastPortfolioItem == null 
                    &&
                    PortfolioInstance.Instance.UserNode.StartedLessons.Any(nodeReference =>
                        nodeReference.AppIdentifier == Lessons[currentLessonIndex].AppIdentifier);
                    
                    if (lastPortfolioItem != null)
                    {
                        // A later round is due only when the newest item has a judgement and that
                        // judgement sets StartNewRound.
                        PortfolioItemJudgementNode judgementFromLastPortfolioItem = PortfolioItemsJudgements.FirstOrDefault(j => j.PortfolioItem.AppIdentifier == lastPortfolioItem.AppIdentifier);
                        if (judgementFromLastPortfolioItem != null && judgementFromLastPortfolioItem.StartNewRound)
                        {
                            startNewRound = true;
                        }
                    }
                    
                    if (startNewRound)
                    {
                        PortfolioItemNode newPortfolioItemNode = DataCraft.CreateUserNode<PortfolioItemNode>();
                        newPortfolioItemNode.Les = NodeReference<LesNode>.Create(currentLesson.AppIdentifier);
                        if (string.IsNullOrEmpty(DCLib.Instance.DefaultUserScopeId))
                        {
                           Debug.LogError("Why is the DefaultUserScopeId empty? This should not happen."); 
                        }
                        // The identifier joins the scope id, the lesson identifier and the count
                        // of items so far. Example: scope "u1", lesson "L3", two earlier rounds
                        // gives "u1L32". The count is read before the Add below, so the first
                        // round ends in 0.
                        newPortfolioItemNode.AppIdentifier = DCLib.Instance.DefaultUserScopeId + Lessons[currentLessonIndex].AppIdentifier + currentPortfolioItems.Count;

                        // The node is saved before it goes into either list, so a failed save
                        // throws without leaving an unsaved round in local state.
                        await DataCraft.SaveNodeAsync(newPortfolioItemNode);
                        currentPortfolioItems.Add(newPortfolioItemNode);
                        PortfolioItems.Add(newPortfolioItemNode);
                    }
            }
        }

        /// <summary>
        /// Makes the lesson at index current and redraws every view for it: status line, content,
        /// requirement pill, start button, attachments, evidence tab, rounds bar and the newest
        /// round's note and screenshots. A new round may be created along the way. index must be
        /// valid for Lessons.
        /// </summary>
        public async Awaitable LoadViews(int index, bool selectLessonContent, int tabIndex)
        {
            LesNode selectedLesson = Lessons[index];
            currentLesson = selectedLesson;
            currentLessonIndex = index;
            // Items are matched to the lesson by AppIdentifier; an item whose Les is null matches
            // no lesson.
            currentPortfolioItems = PortfolioItems.Where(p => p.Les?.AppIdentifier == selectedLesson.AppIdentifier).ToList();
            StatusViewColorPair colorPair = GetStatusViewColorPairForLesson(currentLessonIndex, out bool isNotStarted);
            statusLine.color = isNotStarted 
                ? new Color(0.94f, 0.94f, 0.94f, 1f)
                : colorPair.BackgroundColor;
            lessonContentView.SetLessonContent(
                selectedLesson.Theme,
                selectedLesson.Title, 
                selectedLesson.ShortDescription, 
                -1,
                selectedLesson.Description);

            if (selectedLesson.Requirements != null 
                && selectedLesson.Requirements.Length > 0)
            {
                // Requirements are loaded against the already-fetched Lessons before the pill
                // reads Requirements[0].Node. Only the first requirement's index is shown.
                selectedLesson.Requirements.LoadFromPreloadedList(Lessons);
                lessonContentView.requiredLessonPill.gameObject.SetActive(true);
                lessonContentView.requiredLessonPill.LabelText = "Les " + selectedLesson.Requirements[0].Node.Index;
            }
            else
            {
                lessonContentView.requiredLessonPill.gameObject.SetActive(false);
            }

            // This start condition repeats the checks in StartSelectedLesson, so the button is
            // only active when a click would start the lesson.
            lessonContentView.SetLessonStartButtonActive(
                (!currentLesson.IsBusy(currentPortfolioItems) || currentPortfolioItems.Count == 0)
                && !currentLesson.IsLockedForUser(PortfolioInstance.Instance.UserNode)
                && !currentLesson.IsLockedByRequirements(CompletedLessons));
            
            // Sent takes precedence over started and busy when the button text is chosen.
            if (currentLesson.IsSent(currentPortfolioItems))
            {
                lessonContentView.SetLessonStartButtonText("Les is ingeleverd");
            }
            else if (currentLesson.IsStarted(PortfolioInstance.Instance.UserNode) 
                     || currentLesson.IsBusy(currentPortfolioItems))
            {
                lessonContentView.SetLessonStartButtonText("Les is gestart");
            }
            else
            {
                lessonContentView.SetLessonStartButtonText("Les starten");
            }

            await bijlagenView.ResetContent(selectedLesson);
            if (currentLesson.IsStarted(PortfolioInstance.Instance.UserNode)
                || currentLesson.IsBusy(currentPortfolioItems))
            {
                bewijsLastTabView.SetDisabledState(false);
            }
            else
            {
                bewijsLastTabView.SetDisabledState(true);
            }
            
            PortfolioItemNode lastPortfolioItem = currentPortfolioItems.LastOrDefault();
            // For a started lesson with rounds, a judgement may call for a new round. The last
            // item is read again afterwards, so the note and screenshots below use that new round.
            if (lastPortfolioItem != null && currentLesson.IsStarted(PortfolioInstance.Instance.UserNode))
            {
                await EnsureCreatedPortfolioItemNode();
                lastPortfolioItem = currentPortfolioItems.LastOrDefault();
            }

            bewijslastView.RoundsBar.ClearAllButtons();
            bewijslastView.ClearAllScreenshotAreas();
            
            var roundButtonIndex = 0;
            List<float?> portfolioScores = new List<float?>();
            // Scores are awaited one at a time. portfolioScores.Count equals the current position,
            // so each call gets the index of its own round.
            foreach (var _ in currentPortfolioItems)
            {
                portfolioScores.Add(await currentLesson.GetPortfolioScoreForIndex(portfolioScores.Count, currentPortfolioItems, PortfolioItemsJudgements));
            }
            
            foreach (var portfolioItem in currentPortfolioItems)
            {
                if (portfolioItem == null)
                {
                    continue;
                }
                
                var capturedItem = portfolioItem;
                var capturedIndex = roundButtonIndex;
                // Each button reloads its own round's note and screenshots. Editing is allowed
                // only while that round is not sent.
                bewijslastView.RoundsBar.AddRoundButton(async () =>
                {
                    bewijslastView.Do_SetNote(portfolioItem.Bewijslast);
                    bewijslastView.ClearAllScreenshotAreas();

                    bewijslastView.Do_SetIsEditable(!portfolioItem.Sent);
                    bewijslastView.RoundsBar.SetSelected(capturedIndex);
                    await LoadScreenshotsForPortfolioItem(capturedItem);
                }, GetStatusColor(portfolioScores[roundButtonIndex]));
                
                roundButtonIndex++;
            }
            
            // The newest round is shown by default. With no rounds the note is null and editing is
            // off.
            bewijslastView.Do_SetNote(lastPortfolioItem?.Bewijslast);

            bewijslastView.Do_SetIsEditable(lastPortfolioItem != null && !lastPortfolioItem.Sent);

            // Selects the newest round's button; with no rounds this passes -1.
            bewijslastView.RoundsBar.SetSelected(currentPortfolioItems.Count - 1);
            if (lastPortfolioItem != null)
            {
                await LoadScreenshotsForPortfolioItem(lastPortfolioItem);
            }

            if (selectLessonContent)
            {
                tabGroupView.SelectTab(tabIndex);
            }
        }

        /// <summary>
        /// Adds the stored PNG and JPEG evidence files of one portfolio item to the evidence view.
        /// Entries without a file, or with any other content type, are skipped.
        /// </summary>
        async Awaitable LoadScreenshotsForPortfolioItem(PortfolioItemNode portfolioItemNode)
        {
            if (portfolioItemNode.BewijsBestanden != null && portfolioItemNode.BewijsBestanden.Count != 0)
            {
                foreach (var bewijsBestand in portfolioItemNode.BewijsBestanden)
                {
                    if (!bewijsBestand.HasFile) continue;
                
                    var contentType = ((NodeFieldTyped<DataCraftFileProperties>)bewijsBestand).ExtraProperties.ContentType;
                    if (!contentType.EndsWith("png", StringComparison.InvariantCultureIgnoreCase) 
                        && !contentType.EndsWith("jpg", StringComparison.InvariantCultureIgnoreCase) 
                        && !contentType.EndsWith("jpeg", StringComparison.InvariantCultureIgnoreCase)) 
                        continue;
                
                    // The display name drops the extension. Example: a FileName of "shot.png"
                    // gives "shot". Without a FileName, the known image extensions are stripped
                    // from the field value.
                    string fileName = ((NodeFieldTyped<DataCraftFileProperties>)bewijsBestand).ExtraProperties.FileName != null
                        ? Path.GetFileNameWithoutExtension(((NodeFieldTyped<DataCraftFileProperties>)bewijsBestand).ExtraProperties.FileName)
                        : ((NodeField)bewijsBestand).Value
                        .Replace(".png", "")
                        .Replace(".jpg", "")
                        .Replace(".jpeg", "");

                    // A file stored under persistentDataPath at the field's value is read from
                    // disk; otherwise it is downloaded.
                    var localPath = Path.Combine(Application.persistentDataPath, ((NodeField)bewijsBestand).Value);
                    if (!File.Exists(localPath))
                    {
                        // File doesn't exist locally, download it from cloud storage
                        try
                        {
                            // The progress callback does nothing. A failed download is logged and
                            // the loop moves to the next file, so one bad file does not stop the
                            // rest.
                            var texture = await bewijsBestand.DownloadTexture2DAsync(progress => { });
                            if (texture != null)
                            {
                                bewijslastView.Do_AddScreenshot(texture, fileName, bewijsBestand);
                            }
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError($"Failed to download texture: {ex.Message}");
                        }
                    }
                    else
                    {
                        // Local file exists, use it
                        Texture2D texture = LoadPNG(localPath);
                        if (texture != null)
                        {
                            bewijslastView.Do_AddScreenshot(texture, fileName, bewijsBestand);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tab index to view: 0 content, 1 attachments, 2 evidence; any other index does nothing.
        /// </summary>
        public void OnTabSelected(int index)
        {
            switch (index)
            {
                case 0:
                    lessonContentView.BringForward();
                    break;
                case 1:
                    bijlagenView.BringForward();
                    break;
                case 2:
                    bewijslastView.BringForward();
                    break;
            }
        }

        /// <summary>
        /// Sidebar selection handler. It is async void, so exceptions are caught and logged here
        /// because no caller can await them.
        /// </summary>
        public async void OnLessonSelected(int lessonIndex, int tabIndex)
        {
            try
            {
                await LoadViews(lessonIndex, true, tabIndex);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);;
            }
        }

        /// <summary>
        /// Reads an image file into a new texture, or returns null if the file is missing or cannot
        /// be decoded.
        /// </summary>
        public static Texture2D LoadPNG(string filePath)
        {
            if (File.Exists(filePath) == false)
            {
                return null;
            }
            
            byte[] fileData = File.ReadAllBytes(filePath);
            // The 2x2 size is only a start value; Texture2D.LoadImage resizes the texture to the
            // decoded image and also accepts JPEG data.
            Texture2D texture = new(2, 2);
            if (texture.LoadImage(fileData) == false)
            {
                // A texture that failed to decode is destroyed, so its native resource is released
                // before returning null.
                Destroy(texture);
                return null;
            }
            
            return texture;
        }

        /// <summary>
        /// Saves the evidence note text into the newest round only. Without any rounds nothing is
        /// saved.
        /// </summary>
        public async void SavePortfolioItem()
        {
            try
            {
                if (currentPortfolioItems == null || currentPortfolioItems.Count == 0)
                {
                    return;
                }
                
                var lastPortfolioItem = currentPortfolioItems.Last();
                lastPortfolioItem.Bewijslast = this.bewijslastView.Get_Note();

                await DataCraft.SaveNodeAsync(lastPortfolioItem);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);;
            }
        }
        
        /// <summary>
        /// The turn-in runs only after the popup confirms. It marks the newest round as sent, saves
        /// it, refetches items and judgements, and redraws the current lesson.
        /// </summary>
        public void TurnInPortfolioItem()
        {
            // First show popup to confirm
            savePopup.Show(async () =>
            {
                try
                {
                    var lastPortfolioItem = currentPortfolioItems.LastOrDefault();
                    if (lastPortfolioItem == null)
                    {
                        return;
                    }

                    lastPortfolioItem.Bewijslast = this.bewijslastView.Get_Note();
                    lastPortfolioItem.Sent = true;
                    await DataCraft.SaveNodeAsync(lastPortfolioItem);
                    savePopup.gameObject.SetActive(false);
                    
                    // Items and judgements are refetched so LoadViews sees the sent state and any
                    // judgement; CompletedLessons is not rebuilt here.
                    PortfolioItems = await LessonUtility.FetchAllPortfolioItemNodesAsync(Lessons);
                    PortfolioItemsJudgements = await LessonUtility.FetchAllUserPortfolioItemJudgementNodesAsync(1000, PortfolioItems);
                    
                    // Refresh data to update can-start
                    await LoadViews(currentLessonIndex, false, TabGroupView.selectedTabIndex);
                    // The sent colour is applied after LoadViews, so it replaces the colour
                    // LoadViews computed. Editing is then turned off.
                    statusLine.color = statusColorLibrary.sent.BackgroundColor;
                    
                    sidebarView.SelectedSidebarItem.SetStatusColor(statusColorLibrary.sent);
                    
                    this.bewijslastView.Do_SetIsEditable(false);
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);;
                    // The popup is hidden on failure too, so a failed turn-in does not leave it
                    // open.
                    savePopup.gameObject.SetActive(false);
                }
            });
        }
        
        /// <summary>
        /// Removes a screenshot file from the newest round. The stored file is deleted and the node
        /// saved only when the entry was in that round's list; otherwise nothing happens.
        /// </summary>
        public async Awaitable Do_DeleteScreenshot(DataCraftFile bewijsBestand)
        {
            var portfolioItemNode = currentPortfolioItems.LastOrDefault();
            if (portfolioItemNode != null && portfolioItemNode.BewijsBestanden != null)
            {
                // The file is deleted before the node is saved, so the node never drops the
                // reference while the file is kept.
                if (portfolioItemNode.BewijsBestanden.Remove(bewijsBestand))
                {
                    // Delete the file
                    await bewijsBestand.DeleteFileAsync();
                    
                    // Update the node in DataCraft
                    await DataCraft.SaveNodeAsync(portfolioItemNode);
                }
            }
        }
    }
}
