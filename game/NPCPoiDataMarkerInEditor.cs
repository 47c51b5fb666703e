/*
 * Adds no members; it only marks an object through EditorOnlyScriptBase.
 */
using AM;
using UnityEngine;

public class NPCPoiDataMarkerInEditor : EditorOnlyScriptBase
{
}
