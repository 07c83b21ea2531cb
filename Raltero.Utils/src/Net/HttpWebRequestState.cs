/*
 * Runs one asynchronous HTTP, HTTPS or file request and streams the body to an IDataReceiver. Init
 * must be called before Start, because it checks the scheme and allocates the read buffer and
 * resume event. Start opens the request, and ResponseCallback reports OnStart with the content
 * length and issues the first read. Each ReadCallback waits while paused, hands over the chunk and
 * chains the next read until a zero-byte read ends the download. Any exception goes to OnError,
 * which reports a cancel or failure and closes the stream and response. One buffer serves every
 * read.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Raltero.Utils.Net
{
	internal class HttpWebRequestState : IWebRequestState
	{

		/// <summary>
		/// This value is also the minimum buffer size.
		/// </summary>
		const long DefaultBufferSize = 0x10000L; // 65k
		
		public HttpWebRequestState()
		{
		}
		
		public void Init( string url, IDataReceiver dataReceiver, long bufferSize )
		{
			Validation.CheckString(url, "url");
			Validation.CheckNotNull(dataReceiver, "dataReceiver");

			DataReceiver = dataReceiver;
			Uri = new Uri( url );
			
			if ( Uri.Scheme != Uri.UriSchemeHttp &&
				Uri.Scheme != Uri.UriSchemeHttps &&
				Uri.Scheme != Uri.UriSchemeFile )
			{
				throw new ArgumentException( "Expecting HTTP(s) or FILE Url Scheme", "url" );
			}
			
			// Smaller sizes are raised to the default: 4096 becomes 65536, while 131072 stays as
			// it is.
			bufferSize = Math.Max( bufferSize, DefaultBufferSize );
			readBuffer = new byte[bufferSize];
			resumeEvent = new ManualResetEvent(true );
		}

		public void Init( string url, IDataReceiver dataReceiver, DateTime ifModifiedSince )
		{
			Init( url, dataReceiver, DefaultBufferSize );
			IfModifiedSince = ifModifiedSince;
		}
		
		public bool ServerCertificateValidationCallback( object sender,
		X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if ( sslPolicyErrors == SslPolicyErrors.None )
			{
				return true;
			}
			return false;
		}
		
		public void Start()
		{
			try
			{
				if ( Uri.Scheme == Uri.UriSchemeHttp || Uri.Scheme == Uri.UriSchemeHttps )
				{
					HttpWebRequest httpWebRequest = (HttpWebRequest) WebRequest.Create(Uri);

					if ( IfModifiedSince != DateTime.MinValue )
					{
						httpWebRequest.IfModifiedSince = IfModifiedSince;
					}
					
					if ( Uri.Scheme == Uri.UriSchemeHttps )
					{
						// ServicePointManager's callback is static, so this setting applies to
						// every later request in the process.
						ServicePointManager.ServerCertificateValidationCallback = ServerCertificateValidationCallback;
					}
					
					WebRequest = httpWebRequest;
				}
				else if( Uri.Scheme == Uri.UriSchemeFile )
				{
					WebRequest = System.Net.WebRequest.Create(Uri );
				}
				else
				{
					throw new InvalidOperationException( "Use of unsupported Uri scheme" );
				}
				
				StartTime = DateTime.UtcNow;
				WebRequest.BeginGetResponse( ResponseCallback, this );
			}
			catch ( Exception ex )
			{
				OnError( ex );
			}
		}
		
		// a manual event to stop and resume a paused download
		private ManualResetEvent resumeEvent;
		
		public void Pause( bool pause )
		{
			if ( pause )
			{
				// Pause takes effect at the next read callback, which blocks on resumeEvent and holds a
				// thread-pool thread while paused.
				resumeEvent.Reset();
			}
			else
			{
				resumeEvent.Set();
			}
		
		}

		public Uri Uri
		{
			get;
			private set;
		}
		
		public ulong BytesRead
		{
			get
			{
				return bytesRead;
			}
		}
		
		public long TotalBytes
		{
			get
			{
				return totalBytes;
			}
		}
		
		/// <summary>
		/// This is a fraction, not a percent: 32768 of 65536 bytes gives 0.5, and an unknown length
		/// (-1) gives 0.
		/// </summary>
		public float PercentComplete
		{
			get
			{
				if ( totalBytes <= 0 )
				{
					return 0;
				}
				else
				{
					return (float)bytesRead/totalBytes;
				}
			}
		}
		
		private IDataReceiver DataReceiver { get; set; }
		
		private DateTime IfModifiedSince { get; set; }
		
		private bool PendingCancel
		{
			get
			{
				return cancel;
			}
		}
		
		private Stream ResponseStream { get; set; }
		
		private DateTime StartTime
		{
			set
			{
				beginTime = value;
			}
		}
		
		private WebRequest WebRequest { get; set; }
		
		private WebResponse WebResponse { get; set;}
		
		private ulong bytesRead;
		
		private bool cancel;
		
		private DateTime beginTime;
		
		private long totalBytes;
		
		private byte [] readBuffer;
		
		/// <summary>
		/// This throws with the RequestCanceled status so that OnError reports a cancel rather than
		/// a failure.
		/// </summary>
		private void CheckCancel()
		{
			if ( PendingCancel )
			{
				throw new WebException( "HttpWebRequest cancelled", WebExceptionStatus.RequestCanceled );
			}
		}

		private void Close( )
		{
			if ( ResponseStream != null )
			{
				try
				{
					ResponseStream.Close( );
				}
				catch
				{
				}
			}
			
			if ( WebResponse != null )
			{
				try
				{
					WebResponse.Close( );
				}
				catch
				{
				}
			}
		}
		
		private void OnError( Exception ex )
		{
			try
			{
				WebException webException = ex as WebException;
				if ( webException != null &&
					webException.Status == WebExceptionStatus.RequestCanceled )
				{
					// User Cancellation
					DataReceiver.OnCancel();
				}
				else
				{
					DataReceiver.OnFailed( ex );
				}
			}
			finally
			{
				Close( );
			}
		}

		private void ResponseCallback( IAsyncResult asyncResult )
		{
			try
			{
				CheckCancel();
				WebResponse = WebRequest.EndGetResponse( asyncResult );
				// ContentLength is -1 when the response gives no length.
				totalBytes = WebResponse.ContentLength;
				DataReceiver.OnStart( Uri.ToString(), totalBytes );
				
				ResponseStream = WebResponse.GetResponseStream( );
				ResponseStream.BeginRead( readBuffer, 0, readBuffer.Length, ReadCallback, null );
			}
			catch ( Exception ex )
			{
				OnError( ex );
				// A status error carries the server's response, which is released here.
				WebException webException = ex as WebException;
				if ( webException != null && webException.Response != null )
				{
					webException.Response.Close( );
				}
			}
		}

		private void ReadCallback( IAsyncResult asyncResult )
		{
			try
			{
				CheckCancel();
				// This blocks the callback thread while paused; the read has already finished, so
				// its data waits in the buffer.
				resumeEvent.WaitOne();
				int bytesRead = ResponseStream.EndRead( asyncResult );
				
				if ( bytesRead > 0 )
				{
					// The local bytesRead shadows the field, which is why this is needed.
					this.bytesRead += (ulong)bytesRead;
					DataReceiver.OnDataReceived( readBuffer, bytesRead );
					// The next read starts only after the receiver returns, so the shared buffer
					// is not overwritten while it is in use.
					ResponseStream.BeginRead( readBuffer, 0, readBuffer.Length, ReadCallback, null );

				}
				else
				{
					try
					{
						// A cancel that arrives during the last read turns completion into a
						// cancel.
						CheckCancel();
						DataReceiver.OnComplete();
					}
					finally
					{
						// This closes the stream and response whether or not completion succeeds.
						Close( );
					}
				}
			}
			catch ( Exception ex )
			{
				OnError( ex );
			}
		}
	}
}
