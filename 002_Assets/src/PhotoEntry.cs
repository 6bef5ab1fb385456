/*
 * Photo tile in the camera roll grid. It holds an image and forwards clicks on the button on the
 * same object, passing a caller-supplied context value.
 */
using System;
using MiriNor;
using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(MH_ButtonColored))]
    public class PhotoEntry : MonoBehaviour
    {
        [SerializeField] private Image photoImage;

        public void SetPhoto(Texture2D texture)
        {
            // A null texture only logs a warning and leaves the current sprite unchanged.
            if (texture == null)
            {
                Debug.LogWarning("PhotoEntry: SetPhoto called with null texture.");
                return;
            }
            // Whole-texture sprite with its pivot at the bottom-left.
            Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
            photoImage.sprite = sprite;
        }

        public void SetPhoto(Sprite sprite)
        {
            if (sprite == null)
            {
                Debug.LogWarning("PhotoEntry: SetPhoto called with null sprite.");
                return;
            }
            photoImage.sprite = sprite;
        }

        public void SetClickCallback<TContext>(TContext target, Action<TContext> onClick)
        {
            MH_ButtonColored button = GetComponent<MH_ButtonColored>();
            if (button != null)
            {
                // Existing listeners are cleared so a reused entry fires only the latest callback.
                // The lambda captures target so it is passed back on each click.
                button.onInteracted.RemoveAllListeners();
                button.onInteracted.AddListener(() =>
                {
                    onClick?.Invoke(target);
                });
            }
        }
    }
}
