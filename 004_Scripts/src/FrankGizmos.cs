using UnityEngine;

namespace MiriNor
{
    public static class FrankGizmos
    {
        /// <summary>
        /// Draws the outline of a square on the ground plane (x, z) with edges of the given height and thickness
        /// </summary>
        public static void Do_DrawSquare(Vector2 position, Vector2 size, float height, float thickness)
        {
            Vector3 min = new Vector3(position.x, 0f, position.y);
            Vector3 max = new Vector3(position.x + size.x, 0f, position.y + size.y);
            float y = height * 0.5f;

            Gizmos.DrawWireCube(new Vector3((min.x + max.x) * 0.5f, y, min.z), new Vector3(size.x, height, thickness));
            Gizmos.DrawWireCube(new Vector3((min.x + max.x) * 0.5f, y, max.z), new Vector3(size.x, height, thickness));
            Gizmos.DrawWireCube(new Vector3(min.x, y, (min.z + max.z) * 0.5f), new Vector3(thickness, height, size.y));
            Gizmos.DrawWireCube(new Vector3(max.x, y, (min.z + max.z) * 0.5f), new Vector3(thickness, height, size.y));
        }
    }
}
