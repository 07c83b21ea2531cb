// Stand-in for the crash-reporting service: it keeps and prints the breadcrumbs it is given.
using System;
using System.Collections.Generic;
using Raltero.Api;

namespace Raltero.Platform
{
	public class CrashReportingService : ICrittercismService
	{
		public CrashReportingService()
		{
			Breadcrumbs = new List<string>();
		}

		public List<string> Breadcrumbs { get; private set; }

		public void LeaveBreadcrumb(string breadcrumb)
		{
			Breadcrumbs.Add(breadcrumb);
			Console.WriteLine("Breadcrumb: {0}", breadcrumb);
		}
	}
}
