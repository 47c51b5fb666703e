/*
 * Serves a folder's files over HTTP on a free loopback port: the constructor starts the listener
 * and a background thread that answers requests one at a time until Dispose stops the listener.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GameHost
{
	/// <summary>The bundle CDN on this machine: a folder served over http on 127.0.0.1 (a missing file answers 404).</summary>
	public sealed class BundleServer : IDisposable
	{
		readonly HttpListener m_listener = new HttpListener();
		readonly string m_folder;
		public readonly string Url;

		public BundleServer(string folder)
		{
			m_folder = folder;
			// Port 0 lets the system choose a free port; the probe is stopped so HttpListener can
			// bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port + "/";
			m_listener.Prefixes.Add(Url);
			m_listener.Start();
			new Thread(Serve) { IsBackground = true, Name = "BundleServer" }.Start();
		}

		void Serve()
		{
			while (m_listener.IsListening)
			{
				HttpListenerContext context;
				// GetContext throws once the listener is stopped, which ends the thread.
				try { context = m_listener.GetContext(); }
				catch (Exception) { return; }
				var file = Path.Combine(m_folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/'));
				// A path resolving outside the folder, such as one with "..", answers like a
				// missing file.
				var found = File.Exists(file) && Path.GetFullPath(file).StartsWith(Path.GetFullPath(m_folder));
				var bytes = found ? File.ReadAllBytes(file) : new byte[0];
				context.Response.StatusCode = found ? 200 : 404;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			// A second Dispose does nothing.
			if (!m_listener.IsListening) return;
			m_listener.Stop();
			m_listener.Close();
		}
	}
}
