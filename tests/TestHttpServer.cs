/*
 * Hosts one request handler on HttpListener at a loopback port chosen by the OS. A background
 * thread takes each request in turn, and the response is closed after the handler runs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Raltero.Tests
{
	/// <summary>
	/// Serves one handler on 127.0.0.1 at a free port for the tests that send HTTP requests.
	/// </summary>
	public sealed class TestHttpServer : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();

		public TestHttpServer(Action<HttpListenerContext> handler)
		{
			// The port is reserved and then released before the listener binds it, so another
			// process could take it in between.
			Port = FreePort();
			listener.Prefixes.Add(Url);
			listener.Start();
			// A background thread does not keep the test process alive after the tests end.
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					// GetContext throws once the listener is closed by Dispose, and the thread
					// then exits.
					try { context = listener.GetContext(); } catch { return; }
					// The response is closed even when the handler returns early or throws, so a
					// client is never left waiting.
					try { handler(context); } finally { context.Response.Close(); }
				}
			}) { IsBackground = true }.Start();
		}

		public int Port { get; private set; }

		public static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>
		/// HttpListener prefixes must end with "/", and the tests build request URLs by appending
		/// paths to this string.
		/// </summary>
		public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

		public void Dispose() { listener.Close(); }
	}
}
