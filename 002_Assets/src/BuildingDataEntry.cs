/*
 * Holds one building definition as read-only fields set once in a constructor, plus derived
 * properties for upgrade links, weekly running costs and a size label. The full constructor takes
 * every value. The default and four-argument constructors fill the rest with neutral values: stage
 * 0, not buildable, no unlock, empty texts and upgrade links, zero costs, and a build time of -1.
 */
using UnityEngine;

namespace SELTAVEL
{
    public class BuildingDataEntry
    {
        public readonly LocString name;
        public readonly string typeID;
        public readonly int stage;
        public readonly Vector2Int size;
        public readonly int value;
        public readonly bool canBuild;
        public readonly UnlockType buildUnlock;
        public readonly LocString buildDescription;
        public readonly int buildTime;
        public readonly string upgradeFrom;
        public readonly string upgradeTo;
        public readonly int appeal;
        public readonly int energyCosts;
        public readonly int insuranceCosts;

        /// <summary>
        /// An upgrade link counts as present only when its type ID text is non-blank, so an empty
        /// or whitespace-only upgradeFrom or upgradeTo reads as no link.
        /// </summary>
        public bool isUpgraded => !string.IsNullOrWhiteSpace(upgradeFrom);
        public bool canUpgrade => !string.IsNullOrWhiteSpace(upgradeTo);

        /// <summary>
        /// Sum of both running costs, recomputed on each read; for example, energy 30 and insurance
        /// 15 give 45.
        /// </summary>
        public int weeklyCosts => energyCosts + insuranceCosts;
        /// <summary>
        /// Width-by-height text; for example, a size of (2, 3) gives "2x3".
        /// </summary>
        public string sizeString => $"{size.x}x{size.y}";

        public BuildingDataEntry()
        {
            this.name = new LocString();
            this.typeID = string.Empty;
            this.stage = 0;
            this.size = new Vector2Int();
            this.value = 0;
            this.canBuild = false;
            this.buildUnlock = UnlockType.NONE;
            this.buildDescription = new LocString();
            this.buildTime = -1;
            this.upgradeFrom = string.Empty;
            this.upgradeTo = string.Empty;
            this.appeal = 0;
            this.energyCosts = 0;
            this.insuranceCosts = 0;
        }

        public BuildingDataEntry(LocString name, string typeID, int stage, Vector2Int size, int value, bool canBuild, UnlockType buildUnlock, LocString buildDescription, int buildTime, string upgradeFrom, string upgradeTo, int appeal, int energyCosts, int insuranceCosts)
        {
            this.name = name;
            this.typeID = typeID;
            this.stage = stage;
            this.size = size;
            this.value = value;
            this.canBuild = canBuild;
            this.buildUnlock = buildUnlock;
            this.buildDescription = buildDescription;
            this.buildTime = buildTime;
            this.upgradeFrom = upgradeFrom;
            this.upgradeTo = upgradeTo;
            this.appeal = appeal;
            this.energyCosts = energyCosts;
            this.insuranceCosts = insuranceCosts;
        }

        /// <summary>
        /// Short form for entries that only need identity, footprint and value. Everything else
        /// gets the same defaults as the parameterless constructor, so canBuild is false and
        /// buildTime is -1.
        /// </summary>
        public BuildingDataEntry(LocString name, string typeID, Vector2Int size, int value)
        {
            this.name = name;
            this.typeID = typeID;
            this.stage = 0;
            this.size = size;
            this.value = value;
            this.canBuild = false;
            this.buildUnlock = UnlockType.NONE;
            this.buildDescription = new LocString();
            this.buildTime = -1;
            this.upgradeFrom = string.Empty;
            this.upgradeTo = string.Empty;
            this.appeal = 0;
            this.energyCosts = 0;
            this.insuranceCosts = 0;
        }
    }
}
