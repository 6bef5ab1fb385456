/*
 * Caches the main camera for global access, refreshing it whenever the active scene changes;
 * UpdateCam(Camera) overrides it until the next change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiriNor
{
 public static class MainCamera
 {
  public static Camera Cam { get; private set; }
  
  static MainCamera()
  {
   UpdateCam();
   SceneManager.activeSceneChanged += UpdateCam;
  }

  private static void UpdateCam(Scene current, Scene next)
  {
   UpdateCam();
  }

  public static void UpdateCam()
  {
   Cam = Camera.main;
  }

  public static void UpdateCam(Camera cam)
  {
   Cam = cam;
  }
 }
}
