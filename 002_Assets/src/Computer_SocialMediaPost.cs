/*
 * Displays one social media post: name, company, a relative date, likes, text and an optional
 * image. Setting a post resets the view to its no-image state. If the post has a stored file, the
 * file is downloaded into a texture this component owns. Do_SetImage can also show an outside
 * texture, as the preview does.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Unity;

namespace SELTAVEL
{
	public class Computer_SocialMediaPost : MonoBehaviour
	{
		#region INSPECTOR FIELDS
		[SerializeField] private TextMeshProUGUI nameText, handleText, dateText, likesText, postText;
		[SerializeField] private RawImage postImage;
		[SerializeField] private GameObject postImageObject, noImageObject;
		#endregion INSPECTOR FIELDS
		#region FIELDS
		private SocialMediaPostNode post;
		private Texture2D imageTexture;
		/// <summary>
		/// Holds only textures created here, so Destroy never touches a texture passed in through
		/// Do_SetImage.
		/// </summary>
		private Texture2D ownTexture;
		#endregion FIELDS
		#region METHODS
		public bool Get_IsSameIdentifier(INode node)
		{
			return node.Id == post.Id;
		}
		public bool Get_Image(out Texture2D image)
		{
			image = imageTexture;
			return image != null;
		}
		public async void Do_SetPost(SocialMediaPostNode post)
		{
			// A null post is replaced by an empty node so the fields below can still be read; this
			// is how the preview gets cleared.
			if (post == null) post = new SocialMediaPostNode();
			this.post = post;
			nameText.text = post.Name;
			handleText.text = post.CompanyName;
			dateText.text = get_DateText(post.Date);
			likesText.text = post.Likes.ToString();
			postText.text = post.Text;
			noImageObject.SetActive(true);
			postImageObject.SetActive(false);
			postImage.texture = null;
			imageTexture = null;
			if (post.Image == null || !post.Image.HasFile) return;
			var data = await post.Image.DownloadByteArrayAsync();
			if (data.Get_IsEmptyCollection()) return;
			// The previous downloaded texture is destroyed before a new one replaces it.
			if (ownTexture != null) Destroy(ownTexture);
			// Created at 2x2; LoadImage resizes it to the decoded image.
			ownTexture = imageTexture = new Texture2D(2, 2);
			ImageConversion.LoadImage(imageTexture, data);
			Do_SetImage(imageTexture);
		}
		public void Do_SetImage(Texture2D image)
		{
			imageTexture = image;
			postImage.texture = image;
			postImageObject.SetActive(true);
			noImageObject.SetActive(false);
		}
		#endregion METHODS
		#region PRIVATE METHODS
		private string get_DateText(DateTime date)
		{
			var now = DateTime.Now;
			var yesterday = DateTime.Now.AddDays(-1);
			// Compares calendar dates only: any time today gives "vandaag", any time yesterday
			// gives "gisteren", and older dates use the current culture's short date format.
			if (date.Year == now.Year && date.Month == now.Month && date.Day == now.Day) return "vandaag";
			else if (date.Year == yesterday.Year && date.Month == yesterday.Month && date.Day == yesterday.Day) return "gisteren";
			return date.ToShortDateString();
		}
		#endregion PRIVATE METHODS
	}
}
