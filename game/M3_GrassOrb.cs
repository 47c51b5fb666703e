/// <summary>
/// Unmovable, non-interactable stage orb for grass that counts toward the destroy-grass task and
/// loses 5 fish priority per stage.
/// </summary>
public class M3_GrassOrb : M3_StageOrb
{
    public override MetaMatch3TaskType TaskType => MetaMatch3TaskType.DestroyGrass;
    public override int FishPriority => M3_FishOrb.GrassLastStagePriority-Stage*5;

    public M3_GrassOrb(int stage) : base(stage)
    {
        Moveable = false;
        Interactable = false;
    }

    protected override M3_OrbView GetPrefab()
    {
        return M3_Board.Instance.GetGrassPrefab();
    }
}
