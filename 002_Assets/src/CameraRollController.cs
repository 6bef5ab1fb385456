/*
 * Shows the user's screenshots, stored as server nodes and cached locally as textures, in a grid,
 * and lets them be uploaded, renamed or deleted. LoadViewAsync runs in one of two modes: if a
 * freshly captured texture waits in the static TextureToUpload it opens the edit popup; otherwise
 * it drains the static change queue, fetches the nodes newest first and rebuilds the grid. Popup
 * callbacks do not write to the server; they enqueue a ScreenshotEditData and call LoadViewAsync
 * again, so popup changes are applied in queue order before the next fetch. OpenCamera takes a
 * screenshot, stores it in TextureToUpload and reopens the computer on the camera roll program.
 * The isLoading flag keeps loads from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using UnityEngine;
using UnityEngine.UI;
using MH_Interactable = MiriNor.MH_Interactable;

namespace SELTAVEL
{
    /// <summary>
    /// Manages the camera roll. Orchestrates view population, server synchronization, and editing capabilities.
    /// Acts as the singleton controller routing UI events, queuing local changes and syncing them with the server and the local CameraRollCache.
    /// </summary>
    public class CameraRollController : SingletonMonoBehaviour<CameraRollController>
    {
        [SerializeField] private CameraRollView view;
        [SerializeField] private CameraRollEditPopupView editPopupView;
        [SerializeField] private GameObject loadingOverlayView;

        [SerializeField] private MH_Interactable closePopupButton;

        /// <summary>
        /// Holds the list from the last fetch, including hidden nodes; DeleteAllScreenshotsAsync
        /// works only on what this list holds.
        /// </summary>
        private List<ScreenshotNode> screenshotNodes = new List<ScreenshotNode>();
        /// <summary>
        /// Being static, the queue is shared by every controller instance and can be filled without
        /// a reference to one; items are applied first in, first out.
        /// </summary>
        public static Queue<ScreenshotEditData> ScreenshotUploadQueue { get; } = new Queue<ScreenshotEditData>();
        /// <summary>
        /// A non-null value switches LoadViewAsync into popup mode; the popup's confirm and cancel
        /// callbacks set it back to null.
        /// </summary>
        public static Texture2D TextureToUpload { get; set; }
        
        protected override void Awake()
        {
            // Interactable for closing the pop-up
            closePopupButton.onInteracted.AddListener(ClosePopup);

            base.Awake();
            
            // Cached textures live in this folder under the persistent data path, keyed by each
            // node's AppIdentifier.
            cache = new CameraRollCache(Application.persistentDataPath + "/CameraRoll_Cache");
        }

        private CameraRollCache cache;
        /// <summary>
        /// A call made while a load runs is dropped, not deferred, so its queued item waits for the
        /// next load.
        /// </summary>
        private bool isLoading;

        public async void LoadViewAsync()
        {
            if (isLoading) return;
            isLoading = true;
            try
            {
                // Mode 1: Handle a screenshot freshly taken with the in-game camera.
                // Display edit popup for new upload.
                if (TextureToUpload != null)
                {
                    ShowEditPopupForNewUpload(TextureToUpload);
                    // The return still runs the finally block, which hides the overlay and clears
                    // isLoading, so the popup's later call to LoadViewAsync is not blocked.
                    return;
                }
                
                SetLoadingOverlay(true);
                
                // Mode 2: Rebuild the view of photo cards, e.g. on 
                // return from popup window
                
                // Process any pending uploads first and fetch sorted nodes
                await ProcessUploadQueueAsync();
                var nodes = await FetchSortedNodesAsync();
                screenshotNodes = nodes;
                await PopulateViewAsync(nodes);
            }
            catch (Exception e)
            {
                Debug.LogError($"[CameraRollController] Error loading view: {e}");
            }
            finally
            {
                SetLoadingOverlay(false);
                isLoading = false;
            }
        }

        #region Online Screenshot Lifecycle

        /// <summary>
        /// Processes the queue of local changes (Photos uploaded, editted, deleted)
        /// and synchronizes them with the remote database.
        /// </summary>
        private async Awaitable ProcessUploadQueueAsync()
        {
            while (ScreenshotUploadQueue.Count > 0)
            {
                // Peek rather than Dequeue: an item is removed only after its operation finishes
                // without throwing, so a failing item stays at the head and is retried first on
                // the next load.
                var item = ScreenshotUploadQueue.Peek();
                switch (item.EditMode)
                {
                    case ScreenshotEditMode.UploadNew:
                        await UploadScreenshotPhotoAsync(item.Texture, item.Name, item.Description);
                        break;
                    // An EditData item with EditDirty false matches no case and is simply
                    // dequeued.
                    case ScreenshotEditMode.EditData when item.EditDirty:
                        // If the node cannot be fetched this yields null, EditScreenshotPhotoAsync
                        // then does nothing and the edit is dropped.
                        var existingNodeToEdit = await TryGetScreenshotNodeAsync(item.AppId);
                        await EditScreenshotPhotoAsync(existingNodeToEdit, item.Name, item.Description);
                        break;
                    case ScreenshotEditMode.Delete:
                        await DeleteScreenshotPhotoAsync(item.AppId);
                        break;
                }
                ScreenshotUploadQueue.Dequeue();
            }
        }

        /// <summary>
        /// Fetches all screenshot nodes from the server and sorts them by timestamp descending (newest first).
        /// </summary>
        private async Awaitable<List<ScreenshotNode>> FetchSortedNodesAsync()
        {
            // CreatedAt is written with DateTime.Now and the invariant culture in
            // UploadScreenshotPhotoAsync and parsed back the same way; a value Parse cannot read
            // throws and fails the whole load.
            var nodes = await DataCraft.GetNodesAsync<ScreenshotNode>();
            var list = nodes
                .OrderByDescending(n => DateTime.Parse(n.CreatedAt, CultureInfo.InvariantCulture))
                .ToList();
            return list;
        }

        /// <summary>
        /// Fetches a specific screenshot node, handling errors gracefully.
        /// </summary>
        private async Awaitable<ScreenshotNode>
            TryGetScreenshotNodeAsync(string appId)
        {
            try
            {
                var result = await DataCraft.GetNodeAsync<ScreenshotNode>(appId);
                return result;
            }
            catch (Exception e)
            {
                // Any failure becomes null, which every caller here treats as nothing to do.
                Debug.LogWarning($"[CameraRollController] Could not fetch node '{appId}': {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// Populates the visual grid with screenshot nodes, downloading textures asynchronously.
        /// </summary>
        private async Awaitable PopulateViewAsync(List<ScreenshotNode> nodes)
        {
            // Clearing first and re-adding the open-camera button keeps that button ahead of every
            // photo.
            view.ClearItems();
            view.AddOpenCameraButtonItem();

            foreach (var screenshotNode in nodes)
            {
                // Nodes soft-deleted because they are still referenced stay on the server but are
                // hidden here.
                if (screenshotNode.MarkedForDeletion > 0) continue;
                if (screenshotNode.File == null || !screenshotNode.File.HasFile) continue;

                // Textures are awaited one at a time, so the grid fills in sort order; the
                // delegate supplies the server download for the cache, keyed by AppIdentifier.
                var texture = await cache.GetOrDownloadAsync(
                    screenshotNode.AppIdentifier,
                    () => screenshotNode.File.DownloadTexture2DAsync()
                );

                if (texture != null)
                {
                    // These locals are what the click and popup closures capture for this entry.
                    var capturedNode = screenshotNode;
                    var capturedTexture = texture;
                    view.AddPhotoEntry<ScreenshotNode>(capturedTexture, capturedNode, target =>
                    {
                        editPopupView.ShowPopup(capturedTexture, capturedNode.Name, capturedNode.Description,
                            editData =>
                            {
                                // The edit mode and target id are filled in here because the popup
                                // only returns the name and description data.
                                editData.EditMode = ScreenshotEditMode.EditData;
                                editData.AppId = target.AppIdentifier;
                                ScreenshotUploadQueue.Enqueue(editData);
                                LoadViewAsync();
                            },
                            () =>
                            {
                                ScreenshotUploadQueue.Enqueue(new ScreenshotEditData
                                {
                                    EditMode = ScreenshotEditMode.Delete,
                                    AppId = target.AppIdentifier
                                });
                                LoadViewAsync();
                            });
                    });
                }
            }
        }

        /// <summary>
        /// Shows the edit popup configured for a brand new upload.
        /// </summary>
        private void ShowEditPopupForNewUpload(Texture2D texture)
        {
            // A new photo starts with an empty name and description.
            editPopupView.ShowPopup(texture, "", "",
                data =>
                {
                    data.EditMode = ScreenshotEditMode.UploadNew;
                    ScreenshotUploadQueue.Enqueue(data);
                    TextureToUpload = null;
                    // Clearing isLoading first ensures the reload runs instead of being dropped.
                    isLoading = false;
                    LoadViewAsync();
                },
                () =>
                {
                    // Cancelling clears the texture so the reload rebuilds the grid instead of
                    // reopening this popup.
                    TextureToUpload = null;
                    isLoading = false;
                    LoadViewAsync();
                });
        }

        /// <summary>
        /// Uploads a new screenshot photo to the server.
        /// </summary>
        public async Awaitable UploadScreenshotPhotoAsync(Texture2D photoTexture, string photoName, string photoDescription)
        {
            if(photoTexture != null)
            {
                var node = DataCraft.CreateUserNode<ScreenshotNode>();
                var fileId = Guid.NewGuid().ToString();
                // Builds a key of the form scope, GUID and username joined by double underscores,
                // for example "S__g__u"; it becomes both the node id and the cache key, and the
                // same GUID names the PNG file.
                var fileAppId = DCLib.Instance.DefaultUserScopeId + "__" + fileId + "__" + MiriNor.Singleton<LoginStarter>.Instance.loginInfo.UserInfo.Username;
                node.AppIdentifier = fileAppId;
                node.CreatedAt = DateTime.Now.ToString(CultureInfo.InvariantCulture);
                node.File = DataCraftFile.CreateEmpty(node, nameof(node.File));
                node.Name = photoName;
                node.Description = photoDescription;
                node.RefCount = 0;
                node.MarkedForDeletion = 0;
                // The node is saved before the file upload because the upload call takes the node.
                await DataCraft.ImmediateSaveNewNodeAsync(node);
                await node.File.UploadFileAsync(photoTexture.EncodeToPNG(), $"{fileId}.png", node);
                
                // Caching the captured texture under the new id lets the next grid rebuild use it
                // without a download.
                cache.Save(fileAppId, photoTexture);
            }
        }

        /// <summary>
        /// Edits metadata (name and description) of an existing screenshot node.
        /// </summary>
        public async Awaitable EditScreenshotPhotoAsync(ScreenshotNode screenshotNode, string photoName, string photoDescription)
        {
            if (screenshotNode != null)
            {
                screenshotNode.Name = photoName;
                screenshotNode.Description = photoDescription;
                await DataCraft.ImmediateSaveExistingNodeAsync(screenshotNode);
            }
        }

        /// <summary>
        /// Deletes a screenshot photo from the server, or marks it for deletion while it is still referenced.
        /// </summary>
        public async Awaitable DeleteScreenshotPhotoAsync(string appId)
        {
            var screenshotNode = await TryGetScreenshotNodeAsync(appId);
            if (screenshotNode != null)
            {
                // A node with references is only flagged, which hides it from the grid; an
                // unreferenced node is removed from the server.
                if (screenshotNode.RefCount > 0)
                {
                    screenshotNode.MarkedForDeletion = 1;
                    await DataCraft.ImmediateSaveExistingNodeAsync(screenshotNode);
                }
                else
                {
                    await DataCraft.DeleteNodeAsync(screenshotNode);
                }

                // The cache entry is dropped in both branches, so a flagged node is downloaded
                // again if it is ever shown.
                cache.Delete(appId);
            }
        }
        
        #endregion
        
        #region Computer Program Flow

        public void OpenCamera()
        {
            MiriNor.Singleton<WindowManager>.Instance.Do_CloseAll();
            
            // request the screenshot camera to take a screenshot, and do the following on return: 
            MiriNor.Singleton<ScreenshotCamera>.Instance.Do_TakePortfolioScreenshot(screenshot =>
            {
                try
                {
                    TextureToUpload = screenshot;
                    // Stores the capture where LoadViewAsync's popup mode picks it up, then
                    // reopens the computer on the camera roll program.
                    Window_Computer.Do_OpenComputer(ComputerProgram.CameraRoll);
                }
                catch (Exception e)
                {
                    // Exceptions are logged here instead of escaping the screenshot callback.
                    Debug.LogException(e);
                }
            });
        }

        /// <summary>
        /// Writes go straight to the server, bypassing the queue and the isLoading guard, using the
        /// same flag-or-delete rule as DeleteScreenshotPhotoAsync.
        /// </summary>
        public async void DeleteAllScreenshotsAsync()
        {
            try
            {
                // Deletes are awaited in turn; if one throws, the loop stops and the list is not
                // cleared, so the remaining nodes stay on the server and in the grid.
                foreach (var node in screenshotNodes)
                {
                    if (node.RefCount > 0)
                    {
                        node.MarkedForDeletion = 1;
                        await DataCraft.ImmediateSaveExistingNodeAsync(node);
                    }
                    else
                    {
                        await DataCraft.DeleteNodeAsync(node);
                    }
                    cache.Delete(node.AppIdentifier);
                }

                // The grid is reset to just the open-camera button without fetching from the
                // server.
                screenshotNodes.Clear();
                view.ClearItems();
                view.AddOpenCameraButtonItem();
            }
            catch (Exception e)
            {
                Debug.LogError($"[CameraRollController] Error deleting all screenshots: {e}");
            }
        }

        public void ClosePopup()
        {
            // Hiding the popup calls neither of its callbacks, so a pending TextureToUpload stays
            // set and the next load shows the popup again.
            editPopupView.gameObject.SetActive(false);
        }
        
        #endregion

        #region Visual

        private void SetLoadingOverlay(bool active)
        {
            // Shown from just before the queue is applied until the grid is rebuilt or an error is
            // logged.
            loadingOverlayView.SetActive(active);
        }

        #endregion
    }
}
