/*
 * Runs the ProxyClientPlus client end to end against the shared test server, then drives a
 * NetworkQueue directly with plain HTTP requests. In the first test, analytics sent through the
 * app and sent straight to the client both reach the server as reportAnalyticEvent lines, and an
 * audit records the raw request. REST calls come back echoing their verb, user and body, and a 404
 * is retried before it reaches the handler as an error. Removing the service closes its queue. The
 * second test checks that each response comes back on the request that was sent, covers form
 * encoding, refused connections and send timeouts, and shows that a queue closed while a request
 * is in flight reports no response once the retry policy rejects it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Raltero.Api;
using Raltero.Network;
using Raltero.NetworkPlus;
using Raltero.NetworkPlus.Proxy;
using Raltero.Utils;
using Raltero.Utils.Queue;
using UnityEngine;
using Xunit;

namespace Raltero.Tests
{
	public class NetworkPlusTests
	{
		[Fact]
		public void N5_QueuedAnalyticsRestAndRetries()
		{
			// The settings file turns on use_proxy_client_plus, so the IsType check on the next
			// line requires that the registered IProxyClientPlus is the concrete ProxyClientPlus.
			var app = TestApp.Start(settingsPath: TestApp.WriteSettings(c => c["use_proxy_client_plus"] = true));
			var plus = Assert.IsType<ProxyClientPlus>(app.GetService<IProxyClientPlus>());
			// An 8-hex-digit Guid suffix keeps the username new on each run, because all tests
			// share one server.
			IUserSession session = NetworkTests.Await(h => app.GetService<IProxyClient>().RegisterUser("plus" + Guid.NewGuid().ToString("N").Substring(0, 8), "pw", null, ProxyContextType.RALTERO, null, h)).GetResult<IUserSession>();

			var audits = new List<Raltero.Utils.Audit.AuditEventArgs>();
			// The list is locked both here and where it is checked, because audits may be raised
			// off the test thread.
			EventHandler<Raltero.Utils.Audit.AuditEventArgs> audited = (s, e) => { lock (audits) audits.Add(e); };
			// AuditLog.Audits is static, so the handler is removed again before the checks.
			// Otherwise later tests would keep adding to this list.
			Raltero.Utils.Audit.AuditLog.Audits += audited;
			app.SendAnalyticsEvent(new AutoSpinGameAnalytic("slots", 25));
			plus.ReportAnalytic(session, new AppRatingAnalytic(AppRatingAction.RateNow));
			NetworkTests.WaitFor(() => TestApp.Server.Received.ToArray().Contains("reportAnalyticEvent Game/AutoSpin/Start"));
			NetworkTests.WaitFor(() => TestApp.Server.Received.ToArray().Contains("reportAnalyticEvent Application/AppRating/Complete"));

			Raltero.Utils.Audit.AuditLog.Audits -= audited;
			// The audit with a description containing "Game" comes from the AutoSpin analytic sent
			// through app.SendAnalyticsEvent. This shows that the app route also passes through
			// ProxyClientPlus.
			lock (audits) Assert.Contains(audits, a => a.Auditor == "ProxyClientPlus" && a.AuditAction == ProxyClient.RawRequestVerb && a.Description.Contains("Game"));
			// For REST requests the test server echoes the HTTP action and the session's user, and
			// these fields are asserted below.
			var get = NetworkTests.Await(h => plus.RestGetRequest("/games", session, h)).GetResult<Dictionary<string, object>>();
			Assert.Equal("GET", get["action"]);
			Assert.Equal(session.Username, get["user"]);
			var post = NetworkTests.Await(h => plus.RestPostRequest("/bets", session, new Dictionary<string, object> { { "bet", 5 } }, h)).GetResult<Dictionary<string, object>>();
			// The integer 5 comes back as 5L because the JSON decoder returns whole numbers as
			// long.
			Assert.Equal(5L, ((Dictionary<string, object>)post["body"])["bet"]);
			var put = NetworkTests.Await(h => plus.RestPutRequest("/profile", session, "{\"name\":\"x\"}", h)).GetResult<Dictionary<string, object>>();
			// A PUT body given as a string is returned unparsed under the putpayload key.
			Assert.Equal("{\"name\":\"x\"}", ((Dictionary<string, object>)put["body"])["putpayload"]);
			object userData = null;
			AsyncCallResult deleted = null;
			// The two-argument handler also receives user data, and the test expects that to be
			// the RalteroProxyFormRequest that was sent.
			plus.RestDeleteRequest("/bets/1", session, (r, d) => { deleted = r; userData = d; });
			NetworkTests.WaitFor(() => deleted != null);
			Assert.Equal("DELETE", deleted.GetResult<Dictionary<string, object>>()["action"]);
			Assert.IsType<RalteroProxyFormRequest>(userData);

			// The log is cleared so that the count of RestPassThrough lines below includes only
			// the attempts for the missing path.
			TestApp.Server.Received.Clear();
			AsyncCallResult missing = null;
			plus.RestGetRequest("/missing/thing", session, r => missing = r);
			// The loop runs up to 1500 frames instead of Await's 500, which leaves room for the
			// retries before the 404 reaches the handler.
			for (int i = 0; i < 1500 && missing == null; i++) { Engine.Step(0.02f); Thread.Sleep(10); }
			Assert.Equal(404, Assert.IsType<ProxyClientException>(missing.Exception).ErrorCode);
			// Three RestPassThrough lines means the server saw the first request plus two retries
			// before the failure was reported.
			Assert.Equal(3, TestApp.Server.Received.ToArray().Count(l => l.StartsWith("RestPassThrough")));
			app.RemoveService<IProxyClientPlus>();
			// Once the service is removed, its queue is closed, so a new request throws at once
			// instead of calling the handler.
			Assert.Throws<QueueClosedException>(() => plus.RestGetRequest("/games", session, r => { }));
		}

		/// <summary>
		/// Test queue policy for a non-serial queue with room for 10 items and 2 processors.
		/// GetRetryPolicy returns null, so operations get no queue-wide retry. Used as a
		/// per-request retry policy, CanAccept always refuses, asks for a 100 ms wait and sets
		/// Rejected so the test can see that it was consulted.
		/// </summary>
		class Policy : IOperationQueuePolicy, IQueueRetryPolicy
		{
			public int MaxItems { get { return 10; } }
			public bool IsSerial { get { return false; } }
			public int MaxProcessors { get { return 2; } }
			public ThreadPriority Priority { get { return ThreadPriority.Normal; } }
			public RetryWaitSemantics RetryWait { get { return RetryWaitSemantics.Disabled; } }
			public IQueueRetryPolicy GetRetryPolicy(IQueueOperation operation) { return null; }
			public bool Rejected;
			public bool CanAccept(AsyncCallResult result, out TimeSpan? wait) { Rejected = true; wait = TimeSpan.FromMilliseconds(100); return false; }
		}

		[Fact]
		public void N7_PlainRequestsOnANetworkQueue()
		{
			// The gate holds a /gated request inside the handler until the test calls Set, and
			// arrived tells the test that the request has reached the server.
			var gate = new ManualResetEvent(false);
			bool arrived = false;
			using (var server = new TestHttpServer(c =>
			{
				// /slow sleeps 1500 ms and sends an empty reply, which is well past the 300 ms
				// send timeout used further down.
				if (c.Request.Url.AbsolutePath == "/slow") { Thread.Sleep(1500); return; }
				if (c.Request.Url.AbsolutePath == "/gated") { arrived = true; gate.WaitOne(10000); }
				string body = new StreamReader(c.Request.InputStream).ReadToEnd();
				// The reply joins method, path, content type and body with spaces, so a single
				// string assertion checks how each request was encoded.
				byte[] reply = System.Text.Encoding.UTF8.GetBytes(c.Request.HttpMethod + " " + c.Request.Url.AbsolutePath + " " + c.Request.ContentType + " " + body);
				c.Response.OutputStream.Write(reply, 0, reply.Length);
			}))
			{
				var queue = new NetworkQueue("plain", new Policy());
				AsyncResultHandlerEx handler = (r, d) => { };
				var get = new GenericHttpNetworkRequest(new Uri(server.Url + "status"), handler);
				queue.SendRequest(get);
				// ReadResponse hands back the same request object that was sent, with Response
				// filled in and the original handler kept.
				NetworkRequest first = queue.ReadResponse(TimeSpan.FromSeconds(10));
				Assert.Same(get, first);
				Assert.Same(handler, first.ClientHandler);
				// A GET is sent with the application/json content type and an empty body, which
				// leaves the trailing space in the echo.
				Assert.Equal("GET /status application/json ", first.Response.Result);

				queue.SendRequest(new HttpFormPostRequest(server.Url + "form", new Dictionary<string, object> { { "a", 1 }, { "b", "x y" }, { "c", new Dictionary<string, object> { { "k", true } } } }));
				var post = queue.ReadResponse(TimeSpan.FromSeconds(10));
				// The 1 is sent as "1", the space in "x y" becomes %20, and the nested dictionary
				// is JSON-encoded and then percent-encoded into one field.
				Assert.Equal("POST /form application/x-www-form-urlencoded a=1&b=x%20y&c=%7B%22k%22%3Atrue%7D", post.Response.Result);

				// Nothing listens on loopback port 1. The refused connection comes back as a
				// response carrying an exception, not as a throw.
				queue.SendRequest(new GenericHttpNetworkRequest(new Uri("http://127.0.0.1:1/refused")));
				Assert.True(queue.ReadResponse(TimeSpan.FromSeconds(10)).Response.HasException);
				queue.Close(false);
				Assert.Throws<QueueClosedException>(() => queue.ReadResponse());

				// Send is called without a queue, and its 300 ms timeout ends before the 1500 ms
				// handler does, so the result carries an exception.
				Assert.True(new GenericHttpNetworkRequest(new Uri(server.Url + "slow")).Send(TimeSpan.FromMilliseconds(300)).HasException);

				var idle = new NetworkQueue("idle", new Policy());
				var rejecting = new Policy();
				// The per-request RetryPolicy takes the place of the queue's, so the finished
				// request is passed to the policy that always rejects.
				idle.SendRequest(new GenericHttpNetworkRequest(new Uri(server.Url + "gated")) { RetryPolicy = rejecting });
				NetworkTests.WaitFor(() => arrived);
				// The queue is closed while the request is still held at the gate. The gate is
				// released only afterwards, so the request finishes on a closed queue.
				idle.Close(true);
				gate.Set();
				NetworkTests.WaitFor(() => rejecting.Rejected);
				// The 200 ms sleep is longer than the 100 ms wait the policy asks for, so any late
				// delivery would already have happened before the read.
				Thread.Sleep(200);
				Assert.Throws<QueueClosedException>(() => idle.ReadResponse(TimeSpan.FromSeconds(10)));
			}
		}
	}
}
