/*
 * Steps through building prefabs one at a time, so each can be rotated and saved as a PNG
 * blueprint image. Start turns off game interaction, raises the walls fully, spawns the first
 * building and places the camera. The inspector buttons then rotate, snap or advance. They all
 * share the current index and building instance. Each snap writes the file under the persistent
 * data path and then spawns the next building.
 */
using SELTAVEL;
using MiriNor;
using NaughtyAttributes;
using System;
using System.IO;
using UnityEngine;

namespace SELTAVEL
{
    public class BlueprintScreenshotter : MonoBehaviour
    {
        [SerializeField] private CameraControls cameraControls;
        [SerializeField] private Instance_Building[] buildings;
        [SerializeField] private Vector2Int resolution;
        [Range(0f, 1f)][OnValueChanged("do_SetCamera")][SerializeField] private float zoom = 0.8f;
        [Range(-10f, 10f)][OnValueChanged("do_SetCamera")][SerializeField] private float positionX;
        [Range(-10f, 10f)][OnValueChanged("do_SetCamera")][SerializeField] private float positionY;

        private int currentIndex;
        private Instance_Building building;

        private void Start()
        {
            GameInteractable.Do_SetEnabled(false);
            WallState.Do_SetWallState(false, WallState.Value.FullUp);
            do_SpawnNext();
            // The X and Y sliders map to a diagonal position: X=2, Y=1 gives (1, 3).
            cameraControls.Do_SetCamera(new Vector2(positionX - positionY, positionX + positionY), zoom, cameraControls.Get_CameraRotation());
        }
        [Button("Rotate")]
        protected void do_Rotate()
        {
            if (building == null) return;

            // Rotating moves the middle point, so the building is recentred right after.
            building.Movement.Do_Rotate();
            building.Movement.transform.position = -building.Movement.Get_MiddlePoint().localPosition;
        }
        [Button("Take Screenshot")]
        protected void do_Snap()
        {
            var texture2D = ScreenshotCamera.Instance.Do_TakeScreenshot(resolution, resolution.x, false);

            string path = Application.persistentDataPath + "/blueprint_" + building.Get_PrefabKey() + ".png";

            File.WriteAllBytes(path, texture2D.EncodeToPNG());
            Debug.Log(path);

            do_SpawnNext();
        }
        [Button("Next")]
        protected void do_SpawnNext()
        {
            if (building != null) Destroy(building.gameObject);
            if (currentIndex >= buildings.Length) return;

            building = Instantiate(buildings[currentIndex]);
            // Offsetting by the negated local middle point puts the building's middle at the world
            // origin.
            building.Movement.transform.position = -building.Movement.Get_MiddlePoint().localPosition;

            currentIndex++;
        }
        protected void do_SetCamera()
        {
            cameraControls.Do_SetCamera(new Vector2(positionX - positionY, positionX + positionY), zoom, cameraControls.Get_CameraRotation());
        }
    }

}
