/*
 * Groups the stabled horses that one specialist stop at a single stable covers.
 */
using UnityEngine;
using System.Collections.Generic;

namespace SELTAVEL
{
	public class HorseCareVisit
	{
		public Instance_Stable stable;
		public List<HorseData_Stabled> horses = new List<HorseData_Stabled>();
	}
}
