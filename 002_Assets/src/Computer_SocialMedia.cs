/*
 * Runs an in-game social media screen backed by a remote node store. It shows the player's
 * profile, a feed of the newest posts of the session's main group, and a form for one post per
 * in-game day. While the screen is visible, a coroutine asks every 15 seconds for the newest post
 * and reloads the whole feed only when its id differs from the first post shown. A post needs a
 * screenshot, which is taken with all windows closed, cached under a fixed key, and picked up when
 * the computer reopens on this screen. Sending adds popularity, shows the post locally, then saves
 * and uploads it.
 */
using MiriNor;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Telrevia.DataCraft.NodeModels;
using System.Net.NetworkInformation;
using Telrevia.DataCraft.Lib.Builders;
using Telrevia.DataCraft.Unity;

namespace SELTAVEL
{
	public class Computer_SocialMedia : Computer_Screen
	{
		/// <summary>
		/// Feed fetches request at most this many posts, newest first.
		/// </summary>
		private const int feedLengthLimit = 20;
		private const float checkTimeWait = 15f;
		private const string imageCacheKey = "socialmedia_pic";
		#region INSPECTOR FIELDS
		[Header("Socialmedia"), SerializeField] private MH_Button createPostButton;
		[SerializeField] private TextMeshProUGUI nameText, handleText, followersText;
		[Header("Create post"), SerializeField] private GameObject createPostObject;
		[SerializeField] private MH_Button sendPostButton, takeScreenshotButton, cancelPostButton;
		[SerializeField] private Computer_SocialMediaPost postPreview;
		[Header("Feed"), SerializeField] private GameObject feedLoader;
		[SerializeField] private SimpleLayout postsLayout;
		[SerializeField] private ScrollRect postsScrollRect;
		[SerializeField] private Computer_SocialMediaPost postPrefab;
		#endregion INSPECTOR FIELDS
		#region
		private List<Computer_SocialMediaPost> posts = new List<Computer_SocialMediaPost>();
		/// <summary>
		/// These two fields are static, so the one-post-per-day rule and an unfinished post survive
		/// the screen being closed and reopened, as happens while a screenshot is taken.
		/// </summary>
		private static int postedOnDay = -1;
		private static bool isMakingPost = false;
		private float checkTimer = 0f;
		#endregion FIELDS
		#region UNITY METHODS
		protected override void Awake()
		{
			base.Awake();
			createPostButton.onInteracted.AddListener(on_CreatePostButton);
			sendPostButton.onInteracted.AddListener(on_SendPostButton);
			takeScreenshotButton.onInteracted.AddListener(on_TakeScreenshotButton);
			cancelPostButton.onInteracted.AddListener(on_CancelPostButton);
		}
		#endregion UNITY METHODS
		#region SCREEN METHODS
		protected override void on_BeforeShow()
		{
			base.on_BeforeShow();
			createPostObject.SetActive(false);
			do_SetProfileInfo();
			do_SetCanPost();
			do_FetchFeed();
			// Reopens the post form if a post was in progress; this is how a freshly taken
			// screenshot reaches the preview.
			if (isMakingPost) on_CreatePostButton();
			StartCoroutine(routine_CheckUpdates());
		}
		#endregion SCREEN METHODS
		#region METHODS
		private bool get_ShouldAbort()
		{
			// Async methods resume after their awaits; this check keeps them from touching the UI
			// once the screen is deactivated or destroyed.
			return gameObject == null || !gameObject.activeSelf;
		}
		private bool get_ShouldUpdate(SocialMediaPostNode emptyMostRecentPost)
		{
			// Returns true when no post is shown yet but one exists remotely, or when the newest
			// remote post's id differs from the first shown post.
			if (emptyMostRecentPost == null) return false;
			if (posts.Count == 0) return true;
			return !posts.First().Get_IsSameIdentifier(emptyMostRecentPost);
		}
		private SocialMediaPostNode get_NewPostNode()
		{
			// Likes are popularity points scaled by the satisfaction percentage value and rounded;
			// e.g. 120 points with a value of 0.75 give 90.
			int followers = CustomerManager.Instance.Get_Popularity().PointsValue;
			followers = Mathf.RoundToInt((float)followers * CustomerManager.Instance.Get_CustomerSatisfaction().PercentageValue);
			// The node is only built locally here; it is saved remotely only when a post is sent.
			SocialMediaPostNode node = DataCraft.CreateUserNode<SocialMediaPostNode>(null, null);
			node.Group = Telrevia.DataCraft.Lib.Models.NodeReference<GroupNode>.Create(SessionManager.mainGroup, null);
			node.Name = SessionManager.user.DisplayName;
			node.CompanyName = GameManagerBase.Instance.Get_CompanyName();
			node.Date = DateTime.Now;
			node.Text = string.Empty;
			node.Image = Telrevia.DataCraft.Lib.Models.DataCraftFile.CreateEmpty(node, "Image");
			node.Likes = followers;
			return node;
		}
		#endregion METHODS
		#region PRIVATE METHODS
		private void do_SetProfileInfo()
		{
			nameText.text = SessionManager.user != null ? SessionManager.user.DisplayName : string.Empty;
			handleText.text = GameManagerBase.Instance.Get_CompanyName();
			followersText.text = CustomerManager.Instance.Get_Popularity().PointsValue.ToString();
		}
		private void do_SetCanPost()
		{
			// Posting needs the social media unlock and no post already sent on the current
			// in-game day.
			bool canPost = TimeManager.Instance.CurrentDay != postedOnDay && UnlockManager.Instance.Get_HasUnlock(UnlockType.SocialMedia);
			createPostButton.gameObject.SetActive(canPost);
		}
		private async void do_CheckUpdates()
		{
			if (SessionManager.mainGroup == null) return;
			var emptyNodes = await DataCraft.GetNodesAsync<SocialMediaPostNode>(b =>
			{
				// Requests a single newest post of the main group, used only for its id in
				// get_ShouldUpdate.
				b.SetLimit(1).SortDescending().SetFieldsToReturn().RequireRelation(nameof(SocialMediaPostNode.Group), SessionManager.mainGroup.AppIdentifier);
			});
			if (get_ShouldAbort()) return;
			if (!get_ShouldUpdate(emptyNodes.FirstOrDefault())) return;

			do_FetchFeed();
		}
		private async void do_FetchFeed()
		{
			if (SessionManager.mainGroup == null) return;
			feedLoader.SetActive(true);
			Debug.Log("Fetching feed of group " + SessionManager.mainGroup.Name);
			DataCraft.EnableDebugLogging();
			var paginated = await DataCraft.PaginateNodesAsync<SocialMediaPostNode>(b =>
			{
				b.SetLimit(feedLengthLimit).SetPage(1).SortDescending().RequireRelation(nameof(SocialMediaPostNode.Group), SessionManager.mainGroup.AppIdentifier);
			});
			DataCraft.DisableDebugLogging();
			Debug.Log("Feed length: " + paginated.Nodes.Count());
			if (get_ShouldAbort()) return;
			feedLoader.SetActive(false);
			// Resets the poll timer, so the next check comes a full interval after this fetch.
			checkTimer = checkTimeWait;
			do_BuildFeed(paginated.Nodes);
		}
		private void do_BuildFeed(IEnumerable<SocialMediaPostNode> nodes)
		{
			// The posts list is passed by ref so MatchCount can adjust it to the node count before
			// each entry is filled by index.
			Recycler.MatchCount(nodes.Count(), ref posts, postPrefab, postsLayout.RectTransform);
			for (int i = 0; i < nodes.Count(); i++)
			{
				posts[i].Do_SetPost(nodes.ElementAt(i));
			}
			postsLayout.BuildLayout();
		}
		private void on_CreatePostButton()
		{
			isMakingPost = true;
			createPostObject.SetActive(true);
			postPreview.Do_SetPost(get_NewPostNode());
			// If a screenshot is cached under the key it becomes the preview image; otherwise the
			// preview keeps its no-image state.
			if (!ImageCache.Get_CachedImage(imageCacheKey, out Texture2D texture)) return;
			postPreview.Do_SetImage(texture);
		}
		private void on_CancelPostButton()
		{
			isMakingPost = false;
			postPreview.Do_SetPost(null);
			createPostObject.SetActive(false);
		}
		private async void on_SendPostButton()
		{
			// Sending needs an image on the preview; without one a popup is shown and nothing else
			// changes.
			if (!postPreview.Get_Image(out Texture2D texture))
			{
				Window_Popup.Show(LocString.SKIP("Je hebt nog geen foto gemaakt om op te sturen."));
				return;
			}

			// Closing the form clears isMakingPost and the preview, which is why the texture is
			// read before this call.
			on_CancelPostButton();
			createPostButton.Do_SetInputEnabled(false);
			postedOnDay = TimeManager.Instance.CurrentDay;
			CustomerManager.Instance.Do_AddNewSocialMediaPost();
			// Seeding with the current day gives the same gain for repeated sends on that day;
			// Next(6, 10) yields 6 to 9.
			int followersAdd = new System.Random(TimeManager.Instance.CurrentDay).Next(6, 10);
			CustomerManager.Instance.Do_ModifyPopularity(followersAdd);
			do_SetProfileInfo();
			// The node is built after the popularity change, so its likes use the updated points.
			var postNode = get_NewPostNode();

			Computer_SocialMediaPost post = Instantiate(postPrefab, postsLayout.RectTransform);
			post.Do_SetPost(postNode);
			post.Do_SetImage(texture);
			// The new post goes first in both the list and the hierarchy, so it shows at the top
			// before the save finishes.
			posts.Insert(0, post);
			post.transform.SetAsFirstSibling();
			postsLayout.BuildLayout();
			checkTimer = checkTimeWait;
			// The node is saved before its image is uploaded; the image is the preview texture
			// encoded as PNG.
			await DataCraft.ImmediateSaveNewNodeAsync(postNode);
			await postNode.Image.UploadFileAsync(texture.EncodeToPNG(), "SocialMediaImage.png", postNode);
		}

		private void on_TakeScreenshotButton()
		{
			void on_ScreenshotTaken(Texture2D screenshot)
			{
				// A null screenshot leaves the cache untouched, but the computer is reopened on
				// this program either way.
				if (screenshot != null)
				{
					ImageCache.Do_CacheImage(imageCacheKey, screenshot);
				}
				Window_Computer.Do_OpenComputer(ComputerProgram.SocialMedia);
			}
			// All windows are closed first, so the computer window is not open during the capture.
			WindowManager.Instance.Do_CloseAll();
			ScreenshotCamera.Instance.Do_TakeSocialMediaScreenshot(on_ScreenshotTaken);
		}
		private IEnumerator routine_CheckUpdates()
		{
			checkTimer = checkTimeWait;
			while (true)
			{
				yield return null;
				// Time.deltaTime is scaled time, so with a time scale of zero the countdown stops.
				// The loop has no exit and ends only when the object is deactivated or destroyed.
				checkTimer -= Time.deltaTime;
				if (checkTimer > 0f) continue;

				do_CheckUpdates();
				checkTimer = checkTimeWait;
			}
		}
		#endregion PRIVATE METHODS
	}
}
