/*
 * Reports an error message, optional exception details and extra data through the "notifyError"
 * proxy method, and yields true when the reply's result contains "ack". The audit text shows the
 * message and the exception type name, read back from the stored parameters.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;

namespace Raltero.Network
{
    internal class ReportErrorRequestHandler : ProxyRequestHandler
    {
        public ReportErrorRequestHandler(IUserSession userSession, string message, Exception exception, IEnumerable<KeyValuePair<String, Object>> extraData, AsyncResultHandler clientHandler)
            : base(userSession, RalteroReportErrorMethod, clientHandler)
        {
            this.AddParameter(MessageKey, message);
            if (exception != null)
            {
                // ToString sends the full text, including the message and stack trace. The next
                // line sends only the short type name, such as "InvalidOperationException".
                this.AddParameter(ExceptionKey, exception.ToString());
                this.AddParameter(ExceptionTypeKey, exception.GetType().Name);
            }
            // Extra data is merged last without overwriting, so it cannot replace errorMessage,
            // exception or exceptionType.
            this.AddParameters(extraData);
        }

        private String Message
        {
            get { return this.GetParameter(MessageKey, (String)null); }
        }

        private String ExceptionType
        {
            get { return this.GetParameter(ExceptionTypeKey, (String)null); }
        }

        protected override AsyncCallResult CreateResultHelper(ProxyClientResponse pcr)
        {
            if (!pcr.Result.ContainsKey(AckKey))
            {
                // A result without "ack" gives false, not an error; only a missing result object
                // fails in CreateResult.
                return AsyncCallResult.False;
            }

            return AsyncCallResult.True;
        }

        protected override string CreateResultAuditDescription(AsyncCallResult result)
        {
            if (!result.GetResult<bool>())
            {
                return "Failed";
            }
            else
            {
                return "Succeeded";
            }
        }

        public override string AuditDescription
        {
            // "(unspecified)" appears when no exception was given, since exceptionType is then
            // never stored.
            get { return String.Format("errorMessage={0},type={1}", this.Message, this.ExceptionType ?? "(unspecified)"); }
        }

        private const String RalteroReportErrorMethod = "notifyError";
        private const String MessageKey = "errorMessage";
        private const String ExceptionKey = "exception";
        private const String ExceptionTypeKey = "exceptionType";
        private const String AckKey = "ack";
    }
}
