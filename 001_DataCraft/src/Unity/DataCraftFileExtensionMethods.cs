using Telrevia.DataCraft.Api.Models.Exceptions;
using Telrevia.DataCraft.Api.Models.Responses;
using Telrevia.DataCraft.Lib;
using Telrevia.DataCraft.Lib.Interfaces;
using Telrevia.DataCraft.Lib.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking;
using UnityEngine;
using HeyRed.Mime;
using JetBrains.Annotations;

namespace Telrevia.DataCraft.Unity
{
    /// <summary>
    /// Wraps the file calls of MHDataCraftClient.Instance, in callback and Awaitable forms. The
    /// local DataCraftFile or list is changed only after the server call succeeds, so a failure
    /// leaves it as it was.
    /// </summary>
    public static class DataCraftFileExtensionMethods
    {
        /// <summary>
        /// Uploads a file to data craft. For uploading files in a collection field use <see cref="UploadNewFileInList"/>
        /// </summary>
        /// <param name="fileField">The empty file field</param>
        /// <param name="data">The binary data of the file as byte array</param>
        /// <param name="filename">The name of the original file</param>
        /// <param name="onFileUploaded">Called when file is uploaded succesfully</param>
        /// <param name="onFailureCallback">Called on error. Can be used to display message</param>
        /// <param name="progressCallback">Called regularly with the current upload progress (value 0.0 - 1.0)</param>
        public static void UploadFile(
            [NotNull] this DataCraftFile fileField,
            byte[] data,
            string filename,
            MHDataCraftClient.OkCallback onFileUploaded,
            MHDataCraftClient.ErrorCallback onFailureCallback,
            MHDataCraftClient.ProgressCallback progressCallback
        )
        {
            // Instance is null until a client has run Awake, and every method here depends on it.
            MHDataCraftClient.Instance.UploadFile(
                data,
                fileField.Key,
                filename,
                fileField.Node,
                uploadedField =>
                {
                    // ExtraProperties must already be non-null. It is filled locally rather than
                    // from the server response.
                    fileField.ExtraProperties.FileName = filename;
                    // The content type is derived from the file name's extension, the same way the
                    // upload request picks its MIME type.
                    fileField.ExtraProperties.ContentType = MimeTypesMap.GetMimeType(filename);

                    fileField.Value = uploadedField.Value;
                    fileField.HasFile = true;
                    onFileUploaded();
                },
                onFailureCallback,
                progressCallback
            );
        }

