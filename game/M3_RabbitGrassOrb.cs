/*
 * Grass stage orb that hides a rabbit. It can be neither moved nor interacted with. Hits and
 * destruction are forwarded to the rabbit mode and to the grass animation found on its view.
 */
using UnityEngine;

public class M3_RabbitGrassOrb : M3_StageOrb {

    readonly M3_Utils.Modes.M3_RabbitMode m_mode;

    public M3_RabbitGrassAnimation Animation { get; private set; }

    public M3_RabbitGrassOrb(M3_Utils.Modes.M3_RabbitMode mode, int stage) : base(stage) {
        m_mode = mode;
        Moveable = false;
        Interactable = false;
    }

    /// <summary>
    /// Priority drops with stage by a tenth of CloudLastStagePriority per stage, so stage 3
    /// subtracts three tenths; the int cast truncates the result.
    /// </summary>
    public override int FishPriority => (int)(M3_FishOrb.RabbitGrassLastStagePriority - (float)Stage * (float)M3_FishOrb.CloudLastStagePriority / 10f);

    protected override M3_OrbView GetPrefab() {
        return m_mode.RabbitGrassOrbPrefab;
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit) {
        M3_RabbitUnderlay rabbit = Field.Underlay as M3_RabbitUnderlay;
        // Stage is read before base.PerformHit runs, so the animation receives the stage the orb
        // had before this hit.
        Animation?.PerformHitAnimation(Stage, rabbit);

        m_mode.OnRabbitGrassOrbHit(this);

        base.PerformHit(hitCenter, ref consumeHit);
    }

    protected override void BeforeDestroy() {
        Animation?.PerformDestroyAnimation();
        base.BeforeDestroy();

        m_mode.OnRabbitGrassOrbDestroy(this);
    }

    public override M3_OrbView CreateView() {
        M3_OrbView view = base.CreateView();
        if (view != null) {
            // The component may be absent from the view; Animation then stays null and every use
            // goes through ?. calls.
            Animation = view.gameObject.GetComponentInChildren<M3_RabbitGrassAnimation>();
            if (Animation != null) Animation.View = view as M3_StageRabbitGrassView;
            Animation?.PerformCreateAnimation();
        }

        return view;
    }
}
