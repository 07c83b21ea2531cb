/*
 * Reports an install by reusing ReportLaunchRequestHandler with only the proxy method name changed
 * to "notifyDownload"; parameters, session handling and result parsing are inherited.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Audit;
using Raltero.Utils.Json;

using Raltero.Network;

namespace Raltero.Network
{
    internal class ReportInstallRequestHandler : ReportLaunchRequestHandler
    {
        public ReportInstallRequestHandler(Version appVersion, IEnumerable<KeyValuePair<string,object>> extraData, AsyncResultHandler clientHandler)
            : base(RalteroReportInstallMethod, appVersion, extraData, clientHandler)
        {
        }

        private const string RalteroReportInstallMethod = "notifyDownload";
    }
}
