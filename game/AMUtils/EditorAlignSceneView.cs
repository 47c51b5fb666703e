/*
 * Serialized flag on an editor menu component derived from AM.EditorOnlyScriptBase.
 */
using UnityEngine;

namespace AMUtils
{
    [ExecuteInEditMode, AddComponentMenu("Editor/Align Scene View")]
    public class EditorAlignSceneView : AM.EditorOnlyScriptBase
    {
        public bool AlignCameraToSceneView;
    }
}
