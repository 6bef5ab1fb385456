/*
 * Exercises DataCraftFile fields against the backend's file storage. It covers uploading,
 * downloading as bytes, to a path and as a texture, deleting, list fields holding several files,
 * and the server's refusals. SavedNote logs in, saves a new note immediately so the store holds
 * it, then creates an empty Attachment bound to that note and field name. Every upload also passes
 * the note.
 */
using System.IO;
using System.Linq;
using System.Text;
using Backend;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using Tests.Support;
using UnityEngine;
using Xunit;
using DC = Telrevia.DataCraft.Unity.DataCraft;

namespace Tests.DataCraft
{
	public class FileTests : DataCraftTestBase, IClassFixture<BackendFixture>
	{
		public FileTests(BackendFixture backend) : base(backend) { }

		private NoteNode SavedNote()
		{
			Login();
			var note = DC.CreateUserNode<NoteNode>();
			// The note is saved before its file is created, so the store knows it when the file is
			// uploaded.
			Await(DC.ImmediateSaveNewNodeAsync(note));
			note.Attachment = DataCraftFile.CreateEmpty(note, nameof(NoteNode.Attachment));
			return note;
		}

		[Fact]
		public void FileField_Uploads_DownloadsAsBytesAndToAPath_AndIsDeleted()
		{
			var note = SavedNote();
			var data = Encoding.UTF8.GetBytes("{\"day\":3}");
			Await(note.Attachment.UploadFileAsync(data, "stable_success_savefile.json", note));
			Assert.True(note.Attachment.HasFile);
			// The file name is kept, and the content type comes out as application/json for the
			// .json name.
			Assert.Equal(("stable_success_savefile.json", "application/json"), (note.Attachment.ExtraProperties.FileName, note.Attachment.ExtraProperties.ContentType));

			Assert.Equal(data, Await(note.Attachment.DownloadByteArrayAsync()));
			var path = Path.Combine(Application.persistentDataPath, "copy.json");
			// The call returns the path it wrote to.
			Assert.Equal(path, Await(note.Attachment.DownloadFileToPathAsync(path)));
			Assert.Equal(data, File.ReadAllBytes(path));

			Await(note.Attachment.DeleteFileAsync());
			// After deletion the field has no file and an empty Value, and a further download
			// fails with NotFound.
			Assert.Equal((false, ""), (note.Attachment.HasFile, note.Attachment.Value));
			Assert.Equal("NotFound", Fails(note.Attachment.DownloadByteArrayAsync()).Message);
		}

		[Fact]
		public void ImageField_DownloadsAsATexture()
		{
			var note = SavedNote();
			// A 3 by 2 PNG from a new texture; the downloaded texture must keep those dimensions.
			Await(note.Attachment.UploadFileAsync(new Texture2D(3, 2).EncodeToPNG(), "shot.png", note));
			var texture = Await(note.Attachment.DownloadTexture2DAsync());
			Assert.Equal((3, 2), (texture.width, texture.height));
		}

		[Fact]
		public void ListField_KeepsEveryUploadedFile_AndLosesADeletedOne()
		{
			Login();
			var item = DC.CreateUserNode<PortfolioItemNode>();
			Await(DC.ImmediateSaveNewNodeAsync(item));
			var png = new Texture2D(2, 2).EncodeToPNG();
			// The list field is named by string, and each upload is appended to it.
			Await(item.UploadNewFileInListAsync(nameof(PortfolioItemNode.BewijsBestanden), png, "bewijs1.png"));
			Await(item.UploadNewFileInListAsync(nameof(PortfolioItemNode.BewijsBestanden), png, "bewijs2.png"));

			var stored = Await(DC.GetNodeAsync<PortfolioItemNode>(item.AppIdentifier));
			// The stored node keeps both files, in upload order.
			Assert.Equal(new[] { "bewijs1.png", "bewijs2.png" }, stored.BewijsBestanden.Select(f => f.ExtraProperties.FileName));
			// Deleting the first file removes it both from the local list and from the stored
			// node.
			Await(item.BewijsBestanden[0].DeleteFileAsync());
			Assert.Equal("bewijs2.png", Assert.Single(item.BewijsBestanden).ExtraProperties.FileName);
			Assert.Single(Await(DC.GetNodeAsync<PortfolioItemNode>(item.AppIdentifier)).BewijsBestanden);
		}

		[Fact]
		public void Upload_RefusesAWrongFileTypeAndATooBigFile()
		{
			var note = SavedNote();
			// A .exe name is refused as InvalidFileType.
			Assert.Equal("InvalidFileType", Fails(note.Attachment.UploadFileAsync(new byte[8], "tool.exe", note)).Message);
			// One byte over MaxUploadBytes gives FileTooBig. Neither refusal leaves a file on the
			// field.
			Assert.Equal("FileTooBig", Fails(note.Attachment.UploadFileAsync(new byte[DataCraftServer.MaxUploadBytes + 1], "big.png", note)).Message);
			Assert.False(note.Attachment.HasFile);
		}
	}
}
