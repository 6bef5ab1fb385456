/*
 * Small rendering helpers. InstancedSharedMaterial gives a group of renderers one private copy of
 * a material whose colour can be changed and reset. ScrollingTexture shifts a renderer's texture
 * offset with the rhythm count every frame, and ShadowStamp has no members.
 */
using System;
using UnityEngine;

namespace SELTAVEL
{
    [Serializable]
    public class InstancedSharedMaterial
    {
        [SerializeField] private Renderer[] renderers = null;
        [SerializeField] private Material originalMaterial = null;

        private Color defaultColor;
        private Material material = null;

        /// <summary>
        /// The colour getters and setters need Do_SetMaterial to have run first, since material
        /// starts as null.
        /// </summary>
        public Color Get_MaterialColor() => material.color;

        public void Do_SetMaterial()
        {
            defaultColor = originalMaterial.color;
            // Copying keeps colour changes off the material asset, and all the listed renderers
            // share this one copy.
            material = new Material(originalMaterial);
            for(int i = 0; i < renderers.Length; ++i)
                renderers[i].sharedMaterial = material;

            // Do_SetMaterial can run only once, since a second call reads originalMaterial.color
            // after this line clears it.
            originalMaterial = null;
        }
        public void Do_SetMaterialColor(Color color) => material.color = color;
        public void Do_ResetMaterialColor() => material.color = defaultColor;
    }

    public class ScrollingTexture : MonoBehaviour
    {
        /// <summary>
        /// Tiling (xy) and offset (zw) of the base texture.
        /// </summary>
        private const string vectorName = "_BaseMap_ST";

        [SerializeField] private Renderer renderer = null;

        private Vector4 vector4 = new Vector4(1.0f, 1.0f, 0, 0);

        private void Update()
        {
            // The vertical offset is a quarter of RhythmManager.FourCount; for example, 2 gives
            // 0.5. Renderer.material gives this renderer its own material instance.
            vector4.w = RhythmManager.FourCount * 0.25f;
            renderer.material.SetVector(vectorName, vector4);
        }
    }

    public class ShadowStamp : MonoBehaviour { }
}
