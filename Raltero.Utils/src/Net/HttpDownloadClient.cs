/*
 * Starts one download and relays its progress. Download builds the client, sets either a supplied
 * request state or an If-Modified-Since time, and starts the request, which then calls back into
 * this client. Each callback goes first to the data receiver and then to the tracker. The tracker
 * is told of a cancel or failure even if the receiver throws. Completion or failure drops the
 * request, so a later Pause does nothing.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Raltero.Utils.Net
{
	public class HttpDownloadClient : IDataReceiver, IDownloadEvents
	{
		private HttpDownloadClient( string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker )
		{
			Validation.CheckString(url, "url");
			Validation.CheckNotNull(dataReceiver, "dataReceiver");
			Validation.CheckNotNull(downloadTracker, "downloadTracker");

			DownloadTracker = downloadTracker;
			DataReceiver = dataReceiver;
			TargetUri = new Uri( url );
		}

		public IDownloadTrackerEvents DownloadTracker { get; private set; }

		public IDataReceiver DataReceiver { get; private set; }

		private Uri TargetUri { get; set; }

		private IWebRequestState WebRequest { get; set; }
		
		private DateTime IfModifiedSince { get; set;}

		private void Start()
		{
			if ( WebRequest == null )
			{
				// A request state is created here only when Download was not given one.
				WebRequest = new HttpWebRequestState();
			}
			
			// DateTime.MinValue, the default, means no If-Modified-Since header is sent.
			WebRequest.Init(TargetUri.ToString(), this, IfModifiedSince );
			WebRequest.Start();
		}
		
		public void Pause(bool pause)
		{
			if ( WebRequest != null )
			{
				WebRequest.Pause( pause );
			}
		}
		
		public static HttpDownloadClient Download(
			string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker, IWebRequestState webRequestState )
		{
			HttpDownloadClient webOperation = new HttpDownloadClient(url, dataReceiver, downloadTracker );
			webOperation.WebRequest = webRequestState;
			
			webOperation.Start();
			
			return webOperation;
		}
		
		public static HttpDownloadClient Download(
			string url, IDataReceiver dataReceiver, IDownloadTrackerEvents downloadTracker, DateTime ifModifiedSince )
		{
			HttpDownloadClient webOperation = new HttpDownloadClient(url, dataReceiver, downloadTracker );
			webOperation.IfModifiedSince = ifModifiedSince;
			
			webOperation.Start();
			
			return webOperation;
		}
		
		#region StartupWebRequestReceiver Implementation
		
		void IDownloadEvents.OnStart( string url, long expectedSize )
		{
			DataReceiver.OnStart( url, expectedSize );
			DownloadTracker.OnStart( url, expectedSize );
		}
		
		void IDownloadEvents.OnComplete()
		{
			try
			{
				// The receiver completes first, for example by closing its file, before the
				// tracker reports Complete.
				DataReceiver.OnComplete();
				DownloadTracker.OnComplete();
			}
			finally
			{
				WebRequest = null;
			}
		}
		
		void IDownloadEvents.OnCancel()
		{
			try
			{
				DataReceiver.OnCancel();
			}
			finally
			{
				DownloadTracker.OnCancel();
			}
		}
		
		void IDownloadEvents.OnFailed( Exception error )
		{
			try
			{
				try
				{
					DataReceiver.OnFailed( error );
				}
				finally
				{
					DownloadTracker.OnFailed( error );
				}
			}
			finally
			{
				WebRequest = null;
			}
		}

		void IDataReceiver.OnDataReceived( byte [] data, int bytesToRead )
		{
			DataReceiver.OnDataReceived( data, bytesToRead );
			// Progress comes from the request's running counters after the receiver has handled
			// the chunk, so WebRequest must still be set at this point.
			DownloadTracker.OnActive( WebRequest.BytesRead, WebRequest.PercentComplete );
		}
		
		#endregion
	}
}
