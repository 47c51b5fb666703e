/*
 * Connects the melon permission buttons to the level editor. Each button reads a melon id from
 * idProvider's text and, when it parses as an int, adds it to the selected fields, removes it from
 * them, or selects the fields by it. Text that doesn't parse does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace M3_LevelEditor
{
    public class M3_MelonPermissionEditor : MonoBehaviour
    {
        [SerializeField] M3_LevelEditor levelEditor;
        [SerializeField] Text idProvider;

        public void AddPermissionId()
        {
            ChangePermissionId(true);
        }

        public void RemovePermissionId()
        {
            ChangePermissionId(false);
        }

        public void SelectFieldWithPermissionId()
        {
            int id = -1;
            if (TryParseId(out id))
                levelEditor.SelectFieldsWithMelonPermission(id);
        }

        private bool TryParseId(out int id)
        {
            return int.TryParse(idProvider.text, out id);
        }

        private void ChangePermissionId(bool add)
        {
            int id=-1;
            if (TryParseId(out id))
                levelEditor.ChangeMelonPermissionsForSelected(id, add);
        }
    }
}
