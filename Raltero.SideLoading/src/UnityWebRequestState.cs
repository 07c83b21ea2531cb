namespace Raltero.SideLoading
{
    using System;
    using System.IO;
    using Raltero.Utils;
    using Raltero.Utils.Net;
    using UnityEngine.Networking;

    /// <summary>
    /// Downloads through the engine's web request, for URLs the HTTP client cannot open, such as
    /// files inside the application package (jar:).
    /// </summary>
    public class UnityWebRequestState : IWebRequestState
    {
        private string url;
        private IDataReceiver dataReceiver;
        private bool paused;
        private UnityWebRequest heldRequest;

        public ulong BytesRead { get; private set; }

        public float PercentComplete { get; private set; }

        public void Init(string url, IDataReceiver dataReceiver, DateTime ifModifiedSince)
        {
            this.url = Validation.CheckString(url, "url");
            this.dataReceiver = Validation.CheckNotNull(dataReceiver, "dataReceiver");
        }

        public void Start()
        {
            UnityWebRequest request = UnityWebRequest.Get(url);
            request.SendWebRequest().completed += operation => this.Deliver(request);
        }

        public void Pause(bool pause)
        {
            paused = pause;
            if (!pause && heldRequest != null)
            {
                UnityWebRequest request = heldRequest;
                heldRequest = null;
                Deliver(request);
            }
        }

        /// <summary>
        /// Hands the whole reply to the receiver once the request is done. The engine raises
        /// completed on the main thread, which must not block: a reply that completes while
        /// paused is kept until Pause(false).
        /// </summary>
        private void Deliver(UnityWebRequest request)
        {
            if (paused)
            {
                heldRequest = request;
                return;
            }
            if (request.error != null)
            {
                dataReceiver.OnFailed(new IOException(request.error));
                return;
            }
            byte[] data = request.downloadHandler.data;
            dataReceiver.OnStart(url, data.Length);
            BytesRead = (ulong)data.Length;
            PercentComplete = 1;
            dataReceiver.OnDataReceived(data, data.Length);
            dataReceiver.OnComplete();
        }
    }
}
