/*
 * Base for radial menus that float over a world object. The menu opens with a camera move, pins
 * itself to the object's screen point every frame and fans its visible buttons around a circle.
 * Subclasses supply do_EnableContextButtons to decide which buttons appear. The menu closes when a
 * window is added, at end of day, on the close button, or when the camera drifts too far after its
 * look-at move ends; closing only deactivates the GameObject.
 */
using System;
using UnityEngine;
using MiriNor;

namespace SELTAVEL
{
    public abstract class RadialContextMenu<T> : SpecialUI<T>, IEndOfDay where T : MonoBehaviour
    {
        private const float maxCamDriftDistance = 6f;

        [Header("Radial Context Menu")]
        [SerializeField]private Camera camera;
        [SerializeField]private RectTransform fullRectT;
        [SerializeField]private RectTransform positionRectT;
        [SerializeField]private RectTransform angleRotateRectT;
        [SerializeField]private RectTransform anglePositionRectT;
        [SerializeField]private RadialContextMenuButton[] allContextButtons;
        [SerializeField]private RadialContextMenuButton closeButton;

        protected Transform worldTransformToTrack;
        protected bool checkCameraDrift;

        protected override void Awake()
        {
            base.Awake();

            closeButton.Do_Subscribe(on_CloseButton);

            // The menu starts hidden and appears only through do_ShowContextMenu.
            Do_CloseUI();
        }

        protected virtual void OnEnable()
        {
            WindowManager.onWindowAdded.AddListener(on_WindowAdded);
        }

        protected virtual void OnDisable()
        {
            WindowManager.onWindowAdded.RemoveListener(on_WindowAdded);
        }

        private void LateUpdate()
        {
            do_TrackWorldTransform();

            // checkCameraDrift stays false until the look-at callback fires, so the camera's own
            // travel does not close the menu.
            if(checkCameraDrift)
            {
                do_CheckCameraDrift();
            }
        }

        public override void Do_CloseUI()
        {
            gameObject.SetActive(false);
        }

        public void On_EndOfDay(int day)
        {
            Do_CloseUI();
        }

        /// <summary>
        /// Hides every button and moves the camera. After 0.25 s it lets the subclass enable
        /// buttons, then fans them out; do_ShowButtons places only the buttons active at that
        /// moment.
        /// </summary>
        protected async void do_ShowContextMenu(Transform worldTransformToTrack, float? zoomPercentage)
        {
            this.worldTransformToTrack = worldTransformToTrack;
            checkCameraDrift = false;

            gameObject.SetActive(true);
            do_HideButtons();

            Singleton<CameraControls>.Instance.Do_LookAtTransform(worldTransformToTrack, zoomPercentage, 1f, EaseType.easeInOutCubic, CalculateType.Slope, () => { checkCameraDrift = true; });

            await Awaitable.WaitForSecondsAsync(0.25f);

            closeButton.Do_Enable();

            do_EnableContextButtons();
            do_ShowButtons();
        }

        private void do_HideButtons()
        {
            foreach(var button in allContextButtons)
            {
                button.gameObject.SetActive(false);
            }
        }

        private void do_ShowButtons()
        {
            int activeButtonCount = 0;

            foreach(var button in allContextButtons)
            {
                if(button.gameObject.activeSelf)
                {
                    activeButtonCount++;
                }
            }

            // There is one slot more than buttons, and buttons start from the second slot, so zero
            // degrees stays empty. With 3 active buttons the slice is 90, and they sit at 90, 180
            // and 270 degrees, spawning 0.05 s apart.
            float angleSlice = 360f / (activeButtonCount + 1);
            float angle = 0f;

            int i = 0;

            foreach (var button in allContextButtons)
            {
                if(button.gameObject.activeSelf)
                {
                    // The rotator is turned first, then anglePositionRectT's world position is
                    // read as this button's spawn point.
                    angleRotateRectT.localEulerAngles = new Vector3(0f, 0f, angle + angleSlice * (i + 1));

                    button.Do_SpawnButton(anglePositionRectT.position, 0.05f * i);

                    i++;
                }
            }
        }

        private void do_TrackWorldTransform()
        {
            Vector2 uiPosition = RectTransformUtility.WorldToScreenPoint(camera, worldTransformToTrack.position);

            // A null camera here treats the screen point as screen-space overlay coordinates.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(fullRectT, uiPosition, null, out var uiMovePosition);
            positionRectT.anchoredPosition = uiMovePosition;
        }

        private bool do_CheckCameraDrift()
        {
            var cameraPosition = Singleton<CameraControls>.Instance.Get_CameraPosition();
            // The camera position's two components become x and z on the ground. The target keeps
            // its height, so a raised target counts as further away.
            Vector3 t1 = new Vector3(cameraPosition.x, 0f, cameraPosition.y);
            Vector3 t2 = worldTransformToTrack.position;
            
            if (Vector3.Distance(t1, t2) < maxCamDriftDistance)
            {
                return false;
            }

            Do_CloseUI();

            return true;
        }

        protected virtual void on_CloseButton()
        {
            Do_CloseUI();
        }

        private void on_WindowAdded()
        {
            Do_CloseUI();
        }

        protected abstract void do_EnableContextButtons();
    }
}
