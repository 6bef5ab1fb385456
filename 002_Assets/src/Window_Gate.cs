/*
 * Lets the player rename the company through a gate sign. Typing previews the text on the gate,
 * and saving commits the name only when it is non-blank and differs from the current one. Every
 * close asks the gate to update through Do_SetGate.
 */
using MiriNor;
using TMPro;
using UnityEngine;

namespace SELTAVEL
{
    public class Window_Gate : Window
    {
        [Header("Window Gate")]
        [SerializeField] private TMP_InputField nameField;
        [SerializeField] private MH_Button saveButton;

        private Env_Gate gate;

        // ================================================================================================================

        protected override void Awake()
        {
            base.Awake();
            nameField.onValueChanged.AddListener(on_TextChanged);
            saveButton.onInteracted.AddListener(on_SaveButton);
        }

        public void Do_SetWindow(Env_Gate gate)
        {
            // Stored before the text is filled so on_TextChanged has a gate to write to.
            this.gate = gate;
            nameField.text = GameManagerBase.Instance.Get_CompanyName();
            saveButton.Do_SetInputEnabled(false);
        }

        // ================================================================================================================

        private bool get_CanSave()
        {
            string text = nameField.text;
            // Blank or unchanged names cannot be saved, so the button stays disabled until the
            // text differs from the current name.
            return !string.IsNullOrWhiteSpace(text) && text != GameManagerBase.Instance.Get_CompanyName();
        }

        // ================================================================================================================

        private void on_TextChanged(string text)
        {
            gate.Do_SetText(text);
            saveButton.Do_SetInputEnabled(get_CanSave());
        }

        private void on_SaveButton()
        {
            if (get_CanSave())
            {
                GameManagerBase.Instance.Do_ChangeCompanyName(nameField.text);
            }
            do_Close();
        }

        protected override void do_Close()
        {
            gate.Do_SetGate();
            base.do_Close();
        }
    }
}
