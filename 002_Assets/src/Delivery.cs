/*
 * Pairs a storage type with an amount, convertible to and from a Vector2Int whose x is the type's
 * integer value and whose y is the amount.
 */
using UnityEngine;

namespace SELTAVEL
{
	public class Delivery
	{
		public StorageType type;
		public int amount;

		public Delivery(StorageType type, int amount)
		{
			this.type = type;
			this.amount = amount;
		}

		public Delivery(Vector2Int v2)
		{
			type = (StorageType)v2.x;
			amount = v2.y;
		}

		public Vector2Int vector2Int => new Vector2Int(System.Convert.ToInt32(type), amount);
	}
}
