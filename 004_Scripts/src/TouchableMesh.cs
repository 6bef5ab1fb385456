/*
 * Gives press feedback on one or more renderers by swapping a color, a material, or the active
 * state of an extra object when a touch starts and ends. Each MeshFeedback entry picks one mode.
 * Do_SetTouchableMesh prepares the entries, either from Start when initOnStart is set or from a
 * caller, and must run before the first touch for the auto-color and material modes.
 * On_ColorUpdated refreshes the captured colors after a renderer's color changes elsewhere.
 */
using System;
using NaughtyAttributes;
using UnityEngine;

namespace MiriNor
{
    /// <summary>
    /// Does basic feedback type on a mesh listening for OnStart/EndTouch
    /// (change color, show hide object, activate)
    /// </summary>
    public class TouchableMesh : Touchable
    {
        [Serializable]
        public class MeshFeedback
        {
            public Renderer meshRenderer;
            public PressFeedback feedbackType;
            /// <summary>
            /// ShowIf hides each field in the inspector unless the entry's mode uses it;
            /// AllowNesting lets these attributes work inside this nested serializable class.
            /// </summary>
            [AllowNesting][ShowIf(nameof(Editor_SpecificColor))]
            public Color defaultColor;
            [AllowNesting][ShowIf(nameof(Editor_SpecificColor))]
            public Color pressedColor;
            [AllowNesting][ShowIf(nameof(Editor_SpecificMaterial))]
            public Material defaultMaterial;
            [AllowNesting][ShowIf(nameof(Editor_SpecificMaterial))]
            public Material pressedMaterial;
            [AllowNesting][ShowIf(nameof(Editor_ActiveObject))]
            public GameObject pressedObject;

            protected bool Editor_SpecificColor() => feedbackType == PressFeedback.SpecificColor;
            protected bool Editor_SpecificMaterial() => feedbackType == PressFeedback.SpecificMaterial;
            protected bool Editor_ActiveObject() => feedbackType == PressFeedback.ActiveObject;
        }
        public enum PressFeedback
        {
            /// <summary>
            /// Instanced modes write through Renderer.material, which gives that renderer its own
            /// material copy, so only that renderer changes; shared modes write the shared material
            /// and change every renderer using it.
            /// </summary>
            AutoColor_InstancedMaterial,
            AutoColor_SharedMaterial,
            SpecificColor,
            SpecificMaterial,
            ActiveObject
        }
        
        [Header("TouchableMesh")]
        [SerializeField] private bool initOnStart = false;
        [SerializeField] private MeshFeedback[] meshFeedback;
        
        /// <summary>
        /// Darkens RGB to 75% and leaves alpha unchanged; a color of (1, 0.8, 0.4, 1) becomes
        /// (0.75, 0.6, 0.3, 1) when pressed.
        /// </summary>
        private static readonly Color pressMultiplier = new Color(0.75f, 0.75f, 0.75f, 1f);
        
        protected virtual void Start()
        {
            if(initOnStart) Do_SetTouchableMesh();
        }
        
        public void Do_SetTouchableMesh()
        {
            for(int i = 0; i < meshFeedback.Length; i++)
            {
                // Clears references that the chosen mode never reads.
                if(meshFeedback[i].feedbackType != PressFeedback.ActiveObject) meshFeedback[i].pressedObject = null;
                if(meshFeedback[i].feedbackType != PressFeedback.SpecificMaterial)
                {
                    meshFeedback[i].defaultMaterial = null;
                    meshFeedback[i].pressedMaterial = null;
                }
                
                // The renderer starts on defaultMaterial, so the unpressed look matches what
                // SetPressFeedback restores on release.
                if(meshFeedback[i].feedbackType == PressFeedback.SpecificMaterial) meshFeedback[i].meshRenderer.sharedMaterial = meshFeedback[i].defaultMaterial;
                else if(meshFeedback[i].feedbackType == PressFeedback.AutoColor_InstancedMaterial)
                {
                    // Captures the current color as the resting color; SpecificColor entries are
                    // left alone and keep their inspector colors.
                    meshFeedback[i].defaultColor = meshFeedback[i].meshRenderer.material.color;
                    meshFeedback[i].pressedColor = meshFeedback[i].meshRenderer.material.color * pressMultiplier;
                }
                else if(meshFeedback[i].feedbackType == PressFeedback.AutoColor_SharedMaterial)
                {
                    meshFeedback[i].defaultColor = meshFeedback[i].meshRenderer.sharedMaterial.color;
                    meshFeedback[i].pressedColor = meshFeedback[i].meshRenderer.sharedMaterial.color * pressMultiplier;
                }
            }
        }
        
        public void Do_SetTouchableMesh(params MeshFeedback[] meshFeedback)
        {
            // Replaces the whole array rather than merging into it, then runs the same
            // preparation.
            this.meshFeedback = meshFeedback;
            Do_SetTouchableMesh();
        }
        
        public void On_ColorUpdated()
        {
            for(int i = 0; i < meshFeedback.Length; i++)
            {
                if(meshFeedback[i].feedbackType == PressFeedback.AutoColor_InstancedMaterial)
                {
                    // Captures the renderer's current color as the new default, so if this runs
                    // while the mesh is pressed, the darkened color becomes the resting one.
                    meshFeedback[i].defaultColor = meshFeedback[i].meshRenderer.material.color;
                    meshFeedback[i].pressedColor = meshFeedback[i].meshRenderer.material.color * pressMultiplier;
                }
                else if(meshFeedback[i].feedbackType == PressFeedback.AutoColor_SharedMaterial)
                {
                    meshFeedback[i].defaultColor = meshFeedback[i].meshRenderer.sharedMaterial.color;
                    meshFeedback[i].pressedColor = meshFeedback[i].meshRenderer.sharedMaterial.color * pressMultiplier;
                }
            }
        }

        public override void Input_OnStartTouch(Vector3 worldPosition)
        {
            // Input_OnHolding and Input_OnPressed keep the empty base behavior; only start and end
            // change the look.
            SetPressFeedback(true);
        }

        public override void Input_OnEndTouch()
        {
            SetPressFeedback(false);
        }
        
        protected virtual void SetPressFeedback(bool isDown)
        {
            for(int i = 0; i < meshFeedback.Length; i++)
            {
                if(meshFeedback[i].feedbackType == PressFeedback.ActiveObject)
                {
                    // The ?. skips entries that have no pressedObject set.
                    meshFeedback[i].pressedObject?.SetActive(isDown);
                }
                else if(meshFeedback[i].feedbackType == PressFeedback.SpecificMaterial)
                {
                    meshFeedback[i].meshRenderer.sharedMaterial = isDown ? meshFeedback[i].pressedMaterial : meshFeedback[i].defaultMaterial;
                }
                else if(meshFeedback[i].feedbackType == PressFeedback.AutoColor_SharedMaterial)
                {
                    meshFeedback[i].meshRenderer.sharedMaterial.color = isDown ? meshFeedback[i].pressedColor : meshFeedback[i].defaultColor;
                }
                else
                {
                    // Covers both AutoColor_InstancedMaterial and SpecificColor, writing to the
                    // renderer's own material copy.
                    meshFeedback[i].meshRenderer.material.color = isDown ? meshFeedback[i].pressedColor : meshFeedback[i].defaultColor;
                }
            }
        }
    }
}
