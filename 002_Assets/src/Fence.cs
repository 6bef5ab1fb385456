/*
 * Controls a fence model's look by tilting its planks around the local z axis by up to 5 degrees
 * and by applying base and color materials through InstancedSharedMaterial wrappers. Color changes
 * go to every color material, while reading the color uses only the first one.
 */
using NaughtyAttributes;
using UnityEngine;

namespace SELTAVEL
{
    public class Fence : MonoBehaviour
    {
        [SerializeField] private Transform[] planks;
        [SerializeField] private Transform[] poles;
        [SerializeField] private InstancedSharedMaterial[] baseMaterials;
        [SerializeField] private InstancedSharedMaterial[] colorMaterials;
        [SerializeField] private Color defaultColor;
        /// <summary>
        /// OnValueChanged calls do_SetAngleOffset whenever the value is edited in the inspector, so
        /// the tilt can be previewed there.
        /// </summary>
        [SerializeField, Range(0f, 1f), OnValueChanged("do_SetAngleOffset")] private float angleOffset;
        public Color Get_MaterialColor()
        {
            // Falls back to white when the fence has no color materials.
            if (colorMaterials == null || colorMaterials.Length == 0) return Color.white;
            return colorMaterials[0].Get_MaterialColor();
        }
        public Color Get_DefaultColor()
        {
            return defaultColor;
        }
        public bool Get_CanBeColored()
        {
            return !FrankUtility.Get_IsEmptyCollection(colorMaterials);
        }
        public void Do_SetFence()
        {
            // Applies every base material and then every color material.
            do_SetMaterials();
        }
        /// <summary>
        /// Maps lerp linearly to the plank z angle while keeping x and y, so 0.5 gives 2.5 degrees.
        /// Unlike the inspector field, this method does not clamp lerp.
        /// </summary>
        public void Do_SetAngleOffset(float lerp)
        {
            for ( int i = 0; i < planks.Length; ++i )
            {
                planks[i].localEulerAngles = new Vector3(planks[i].localEulerAngles.x, planks[i].localEulerAngles.y, 5f * lerp);
            }
        }

        public void Do_SetMaterialColor(Color color) {
            // A fully transparent color, with alpha 0, is treated as no color and replaced by the
            // default.
            if (color.a == 0) color = defaultColor;
            foreach (var m in colorMaterials) m.Do_SetMaterialColor(color);
        }
        public void Do_ResetMaterialColor() {
            foreach (var m in colorMaterials) m.Do_SetMaterialColor(defaultColor);
        }
        private void do_SetAngleOffset()
        {
            Do_SetAngleOffset(angleOffset);
        }
        private void do_SetMaterials()
        {
            for ( int i = 0; i < baseMaterials.Length; ++i )
            {
                baseMaterials[i].Do_SetMaterial();
            }
            for ( int i = 0; i< colorMaterials.Length; ++i )
            {
                colorMaterials[i].Do_SetMaterial();
            }
        }
    }
}