        /// <summary>
        /// Downloads the binary data of the file.
        /// Also saves the file to the specified file path immediately.
        /// </summary>
        /// <param name="fileField">The file field from which to download the file</param>
        /// <param name="filePath">The path where the file should be saved</param>
        /// <param name="onFileDownloadedToPath">Called when the file is downloaded and saved successfully. </param>
        /// <param name="onFailureCallback">Called on error. Can be used to display message</param>
        /// <param name="progressCallback">Called regularly with the current download progress (value 0.0 - 1.0)</param>
        public static void DownloadFileToPath(
            [NotNull] this DataCraftFile fileField,
            string filePath,
            MHDataCraftClient.DownloadToPathCallback onFileDownloadedToPath,
            MHDataCraftClient.ErrorCallback onFailureCallback,
            MHDataCraftClient.ProgressCallback progressCallback)
        {
            var property =
                fileField.Node.GetType().GetProperty(fileField.Key, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            // Passing Value adds it to the download query so one stored file is requested. An
            // empty Value leaves it out.
            MHDataCraftClient.Instance.DownloadFile(
                filePath, fileField.Key, fileField.Node, onFileDownloadedToPath,
                onFailureCallback, progressCallback, fileField.Value);
        }

        /// <summary>
        /// Downloads the file and parses it into a byte array (useful for saving files)
        /// </summary>
        public static void DownloadByteArray([NotNull] this DataCraftFile fileField, MHDataCraftClient.DownloadByteArrayCallback onDownloadSuccess, MHDataCraftClient.ErrorCallback onFailureCallback, MHDataCraftClient.ProgressCallback progressCallback)
        {
            // Without a file path the data stays in memory and is handed to onDownloadSuccess.
            MHDataCraftClient.Instance.DownloadFile(fileField.Key, fileField.Node, onDownloadSuccess, onFailureCallback, progressCallback, fileField.Value);
        }

        /// <summary>
        /// Downloads the file and parses it into a Unity texture (useful for images)
        /// </summary>
        public static void DownloadTexture2D([NotNull] this DataCraftFile fileField, DownloadTexture2DCallback onTextureDownloaded, MHDataCraftClient.ErrorCallback onFailureCallback, MHDataCraftClient.ProgressCallback progressCallback)
        {
            MHDataCraftClient.Instance.DownloadFile(fileField.Key, fileField.Node, bytes =>
                {
                    // The 0x0 size is only a starting point, because LoadImage resizes the texture
                    // to the decoded image.
                    var tex = new Texture2D(0, 0);
                    tex.LoadImage(bytes);
                    onTextureDownloaded.Invoke(tex);
                },
                onFailureCallback, progressCallback, fileField.Value);
        }
        
        /// <summary>
        /// Deletes the file from the node.
        /// </summary>
        /// <param name="file">The file field to delete.</param>
        /// <param name="callback">Called when the file is successfully deleted.</param>
        /// <param name="onFailureCallback">Called when the delete operation fails due to a network error or other issue on the server.</param>
        public static void DeleteFile(this DataCraftFile file, MHDataCraftClient.OkCallback callback, MHDataCraftClient.ErrorCallback onFailureCallback)
        {
            // The server delete comes first. The local field is changed only in its success
            // callback.
            MHDataCraftClient.Instance.DeleteFile(DCLib.Instance.GetNameFromNodeType(file.Node.GetType()), file.Node.AppIdentifier, file.Key, file.Value, () =>
            {
                var node = file.Node;
                // Here the lookup is case-sensitive, so file.Key must match a public property name
                // exactly, or the callback throws.
                var property = node.GetType().GetProperty(file.Key);
                // Any property type that implements ICollection<> counts as a list field. The cast
                // below assumes ICollection<DataCraftFile>.
                var isCollection = property.PropertyType.GetInterfaces()
                    .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
                // A list field loses the entry (found by Remove's equality). A single field stays
                // in place and is reset to empty.
                if (isCollection)
                {
                    ((ICollection<DataCraftFile>)property.GetValue(node)).Remove(file);
                    callback();
                } else
                {
                    file.HasFile = false;
                    file.Value = string.Empty;
                    file.ExtraProperties.FileName = string.Empty;
                    file.ExtraProperties.ContentType = string.Empty;
                    callback();
                }
            }, onFailureCallback);
        }

        /// <summary>
        /// Uploads a file on a field of a node.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public static void UploadNewFileInList(
            this NodeModel node,
            string propertyName,
            byte[] data,
            string fileName,
            MHDataCraftClient.OkCallback onFileUploaded,
            MHDataCraftClient.ErrorCallback onFailureCallback,
            MHDataCraftClient.ProgressCallback progressCallback
        )
        {
            // The property is looked up by exact name. A name that doesn't exist makes the next
            // line throw before any upload starts.
            var property = node.GetType().GetProperty(propertyName);

            var isCollection = property.PropertyType.GetInterfaces()
                .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
            // This is checked before sending, so a property that isn't a collection fails without
            // uploading data.
            if (!isCollection)
                throw new ArgumentException(
                    $"Kan bestand niet uploaden: Property {propertyName} op node type {node.GetType().Name} is geen ICollection. (misschien gebruik je array i.p.v. List?) ");

            // The list is read when the upload finishes, so entries added in the meantime are
            // kept. A null list throws inside the callback.
            MHDataCraftClient.Instance.UploadFile(data, propertyName, fileName, node, newFieldValue =>
            {
                var list = (ICollection<DataCraftFile>)property.GetValue(node);
                var field = DataCraftFile.CreateEmpty(node, propertyName);
                field.ExtraProperties = new DataCraftFileProperties()
                {
                    FileName = fileName,
                    ContentType = MimeTypesMap.GetMimeType(fileName)
                };
                field.Value = newFieldValue.Value;
                field.HasFile = true;
                // The relation comes from the server's result, not from the node.
                field.Relation = newFieldValue.Relation;
                list.Add(field);
                onFileUploaded.Invoke();
            }, onFailureCallback, progressCallback);
        }

        /// <summary>
        /// Asynchronously upload a file on a field of a node..
        /// </summary>
        public static async Awaitable<DataCraftFile> UploadNewFileInListAsync(
            [NotNull] this NodeModel node,
            string propertyName,
            byte[] data,
            string filename,
            [CanBeNull] MHDataCraftClient.ProgressCallback progressCallback = null
        )
        {
            var property = node.GetType().GetProperty(propertyName);

            var isCollection = property.PropertyType.GetInterfaces()
                .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
            if (!isCollection)
                throw new ArgumentException(
                    $"Kan bestand niet uploaden: Property {propertyName} op node type {node.GetType().Name} is geen ICollection. (misschien gebruik je array i.p.v. List?) ");

            // Bridges the callback API to Awaitable. Each upload ends in exactly one SetResult or
            // SetException.
            var completionSource = new AwaitableCompletionSource<DataCraftFile>();
            MHDataCraftClient.Instance.UploadFile(
                data,
                propertyName,
                filename,
                node,
                field =>
                {
                    var list = (ICollection<DataCraftFile>)property.GetValue(node);

                    var filefield = DataCraftFile.CreateEmpty(node, propertyName);
                    filefield.HasFile = true;
                    filefield.Relation = field.Relation;
                    filefield.Value = field.Value;
                    filefield.ExtraProperties = new DataCraftFileProperties()
                    {
                        FileName = filename,
                        ContentType = MimeTypesMap.GetMimeType(filename)
                    };
                    list.Add(filefield);

                    // The list is updated before the result is set, so code resuming after the
                    // await already sees the new entry.
                    completionSource.SetResult(filefield);
                },
                errorReaosn => { completionSource.SetException(new DataCraftException(errorReaosn)); },
                progress => { progressCallback?.Invoke(progress); }
            );

            // On failure this throws DataCraftException carrying the ErrorReason.
            return await completionSource.Awaitable;
        }


