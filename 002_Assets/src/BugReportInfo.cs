/*
 * Keeps three ScriptableObject lists of report IDs that mark reports as handled, hidden or
 * rewarded. The DisableIf attributes keep the lists read-only in the inspector. Marking an ID
 * handled or hidden skips IDs already present. Every change first calls do_RecordChanges.
 */
using MiriNor;
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace SELTAVEL
{
	public class BugReportInfo : ScriptableObject
	{
		[DisableIf("true")]
		[SerializeField] List<string> handledReports = new List<string>();
		[DisableIf("true")]
		[SerializeField] List<string> hiddenReports = new List<string>();
		[DisableIf("true")]
		[SerializeField] List<string> rewardedReports = new List<string>();

		public bool Get_IsHandled(string id) => handledReports.Contains(id);
		public bool Get_IsHidden(string id) => hiddenReports.Contains(id);
		public bool Get_IsRewarded(string id) => rewardedReports.Contains(id);
		public void Do_SetHandled(string id)
		{
			if (Get_IsHandled(id)) return;

			do_RecordChanges();
			handledReports.Add(id);
		}
		public void Do_SetHidden(string id)
		{
			if (Get_IsHidden(id)) return;
			
			do_RecordChanges();
			hiddenReports.Add(id);
		}
		public void Do_SetRewarded(string id)
		{
			// Unlike handled and hidden, this add has no presence check.
			do_RecordChanges();
			rewardedReports.Add(id);
		}
		public void Do_SetUnhandled(string id)
		{
			do_RecordChanges();
			// List.Remove drops only the first matching ID and does nothing when the ID is absent.
			handledReports.Remove(id);
		}
		public void Do_SetUnhidden(string id)
		{
			do_RecordChanges();
			hiddenReports.Remove(id);
		}

		/// <summary>
		/// Called before each list change; its body is empty, so it has no effect.
		/// </summary>
		private void do_RecordChanges()
		{
		}
	}

}
