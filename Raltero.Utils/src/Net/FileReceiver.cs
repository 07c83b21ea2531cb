/*
 * Writes a download to TargetPath. OnStart creates or truncates the file, each chunk is appended,
 * and OnComplete closes it. On cancel or failure it closes and deletes the partial file, ignoring
 * any errors. Data calls are valid only between OnStart and completion.
 */
using System;
using System.IO;
namespace Raltero.Utils.Net
{
	public class FileReceiver : IDataReceiver, IDownloadEvents
	{
		private FileStream fileStream;

		public FileReceiver( string targetPath )
		{
			Validation.CheckString(targetPath, "targetPath");
			TargetPath = targetPath;
		}
		
		public string TargetPath { get; private set; }
		
		private void Fail()
		{
			// If no stream is open, nothing is deleted, so an existing file survives a failure
			// before OnStart.
			if ( fileStream != null )
			{
				try
				{
					fileStream.Close();
				}
				catch
				{
				}
				finally
				{
					fileStream = null;
				}
				
				try
				{
					File.Delete( TargetPath );
				}
				catch
				{
				}
			}
		}
		
		public void OnStart( string url, long expectedSize )
		{
			fileStream = new FileStream(TargetPath, FileMode.Create, FileAccess.Write );
		}
		
		public void OnComplete()
		{
			fileStream.Close();
			fileStream = null;
		}
		
		public void OnCancel()
		{
			Fail();
		}
		
		public void OnFailed( Exception error )
		{
			Fail();
		}
		
		public void OnDataReceived( byte [] data, int bytesToRead )
		{
			fileStream.Write( data, 0, bytesToRead );
		}
	}
}
