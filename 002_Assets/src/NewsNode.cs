/*
 * Data model for a news item deriving from NodeModel. It holds publishing and per-platform
 * visibility flags and version bounds, then the displayed date, title, status and body text, with
 * two nested enums of fixed-number colour and news kinds.
 */
using Telrevia.DataCraft.Lib.Models;
using System;

namespace SELTAVEL
{
	public class NewsNode : NodeModel
	{
		public enum ColorType
		{
			NONE = 0,
			Blue = 1,
			Yellow = 2,
			Green = 3,
			Red = 4,
		}

		public enum NewsType
		{
			General = 0,
			GameUpdate = 1,
			BugWarning = 2,
		}

		#region Metatags
		public bool IsPublished { get; set; }
		public string MinimumGameVersion { get; set; }
		public string MaximiumGameVersion { get; set; }
		public bool ShowForAndroid { get; set; }
		public bool ShowForIOS { get; set; }
		public bool ShowForWindows { get; set; }
		public bool ShowForMac { get; set; }
		#endregion

		public DateTime Date { get; set; }
		public int Type { get; set; }
		public string Title { get; set; }
		public int StatusColor { get; set; }
		public string StatusText { get; set; }
		public string Text { get; set; }
	}
}
