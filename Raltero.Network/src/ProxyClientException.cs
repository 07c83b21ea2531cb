using System;
using System.Runtime.Serialization;

namespace Raltero.Network
{
    /// <summary>
    /// A proxy call that failed: the server's own error code and text, or one of the client's
    /// codes when no usable reply came back.
    /// </summary>
    [Serializable]
    public class ProxyClientException : Exception
    {
        public enum ProxyClientErrorCode
        {
            InternalError = -1,
            InvalidResponse = -2,
            RequestFailed = -3
        }

        public ProxyClientException() { }

        public ProxyClientException(ProxyClientErrorCode errorCode, string message) : this((int)errorCode, message, null) { }

        public ProxyClientException(ProxyClientErrorCode errorCode, string message, Exception innerException) : this((int)errorCode, message, innerException) { }

        public ProxyClientException(string message, Exception innerException) : this(ProxyClientErrorCode.RequestFailed, message, innerException) { }

        public ProxyClientException(int errorCode, string message) : this(errorCode, message, null) { }

        public ProxyClientException(int errorCode, string message, Exception innerException) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        protected ProxyClientException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public int ErrorCode { get; private set; }
    }
}
