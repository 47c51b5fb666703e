
/// <summary>
/// Runs an orb with several stages that loses one stage per hit and is destroyed when the stage
/// drops below zero. The constructor stores stage minus one, so a value of 3 takes three hits (2,
/// 1, 0, then −1 destroys it). A hammer hit sets the stage to 0 first and so destroys it at once.
/// It also listens for any orb's destruction and hits its own field when a neighbour is destroyed
/// by a centre hit and no overlay covers either field or orb; it unsubscribes before it is
/// destroyed.
/// </summary>
public abstract class M3_StageOrb : M3_Orb
{
    public int Stage { get; protected set; } = 1;

    protected M3_StageView View => m_view as M3_StageView;

    public M3_StageOrb(int stage) : base(NoneColor)
    {
        Stage = stage - 1;
        M3_EventSystem.OnOrbBeforeDestroy += OrbBeforeDestroy;
    }

    public override M3_OrbView CreateView()
    {
        M3_StageView stageView = base.CreateView() as M3_StageView;
        stageView.ShowStage(Stage);
        return stageView;
    }

    protected override void BeforeDestroy()
    {
        M3_EventSystem.OnOrbBeforeDestroy -= OrbBeforeDestroy;
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        consumeHit = true;
        if (--Stage < 0)
        {
            DestroyOrb(false);
        }
        else
        {
            View.ShowStage(Stage);
        }
    }

    protected override void PerformHammerHit(ref bool consumeHit)
    {
        Stage = 0;
        PerformHit(false, ref consumeHit);
    }

    private void OrbBeforeDestroy(M3_Orb orb, bool hitCenter)
    {
        if (Field == null)
        {
            UnityEngine.Debug.LogErrorFormat("Stage orb '{0}' has not Field", ToString());
            return;
        }

        if (hitCenter && Field.Overlay == null &&
            Field.Orb.Overlay == null && M3_Utils.M3_Helpers.IsNeighbour(this, orb))
        {
            Field.Hit(false);
        }
    }
}
