/*
 * Holds the brush: a set of edit actions keyed by name that can be replayed on any field. Apply
 * briefly makes the field the editor's selection, runs every stored action so each edits that
 * selection, then toggles the field back. BrushPreview receives the actions as soon as they are
 * set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace M3_LevelEditor
{
    public class M3_Brush
    {
        public M3_LevelEditor LevelEditor { private get; set; }
        public M3_EditorField BrushPreview { get; }
        public bool ApplyInProgress { get; private set; }
        public bool RefreshRequired { get; set; }
        
        
        /// <summary>
        /// Holds one action per key, so setting the same key again replaces the earlier action.
        /// </summary>
        Dictionary<string, Action> m_Effects = new Dictionary<string, Action>();


        public M3_Brush()
        {
            BrushPreview = new M3_EditorField(-1, new M3_FieldDescriptor(), 1, 1);
            ApplyInProgress = false;
            RefreshRequired = false;
        }

        public void SetEffect(string type, Action effect)
        {
            m_Effects[type] = effect;
            RefreshRequired = true;
            Apply(LevelEditor, BrushPreview);
        }

        public void Clear()
        {
            m_Effects.Clear();
            BrushPreview.ResetDescriptor();
            BrushPreview.Descriptor.Empty = true;
            RefreshRequired = true;
        }

        public void Apply(M3_LevelEditor editor, M3_EditorField field)
        {
            // While this flag is set, RegisterBrushEffect returns false, so each replayed action
            // edits the selected field instead of registering itself again.
            ApplyInProgress = true;

            editor.ToggleSelection(field);
            foreach (var effect in m_Effects.Values) effect();
            editor.ToggleSelection(field);

            ApplyInProgress = false;
        }
    }
}
