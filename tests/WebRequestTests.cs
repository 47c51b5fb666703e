using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using AM.WebRequests;
using Xunit;

namespace Game.Tests
{
	/// <summary>An http server on 127.0.0.1 answering each path with the next of its scripted (status, body) replies.</summary>
	public sealed class LocalServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly Dictionary<string, Queue<(int, string)>> m_replies = new Dictionary<string, Queue<(int, string)>>();
		public readonly List<string> Requests = new List<string>();
		public readonly string Url;

		public LocalServer()
		{
			Url = "http://127.0.0.1:" + FolderServer.FreePort() + "/";
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Replaces any earlier queue for the path.
		/// </summary>
		public void Reply(string path, params (int status, string body)[] replies) { lock (m_replies) m_replies[path] = new Queue<(int, string)>(replies); }

		void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext ctx;
				// `GetContext` throws once the listener is stopped, which ends the thread.
				try { ctx = m_listener.GetContext(); } catch { return; }
				var path = ctx.Request.Url.AbsolutePath;
				var body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
				(int status, string text) reply = (404, "");
				lock (m_replies)
				{
					// Guarded by the same lock as the replies, because the serving thread writes
					// this list while the test reads it.
					Requests.Add(ctx.Request.HttpMethod + " " + path + (body.Length > 0 ? " " + body : ""));
					// Dequeues until one reply is left, then keeps peeking it: with (500, "busy"),
					// (200, "hello"), request 1 gets 500 and every later one gets 200.
					if (m_replies.TryGetValue(path, out var q) && q.Count > 0) reply = q.Count > 1 ? q.Dequeue() : q.Peek();
				}
				var bytes = Encoding.UTF8.GetBytes(reply.text);
				ctx.Response.StatusCode = reply.status;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
		}

		/// <summary>
		/// Stopping the listener makes `Serve` leave its loop.
		/// </summary>
		public void Dispose() { m_listener.Stop(); m_listener.Close(); }
	}

	public class WebRequestTests : EngineTest
	{
		readonly LocalServer m_server = new LocalServer();
		public override void Dispose() { m_server.Dispose(); base.Dispose(); }

		[Fact]
		public void TextRequestRetriesAServerErrorThenDeliversTheBody()
		{
			m_server.Reply("/text", (500, "busy"), (200, "hello"));
			string result = null;
			var request = TextWebRequest.Create(m_server.Url + "text", s => result = s);
			Assert.True(RunUntil(() => result != null));
			Assert.Equal("hello", result);
			Assert.Equal(WebRequestStatus.Completed, request.Status);
			// Two requests: the failed first attempt and one retry.
			Assert.Equal(2, m_server.Requests.Count);
		}

		[Fact]
		public void ARetryWaitsItsDelayBeforeTheNextAttempt()
		{
			m_server.Reply("/text", (500, "busy"), (200, "hello"));
			string result = null;
			float delayedAt = -1f, retriedAt = -1f;
			var request = TextWebRequest.Create(m_server.Url + "text", s => result = s);
			// Stamps unscaled time when the request reports its delay and when attempt 1 begins.
			request.TraceLog = e => { if (e == "Status_Delayed") delayedAt = UnityEngine.Time.unscaledTime; if (e == "BeginAttempt_1") retriedAt = UnityEngine.Time.unscaledTime; };
			Assert.True(RunUntil(() => result != null));
			// The gap must be at least the computed delay for retry 1, allowing 0.001 s for
			// rounding.
			Assert.True(retriedAt - delayedAt >= AM.WebRequests.WebRequest.CalculateRetryDelay(1) - 0.001f, $"retried {retriedAt - delayedAt} s after the failure");
		}

		[Fact]
		public void ClientErrorIsFinalAndGivesNull()
		{
			// Starts non-null so that a null delivered by the callback can be detected.
			byte[] result = new byte[1];
			var request = BlobWebRequest.Create(m_server.Url + "missing", b => result = b);
			Assert.True(RunUntil(() => result == null));
			Assert.Equal(WebRequestStatus.NotFound, request.Status);
			// One request only: the 404 is not retried.
			Assert.Single(m_server.Requests);
		}

		[Fact]
		public void VoidPostSendsItsBodyAndGivesUpAfterItsRetries()
		{
			m_server.Reply("/post", (200, ""));
			bool? ok = null;
			VoidWebRequest.Post(m_server.Url + "post", "a=1", "text/plain", r => ok = r);
			Assert.True(RunUntil(() => ok.HasValue));
			Assert.True(ok);
			Assert.Contains("POST /post a=1", m_server.Requests);

			m_server.Reply("/down", (503, ""));
			bool? failed = null;
			var request = VoidWebRequest.Put(m_server.Url + "down", "x", "text/plain", r => failed = r);
			// Two retries after the first try make three PUT requests, all answered 503.
			request.Retries = 2;
			Assert.True(RunUntil(() => failed.HasValue));
			Assert.False(failed);
			Assert.Equal(WebRequestError.HttpError, request.Error);
			Assert.Equal(3, m_server.Requests.FindAll(r => r.StartsWith("PUT /down")).Count);
		}
	}
}
