/*
 * Loads the scene whose name is set in the inspector, either from code or from an inspector
 * button.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MiriNor
{
 public class GoToScene : MonoBehaviour
 {
  [SerializeField] private string sceneName = string.Empty;
  
  [Button("To Scene", EButtonEnableMode.Always)]
  public void ToScene()
  {
   SceneManager.LoadScene(sceneName);
  }
 }
}
