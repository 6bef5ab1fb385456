using UnityEngine;

namespace MiriNor
{
	public class PathNodeHex :
		PathNode<HexVector, PathNodeHex>
	{
        /// <summary>
        /// Vector2D in world that used for calculating more accurate hCost.
        /// </summary>
        public Vector2 worldPosition;

        /// <summary>
        /// Heuristic cost based on world positions, hCost calculate from HexVector is used to as a tie breaker.
        /// </summary>
		public float hCostWorld;

		public PathNodeHex(HexVector gridPosition) : base(gridPosition)
        {
            // The world position uses hex size 1, so hCostWorld is comparable only with other
            // nodes that also use size 1.
            worldPosition = gridPosition.Get_HexToWorldPosition(1);
        }

		public override float Get_Distance(PathNodeHex toNode)
        {
            return key.Get_Distance(toNode.key);
        }

        public override void Do_ResetNode()
        {
            base.Do_ResetNode();
            hCostWorld = 0;
        }

		public override int CompareTo(PathNodeHex other)
        {
            int value = base.CompareTo(other);
            if (value != 0) return value;
            // This is the third-level tie-breaker: with equal fCost and hCost, the node nearer the
            // goal in world space wins.
            return other.hCostWorld.CompareTo(hCostWorld);
        }

        public void Do_CalculateHCost(HexVector endPosition)
        {
            // hCost is counted in hex steps and drives fCost. The world distance only breaks ties.
            hCost = key.Get_Distance(endPosition);
            hCostWorld = Vector2.Distance(worldPosition, endPosition.Get_HexToWorldPosition(1));
        }
	}
}
