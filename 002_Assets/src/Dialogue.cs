/*
 * Models branching dialogue: a Dialogue holds pages of localized text plus the player's choices,
 * and each DialogueOption links its button text to the next Dialogue, forming a tree.
 */
using System.Collections.Generic;
using System.Linq;

namespace SELTAVEL {
    public class Dialogue {
		public List<LocString> text = new List<LocString>();
        public List<DialogueOption> playerResponses = new List<DialogueOption>();

        public Dialogue() {
        }

        public Dialogue(LocString text, params DialogueOption[] playerResponses) {
            this.text.Add(text);
            // Copies the params array into a new list; passing no responses gives an empty list.
            this.playerResponses = playerResponses.ToList();
        }

        public string Get_DialogueText() {
            // Joins pages with a <page> marker instead of a space.
            return Get_Text("<page>");
        }

        public string Get_Text(string seperator=" ") {
            string[] texts = new string[text.Count];
            for (int i = 0; i < texts.Length; i++) {
                texts[i] = text[i].Get_String();
            }
            // With no pages this returns an empty string.
            return string.Join(seperator, texts);
        }
	}

    public class DialogueOption {
		public LocString buttonText;
        public Dialogue characterResponse;

        public DialogueOption() {
        }

        public DialogueOption(LocString buttonText, Dialogue characterResponse) {
            this.buttonText = buttonText;
            this.characterResponse = characterResponse;
        }
    }
}
