/*
 * Callbacks for a download: a start with its expected size, then data or progress, and an end by
 * completion, cancellation or failure.
 */
using System;

namespace Raltero.Utils.Net
{
	public interface IDownloadEvents
	{
		void OnStart(string url, long expectedSize);

		void OnComplete();

		void OnCancel();

		void OnFailed(Exception error);
	}

	public interface IDataReceiver : IDownloadEvents
	{
		/// <summary>
		/// bytesToRead says how many leading bytes of data are valid. UnityWebRequestState passes
		/// the whole reply in one call.
		/// </summary>
		void OnDataReceived(byte[] data, int bytesToRead);
	}

	public interface IDownloadTrackerEvents : IDownloadEvents
	{
		void OnActive(ulong bytesReceived, float percentComplete);
	}

	/// <summary>
	/// One download request that reports to a data receiver.
	/// </summary>
	public interface IWebRequestState
	{
		ulong BytesRead { get; }

		float PercentComplete { get; }

		void Init(string url, IDataReceiver dataReceiver, DateTime ifModifiedSince);

		void Start();

		void Pause(bool pause);
	}
}
