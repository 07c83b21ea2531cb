/*
 * A ProxyClientException subtype that ProxyClientResponse raises when the reply's "error" is
 * "socialLinkNotFound", so callers can catch that case separately. Its serialization members only
 * defer to the base.
 */
using System;
using System.Runtime.Serialization;

namespace Raltero.Network
{
    [Serializable]
    public class SocialLinkNotFoundException : ProxyClientException
    {
        public SocialLinkNotFoundException() { }

        public SocialLinkNotFoundException(int errorCode, string message) : base(errorCode, message, null) { }

        protected SocialLinkNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
