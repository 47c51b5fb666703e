/*
 * Two concrete tool types that add no members to MetaModel.MetaTool.
 */
using UnityEngine;
using AM.MetaSystem;

#region Model ========================================================================

public class MetaCrossTool : MetaModel.MetaTool
{
}
public class MetaWandTool : MetaModel.MetaTool
{
}

#endregion
