// Stand-in for Unity's UnityWebRequest, handed on to HttpClient (http) and to file reads (file:// and plain paths).
// A request completes on the frame loop's thread, on a later frame. An asset bundle asked for with a name and hash comes from
// Caching when that version is cached, and is kept there once downloaded.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public class DownloadHandler : IDisposable
	{
		internal byte[] m_data;
		public byte[] data { get { return GetData(); } }
		public string text { get { return GetText(); } }
		public bool isDone { get; internal set; }
		// An empty body gives no data (null) and an empty text.
		protected virtual byte[] GetData() { return m_data != null && m_data.Length == 0 ? null : m_data; }
		protected virtual string GetText() { return m_data == null ? null : System.Text.Encoding.UTF8.GetString(m_data); }
		internal virtual void Receive(byte[] bytes) { m_data = bytes; isDone = true; }
		public virtual void Dispose() { }
	}
	public sealed class DownloadHandlerBuffer : DownloadHandler { }
	public sealed class DownloadHandlerFile : DownloadHandler
	{
		readonly string m_path;
		public bool removeFileOnAbort { get; set; }
		public DownloadHandlerFile(string path) { m_path = path; }
		internal override void Receive(byte[] bytes) { Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path))); File.WriteAllBytes(m_path, bytes); isDone = true; }
		protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
	}
	public sealed class DownloadHandlerAssetBundle : DownloadHandler
	{
		readonly string m_name;
		readonly Hash128? m_cacheHash;
		AssetBundle m_bundle;
		public DownloadHandlerAssetBundle(string url, uint crc) { m_name = Path.GetFileName(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url); }
		/// <summary>
		/// These two overloads drop the version and hash, so nothing is cached or read from
		/// Caching, unlike Unity, which caches the bundle under them; crc is never checked by any
		/// overload, whereas Unity fails a download whose CRC does not match.
		/// </summary>
		public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, crc) { }
		public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) : this(url, crc) { }
		public DownloadHandlerAssetBundle(string url, string name, Hash128 hash, uint crc) : this(url, crc) { m_name = name; m_cacheHash = hash; }
		/// <summary>With a name and hash the bundle is kept in Caching; a cached version is read from there, not downloaded.</summary>
		internal byte[] ReadCache() { return m_cacheHash.HasValue ? Caching.Read(m_name, m_cacheHash.Value) : null; }
		public AssetBundle assetBundle { get { return m_bundle; } }
		internal override void Receive(byte[] bytes)
		{
			base.Receive(bytes); m_bundle = AssetBundle.LoadFromMemory(bytes, m_name);
			if (m_bundle != null && m_cacheHash.HasValue) Caching.Store(m_name, m_cacheHash.Value, bytes);
		}
		protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
		public static AssetBundle GetContent(UnityWebRequest www) { return (www.downloadHandler as DownloadHandlerAssetBundle)?.assetBundle; }
	}

	public class UploadHandler : IDisposable
	{
		internal byte[] m_data;
		public byte[] data { get { return m_data; } }
		public string contentType { get; set; }
		/// <summary>
		/// Always 1, even before sending; Unity reports how much of the body has been sent.
		/// </summary>
		public float progress { get { return 1f; } }
		public void Dispose() { }
	}
	public sealed class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { m_data = data; }
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public class UnityWebRequest : IDisposable
	{
		public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
		static readonly HttpClient s_client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

		readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>();
		Dictionary<string, string> m_responseHeaders;
		CancellationTokenSource m_cancel;
		UnityWebRequestAsyncOperation m_operation;

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public DownloadHandler downloadHandler { get; set; }
		public UploadHandler uploadHandler { get; set; }
		public int timeout { get; set; }
		/// <summary>
		/// Not used by the request, so HttpClient's own redirect handling applies, unlike Unity,
		/// which stops after this many redirects.
		/// </summary>
		public int redirectLimit { get; set; } = 32;
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		public bool disposeDownloadHandlerOnDispose { get; set; } = true;
		public bool disposeUploadHandlerOnDispose { get; set; } = true;
		public bool isDone { get; private set; }
		public long responseCode { get; private set; }
		public string error { get; private set; }
		public Result result { get; private set; }
		public bool isNetworkError { get { return result == Result.ConnectionError; } }
		public bool isHttpError { get { return result == Result.ProtocolError; } }
		public bool isModifiable { get { return m_operation == null; } }
		public ulong downloadedBytes { get; private set; }
		public ulong uploadedBytes { get; private set; }
		/// <summary>
		/// Only 0 or 1 here; Unity reports partial progress while a transfer runs.
		/// </summary>
		public float downloadProgress { get { return isDone ? 1f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) { this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
		public static UnityWebRequest Put(string uri, byte[] data) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(data)); }
		public static UnityWebRequest Put(string uri, string data) { return Put(uri, System.Text.Encoding.UTF8.GetBytes(data)); }
		public static UnityWebRequest Post(string uri, string data)
		{
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(data)) { contentType = "application/x-www-form-urlencoded" });
		}
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		public void SetRequestHeader(string name, string value) { m_requestHeaders[name] = value; }
		public string GetRequestHeader(string name) { return m_requestHeaders.TryGetValue(name, out var v) ? v : null; }
		public string GetResponseHeader(string name) { return m_responseHeaders != null && m_responseHeaders.TryGetValue(name.ToUpperInvariant(), out var v) ? v : null; }
		public Dictionary<string, string> GetResponseHeaders() { return m_responseHeaders; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			if (m_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
			m_operation = new UnityWebRequestAsyncOperation { webRequest = this };
			m_cancel = new CancellationTokenSource();
			if (timeout > 0) m_cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
			var token = m_cancel.Token;
			Task.Run(() => Perform(token)).ContinueWith(t =>
			{
				var outcome = t.Result;
				EngineLoop.Post(() => Finish(outcome));
			});
			return m_operation;
		}
		public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

		sealed class Outcome { public long code; public byte[] body; public string error; public Result result; public Dictionary<string, string> headers; }

		async Task<Outcome> Perform(CancellationToken token)
		{
			try
			{
				var cached = (downloadHandler as DownloadHandlerAssetBundle)?.ReadCache();
				if (cached != null) return new Outcome { code = 200, body = cached, result = Result.Success };
				var uri = new Uri(url, UriKind.RelativeOrAbsolute);
				if (!uri.IsAbsoluteUri || uri.IsFile)
				{
					var path = uri.IsAbsoluteUri ? uri.LocalPath : url;
					if (!File.Exists(path)) return new Outcome { error = "Cannot connect to destination host", result = Result.ConnectionError };
					return new Outcome { code = 200, body = await File.ReadAllBytesAsync(path, token), result = Result.Success };
				}
				using (var message = new HttpRequestMessage(new HttpMethod(method), uri))
				{
					if (uploadHandler != null)
					{
						message.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
						if (!string.IsNullOrEmpty(uploadHandler.contentType)) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
					}
					foreach (var h in m_requestHeaders)
						if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null) message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (var response = await s_client.SendAsync(message, token))
					{
						var o = new Outcome { code = (long)response.StatusCode, body = await response.Content.ReadAsByteArrayAsync(token) };
						o.headers = response.Headers.Concat(response.Content.Headers).ToDictionary(h => h.Key.ToUpperInvariant(), h => string.Join(", ", h.Value));
						if (o.code >= 400) { o.result = Result.ProtocolError; o.error = "HTTP/1.1 " + o.code + " " + response.ReasonPhrase; }
						else o.result = Result.Success;
						return o;
					}
				}
			}
			catch (OperationCanceledException) { return new Outcome { error = timeout > 0 && !m_aborted ? "Request timeout" : "Request aborted", result = Result.ConnectionError }; }
			catch (Exception e) { return new Outcome { error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message, result = Result.ConnectionError }; }
		}

		volatile bool m_aborted;
		void Finish(Outcome o)
		{
			if (isDone) return;
			isDone = true;
			responseCode = o.code; error = o.error; result = o.result; m_responseHeaders = o.headers;
			uploadedBytes = (ulong)(uploadHandler?.data?.Length ?? 0);
			if (o.body != null)
			{
				downloadedBytes = (ulong)o.body.Length;
				// An error response's body is no asset bundle.
				try { if (o.result == Result.Success || !(downloadHandler is DownloadHandlerAssetBundle)) downloadHandler?.Receive(o.body); }
				catch (Exception e) { error = e.Message; result = Result.DataProcessingError; }
			}
			m_operation.Complete();
		}

		public void Abort()
		{
			if (isDone || m_operation == null) return;
			m_aborted = true;
			m_cancel.Cancel();
			Finish(new Outcome { error = "Request aborted", result = Result.ConnectionError });
		}

		public void Dispose()
		{
			if (m_operation != null && !isDone) Abort();
			if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
			if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
		}
	}

	public static class UnityWebRequestAssetBundle
	{
		public static UnityWebRequest GetAssetBundle(string uri, uint crc = 0) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null); }
		public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cached, uint crc) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, cached.name, cached.hash, crc), null); }
	}
}
