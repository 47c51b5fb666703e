/*
 * Runs a bomb orb that explodes in two stages. The first hit nudges nearby orbs, hits every field
 * in its blast area and subscribes SecondBombHit to the board's last-action event. When that event
 * fires, the area is hit again, the bomb's own field is hit and the orb is destroyed. Matching
 * with another bomb switches both to the larger blast area, and matching with a line orb hands the
 * combination to the line orb. FishToTarget lets a fish carry the bomb to another field and blast
 * there, and m_firstHit stops matching, colour change and fish targeting once the first blast has
 * gone off.
 */
using System.Linq;

[M3_CloudConvertPermission]
public class M3_BombOrb : M3_SpecialOrb
{
    public override M3_SpecialOrbType Type => M3_SpecialOrbType.Bomb;
    public override bool CanInstantMatch => m_firstHit;
    /// <summary>
    /// Set by a bomb-and-bomb match; it is passed to GetBombNeighboursFields, so every later blast,
    /// the fish-carried one included, covers the larger area.
    /// </summary>
    private bool m_bigBomb;

    public override bool FishTarget => m_firstHit;

    private int m_originalColor;
    public override int Color
    {
        set
        {
            base.Color = value;

            // NoneColor is never stored, so GetPrefab still gets the last real colour after the
            // orb has been made colourless.
            if (value != NoneColor)
                m_originalColor = value;
        }
    }

    protected M3_BombOrbView View
    {
        get { return m_view as M3_BombOrbView; }
    }

    private bool m_firstHit = true;
    protected override bool CanMatch => m_firstHit;

    public M3_BombOrb(M3_SpecialOrbMode mode, int color, float startFreezeTime)
        : base(mode, color, startFreezeTime)
    {
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpecialOrbPrefab(m_originalColor, M3_SpecialOrbType.Bomb);
    }

    public override bool CanChangeColor()
    {
        return base.CanChangeColor() && m_firstHit;
    }

    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        // The neighbour animation runs on every hit, even when the first blast has already gone
        // off.
        InvokeForceAnimation();
        if (!m_firstHit)
            return;

        m_firstHit = false;
        var bombFields = M3_SpecialOrbHelpers.GetBombNeighboursFields(Field, m_bigBomb);
        foreach(var field in bombFields)
        {
            // The event is raised for every field in the area, even when field.Orb is null.
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(field.Orb, this);
            // Empty fields and busy orbs get a delayed field hit instead, so the blast still
            // reaches every field in the area.
            if (field.Orb != null && !field.Orb.Busy)
                field.Orb.FreezeAndHit(View.NeighboursDestroyDelay, false);
            else
                field.HitDelay(View.NeighboursDestroyDelay, false);
        }
        
        // The second blast waits for the board's last action; SecondBombHit unsubscribes itself
        // first, so it runs once per first hit.
        M3_EventSystem.OnLastActionOnBoard += SecondBombHit;
        View.StartBombTickingAnim(m_bigBomb);
    }

    private void SecondBombHit()
    {
        M3_EventSystem.OnLastActionOnBoard -= SecondBombHit;
        InvokeForceAnimation();
        var bombFields = M3_SpecialOrbHelpers.GetBombNeighboursFields(Field, m_bigBomb);
        foreach (var field in bombFields)
        {
            M3_Board.Instance.EventSystem.InvokeOnBeforeHitFromSpecialOrb(field.Orb, this);
            if (field.Orb != null && !field.Orb.Busy)
                field.Orb.FreezeAndHit(View.NeighboursDestroyDelay, false);
            else
                field.HitDelay(View.NeighboursDestroyDelay, false);
        }
        // The bomb's own field takes a centre hit before the orb is removed.
        Field.Hit(true);

        DestroyOrb(false);
    }

    public float FishToTarget(M3_Field target)
    {
        // Returns the view's fly time; the blast runs in the arrival callback and is centred on
        // target, not on the bomb's own field.
        return View.FishFlyToTarget(target.WorldPosition, false, 0, () =>
        {
            var bombFields = M3_SpecialOrbHelpers.GetBombNeighboursFields(target, m_bigBomb);
            foreach (var field in bombFields)
            {
                // On this path the event is raised only for occupied fields, and each field gets a
                // plain Hit rather than the delayed freeze used by the board blasts.
                if (field.Orb != null)
                    M3_EventSystem.Instance.InvokeOnBeforeHitFromSpecialOrb(field.Orb, this);
                field.Hit(false);
            }
            
            InvokeForceAnimation(target);
            DestroyOrb(false);
        });
    }

    protected override bool ProcessInstantMatch(M3_SpecialOrb special)
    {
        {
            M3_BombOrb orbBomb = special as M3_BombOrb;
            if (orbBomb != null)
            {
                ProcessInstantMatch(orbBomb);
                return true;
            }
        }

        {
            M3_LineOrb orbLine = special as M3_LineOrb;
            if (orbLine != null)
            {
                // The bomb is treated as the centre of the line combination.
                ProcessInstantMatch(orbLine, true);
                return true;
            }
        }

        return false;
    }

    private void ProcessInstantMatch(M3_BombOrb bomb)
    {
        // Both bombs are flagged, so whichever of them blasts uses the larger area; hitting this
        // field then starts its PerformHit.
        m_bigBomb = true;
        bomb.m_bigBomb = true;
        Field.Hit(true);
    }

    protected override bool ProcessInstantMatch(M3_Orb orb)
    {
        return false;
    }

    public void ProcessInstantMatch(M3_LineOrb line, bool bombInCenter = false)
    {
        View.BombLineSFX(line.View, bombInCenter);
        line.ProcessInstantMatch(this, bombInCenter);

        // The bomb is consumed here, after the line orb has handled the combination.
        DestroyOrb(false);
    }

    private void InvokeForceAnimation(M3_Field field = null)
    {
        if (field == null)
            field = Field;
        
        // Builds three rings of views: neighbours1 holds the four direct neighbours, neighbours0
        // the diagonal ones (eight minus four), and neighbours2 the large blast area minus both of
        // those.
        var neighbours2 = M3_SpecialOrbHelpers.GetBombNeighboursFields(field, true).Select(x => x.Orb?.View).ToList();
        var neighbours1 = M3_Utils.M3_Helpers.Neighbours4(field).Select(x => x.Orb?.View);
        var neighbours0 = M3_Utils.M3_Helpers.Neighbours8(field).Select(x => x.Orb?.View).ToList();
        neighbours2.RemoveAll(x => neighbours1.Contains(x) || neighbours0.Contains(x));
        neighbours0.RemoveAll(x => neighbours1.Contains(x));

        View.ForceAnimation(neighbours1, neighbours0, neighbours2);
    }
}
