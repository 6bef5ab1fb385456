/*
 * Rebuilds a lesson's attachment list. It clears the old entries, then adds a "Les:" title, a link
 * pill for the first student link, and a title plus one pill for each file of type "Leerling".
 * Pressing a file pill downloads that file into the app's persistent data folder.
 */
using System.IO;
using System.Linq;
using Telrevia.DataCraft.Api.Models;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Models;
using Telrevia.DataCraft.Unity;
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL.PortfolioApp {
	public class BijlagenView : View {
		//--------------------------------------------------------------------------------

		[SerializeField] SimpleVerticalLayoutGroup layout;
		[SerializeField] TextMeshProUGUI titlePrefab;
		[SerializeField] TextPill prefab;
		[SerializeField] StatusColorLibrary statusColorLibrary;

		[SerializeField] Sprite fileIconImage;
		[SerializeField] Sprite fileIconDefault;
		[SerializeField] Sprite fileIconPDF;
		[SerializeField] Sprite fileIconURL;

		//--------------------------------------------------------------------------------

		public async Awaitable ResetContent(LesNode lesson) {
			foreach (var content in contents) {
				(content as Component).gameObject.SetActive(false);
				Destroy((content as Component).gameObject);
			}

			contents.Clear();

			var datacraftFiles = lesson.FilesForStudent;
			// A lesson without a file list ends with an empty view, since the old entries are
			// already gone.
			if (datacraftFiles == null) {
				Debug.LogError("Lesson has no attachments");
				return;
			}

			var titleInstance = Instantiate(titlePrefab, layout.transform);
			titleInstance.text = "Les:";
			contents.Add(titleInstance);

			// Only the first link is shown, and only if it is non-empty; a null list skips the
			// pill.
			if(!string.IsNullOrEmpty(lesson.LinksForStudent?.FirstOrDefault())) {
				var lessonLink = lesson.LinksForStudent.First();
				var pill = Instantiate(prefab, layout.RectTransform);
				pill.Do_Setup($"{lessonLink}", fileIconURL, statusColorLibrary.TagsBlue.BackgroundColor, statusColorLibrary.TagsBlue.TextColor, () => Application.OpenURL(lessonLink));
				contents.Add(pill);
			}

			// Keeps files whose type content is exactly "Leerling"; files without a type are left
			// out.
			var studentFiles = datacraftFiles
				.Where(file => (file.ExtraProperties as DataCraftFileProperties).Type?.Content == "Leerling")
				.ToList();
			await Awaitable.NextFrameAsync();

			{
			var studentTitleInstance = Instantiate(titlePrefab, layout.transform);
			studentTitleInstance.text = "Bestanden van Leerling:";
			contents.Add(studentTitleInstance);
			}

			foreach (var studentFile in studentFiles) {
				var pill = Instantiate(prefab, layout.RectTransform);
				var fullFileName = studentFile.ExtraProperties.FileName;
				var extension = Path.GetExtension(fullFileName);
				var nameWithoutExtension = Path.GetFileNameWithoutExtension(fullFileName);

				// The check is case-insensitive, so ".pdf" and ".PDF" both get the PDF icon; every
				// other extension gets the default icon.
				Sprite extensionIcon() {
					switch (extension.ToUpper()) {
						case ".PDF": return fileIconPDF;
						default: return fileIconDefault;
					}
				}

				void downloadFile() {
					// Resolves the target path and rejects any name that leaves the persistent
					// data folder. For example, "../x.pdf" resolves to the parent folder, fails
					// the prefix check and is not downloaded.
					var basePath = Path.GetFullPath(Application.persistentDataPath);
					var tempFilePath = Path.GetFullPath(Path.Combine(basePath, studentFile.ExtraProperties.FileName));
					var baseDirectory = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
					if (!tempFilePath.StartsWith(baseDirectory, System.StringComparison.Ordinal)) {
						Debug.LogError($"Failed to download file: invalid file name {studentFile.ExtraProperties.FileName}");
						return;
					}
					studentFile.DownloadFileToPath(
						tempFilePath,
						(file) => {
							Debug.Log("File downloaded to: " + tempFilePath);
						},
						(error) => {
							Debug.LogError($"Failed to download file: {error}");
						},
						(progress) => {
						}
					);
				}

				pill.Do_Setup($"{nameWithoutExtension}{extension}", extensionIcon(), statusColorLibrary.TagsBlue.BackgroundColor, statusColorLibrary.TagsBlue.TextColor, () => downloadFile());
				contents.Add(pill);
			}

			// The layout is built once, after all titles and pills have been added.
			layout.BuildLayout();
		}
	}
}
