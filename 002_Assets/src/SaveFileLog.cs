
/*
 * A single pop-up panel that shows save data as indented JSON in a scrolling text box. It starts
 * hidden, each Do_Log overload converts its input one step closer to text, and the close button
 * hides it again.
 */
using MiriNor;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace SELTAVEL
{
    public class SaveFileLog : Singleton<SaveFileLog>
    {
        #region Data

        [SerializeField] protected MH_Button closeButton;
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected RectTransform textRect;
        [SerializeField] protected ScrollRect scrollRect;

        #endregion

        #region Initialization

        protected override void Awake( )
        {
            base.Awake( );

            gameObject.SetActive(false);
            closeButton.onInteracted.AddListener(on_CloseButton);
        }

        public void Do_Log( IReadWriteSaveData instance )
        {
            // The write's success flag is ignored; whatever entry comes out is shown.
            instance.Do_WriteData(out SaveFileData saveFileData);

            Do_Log(saveFileData);
        }

        public void Do_Log( SaveFileData saveFileData )
        {
            string json = JsonUtility.ToJson(saveFileData, true);
            Do_Log(json);
        }

        public void Do_Log( string json )
        {
            text.text = json;
            // Forcing the mesh update makes preferredHeight reflect the new text at once, so the
            // content rect fits the full text before the view scrolls to the top (1).
            text.ForceMeshUpdate( );
            textRect.sizeDelta = new Vector2(textRect.sizeDelta.x, text.preferredHeight);
            scrollRect.verticalNormalizedPosition = 1;

            gameObject.SetActive(true);
        }

        #endregion

        void on_CloseButton( )
        {
            gameObject.SetActive(false);
        }
    }
}
