using System.Collections.Generic;
using Utils;
using TMPro;
using UnityEngine;

public class DialogWindowSlot : MonoBehaviour
{
    /// <summary>
    /// Class containing all required components of one dialog characters slot.
    /// </summary>
        [SerializeField] private TextMeshProUGUI m_characterNameLabel;
        [SerializeField] private CanvasGroup     m_characterNameLabelParent;
        public DialogWindowEnums.Slot       m_type;
        
        /// <summary>
        /// Holds the last character data set on this slot, used to find which dialog is shown.
        /// </summary>
        private Character currentCharacter;
        private List<DialogWindowCharacter> m_characterDialogs;
        private DialogWindowCharacter CurrentCharacterDialog
        {
            get
            {
                if (currentCharacter == null) return null;
                return GetCharacterDialog(currentCharacter.NPC);
            }
        }

        void Awake()
        { 
            m_characterDialogs = new List<DialogWindowCharacter>(GetComponentsInChildren<DialogWindowCharacter>());
        }

        /// <summary>
        /// Tries to set given character as visible in dialogue slot if it has been chosen for this slot. Returns true if given slot matched a character (regardless if character displayed or not), false otherwise,
        /// </summary>
        /// <param name="character"></param>
        /// <param name="instant"></param>
        public bool SetCharacter(Character character, bool instant)
        {
            // Data for another slot returns false, which tells the caller this slot was not
            // addressed.
            if (character.slot != m_type)
                return false;

            // None character
            if (character.NPC == null)
            {
                HideCharacter(instant);
                currentCharacter = null;
                ActivateNameLabel(false);
                return true;
            }

            var dialog = GetCharacterDialog(character.NPC);
            // An NPC with no dialog under this slot still counts as a match, but nothing changes
            // on screen.
            if (dialog == null) return true;
            // A different NPC hides the one shown before it is replaced; the same NPC only updates
            // emotion and position.
            if (currentCharacter == null || currentCharacter.NPC != character.NPC)
            {
                // Hide other visibles
                HideCharacter(instant);
                
                // Show this dialog
                dialog.Show(instant);
                dialog.ChangeEmotion(character.emotion);
                dialog.ChangePosition(character.front ? DialogWindowCharacter.Position.Front : DialogWindowCharacter.Position.Back);
            }
            else
            {
                dialog.ChangeEmotion(character.emotion);
                dialog.ChangePosition(character.front ? DialogWindowCharacter.Position.Front : DialogWindowCharacter.Position.Back);
            }
            currentCharacter = character;
            // The name is shown only for the front character, and only after currentCharacter is
            // set so the label reads the new name.
            ActivateNameLabel(character.front);
            return true;
        }

        private DialogWindowCharacter GetCharacterDialog(MetaModel.MetaNPC npc)
        {
            return m_characterDialogs.Find(d => d.NPC == npc);
        }

        /// <summary>
        /// Hides current character visible in this slot, if any.
        /// </summary>
        /// <param name="instant"></param>
        public void HideCharacter(bool instant)
        {
            CurrentCharacterDialog?.Hide(instant);
        }

        /// <summary>
        /// Changes visible character (if any) position to back.
        /// </summary>
        public void ChangeCharacterPositionBack()
        {
            CurrentCharacterDialog?.ChangePosition(DialogWindowCharacter.Position.Back);
            ActivateNameLabel(false);
        }
        
        private void ActivateNameLabel(bool active)
        {
            if (active)
            {
                // Needs a current dialog to be found, else this throws; callers pass true only
                // after a character is set.
                Helpers.SetText(m_characterNameLabel, CurrentCharacterDialog.Name);
                m_characterNameLabelParent.SetActiveGameObject(true);
            }
            else
            {
                m_characterNameLabelParent.SetActiveGameObject(false);
            }
        }
}
