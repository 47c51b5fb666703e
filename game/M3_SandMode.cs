/*
 * Spreads sand underlays onto fields when their orbs are destroyed, matched, converted or
 * recoloured in connection with sand. Each new sand field counts towards the SpreadSand task.
 * BoardCreated turns the mode on only if sand exists at load, sets the task goal, subscribes to
 * board events and draws a frame around the sand. A bit array indexed by field index records sand
 * fields; a bool-list copy of it feeds the frame drawing and is updated on each spread. Two hash
 * sets hold orbs marked to receive sand later, on destruction or conversion, or after a colour
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using AM.AudioSystem;
using MetaModel;
using UniRx;
using UnityEngine;

public class M3_SandMode : M3_Mode {
    private bool m_active;
    private bool m_cachedMatchCheck;
    private M3_Match m_previousMatch;

    [SerializeField] private M3_OrbView m_underlayPrefab;

    [SerializeField] protected GameObject m_dilatateFX;
    [SerializeField] protected AudioSample m_dilatateSound;
    
    [SerializeField] private Transform m_underlayFrameParent;
    [SerializeField] private M3_FramesLogic m_underlayFramesLogic;
    
    /// <summary>
    /// Orbs marked to get sand when destroyed or converted; each mark is removed when used.
    /// </summary>
    readonly HashSet<M3_Orb> m_spreadToOnDestroy = new HashSet<M3_Orb>();
    /// <summary>
    /// Orbs marked to get sand once their colour change completes.
    /// </summary>
    readonly HashSet<M3_Orb> m_spreadToOnColorChange = new HashSet<M3_Orb>();

    private List<bool> m_underlayFieldsList;
    /// <summary>
    /// One bit per board field. It is set for each sand underlay added, including those added while
    /// the level loads.
    /// </summary>
    private System.Collections.BitArray m_underlayFields;
    private bool m_underlayFieldsInitialized;
    private MetaMatch3Task m_sandTask;

    public override bool Active => m_active;

    public override void Init(M3_LevelLoader loader) {
        // LoadField writes into this array through TryToAddSandUnderlay, so this must run before
        // fields are loaded.
        m_underlayFields = new System.Collections.BitArray(M3_Board.Instance.GetFieldList().Count);
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader) {
        int stage = fieldDescriptor.UnderlayStage;
        if (stage >= 3 && stage <= 3) {
            TryToAddSandUnderlay(field);
        }
    }

    public override bool CreateOrb(M3_Field field) {
        return false;
    }

    public override int GetFishPriority(M3_Orb orb) {
        // Orbs with no field, or sitting on sand, get priority 0.
        if (orb.Field == null || HasSandUnderlay(orb.Field)) {
            return 0;
        }

        return M3_FishOrb.SandPriority;
    }

    public override void BoardCreated() {
        base.BoardCreated();
        List<M3_Field> fields = M3_Board.Instance.GetFieldList();
        m_active = fields.Any(f => f.Underlay is M3_SandUnderlay);
        if (!m_active) {
            return;
        }
        m_sandTask = M3_Board.Instance.GetTask(MetaMatch3TaskType.SpreadSand);
        if (m_sandTask != null) {
            
            // The goal is the number of fields that can hold an orb minus the fields already
            // sanded: with 60 and 8, the task needs 52.
            int countFieldsWithOrb = fields.Count(f => f.CanKeepOrb);
            int countFieldsWithSand = fields.Count(f => f.Underlay is M3_SandUnderlay);
            int fieldsCountTask = countFieldsWithOrb - countFieldsWithSand;
            m_sandTask.AssignedCount = fieldsCountTask;
            m_sandTask.FulfilledCount = 0;
        }
        M3_EventSystem.OnOrbBeforeDestroy += OnOrbBeforeDestroy;
        M3_EventSystem.OnInstantMatch += OnInstantMatch;
        M3_EventSystem.OnBeforeHitFromSpecialOrb += OnBeforeHitFromSpecialOrb;
        M3_EventSystem.OnBeforeHitFromTool += OnBeforeHitFromTool;
        M3_EventSystem.OnOrbConverted += OnOrbConverted;
        M3_EventSystem.OnOrbWillChangeColor += OnOrbWillChangeColor;
        M3_EventSystem.OnOrbChangedColor += OnOrbChangedColor;

        // The list exists only from here on; RefreshFrames checks m_underlayFieldsInitialized, so
        // spreads during loading skip frame updates.
        InitUnderlayBoolList();
        if(m_underlayFramesLogic != null)
            m_underlayFramesLogic.DrawFrame(m_underlayFieldsList, M3_Board.Instance.BoardSize, m_underlayFrameParent, M3_Board.Instance.OrbDistance, "Default", true);
    }

    private void InitUnderlayBoolList() {
        var rawFields = new bool[m_underlayFields.Length];
        m_underlayFields.CopyTo(rawFields, 0);
        m_underlayFieldsList = rawFields.ToList();

        m_underlayFieldsInitialized = true;
    }

    // orb event
    private void OnOrbChangedColor(M3_Orb orb, int color, M3_SpecialOrb source) {
        // The second half of a two-step mark: OnOrbWillChangeColor records the orb, and only a
        // recorded orb gets sand here.
        if (m_spreadToOnColorChange.Remove(orb)) {
            TryToAddSandUnderlayAndIncreaseTask(orb);
        }
    }

    private void OnOrbWillChangeColor(M3_Orb orb, int color, M3_SpecialOrb source) {
        // Marks a recoloured orb only when the special orb causing it stands on sand.
        if (orb != null && source != null && HasSandUnderlay(source.Field)) {
            m_spreadToOnColorChange.Add(orb);
        }
    }

    private void OnOrbConverted(M3_Orb orb) {
        // A converted orb that was marked for destruction gets its sand now instead.
        if (m_spreadToOnDestroy.Remove(orb)) {
            TryToAddSandUnderlayAndIncreaseTask(orb);
        }
    }

    // effects event
    private void OnBeforeHitFromSpecialOrb(M3_Orb targetOrb, M3_SpecialOrb specialOrb) {
        // Stage orbs never receive sand from special-orb hits.
        if (targetOrb == null || specialOrb == null || targetOrb is M3_StageOrb) {
            return;
        }
        // The special orb may already have left its field, so its previous field is used.
        M3_Field field = specialOrb.Field ?? specialOrb.PreviousField;

        // squid should be spreaded only when he jumps
        if (targetOrb is M3_SquidOrb squidOrb) {
            // Waits up to 1.5 s for the squid's first hit and spreads only if the special orb's
            // field has sand then. When that field has no sand yet, the check is pushed one more
            // frame. The squid still goes through the marking below as well.
            var squidObservable = squidOrb.OnHitAsObservable
                                          .Timeout(System.TimeSpan.FromSeconds(1.5))
                                          .Take(1)
                                          .Where(_ => HasSandUnderlay(field));
            if (!HasSandUnderlay(field)) {
                squidObservable = squidObservable.DelayFrame(1);
            }
            squidObservable.Subscribe(_ => TryToAddSandUnderlayAndIncreaseTask(squidOrb));
        }

        if (HasSandUnderlay(field)) {
            m_spreadToOnDestroy.Add(targetOrb);
        }
        else {
            // edge case -> empty orb space hit by balloon and falling down to collect sand
            Observable.NextFrame()
                      .Subscribe(_ => {
                          // Rechecked one frame later; if sand arrived, the orb is marked and
                          // handled as if it were being destroyed now.
                          if (HasSandUnderlay(field)) {
                              m_spreadToOnDestroy.Add(targetOrb);
                              OnOrbBeforeDestroy(targetOrb, false);
                          }
                      });
        }
    }

    private void OnBeforeHitFromTool(M3_Orb targetOrb, M3_Field selectedField, MetaTool tool) {
        if (targetOrb == null) {
            return;
        }

        // Only the Cross and Wand tools spread sand from the selected field.
        if (tool.Type != MetaResourceType.Cross && tool.Type != MetaResourceType.Wand) {
            return;
        }

        if (selectedField == null) {
            return;
        }

        if (HasSandUnderlay(selectedField)) {
            m_spreadToOnDestroy.Add(targetOrb);
        }
    }

    public override void BoardUnloaded() {
        base.BoardUnloaded();
        // Only the destroy marks are cleared; the colour-change set is kept.
        m_spreadToOnDestroy.Clear();
    }

    // target replacement
    private void OnInstantMatch(IList<M3_Orb> orbs) {
        // Nothing happens unless at least one matched orb is on sand, judged by its current or
        // previous field.
        if (orbs == null || !orbs.Any(o => HasSandUnderlay(o.Field ?? o.PreviousField))) {
            return;
        }

        // With a fish orb in the match, each field is sanded directly, with one task step per new
        // sand field. The loop below then finds those fields already taken, so none is counted
        // twice.
        if (orbs.Any(o => o is M3_FishOrb)) {
            foreach (M3_Orb orb in orbs) {
                if (TryToAddSandUnderlay(orb.Field ?? orb.PreviousField)) {
                    M3_Board.Instance.PerformTask(MetaMatch3TaskType.SpreadSand, null);
                }
            }
        }

        foreach (M3_Orb orb in orbs) {
            TryToAddSandUnderlayAndIncreaseTask(orb);
        }
    }

    private void OnOrbBeforeDestroy(M3_Orb orb, bool hitCenter) {
        if (HasSandUnderlay(orb)) {
            return;
        }
        // Spreads if the orb was marked, or if it is a non-stage orb whose field is in the current
        // match group and some field of that group has sand.
        if (m_spreadToOnDestroy.Remove(orb) ||
                (!(orb is M3_StageOrb) && IsInCurrentMatchGroup(orb.Field) && CurrentMatchGroupHasSandUnderlay())) {
            TryToAddSandUnderlayAndIncreaseTask(orb);
        }
    }

    private void TryToAddSandUnderlayAndIncreaseTask(M3_Orb orb) {
        if (orb == null) {
            return;
        }

        if (TryToAddSandUnderlay(orb)) {
            M3_Board.Instance.PerformTask(MetaMatch3TaskType.SpreadSand, null);
        }
    }

    /// <summary>
    /// Uses the orb's current field; an orb with no field uses its previous field only when it also
    /// has no view.
    /// </summary>
    private bool TryToAddSandUnderlay(M3_Orb orb) {
        if (orb == null) {
            return false;
        }

        if (orb.Field != null) {
            return TryToAddSandUnderlay(orb.Field);
        }

        if (orb.View == null) {
            return TryToAddSandUnderlay(orb.PreviousField);
        }

        return false;
    }

    private bool TryToAddSandUnderlay(M3_Field field) {
        // A field holds one underlay, so any existing underlay, sand or not, blocks the spread.
        if (field == null || field.Underlay != null) {
            return false;
        }

        var sandUnderlay = new M3_SandUnderlay();
        // Subscribed before CreateView, because CreateView raises OnUnderlaySpread and that
        // triggers the frame redraw.
        sandUnderlay.OnUnderlaySpread += RefreshFrames;
        field.Underlay = sandUnderlay;
        sandUnderlay.CreateView(m_underlayPrefab);
        m_underlayFields[field.Index] = true;
        M3_Utils.M3_Helpers.SetParticlesActive(m_dilatateFX, true);
        M3_LowPriorityAudio.TryPlayOnce(m_dilatateSound);
        return true;
    }

    private void RefreshFrames(M3_SandUnderlay underlay) {
        if(m_underlayFramesLogic != null && m_underlayFieldsInitialized) {
            // Destroys every existing frame piece and redraws the whole frame from the updated
            // list.
            m_underlayFieldsList[underlay.Field.Index] = true;
        
            foreach (Transform t in m_underlayFrameParent.transform) {
                Destroy(t.gameObject);
            }
        
            m_underlayFramesLogic.DrawFrame(m_underlayFieldsList, M3_Board.Instance.BoardSize, m_underlayFrameParent, M3_Board.Instance.OrbDistance, "Default", true);
        }
    }

    private bool IsInCurrentMatchGroup(M3_Field field) {
        if (field == null || M3_Board.Instance == null) {
            return false;
        }

        M3_Match? match = M3_Board.Instance.CurrentMatchGroup;
        return match != null && match.Value.MatchedFields.Contains(field);
    }

    private bool CurrentMatchGroupHasSandUnderlay() {
        if (M3_Board.Instance == null) {
            return false;
        }

        M3_Match? match = M3_Board.Instance.CurrentMatchGroup;
        if (match == null) {
            return false;
        }

        // While the board reports a match equal to the last one checked, the cached answer is
        // reused instead of scanning its fields again.
        if (match.Value.Equals(m_previousMatch)) {
            return m_cachedMatchCheck;
        }

        m_previousMatch = match.Value;
        // True if any field in the current match group has a sand underlay.
        m_cachedMatchCheck = m_previousMatch.MatchedFields.Any(HasSandUnderlay);
        return m_cachedMatchCheck;
    }

    /// <summary>
    /// Resolves the orb's field the same way as TryToAddSandUnderlay(M3_Orb).
    /// </summary>
    private static bool HasSandUnderlay(M3_Orb orb) {
        if (orb == null) {
            return false;
        }

        if (orb.Field != null) {
            return HasSandUnderlay(orb.Field);
        }

        if (orb.View == null) {
            return HasSandUnderlay(orb.PreviousField);
        }

        return false;
    }

    private static bool HasSandUnderlay(M3_Field field) {
        // A null field yields false.
        return field?.Underlay is M3_SandUnderlay;
    }

    private int CountFieldsWithoutSand() {
        M3_Board board = M3_Board.Instance;
        if (board == null) {
            return 0;
        }
        return board.GetFieldList().Count(f => f.Underlay is M3_SandUnderlay);
    }
}
