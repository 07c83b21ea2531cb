// Stand-in for the engine's web request API (UnityEngine.Networking), in its plainest form: it
// reads jar:file:...!/entry URLs from the zip archive they name when the request is sent, and
// raises completed from the next frame, as the engine does.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Networking
{
	public class AsyncOperation
	{
		private Action<AsyncOperation> completedHandlers;
		private bool isDone;

		/// <summary>
		/// A handler added after the operation is done runs at once.
		/// </summary>
		public event Action<AsyncOperation> completed
		{
			add
			{
				bool done;
				lock (this) { done = isDone; if (!done) { completedHandlers += value; } }
				if (done) { value(this); }
			}
			remove { lock (this) { completedHandlers -= value; } }
		}

		internal void Finish()
		{
			Action<AsyncOperation> handlers;
			lock (this) { isDone = true; handlers = completedHandlers; }
			if (handlers != null) { handlers(this); }
		}
	}

	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
	}

	public class DownloadHandler
	{
		public byte[] data { get; internal set; }
	}

	public class UnityWebRequest
	{
		private readonly string url;

		private UnityWebRequest(string url)
		{
			this.url = url;
			downloadHandler = new DownloadHandler();
		}

		public DownloadHandler downloadHandler { get; private set; }

		public string error { get; private set; }

		public static UnityWebRequest Get(string uri)
		{
			return new UnityWebRequest(uri);
		}

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			var operation = new UnityWebRequestAsyncOperation();
			try { downloadHandler.data = ReadJarEntry(url); }
			catch (Exception ex) { error = ex.Message; }
			Engine.OnNextFrame(operation.Finish);
			return operation;
		}

		private static byte[] ReadJarEntry(string url)
		{
			int separator = url.IndexOf("!/", StringComparison.Ordinal);
			if (!url.StartsWith("jar:", StringComparison.Ordinal) || separator < 0)
			{
				throw new NotSupportedException("Expecting a jar:file:...!/entry URL: " + url);
			}
			string archive = new Uri(url.Substring(4, separator - 4)).LocalPath;
			using (ZipArchive zip = ZipFile.OpenRead(archive))
			{
				ZipArchiveEntry entry = zip.GetEntry(Uri.UnescapeDataString(url.Substring(separator + 2)));
				if (entry == null) { throw new FileNotFoundException("No entry in " + archive, url); }
				using (Stream stream = entry.Open())
				using (MemoryStream copy = new MemoryStream())
				{
					stream.CopyTo(copy);
					return copy.ToArray();
				}
			}
		}
	}
}
