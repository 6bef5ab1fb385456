/*
 * Draws a tinted rectangle over a grid area and keeps track of every instance, so one shared
 * opacity pulse can be applied to all of them. Position and size map one grid cell to one local
 * unit. The state picks a colour or hides the renderer while keeping the current opacity.
 */
using MiriNor;
using UnityEngine;

namespace SELTAVEL {
    public class GridSquare : TrackInstances<GridSquare> {
        public enum SquareState {
            NONE,
            Green,
            Red,
            Orange
        }

        private const float colorOpacityA = 0.3f;
        private const float colorOpacityB = 0.6f;

        [SerializeField] private Renderer renderer;

        [SerializeField] private Transform scaleTransform;
        [SerializeField] private Transform positionTransform;

        private readonly Color greenColor = new Color(0.0f, 1f, 0.0f);
        private readonly Color redColor = new Color(1f, 0.0f, 0.0f);
        private readonly Color orangeColor = new Color(1f, 0.5f, 0.0f);

        private SquareState state;
        private Color color;

        public static void Do_AnimateSquares(float lerpValue) {
            // lerpValue 0 gives 0.3, 1 gives 0.6 and 0.5 gives 0.45.
            float opacity = Mathf.Lerp(colorOpacityA, colorOpacityB, lerpValue);

            foreach (GridSquare square in _instanceList) {
                square.Do_SetOpacity(opacity);
            }
        }

        public void Do_SetGridArea(GridArea gridArea) {
            Do_SetPosition(gridArea.position);
            Do_SetSize(gridArea.size);
        }
        public void Do_SetPosition(Vector2Int position) {
            positionTransform.localPosition = new Vector3(1.0f * position.x, positionTransform.localPosition.y, 1.0f * position.y);
        }
        public void Do_SetSize(Vector2Int size) {
            scaleTransform.localScale = new Vector3(size.x, 1.0f, size.y);
            // Texture tiling equals the area size, so a 3×2 area repeats the texture three by two
            // times, once per cell.
            renderer.material.mainTextureScale = size;
        }
        public void Do_SetState(SquareState state) {

            // Repeating the same state returns early and leaves the material untouched.
            if (this.state == state) {
                return;
            }


            this.state = state;
            // Opacity is read before the colour is replaced, because the three-component preset
            // colours carry an alpha of 1.
            float opacity = color.a;

            switch (state) {
                case SquareState.NONE: renderer.enabled = false; break;
                case SquareState.Green: renderer.enabled = true; color = greenColor; break;
                case SquareState.Red: renderer.enabled = true; color = redColor; break;
                case SquareState.Orange: renderer.enabled = true; color = orangeColor; break;
            }

            Do_SetOpacity(opacity);
        }
        public void Do_SetOpacity(float opacity) {
            color.a = opacity;
            renderer.material.color = color;
        }

    }
}
