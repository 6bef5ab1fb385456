/*
 * Keeps save-file categories in an editor asset so a save can be stored and turned back into a
 * SaveFile. Get wraps the stored array in a new SaveFile, and Do_Save replaces the array with
 * another file's categories. The two inspector buttons serialize Get() to JSON, then copy and log
 * it.
 */
using System.Linq;

using NaughtyAttributes;

using UnityEngine;

namespace SELTAVEL
{
    [CreateAssetMenu(menuName = "Equitopia/Editor SaveFile")]
    public class EditorSaveFile : ScriptableObject
    {
        #region Data

        [SerializeField] SaveFileCategory[] categories;

        #endregion

        public SaveFile Get()
        {
            return new SaveFile(categories);
        }

        public void Do_Save( SaveFile saveFile )
        {
            categories = saveFile.Get_Categories().ToArray();
        }

        #region Debug Methods

        [Button("Copy json")]
        void do_LogJson( )
        {
            string json = JsonUtility.ToJson(Get());
            GUIUtility.systemCopyBuffer = json;
            Debug.Log(json);
        }

        [Button("Copy json pretty")]
        void do_LogJsonPretty( )
        {
            string json = JsonUtility.ToJson(Get(), true);
            GUIUtility.systemCopyBuffer = json;
            Debug.Log(json);
        }

        #endregion
    }
}
