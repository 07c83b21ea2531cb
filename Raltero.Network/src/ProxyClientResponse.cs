/*
 * Turns a proxy server reply into a parsed outcome: the raw text, the decoded JSON object, an
 * optional "result" object and an optional ProxyClientException. Each constructor either parses
 * text (directly or after UTF-8 decoding) or wraps an existing exception, and all setters are
 * private, so the outcome is fixed once construction ends. Failed is true exactly when Error is
 * set. Request handlers check HasResult first and fall back to Error.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Raltero.Utils;

namespace Raltero.Network
{
    public class ProxyClientResponse
    {
        private const string ErrorKey = "error";
        private const string ErrorCodeKey = "errorCode";
        private const string ResultKey = "result";

        public ProxyClientResponse(string responseStr)
        {
            Validation.CheckNotNull(responseStr, "responseStr");
            this.ParseResponse(responseStr);
        }

        public ProxyClientResponse(ProxyClientException pcex)
        {
            Validation.CheckNotNull(pcex, "pcex");
            this.Error = pcex;
        }

        public ProxyClientResponse(byte[] responseBytes)
        {
            Validation.CheckNotNull(responseBytes, "responseBytes");
            // The catch covers ParseResponse as well as decoding. Any exception ParseResponse lets
            // escape, such as a missing or non-numeric "errorCode" beside an "error", becomes an
            // InvalidResponse here instead of propagating.
            try
            {
                this.ParseResponse(Encoding.UTF8.GetString(responseBytes));
            }
            catch (Exception ex)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, "Error decoding UTF-8 response", ex);
            }
        }

        private void ParseResponse(string responseStr)
        {
            // RawResponse is stored before parsing, so the original text stays available even when
            // parsing fails.
            this.RawResponse = responseStr;
            try
            {
                // A reply whose top level is valid JSON but not an object leaves Response null,
                // which is an InvalidResponse error like a reply that does not parse.
                this.Response = MiniJSON.Json.Deserialize(responseStr) as Dictionary<string, object>;
            }
            catch (Exception ex)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, String.Format("Error parsing response: '{0}'", responseStr), ex);
                return;
            }
            if (this.Response == null)
            {
                this.Error = new ProxyClientException(ProxyClientException.ProxyClientErrorCode.InvalidResponse, String.Format("Error parsing response: '{0}'", responseStr));
                return;
            }

            // "error" takes precedence: when it is present, any "result" in the same object is
            // ignored.
            if (this.Response.ContainsKey(ProxyClientResponse.ErrorKey))
            {
                if ((string)this.Response[ProxyClientResponse.ErrorKey] == "socialLinkNotFound")
                {
                    // The code is unboxed as a long before narrowing to int, so it must arrive as
                    // a JSON whole number. For example
                    // {"error":"socialLinkNotFound","errorCode":7} yields a
                    // SocialLinkNotFoundException with code 7.
                    this.Error = new SocialLinkNotFoundException((int)(long)this.Response[ProxyClientResponse.ErrorCodeKey], (string)this.Response[ProxyClientResponse.ErrorKey]);
                    return;
                }

                this.Error = new ProxyClientException((int)(long)this.Response[ProxyClientResponse.ErrorCodeKey], (string)this.Response[ProxyClientResponse.ErrorKey]);
                return;
            }
            else if (this.Response.ContainsKey(ProxyClientResponse.ResultKey))
            {
                // If "result" is not a JSON object, Result stays null. With neither "error" nor a
                // usable "result", the response counts as succeeded but HasResult is false.
                this.Result = this.Response[ProxyClientResponse.ResultKey] as Dictionary<string, object>;
            }
        }

        public Dictionary<string, object> Response
        {
            get;
            private set;
        }

        public Dictionary<string, object> Result
        {
            get;
            private set;
        }

        public ProxyClientException Error
        {
            get;
            private set;
        }

        public string RawResponse
        {
            get;
            private set;
        }

        public bool Succeeded
        {
            get
            {
                return !this.Failed;
            }
        }

        public bool Failed
        {
            get
            {
                return this.Error != null;
            }
        }

        public bool HasResult
        {
            get
            {
                return this.Result != null;
            }
        }
    }
}
