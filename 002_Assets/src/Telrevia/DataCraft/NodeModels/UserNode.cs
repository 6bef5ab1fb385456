/*
 * Serializable data model for a user: display name, a save date kept as a string, a save file, and
 * lists of started and locked lesson references.
 */
using System;
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;

namespace Telrevia.DataCraft.NodeModels
{
	[Serializable]
	public class UserNode : NodeModel
	{
		public string DisplayName { get; set; }
		public string SaveDate { get; set; }

		public DataCraftFile Save { get; set; }

		public DataCraftList<NodeReference<SELTAVEL.LesNode>> StartedLessons { get; set; }
		public DataCraftList<NodeReference<SELTAVEL.LesNode>> LockedLessons { get; set; }
	}
}
