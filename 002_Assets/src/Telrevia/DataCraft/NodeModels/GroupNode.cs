/*
 * Client-scoped data model for a group: its name, whether it has started, one route reference and
 * an array of active period references.
 */
using Telrevia.DataCraft.Lib.Attributes;
using Telrevia.DataCraft.Lib.Models;
using UnityEngine;
using SELTAVEL;

namespace Telrevia.DataCraft.NodeModels
{
	[DataCraftScopeAttribute(DataCraftScopes.Client)]
	public class GroupNode : NodeModel
	{
		public string Name { get; set; }
		public bool Started { get; set; }

		public NodeReference<LesRoute> LesRoute { get; set; }

		public NodeReference<PeriodeNode>[] ActivePeriods { get; set; }
	}
}
