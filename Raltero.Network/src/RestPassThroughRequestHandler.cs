/*
 * Passes an arbitrary REST call through the "RestPassThrough" proxy method and returns the reply's
 * "restresponse" value as it is. It sends the target URL, the HTTP verb name and a parameter
 * dictionary. The two constructors differ only in the handler type they accept, and the URL is
 * also kept in a field for audit text.
 */
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Network
{
    public class RestPassThroughRequestHandler: ProxyRequestHandler
    {
        public enum RESTAction
        {
            GET = 0,
            PUT = 1,
            POST = 2,
            DELETE = 3,
        };

        public RestPassThroughRequestHandler(IUserSession userSession,
                                             string restmethodurl,
                                             RESTAction action,
                                             Dictionary<string, object> postparams,
                                             AsyncResultHandlerEx clientHandler = null)
            : base(userSession, RestPassThroughMethod, clientHandler)
        {
            this.restmethodurl = restmethodurl;
            this.AddParameter("restmethodurl", restmethodurl);
            // The enum name ("GET", "PUT", "POST" or "DELETE") is sent, not its number.
            this.AddParameter("action", action.ToString());
            // The dictionary is stored by reference, so changes made to it before the request is
            // built are included.
            this.AddParameter("postparams", postparams);
        }

        /// <summary>
        /// Takes the simpler handler, which the base constructor wraps so that user data is
        /// ignored.
        /// </summary>
        public RestPassThroughRequestHandler(IUserSession userSession,
                                             string restmethodurl,
                                             RESTAction action,
                                             Dictionary<string, object> postparams,
                                             AsyncResultHandler clientHandler)
            : base(userSession, RestPassThroughMethod, clientHandler)
        {
            this.restmethodurl = restmethodurl;
            this.AddParameter("restmethodurl", restmethodurl);
            this.AddParameter("action", action.ToString());
            this.AddParameter("postparams", postparams);
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            // The indexer throws when "restresponse" is absent, and CreateResult reports that as
            // an InvalidResponse error. The value itself is returned without any type check.
            object response = pcr.Result[RestResponseKey];
            return new AsyncCallResult(response);
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            return string.Format("RestPassThrough {0} for '{1}'", result.HasResult ? "Succeeded" : "Failed", restmethodurl);
        }

        public override string AuditDescription
        {
            get { return "RestPassThrough for " + restmethodurl; }
        }

        /// <summary>
        /// Kept separately so both audit texts can name the URL without a parameter lookup.
        /// </summary>
        private string restmethodurl;

        private const string RestPassThroughMethod = "RestPassThrough";
        private const string RestResponseKey = "restresponse";
    }
}