        /// <summary>
        /// Asynchronously uploads the file to Data Craft.
        /// </summary>
        public static async Awaitable<DataCraftFile> UploadFileAsync(
            [NotNull] this DataCraftFile file,
            byte[] data,
            string filename,
            [NotNull] INode node,
            [CanBeNull] MHDataCraftClient.ProgressCallback progressCallback = null
        )
        {
            // The upload goes to the node parameter, not to file.Node.
            var completionSource = new AwaitableCompletionSource<DataCraftFile>();
            MHDataCraftClient.Instance.UploadFile(
                data,
                file.Key,
                filename,
                node,
                field =>
                {
                    file.Value = field.Value;
                    file.HasFile = true;
                    file.Value = field.Value;
                    // Unlike UploadFile, ExtraProperties are replaced by the ones parsed from the
                    // server response.
                    file.ExtraProperties = field.ExtraProperties;

                    completionSource.SetResult(file);
                },
                errorReaosn => { completionSource.SetException(new DataCraftException(errorReaosn)); },
                progress => { progressCallback?.Invoke(progress); }
            );

            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Asynchronously downloads the file and saves it to the given path. returns the path after success.
        /// </summary>
        public static async Awaitable<string> DownloadFileToPathAsync(
            [NotNull] this DataCraftFile file,
            string filePath,
            [CanBeNull] MHDataCraftClient.ProgressCallback progressCallback = null
        )
        {
            // The result is the filePath given here, as reported back by DownloadFile.
            var completionSource = new AwaitableCompletionSource<string>();
            MHDataCraftClient.Instance.DownloadFile(
                filePath,
                file.Key,
                file.Node,
                path => { completionSource.SetResult(path); },
                errorReaosn => { completionSource.SetException(new DataCraftException(errorReaosn)); },
                progress => { progressCallback?.Invoke(progress); },
                file.Value
            );

            return await completionSource.Awaitable;
        }


        /// <summary>
        /// Asynchronously downloads the data of the file as a byte array.
        /// </summary>
        public static async Awaitable<byte[]> DownloadByteArrayAsync(
            [NotNull] this DataCraftFile file,
            [CanBeNull] MHDataCraftClient.ProgressCallback progressCallback = null
        )
        {
            // Failures surface as DataCraftException when the Awaitable is awaited.
            var completionSource = new AwaitableCompletionSource<byte[]>();
            MHDataCraftClient.Instance.DownloadFile(
                file.Key,
                file.Node,
                data => { completionSource.SetResult(data); },
                errorReaosn => { completionSource.SetException(new DataCraftException(errorReaosn)); },
                progress => { progressCallback?.Invoke(progress); },
                file.Value
            );

            return await completionSource.Awaitable;
        }

        /// <summary>
        /// Asynchronously downloads the file as a texture2D.
        /// </summary>
        public static async Awaitable<Texture2D> DownloadTexture2DAsync(
            [NotNull] this DataCraftFile file,
            [CanBeNull] MHDataCraftClient.ProgressCallback progressCallback = null
        )
        {
            // A failed download throws here, so no texture is created.
            var bytes = await file.DownloadByteArrayAsync(progressCallback);
            var tex = new Texture2D(0, 0);
            tex.LoadImage(bytes);

            return tex;
        }


        /// <summary>
        /// Asynchronously deletes the file from Data Craft.
        /// </summary>
        public static async Awaitable DeleteFileAsync(this DataCraftFile file)
        {
            // Same order as DeleteFile: server first, then the local change, then completion.
            var completionSource = new AwaitableCompletionSource();
            MHDataCraftClient.Instance.DeleteFile(
                DCLib.Instance.GetNameFromNodeType(file.Node.GetType()),
                file.Node.AppIdentifier, file.Key, file.Value,
                () =>
                {
                    var node = file.Node;
                    var property = node.GetType().GetProperty(file.Key);
                    var isCollection = property.PropertyType.GetInterfaces()
                        .Any(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
                    // Same rule as DeleteFile: list fields lose the entry, single fields are reset
                    // to empty.
                    if (isCollection)
                    {
                        ((ICollection<DataCraftFile>)property.GetValue(node)).Remove(file);
                    } else
                    {
                        file.HasFile = false;
                        file.Value = string.Empty;
                        file.ExtraProperties.FileName = string.Empty;
                        file.ExtraProperties.ContentType = string.Empty;
                    }

                    // Completed after the local change, so awaiting code sees the updated node.
                    completionSource.SetResult();
                }, failureReason => { completionSource.SetException(new DataCraftException(failureReason)); }
            );
            await completionSource.Awaitable;
        }
    }
}
