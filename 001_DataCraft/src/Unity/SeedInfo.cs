/*
 * Serializable containers: SeedInfo holds GeneratedIdInfo entries, each pairing an app id string
 * with an int index, and ChunkInfo holds failure strings.
 */
using System;

namespace Telrevia.DataCraft.Unity
{
    [Serializable]
    public class GeneratedIdInfo
    {
        public string GeneratedAppId { get; set; }
        
        public int Index { get; set; }
    }

    [Serializable]
    public class SeedInfo
    {
        public GeneratedIdInfo[] GeneratedIds { get; set; }
    }

    [Serializable]
    public class ChunkInfo
    {
        public string[] Failures { get; set; }
    }
}
