/*
 * Serializable snapshot that copies a bug report node's text, app version, platform and date into
 * plain fields.
 */
using System;

namespace SELTAVEL
{
	[Serializable]
	public class BugReport
	{
		public string bugReport;
		public string appVersion;
		public string platform;
		public DateTime date;

		public BugReport(BugReportNode node)
		{
			bugReport = node.Report;
			appVersion = node.AppVersion;
			platform = node.Platform;
			date = node.Date;
		}
	}
}
