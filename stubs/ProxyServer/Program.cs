// Starts the proxy stand-in: dotnet run --project stubs/ProxyServer -- PORT [CONTENT_FOLDER] [SECRET_KEY]
using System;
using System.IO;
using System.Threading;

namespace Raltero.ProxyServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
			string content = args.Length > 1 ? Path.GetFullPath(args[1]) : null;
			string secret = args.Length > 2 ? args[2] : "raltero-local-secret";
			var server = new StandInProxyServer(port, secret, content, Path.Combine(AppContext.BaseDirectory, "proxy-key.pem"));
			server.Start();
			Console.WriteLine("Proxy stand-in listening on http://127.0.0.1:{0}/", port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
