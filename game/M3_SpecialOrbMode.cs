/*
 * Creates special orbs and applies powerups for a match-3 mode. Orb logic objects are built by a
 * switch over M3_SpecialOrbType, each given this mode, a color and a freeze time. Their view
 * prefabs are looked up by type and color. ProcessMatch turns a larger-than-basic match into one
 * special orb on an emptied matched field, flying copies of the other ordinary orbs into it.
 * Instant matches of two orbs are delegated to a special orb's own InstantMatch. The powerup
 * methods convert existing board orbs, picked at random or by position, into color bombs, bombs or
 * lines.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using AM.AudioSystem;
using UniRx;
using AM.MetaSystem;
using M3_Utils;

public class M3_SpecialOrbMode : M3_Mode
{
    #region Fields

    [Header("Prefabs")]
    [SerializeField]
    List<M3_SpecialOrbView> m_fishPrefebs;
    [SerializeField]
    List<M3_SpecialOrbView> m_lineHorizontalPrefebs;
    [SerializeField]
    List<M3_SpecialOrbView> m_lineVerticalPrefebs;
    [SerializeField]
    List<M3_SpecialOrbView> m_bombPrefebs;
    [SerializeField]
    List<M3_SpecialOrbView> m_paintBombPrefebs;
    [SerializeField]
    M3_SpecialOrbView m_colorBombPrefab;

    [SerializeField]
    float m_convertAnimTime = 0.1f; /* time for converting animation to special fish(orb) */

    /// <summary>
    /// Filled in Awake in a fixed order. GetSpecialOrbPrefab uses the integer value of
    /// M3_SpecialOrbType as the outer index, so 0 is the fish list, 1 horizontal line, 2 vertical
    /// line, 3 bomb and 4 paint bomb; each inner list is indexed by color.
    /// </summary>
    List<List<M3_SpecialOrbView>> m_allColorPrefabs;

    bool m_doubleFishEnabled;

    public bool DoubleFishEnabled { get => m_doubleFishEnabled; private set => m_doubleFishEnabled = value; }

    #endregion

    #region Properties

    public override bool Active
    {
        get { return true; }
    }

    #endregion

    #region Methods

    #region Unity Meth

    void Awake()
    {
        m_allColorPrefabs = new List<List<M3_SpecialOrbView>>
        {
            m_fishPrefebs,
            m_lineHorizontalPrefebs,
            m_lineVerticalPrefebs,
            m_bombPrefebs,
            m_paintBombPrefebs
        };
    }

    #endregion

    public override bool CreateOrb(M3_Field field)
    {
        return false;
    }

    public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        // Only an empty field whose descriptor names a special type gets an orb. The call is the
        // color-and-type overload, not the field overload that returns false.
        if (field.Orb == null && fieldDescriptor.SpecialOrbType != M3_SpecialOrbType.None)
        {
            field.Orb = CreateOrb(fieldDescriptor.OrbColor, fieldDescriptor.SpecialOrbType);
        }
    }

    public M3_SpecialOrbView GetSpecialOrbPrefab(int color, M3_SpecialOrbType specialOrbType)
    {
        // Color bombs use one prefab for every color. Every other type needs a list at its enum
        // index with an entry for the color.
        if (specialOrbType == M3_SpecialOrbType.ColorBomb)
            return m_colorBombPrefab;
        return m_allColorPrefabs[(int)specialOrbType][color];
    }

    public M3_SpecialOrb CreateRandomSpecialOrb(int color)
    {
        // The drawn integer is cast straight to the enum, so which types can appear depends on the
        // range bounds and the enum's numeric values.
        var specialType = (M3_SpecialOrbType)M3_Board.Instance.RandomController.rand.UniformRangeInt(1, 4);
        return CreateOrb(color, specialType);
    }

    /// <summary> Create special orb object (logic only) with the given type and color  </summary>
    /// <param name="color">Color of the given orb</param>
    /// <param name="specialType">Type of the given orb</param>
    /// <returns> New created special orb </returns>
    public M3_SpecialOrb CreateOrb(int color, M3_SpecialOrbType specialType)
    {
        return CreateOrb(color, specialType, 0);
    }

    private M3_SpecialOrb CreateOrb(int color, M3_SpecialOrbType specialType, float freezeTime)
    {
        M3_SpecialOrb orb = null;
        // A type not listed here, such as None, leaves orb null, and null is returned.
        switch (specialType)
        {
            case M3_SpecialOrbType.Fish:
                orb = new M3_FishOrb(this, color, freezeTime);
                break;
            case M3_SpecialOrbType.Line_Horizontal:
            case M3_SpecialOrbType.Line_Vertical:
                orb = new M3_LineOrb(this, color, specialType == M3_SpecialOrbType.Line_Vertical, freezeTime);
                break;
            case M3_SpecialOrbType.Bomb:
                orb = new M3_BombOrb(this, color, freezeTime);
                break;
            case M3_SpecialOrbType.PaintBomb:
                orb = new M3_PaintBombOrb(this, color, freezeTime);
                break;
            case M3_SpecialOrbType.ColorBomb:
                orb = new M3_ColorBombOrb(this, color, freezeTime);
                break;
        }
        return orb;
    }

    /// <summary> Try to create special orb (with view) at the given field from set of matched orbs  </summary>
    /// <param name="match">Set of matched orbs</param>
    /// <returns> Create successefully or not </returns>
    public bool ProcessMatch(M3_Match match)
    {
        // A plain three-in-a-row returns false at once, without touching any field.
        if (match.Shape.Type == M3_MatchShapeType.Shape_3)
            return false;
        if (match.MatchedFields.Any(f => f.Orb == null))
        {
            Debug.LogError("One of matched field has no orb");
            return false;
        } 

        int newOrbColor = match.MatchedFields[0].Orb.Color;

        // The snapshot is taken before the hits below, which can clear Field.Orb. Ordering by
        // LastMoveTime descending puts the most recently moved orb first.
        List<(M3_Field Field, M3_OrbView Prefab, bool OrdinaryOrb)> orbPrefabs = match.MatchedFields
            .OrderByDescending(f => f.Orb.LastMoveTime)
            .Select(f => (f, f.Orb.Prefab, f.Orb.OrdinaryOrb)).ToList();

        foreach (M3_Field field in match.MatchedFields) /* destroy old, but don't delete orb view */
        {
            // Each matched orb's field is hit with the default destroy animation skipped; the
            // fly-in copies below stand in for it.
            field.Orb.SkipDefaultDestroyAnim = true;
            field.Orb.Field.Hit(true);
        }

        // The destination is the first snapshot entry whose field is empty after the hits. If no
        // hit emptied a field, no special orb is made and false is returned.
        var destinationField = orbPrefabs.Where(p => p.Field.Orb == null).Select(p => p.Field).FirstOrDefault();
        if (destinationField == null)
        {
            Debug.LogWarning($"Can't create special orb");
            return false;
        }

        // Only the other emptied fields that held an ordinary orb get a temporary copy of their
        // old view. Each copy flies to the destination over m_convertAnimTime, shrinks with half
        // that time given twice to ScaleTo, and is destroyed when its flight ends.
        foreach (var orb in orbPrefabs.Where(p => p.Field.Orb == null && p.Field != destinationField && p.OrdinaryOrb))
        {
            M3_OrbView tempView = M3_OrbPool.Instance.CreateOrbView(
                    orb.Field.WorldPosition, orb.Prefab,
                    M3_OrbPool.M3_PrefabParent.CreateSpecialOrbParent);

            tempView.FlyTo(
                destinationField.WorldPosition,
                m_convertAnimTime,
                false,
                () => tempView.DestroyView());
            tempView.ScaleTo(0f, m_convertAnimTime/2f, m_convertAnimTime/2f);
        }

        var specialOrbType = M3_SpecialOrbType.Fish;

        // A five gives a color bomb. A four gives a line across the match, so a horizontal four
        // yields Line_Vertical. T, L and 4-3-T shapes give a bomb. Squares, and any shape not
        // listed, give a fish.
        switch (match.Shape.Type)
        {
            case M3_MatchShapeType.Shape_5:
                specialOrbType = M3_SpecialOrbType.ColorBomb;
                break;
            case M3_MatchShapeType.Shape_4:
                specialOrbType = match.Shape.Horizontal
                    ? M3_SpecialOrbType.Line_Vertical
                    : M3_SpecialOrbType.Line_Horizontal;
                break;
            case M3_MatchShapeType.Shape_4_3_T:
            case M3_MatchShapeType.Shape_3_L:
            case M3_MatchShapeType.Shape_3_T:
                specialOrbType = M3_SpecialOrbType.Bomb;
                break;
            case M3_MatchShapeType.Shape_3_Square:
            case M3_MatchShapeType.Shape_Square:
                specialOrbType = M3_SpecialOrbType.Fish;
                break;
        }

        // The destination is locked, and the new orb is frozen for twice the convert time,
        // outlasting the copies' flight; for example, 0.1 s of animation gives 0.2 s.
        destinationField.DenyAccess();
        destinationField.Orb = CreateOrb(newOrbColor, specialOrbType, m_convertAnimTime * 2f);
        destinationField.Orb.InitView();

        // The destination now holds the new orb, so this locks only the other emptied fields, for
        // the same doubled time.
        foreach (var orb in orbPrefabs.Where(p => p.Field.Orb == null))
            orb.Field.DenyAccess(m_convertAnimTime * 2f);

        if (M3_EventSystem.Initialized)
            M3_EventSystem.Instance.InvokeOnCollectPowerGold(destinationField.Orb as M3_SpecialOrb);

        return true;
    }

    public bool ProcessInstantMatch(List<M3_Orb> orbs)
    {
        if (orbs.Count < 2)
            return false;
        
        // The as-cast leaves null for an ordinary orb, so an orb's InstantMatch runs only if that
        // orb is special. The second orb is tried only if the first is ordinary or declines.
        var specialOrbs = orbs.Select(orb => orb as M3_SpecialOrb).ToList();
        if (specialOrbs[0] != null && specialOrbs[0].InstantMatch(specialOrbs[1], orbs[1]))
            return true;
        if (specialOrbs[1] != null && specialOrbs[1].InstantMatch(specialOrbs[0], orbs[0]))
            return true;
      
        return false;
    }

    public bool InstantMatchValid(List<M3_Orb> orbs)
    {
        if (orbs == null || orbs.Count < 2 || orbs[0] == null || orbs[1] == null)
            return false;

        int specialCount = orbs.OfType<M3_SpecialOrb>().Where(o => o != null).Count();
        if (specialCount == 2)
            return true;
        if (specialCount == 0)
            return false;

        // Sorting on "is not special" puts the single special orb first, since false sorts before
        // true. The pair is then valid only for a color bomb or paint bomb beside an orb that has
        // a color.
        orbs = orbs.OrderBy(o => o as M3_SpecialOrb == null).ToList();
        return (orbs[0] is M3_ColorBombOrb || orbs[0] is M3_PaintBombOrb) && orbs[1].Color != M3_Orb.NoneColor;
    }

    public override int GetFishPriority(M3_Orb orb)
    {
        return 0;
    }

    #endregion
    
    public override void BoardCreated()
    {
        if (!MetaManager.Initialized || !MetaControllers.Initialized || !Match3Scene.Instantiated)
            return;

        Match3Scene scene = Match3Scene.EarlyInstance;

        Action createBoosters = () =>
        {
            foreach (BoostersController boostersController in MetaControllers.Instance.Get<BoostersController>())
            {
                boostersController.ActivateIfSelected(this);
            }
        };

        // If the scene's opening sequence has already finished, boosters activate now. Otherwise
        // the first true value from OnPerformedInitialSequence triggers them exactly once.
        if (scene.PerformedInitialSequence)
        {
            createBoosters();
            return;
        }

        scene.OnPerformedInitialSequence
            .Where(x => x)
            .Take(1)
            .Subscribe(x => createBoosters());
    }

    public void ActivateDoubleFishPowerUp()
    {
        // The flag is set before the event is raised; M3_BoardSfx listens on
        // OnDoubleFishPowerupActivated and plays its booster timeline.
        DoubleFishEnabled = true;
        M3_EventSystem.Instance.InvokeOnDoubleFishPowerupActivated();
    }

    public void CreateCameleonPowerUp()
    {
        // Candidates are ordinary orbs with no overlay on either the field or the orb. The query
        // is lazy, so Count and ElementAt each run it again over the board.
        var fields = M3_Board.Instance.GetFieldList().Where(f => f.Orb != null && f.Overlay == null && f.Orb.Overlay == null && f.Orb.OrdinaryOrb);
        var orbs = fields.Select(f => f.Orb);
        if (orbs.Count() == 0)
        {
            Debug.LogError($"CreateCameleonPowerUp: target orb not found");
            return;
        }

        M3_Orb targetOrb = orbs.ElementAt(M3_Board.Instance.RandomController.rand.UniformRangeInt(0, orbs.Count()));
        M3_SpecialOrb specialOrb = CreateOrb(targetOrb.Color, M3_SpecialOrbType.ColorBomb);
        specialOrb.CreatedAsPowerup = true;
        targetOrb.ConvertToOrb(specialOrb);
    }
    /// <summary>
    /// Checks the field and its orb, and reports not found if either is missing.
    /// </summary>
    public void CreateCameleonPowerUp(Vector2Int position, float delay = 0f)
    {
        var field = M3_Board.Instance.GetField(position);
        if (field == null || field.Orb == null)
        {
            Debug.LogError($"CreateCameleonPowerUp: target orb not found");
            return;
        }

        // Unlike the random overload, this converts whatever orb is at the position, ordinary or
        // not, and the conversion waits for delay through FreezeAndConvertToOrb.
        M3_Orb targetOrb = field.Orb;
        M3_SpecialOrb specialOrb = CreateOrb(targetOrb.Color, M3_SpecialOrbType.ColorBomb);
        specialOrb.CreatedAsPowerup = true;
        targetOrb.FreezeAndConvertToOrb(delay, specialOrb);
    }

    public void CreateBombAndLinePowerUp()
    {
        var orbs = M3_Board.Instance.GetFieldList().Where(f => f.Orb != null && f.Overlay == null && f.Orb.Overlay == null && f.Orb.OrdinaryOrb)
            .Select(f => f.Orb).OrderBy(o => M3_Board.Instance.RandomController.rand.uniform);
        M3_Orb[] targetOrbs = new M3_Orb[2];

        // Candidates use the color-bomb filter and are shuffled by a random sort key. The loop
        // walks them until one has an eligible 4-neighbour, chosen at random. If none has one,
        // targetOrbs[1] stays null and nothing is converted.
        foreach (var orb in orbs)
        {
            targetOrbs[0] = orb;
            targetOrbs[1] = orb.Field.Neighbours4().Where(f => f.Orb != null && f.Overlay == null && f.Orb.Overlay == null && f.Orb.OrdinaryOrb)
                .Select(f => f.Orb).OrderBy(o => M3_Board.Instance.RandomController.rand.uniform).FirstOrDefault();
            if (targetOrbs[1] != null)
                break;
        }

        if (targetOrbs[1] == null)
        {
            Debug.LogError($"CreateCameleonPowerUp: target orbs not found");
            return;
        }

        M3_SpecialOrb bomb = CreateOrb(targetOrbs[0].Color, M3_SpecialOrbType.Bomb);
        // The line orb takes its neighbour's color and a random orientation: horizontal when the
        // draw is below 0.5.
        M3_SpecialOrb line = CreateOrb(targetOrbs[1].Color, 
            M3_Board.Instance.RandomController.rand.uniform < 0.5f ? M3_SpecialOrbType.Line_Horizontal : M3_SpecialOrbType.Line_Vertical);
        bomb.CreatedAsPowerup = true;
        line.CreatedAsPowerup = true;

        targetOrbs[0].ConvertToOrb(bomb);
        targetOrbs[1].ConvertToOrb(line);
    }

    public void CreateBombAndLinePowerUp(Vector2Int bombPosition, Vector2Int linePosition, M3_SpecialOrbType type, float delay = 0f)
    {
        var bombField = M3_Board.Instance.GetField(bombPosition);
        var lineField = M3_Board.Instance.GetField(linePosition);
        if (bombField == null || lineField == null || bombField.Orb == null || lineField.Orb == null)
        {
            Debug.LogError($"CreateBombAndLinePowerUp: target orb not found");
            return;
        }

        M3_SpecialOrb bomb = CreateOrb(bombField.Orb.Color, M3_SpecialOrbType.Bomb);
        // Here the caller picks the line orb's type, and whatever type is passed is built at
        // linePosition.
        M3_SpecialOrb line = CreateOrb(lineField.Orb.Color, type);
        bomb.CreatedAsPowerup = true;
        line.CreatedAsPowerup = true;

        bombField.Orb.FreezeAndConvertToOrb(delay, bomb);
        lineField.Orb.FreezeAndConvertToOrb(delay, line);
    }
}
