/*
 * A line special orb that clears the whole row or column through its cell, chosen by m_vertical. A
 * normal hit gathers that line with M3_SpecialOrbHelpers.GetLineFields, starts the view's push
 * animation for the neighbouring parallel lines, schedules the hits and then removes the orb.
 * Instant matches do one of three things: two line orbs combine into a cross, a bomb pairing is
 * handed to the bomb, or the public overload runs the bomb's sweep of three rows and then three
 * columns. FishToTarget runs the same line clear at another field once the view's flight finishes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[M3_CloudConvertPermission]
public class M3_LineOrb : M3_SpecialOrb
{
    /// <summary>
    /// Chooses the axis that is cleared. It is flipped during a line-plus-line match, which also
    /// changes what Type reports afterwards.
    /// </summary>
    private bool m_vertical;

    public override M3_SpecialOrbType Type => m_vertical
        ? M3_SpecialOrbType.Line_Vertical
        : M3_SpecialOrbType.Line_Horizontal;

    public override bool CanInstantMatch => true;

    public M3_LineOrbView View => m_view as M3_LineOrbView;
    public bool Vertical => m_vertical;

    public M3_LineOrb(M3_SpecialOrbMode mode, int color, bool vertical, float startFreezeTime) : base(mode, color,
        startFreezeTime)
    {
        m_vertical = vertical;
    }

    protected override M3_OrbView GetPrefab()
    {
        return m_mode.GetSpecialOrbPrefab(Color, m_vertical ? M3_SpecialOrbType.Line_Vertical : M3_SpecialOrbType.Line_Horizontal);
    }

    /// <summary>
    /// The orb's own field is not in the list because GetLineFields leaves out the central field by
    /// default. DestroyOrb removes the orb itself after the hits are scheduled.
    /// </summary>
    protected override void PerformHit(bool hitCenter, ref bool consumeHit)
    {
        var fields = new List<M3_Field>();
        M3_SpecialOrbHelpers.GetLineFields(Field, fields, m_vertical);
        InvokeForceAnimation(fields);
        HitFields(fields);
        DestroyOrb(hitCenter);
    }

    protected override bool ProcessInstantMatch(M3_SpecialOrb special)
    {
        if (special is M3_LineOrb line)
        {
            ProcessInstantMatch(line);
            return true;
        }

        if (special is M3_BombOrb bomb)
        {
            // The bomb decides the combined effect, and returning true tells the caller the pair
            // is handled.
            bomb.ProcessInstantMatch(this);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Rows are hit first with a base delay of 1 s, skipping the two orbs of the pair. Columns
    /// follow in a delayed action after 2 s and have no such filter. When bombInCenter is false,
    /// the sweep is centred on this orb's field.
    /// </summary>
    public void ProcessInstantMatch(M3_BombOrb bomb, bool bombInCenter)
    {
        var centerField = bombInCenter ? bomb.Field : Field;
        var tripleCrossHorizontal = M3_SpecialOrbHelpers.GetTripleCrossHorizontalFields(centerField);

        HitFields(tripleCrossHorizontal.Where(f => f.Orb != this && f.Orb != bomb), centerField, 1f);

        M3_Board.Instance.StartDelayedAction(2f, () =>
        {
            var tripleCrossVertical = M3_SpecialOrbHelpers.GetTripleCrossVerticalFields(centerField);
            HitFields(tripleCrossVertical, centerField, 0);
        });
        DestroyOrb();
    }

    private void ProcessInstantMatch(M3_LineOrb line)
    {
        // This transient view shows the perpendicular line in the partner's colour at this orb's
        // position and exists only for the combine animation.
        var newOrbPrefab =
            m_mode.GetSpecialOrbPrefab(line.Color, m_vertical ? M3_SpecialOrbType.Line_Horizontal : M3_SpecialOrbType.Line_Vertical);
        var newOrbView = M3_OrbPool.Instance.CreateOrbView(Position, newOrbPrefab);
        newOrbView.AnimAndDestroyView();

        // The partner disappears without its own destroy animation, leaving the transient view as
        // the visual.
        line.View.SkipDestroyAnim = true;
        line.DestroyOrb();

        // GetSingleCross returns the row and the column without the centre field, so this single
        // schedule hits both axes.
        var fields = M3_SpecialOrbHelpers.GetSingleCross(Field);
        HitFields(fields);
        // GetLineFields appends to the list it is given, so the lists sent to the animation still
        // hold the cross fields along with this axis.
        M3_SpecialOrbHelpers.GetLineFields(Field, fields, m_vertical);
        InvokeForceAnimation(fields, Field);

        // Flipping the axis lets InvokeForceAnimation animate the other line. It also changes Type
        // for the rest of the orb's life.
        m_vertical = !m_vertical;

        M3_SpecialOrbHelpers.GetLineFields(Field, fields, m_vertical);
        InvokeForceAnimation(fields, Field);
        DestroyOrb();
    }

    public float FishToTarget(M3_Field target)
    {
        // The hits happen in the flight callback and are centred on target, so delays grow with
        // distance from target, not from this orb's field. The returned float comes straight from
        // FishFlyToTarget.
        return View.FishFlyToTarget(target.WorldPosition, false, 0, () =>
        {
            var fields = new List<M3_Field>();
            M3_SpecialOrbHelpers.GetLineFields(target, fields, m_vertical);
            InvokeForceAnimation(fields, target);
            HitFields(fields, target, 0);
            DestroyOrb();
        });
    }

    protected override bool ProcessInstantMatch(M3_Orb orb)
    {
        return false;
    }

    /// <summary>
    /// field defaults to the orb's own cell. The two lines parallel to the cleared one (right and
    /// left of a column, above and below a row) are collected with their central cells included.
    /// They are passed as views, with null entries for empty fields.
    /// </summary>
    private void InvokeForceAnimation(List<M3_Field> toBeDestroyed, M3_Field field = null)
    {
        if (field == null)
            field = Field;

        var frontDirection = m_vertical ? M3_Utils.Direction.Right : M3_Utils.Direction.Up;
        var backDirection = m_vertical ? M3_Utils.Direction.Left : M3_Utils.Direction.Down;

        var frontField = field.GetFieldInDir(frontDirection);
        var backField = field.GetFieldInDir(backDirection);

        var orbsBehind = new List<M3_Field>();
        var orbsInFront = new List<M3_Field>();

        if (frontField != null)
        {
            M3_SpecialOrbHelpers.GetLineFields(frontField, orbsInFront, m_vertical, true);
        }

        if (backField != null)
        {
            M3_SpecialOrbHelpers.GetLineFields(backField, orbsBehind, m_vertical, true);
        }

        View.ForceAnimation(toBeDestroyed.Select(x => x.Orb?.View).ToList(),
            orbsInFront.Select(x => x.Orb?.View).ToList(), orbsBehind.Select(x => x.Orb?.View).ToList(), m_vertical);
    }
}
