// Stand-in for Unity: DownloadHandler (Buffer, File, Texture), UnityWebRequestTexture and UploadHandler (Raw).
// Download handlers receive the body on the request's worker thread and finish on the main thread.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Buffer and texture handlers gather the body in a MemoryStream under a lock, and the texture
	/// handler decodes it in CompleteContent. The file handler opens its file on the first chunk,
	/// or at completion if no chunk came. It closes the file on completion, abort or Dispose.
	/// </summary>
	public abstract class DownloadHandler : IDisposable
	{
		private volatile bool done;

		public bool isDone => done;
		public string error { get; private set; }
		public virtual byte[] data => null;
		/// <summary>
		/// Text is always decoded as UTF-8 here. Unity takes the charset from the Content-Type
		/// header when one is given.
		/// </summary>
		public virtual string text
		{
			get
			{
				byte[] bytes = data;
				return bytes == null ? null : Encoding.UTF8.GetString(bytes);
			}
		}

		/// <summary>Set by a handler that could not take the data.</summary>
		internal string errorText;

		internal virtual void ReceiveContentLength(long contentLength) { }
		/// <summary>Worker thread: one chunk of the body; false stops the download.</summary>
		internal abstract bool ReceiveBytes(byte[] buffer, int length);
		/// <summary>Main thread: the request ended; returns an error text when the data cannot be processed.</summary>
		internal virtual string CompleteContent(bool success) { done = true; return null; }
		internal virtual void OnAbort() { }

		protected void set_Error(string message) { error = message; }
		public virtual void Dispose() { }
	}

	public sealed class DownloadHandlerBuffer : DownloadHandler
	{
		private readonly MemoryStream buffer = new MemoryStream();

		public DownloadHandlerBuffer() { }

		public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }

		internal override void ReceiveContentLength(long contentLength) { lock (buffer) if (contentLength > 0 && contentLength < int.MaxValue) buffer.Capacity = (int)contentLength; }
		internal override bool ReceiveBytes(byte[] bytes, int length)
		{
			lock (buffer) buffer.Write(bytes, 0, length);
			return true;
		}
	}

	/// <summary>Writes the body straight into a file; data and text are not available.</summary>
	public sealed class DownloadHandlerFile : DownloadHandler
	{
		/// <summary>
		/// Reading data or text here gives null through the base class, whereas Unity's
		/// DownloadHandlerFile throws NotSupportedException.
		/// </summary>
		private readonly string path;
		private readonly bool append;
		private FileStream stream;
		private bool closed;

		public DownloadHandlerFile(string path) : this(path, false) { }
		public DownloadHandlerFile(string path, bool append)
		{
			this.path = path;
			this.append = append;
		}

		public bool removeFileOnAbort { get; set; }

		private bool open()
		{
			if (stream != null) return true;
			try
			{
				string directory = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
				stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
				return true;
			}
			catch (Exception e)
			{
				errorText = "Failed to write file " + path + ": " + e.Message;
				return false;
			}
		}

		internal override bool ReceiveBytes(byte[] bytes, int length)
		{
			lock (path)
			{
				if (closed || !open()) return false;
				stream.Write(bytes, 0, length);
				return true;
			}
		}
		internal override string CompleteContent(bool success)
		{
			lock (path)
			{
				string failure = closed || open() ? null : errorText;
				closed = true;
				stream?.Dispose();
				stream = null;
				base.CompleteContent(success);
				return failure;
			}
		}
		internal override void OnAbort()
		{
			lock (path)
			{
				closed = true;
				stream?.Dispose();
				stream = null;
				if (removeFileOnAbort && File.Exists(path)) File.Delete(path);
			}
		}
		public override void Dispose() { lock (path) { closed = true; stream?.Dispose(); stream = null; } }
	}

	/// <summary>Collects the body and decodes it (PNG/JPG) into a Texture2D when the request ends.</summary>
	public sealed class DownloadHandlerTexture : DownloadHandler
	{
		private readonly MemoryStream buffer = new MemoryStream();
		private readonly bool readable;
		private Texture2D result;

		public DownloadHandlerTexture() : this(true) { }
		public DownloadHandlerTexture(bool readable) { this.readable = readable; }

		public Texture2D texture => result;
		public override byte[] data { get { lock (buffer) return buffer.ToArray(); } }

		internal override bool ReceiveBytes(byte[] bytes, int length)
		{
			lock (buffer) buffer.Write(bytes, 0, length);
			return true;
		}
		internal override string CompleteContent(bool success)
		{
			base.CompleteContent(success);
			if (!success) return null;
			Texture2D decoded = new Texture2D(2, 2);
			if (!decoded.LoadImage(data, !readable))
			{
				Object.DestroyImmediate(decoded);
				set_Error("Failed to decode the downloaded data as an image");
				return error;
			}
			result = decoded;
			return null;
		}

		public static Texture2D GetContent(UnityWebRequest www)
			=> www.downloadHandler is DownloadHandlerTexture handler ? handler.texture : throw new InvalidOperationException("Cannot get content from an unsupported DownloadHandler");
	}

	public static class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
	}

	public abstract class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public virtual void Dispose() { }
	}

	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}
}
