/*
 * Manages feather and feather-eater orbs on the match-3 board. It places feathers in configured
 * columns up to a cap, refills them during play, and animates each destroyed feather flying to an
 * eater. The orbs report themselves through FeatherCreated/FeatherDestroyed and
 * EaterCreated/EaterDestroyed, which fill the two sets that the counts, Active and eater selection
 * read. Each flight object stays in m_flyingFeathers until it lands or fades, so Busy is true
 * while any feather is in the air. When the board goes quiet, eaters first try to climb, and they
 * try to fly away only if none of them moved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class M3_FeathersMode : M3_Mode
{
    /// <summary>
    /// Eaters that can still accept a feather; SelectEater tries these first and falls back to any
    /// eater.
    /// </summary>
    private static readonly Func<M3_FeatherEaterOrb, bool> CanMoveUpFilter = e=> e.CanAcceptFeather();

    /// <summary>
    /// Filled only through EaterCreated and EaterDestroyed; being a HashSet, a duplicate
    /// registration leaves the count unchanged.
    /// </summary>
    private readonly HashSet<M3_FeatherEaterOrb> m_eaters=new HashSet<M3_FeatherEaterOrb>();
    private readonly HashSet<M3_FeatherOrb> m_feathers=new HashSet<M3_FeatherOrb>();
    
    private int m_maxEaterCount;
    private int m_maxFeathersCount;

    [SerializeField] private List<M3_OrbView> m_eaterPrefabs=new List<M3_OrbView>();
    [SerializeField] private List<M3_OrbView> m_featherPrefabs=new List<M3_OrbView>();
    /// <summary>
    /// Flight effect objects still animating; a non-empty list makes Busy true, and BoardUnloaded
    /// destroys whatever is left.
    /// </summary>
    private readonly List<GameObject> m_flyingFeathers=new List<GameObject>(4);
    /// <summary>
    /// Zero-based column indices where feathers may appear; null when the level defines none, which
    /// keeps the mode inactive.
    /// </summary>
    private List<int> m_featherColumns;

    private int FeathersCount => m_feathers.Count;
    private int EatersCount => m_eaters.Count;
    public override bool Busy => m_flyingFeathers.Count>0;
    public override bool Active => m_featherColumns!=null && m_eaters!=null && EatersCount>0;

    public override void Init(M3_LevelLoader loader)
    {
        loader.GetFeathersData(ref m_featherColumns,ref m_maxFeathersCount);
        // The level lists columns from 1; the pre-decrement turns each into a board x index, so
        // column 1 becomes x 0.
        if(m_featherColumns!=null)
            m_featherColumns=m_featherColumns.ConvertAll(f=> --f);
    }

    public override void LoadField(M3_Field field,M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
    {
        if (fieldDescriptor.Feather)
        {
            field.Orb=CreateFeatherOrb(fieldDescriptor.HasColor() ? fieldDescriptor.OrbColor : M3_Orb.UndefinedColor);
            return;
        }

        if (fieldDescriptor.FeatherEater)
        {
            field.Orb=CreateEaterOrb(fieldDescriptor.HasColor() ? fieldDescriptor.OrbColor : M3_Orb.UndefinedColor);
        }
    }

    public override void FieldsLoaded(IEnumerable<M3_Field> emptyFields)
    {
        // Nothing to place once the cap is reached or the level has no feather columns.
        if(FeathersCount>=m_maxFeathersCount || m_featherColumns==null)
            return;
        
        // Empty fields in feather columns, shuffled by sorting on a random draw, so the capped
        // feathers land in random spots of those columns.
        var possibleFields=emptyFields.Where(field=>m_featherColumns.Contains(field.BoardPosition.x)).OrderBy(field=>M3_Board.Instance.RandomController.rand.uniform);
        foreach (var field in possibleFields)
        {
            field.Orb=CreateFeatherOrb(M3_Orb.UndefinedColor);

            // The count grows only through FeatherCreated, so the loop stops at the cap only if
            // each new feather has registered there.
            if (FeathersCount >= m_maxFeathersCount)
                break;
        }
    }

    public override bool CreateOrb(M3_Field field)
    {
        // A refill spawns a feather only while eaters exist, the cap is not reached and the field
        // lies in a feather column; otherwise this mode leaves the field unfilled.
        if (!Active || FeathersCount>=m_maxFeathersCount || !m_featherColumns.Contains(field.BoardPosition.x) || m_eaters.Count==0)
        {
            return false;
        }

        field.Orb=CreateFeatherOrb(M3_Orb.UndefinedColor);
        return true;
    }

    private M3_Orb CreateFeatherOrb(int color)
    {
        return new M3_FeatherOrb(this,color);
    }

    private M3_Orb CreateEaterOrb(int color)
    {
        return new M3_FeatherEaterOrb(this,color);
    }

    public override int GetFishPriority(M3_Orb orb)
    {
        return Active && orb.FishTarget && orb is M3_FeatherOrb ? M3_FishOrb.FeatherPriority : 0;
    }

    public void FeatherCreated(M3_FeatherOrb orb)
    {
        m_feathers.Add(orb);
    }

    public void FeatherDestroyed(M3_FeatherOrb orb)
    {
        // The flight starts before the feather leaves the set; the coroutine keeps its own
        // reference to the orb.
        FlyFeatherToEater(orb);
        m_feathers.Remove(orb);
    }

    private void FlyFeatherToEater(M3_FeatherOrb orb)
    {
        if(orb==null)
            return;
		
        StartCoroutine(FlyFeatherToEaterCoroutine(orb));
    }

    private IEnumerator FlyFeatherToEaterCoroutine(M3_FeatherOrb orb)
    {
        // With no flight effect there is nothing to animate, and the feather is never delivered to
        // an eater.
        var flight=orb.View.SpawnFlightFX();
        if (flight == null)
        {
            yield break;
        }

        m_flyingFeathers.Add(flight);
        
        // First phase: a 0.5 s pop of (-40, 40) from the start with overshoot, while a 0.35 s
        // scale-up by 0.25 is undone by a second 0.35 s tween.
        var tween=flight.transform.DOLocalMove(new Vector3(-40,40),0.5f).SetRelative().SetEase(Ease.OutBack);
        flight.transform.DOBlendableScaleBy(Vector3.one*0.25f,0.35f).OnComplete(()=>
        {
            flight.transform.DOBlendableScaleBy(-Vector3.one*0.25f,0.35f);
        });
        yield return tween.WaitForCompletion();
        
        //Find eater
        var eater=SelectEater(orb,CanMoveUpFilter);
        if (eater == null)
        {
            // If no eater can accept the feather, any eater receives it; only with no eaters at
            // all does the effect shrink away without a delivery.
            eater=SelectEater(orb,null);
            if (eater == null)
            {
                flight.transform.DOScale(0,0.5f).OnComplete(()=>
                {
                    Destroy(flight);
                });
                
                m_flyingFeathers.Remove(flight);
                yield break;
            }
        
        }
        // The chosen eater is notified before the flight starts and gets ConsumeFeather only when
        // the flight ends.
        eater.WillReceiveFeather(orb);
        
        // Arc offset: perpendicular to the path, at 20% of its length; a path of (10, 0) gives (0,
        // -10), normalised to (0, -1) and scaled to (0, -2).
        var vectorDiff=(Vector2)eater.View.Position-(Vector2)flight.transform.position;
        Vector2 midVector=new Vector2(vectorDiff.y,-vectorDiff.x);
        midVector.Normalize();
        midVector*=(vectorDiff.magnitude*0.2f);

        // Two 0.5 s yoyo loops push the effect out by midVector and back again, so added to the 1
        // s straight move the path curves and still ends on the eater.
        flight.transform.DOBlendableMoveBy(midVector,0.5f).SetEase(Ease.OutSine).SetLoops(2,LoopType.Yoyo);
        // The shrink starts at 0.85 s and lasts 0.15 s, so it ends together with the 1 s move.
        var scaleTween=flight.transform.DOScale(0.1f,0.15f).SetDelay(0.85f);
        
        flight.SetActive(true);
        yield return flight.transform.DOBlendableMoveBy(vectorDiff,1f).SetEase(Ease.OutSine).WaitForCompletion();
        yield return scaleTween.WaitForCompletion();

        OnFeatherReachedEater(flight,orb,eater);

        // Removed last, so Busy stays true until the feather has been consumed.
        m_flyingFeathers.Remove(flight);
    }

    private void OnFeatherReachedEater(GameObject go,M3_FeatherOrb orb,M3_FeatherEaterOrb eater)
    {
        Destroy(go);
        eater.ConsumeFeather(orb);
    }

    private  M3_FeatherEaterOrb SelectEater(M3_FeatherOrb orb, Func<M3_FeatherEaterOrb,bool> predicate)
    {
        IEnumerable<M3_FeatherEaterOrb> eaters=m_eaters;
        if (predicate != null)
        {
            eaters=eaters.Where(predicate);
        }

        // LINQ sorts are stable, so the second OrderByDescending becomes the main key: most
        // FieldsToMoveUp first, with ties broken by the highest row y.
        eaters=eaters.OrderByDescending(e=>
                e.Field.BoardPosition.y).OrderByDescending(e=>
                e.FieldsToMoveUp);
        
        return eaters.FirstOrDefault();
    }
    
    /// <summary>
    /// Both return the HashSet result: false when the eater was not registered, or was already
    /// registered.
    /// </summary>
    public bool EaterDestroyed(M3_FeatherEaterOrb orb)
    {
        return m_eaters.Remove(orb);
    }
    public bool EaterCreated(M3_FeatherEaterOrb orb)
    {
        return m_eaters.Add(orb);
    }

    public M3_OrbView GetFeatherPrefab(int color)
    {
        // The color is used directly as a list index, so it must lie within the prefab list.
        return m_featherPrefabs[color];
    }

    public M3_OrbView GetEaterPrefab()
    {
        // Eater looks come from UnityEngine.Random, not from the board's RandomController that
        // feather placement uses.
        return m_eaterPrefabs[UnityEngine.Random.Range(0,m_eaterPrefabs.Count)];
    }
    
    public override void BoardCreated()
    {
        base.BoardCreated();
        M3_EventSystem.OnBoardQuiet+=OnBoardQuiet;
    }

    public override void BoardUnloaded()
    {
        base.BoardUnloaded();

        // Flights still running at unload are destroyed and the list is cleared, so Busy reads
        // false afterwards.
        foreach (var go in m_flyingFeathers)
        {
            if(go!=null)
                Destroy(go);
        }
        m_flyingFeathers.Clear();
    }

    private void OnBoardQuiet()
    {
        bool moveSucceeded = false;
        foreach (var eater in m_eaters)
        {
            // The |= operator evaluates every call, so each eater gets its chance to move even
            // after one has succeeded.
            moveSucceeded |= eater.TryToMoveOneUp();
        }

        if(moveSucceeded)
            return;
        
        // Iterates over a copy because flying away may change m_eaters, for example through
        // EaterDestroyed, during the loop.
        foreach (var eater in new HashSet<M3_FeatherEaterOrb>(m_eaters))
        {
            eater?.TryToFlyAway();
        }
    }
}
