/*
 * Data node pairing a named period with a route reference and an array of lesson references.
 */
using Telrevia.DataCraft.Lib.Models;

namespace SELTAVEL
{
	public class PeriodeNode : NodeModel
	{
		public NodeReference<LesRoute> LesRoute { get; set; }

		public string Name { get; set; }

		public NodeReference<LesNode>[] Lessons { get; set; }
	}
}
