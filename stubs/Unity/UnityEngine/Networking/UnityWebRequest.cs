// Stand-in for Unity: UnityWebRequest and UnityWebRequestAsyncOperation. Requests go over real HTTP (HttpClient) on a
// worker thread; the outcome is handed over on the main thread inside a frame, as Unity does. Only the loopback exists
// here: a request to any other host (unless UnityHost.Hosts puts it on this machine) is refused without sending anything
// and fails as it would offline (ConnectionError).
// file:// URLs and plain local paths read the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

		public const string kHttpVerbGET = "GET";
		public const string kHttpVerbPOST = "POST";
		public const string kHttpVerbDELETE = "DELETE";

		private static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = false, UseCookies = false })
		{
			Timeout = Timeout.InfiniteTimeSpan
		};

		private readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private Dictionary<string, string> responseHeaders;
		private UnityWebRequestAsyncOperation operation;
		private CancellationTokenSource cancel;
		private bool finished;
		private bool disposed;
		private bool aborted;
		private volatile bool bodySent;
		private long receivedBytes;
		private long expectedBytes = -1;

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		/// <summary>Seconds before the request is given up with "Request timeout"; 0 waits forever.</summary>
		public int timeout { get; set; }
		public int redirectLimit { get; set; } = 32;

		public Result result { get; private set; } = Result.InProgress;
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public bool isDone => finished;
		public float downloadProgress
		{
			get
			{
				if (finished) return 1f;
				long expected = Interlocked.Read(ref expectedBytes);
				return expected > 0 ? Math.Min(1f, (float)Interlocked.Read(ref receivedBytes) / expected) : 0f;
			}
		}
		/// <summary>
		/// In this stub the value jumps from 0 to 1 once the response headers arrive or the request
		/// ends, while Unity reports in-between values as the body goes out.
		/// </summary>
		public float uploadProgress => finished || bodySent ? 1f : 0f;

		#region Factories

		public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
		public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);

		/// <summary>POST of a string body with the given content type.</summary>
		public static UnityWebRequest Post(string uri, string postData, string contentType)
		{
			UploadHandler upload = new UploadHandlerRaw(string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData)) { contentType = contentType };
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
		}

		/// <summary>POST of a form: urlencoded, or multipart/form-data when binary data was added.</summary>
		public static UnityWebRequest Post(string uri, WWWForm formData)
		{
			UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
			if (formData != null)
			{
				byte[] data = formData.data;
				request.uploadHandler = new UploadHandlerRaw(data.Length == 0 ? null : data);
				foreach (var header in formData.headers) request.SetRequestHeader(header.Key, header.Value);
			}
			return request;
		}

		#endregion

		#region Headers

		/// <summary>
		/// Any non-empty name is taken here, whereas Unity refuses some system-controlled header
		/// names such as Host.
		/// </summary>
		public void SetRequestHeader(string name, string value)
		{
			if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
			if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
			if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
			requestHeaders[name] = value;
		}

		#endregion

		#region Sending

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (disposed) throw new ObjectDisposedException(nameof(UnityWebRequest));
			if (operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
			operation = new UnityWebRequestAsyncOperation();
			cancel = new CancellationTokenSource();
			if (timeout > 0) cancel.CancelAfter(TimeSpan.FromSeconds(timeout));

			string target = url ?? "";
			string localPath = get_LocalPath(target);
			Task<Outcome> work;
			if (localPath != null) work = Task.Run(() => readFile(localPath));
			else if (!Uri.TryCreate(target, UriKind.Absolute, out Uri parsed) || (parsed.Scheme != "http" && parsed.Scheme != "https"))
				work = Task.FromResult(Outcome.Failed(Result.ConnectionError, "Cannot resolve destination host"));
			else
			{
				byte[] body = uploadHandler?.data;
				string contentType = requestHeaders.TryGetValue("Content-Type", out string ct) ? ct : uploadHandler?.contentType ?? "application/octet-stream";
				var headers = new List<KeyValuePair<string, string>>(requestHeaders);
				DownloadHandler handler = downloadHandler;
				string verb = string.IsNullOrEmpty(method) ? kHttpVerbGET : method.ToUpperInvariant();
				CancellationToken token = cancel.Token;
				work = Task.Run(() => send(parsed, verb, body, contentType, headers, handler, token));
			}
			work.ContinueWith(t =>
			{
				Outcome outcome = t.IsFaulted ? Outcome.Failed(Result.ConnectionError, t.Exception?.GetBaseException().Message ?? "Unknown Error") : t.Result;
				MainThreadContext.Post(() => finish(outcome));
			}, TaskScheduler.Default);
			return operation;
		}

		/// <summary>A file:// URL or an absolute local path, else null.</summary>
		private static string get_LocalPath(string target)
		{
			if (target.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
				return Uri.TryCreate(target, UriKind.Absolute, out Uri fileUri) ? fileUri.LocalPath : target.Substring(7);
			if (target.StartsWith("jar:", StringComparison.OrdinalIgnoreCase)) return null;
			return Path.IsPathRooted(target) && !target.Contains("://") ? target : null;
		}

		private Outcome readFile(string path)
		{
			if (!File.Exists(path)) return Outcome.Failed(Result.ConnectionError, "Cannot connect to destination host");
			byte[] bytes;
			try { bytes = File.ReadAllBytes(path); }
			catch (Exception) { return Outcome.Failed(Result.ConnectionError, "Cannot connect to destination host"); }
			Interlocked.Exchange(ref expectedBytes, bytes.Length);
			Outcome outcome = new Outcome { result = Result.Success, responseCode = 200, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
			if (downloadHandler != null && !downloadHandler.ReceiveBytes(bytes, bytes.Length))
				return Outcome.Failed(Result.DataProcessingError, downloadHandler.errorText ?? "Failed to receive data");
			Interlocked.Exchange(ref receivedBytes, bytes.Length);
			return outcome;
		}

		private static bool is_Loopback(Uri target)
		{
			string host = target.IdnHost.Trim('[', ']');
			if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) || host.EndsWith(".localhost", StringComparison.OrdinalIgnoreCase)) return true;
			return IPAddress.TryParse(host, out IPAddress address) && IPAddress.IsLoopback(address);
		}

		private static Outcome offline(Uri target)
			=> Outcome.Failed(Result.ConnectionError, IPAddress.TryParse(target.IdnHost.Trim('[', ']'), out _) ? "Cannot connect to destination host" : "Cannot resolve destination host");

		private async Task<Outcome> send(Uri target, string verb, byte[] body, string contentType, List<KeyValuePair<string, string>> headers, DownloadHandler handler, CancellationToken token)
		{
			try
			{
				for (int redirects = 0; ; redirects++)
				{
					if (UnityHost.Hosts.TryGetValue(target.IdnHost, out string address)) target = new Uri(new Uri(address), target.PathAndQuery);
					if (!is_Loopback(target)) return offline(target);
					using HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(verb), target);
					if (body != null && body.Length > 0)
					{
						message.Content = new ByteArrayContent(body);
						message.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
					}
					foreach (var header in headers)
					{
						if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
						if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
							message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
					}

					using HttpResponseMessage response = await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);
					bodySent = true;
					int code = (int)response.StatusCode;
					if (code >= 300 && code < 400 && response.Headers.Location != null && redirectLimit > 0)
					{
						if (redirects >= redirectLimit) return Outcome.Failed(Result.ConnectionError, "Redirect limit exceeded");
						target = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(target, response.Headers.Location);
						if (code == 303 || ((code == 301 || code == 302) && verb == kHttpVerbPOST)) { verb = kHttpVerbGET; body = null; }
						continue;
					}

					Outcome outcome = new Outcome { responseCode = code, headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) };
					foreach (var h in response.Headers) outcome.headers[h.Key] = string.Join(", ", h.Value);
					foreach (var h in response.Content.Headers) outcome.headers[h.Key] = string.Join(", ", h.Value);
					long? length = response.Content.Headers.ContentLength;
					if (length.HasValue)
					{
						Interlocked.Exchange(ref expectedBytes, length.Value);
						handler?.ReceiveContentLength(length.Value);
					}

					using (Stream stream = await response.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
					{
						byte[] buffer = new byte[81920];
						int read;
						while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
						{
							Interlocked.Add(ref receivedBytes, read);
							if (handler != null && !handler.ReceiveBytes(buffer, read))
								return Outcome.Failed(Result.DataProcessingError, handler.errorText ?? "Failed to receive data", code);
						}
					}

					if (code >= 400)
					{
						string reason = string.IsNullOrEmpty(response.ReasonPhrase) ? "Unknown" : response.ReasonPhrase;
						outcome.result = Result.ProtocolError;
						outcome.error = "HTTP/1.1 " + code + " " + reason;
					}
					else outcome.result = Result.Success;
					return outcome;
				}
			}
			catch (OperationCanceledException)
			{
				return Outcome.Failed(Result.ConnectionError, aborted ? "Request aborted" : "Request timeout");
			}
			catch (HttpRequestException)
			{
				return Outcome.Failed(Result.ConnectionError, "Cannot connect to destination host");
			}
			catch (IOException)
			{
				return Outcome.Failed(Result.ConnectionError, "Cannot connect to destination host");
			}
		}

		/// <summary>Main thread: the request ends, its handler completes, the operation fires.</summary>
		private void finish(Outcome outcome)
		{
			if (finished) return;
			result = outcome.result;
			responseCode = outcome.responseCode;
			error = outcome.error;
			responseHeaders = outcome.headers;
			if (downloadHandler != null && !disposed)
			{
				string processingError = downloadHandler.CompleteContent(result == Result.Success);
				if (processingError != null && result == Result.Success)
				{
					result = Result.DataProcessingError;
					error = processingError;
				}
			}
			finished = true;
			operation?.Complete();
		}

		public void Abort()
		{
			if (finished || operation == null) return;
			aborted = true;
			try { cancel?.Cancel(); } catch (ObjectDisposedException) { }
			downloadHandler?.OnAbort();
			finish(Outcome.Failed(Result.ConnectionError, "Request aborted"));
		}

		public void Dispose()
		{
			if (disposed) return;
			disposed = true;
			if (!finished && operation != null)
			{
				aborted = true;
				try { cancel?.Cancel(); } catch (ObjectDisposedException) { }
				downloadHandler?.OnAbort();
			}
			if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
			if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
		}

		#endregion

		#region Escaping

		private const string urlForbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";

		/// <summary>Form-style escaping as Unity: spaces become '+', reserved and non-ASCII bytes %xx in lower case.</summary>
		public static string EscapeURL(string s) => EscapeURL(s, Encoding.UTF8);
		public static string EscapeURL(string s, Encoding e)
		{
			if (s == null) return null;
			if (s.Length == 0) return "";
			StringBuilder sb = new StringBuilder();
			foreach (byte b in e.GetBytes(s))
			{
				char c = (char)b;
				if (c == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || urlForbidden.IndexOf(c) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append(c);
			}
			return sb.ToString();
		}

		#endregion

		private class Outcome
		{
			public Result result;
			public long responseCode;
			public string error;
			public Dictionary<string, string> headers;

			public static Outcome Failed(Result result, string error, long responseCode = 0) => new Outcome { result = result, error = error, responseCode = responseCode };
		}
	}

}
