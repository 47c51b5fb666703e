/*
 * Shows gravity to the player in two ways. CreateTeleportView places an entry and an exit marker
 * for each teleport. SetFieldsForGravityVisualisation turns the graph's start fields into paths
 * that particles trace on a repeating timer. Paths follow main heads first and then side heads,
 * sharing one set of used field indexes so later paths skip fields already claimed. Spawn paths
 * are built and played first. Each path owns one pooled particle system by its index, and
 * ShowGravity replays all paths while the board accepts moves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class M3_GraphView : MonoBehaviour
{
    #region Params
    [SerializeField] M3_TeleportView m_teleportInPrefab;
    [SerializeField] M3_TeleportView m_teleportOutPrefab;
    [SerializeField] Transform m_teleportsParent;
    [SerializeField] ParticleSystem gravityIndicatorPrefab; 
    [SerializeField] float firstAnimationTimeOffset = 2f;
    [SerializeField] float  gravityAnimationTimeOffset = 12f;
    #endregion
    #region GravityIndicator
    /// <summary>
    /// Z rotation in degrees for the teleport markers per gravity direction; Down leaves the prefab
    /// unrotated.
    /// </summary>
    private Dictionary<M3_Utils.Direction, float> rotationMap = new Dictionary<M3_Utils.Direction, float>
    {
	{M3_Utils.Direction.Down, 0},
	{M3_Utils.Direction.Left, 270},
	{M3_Utils.Direction.Up, 180},
	{M3_Utils.Direction.Right, 90}
    };
    /// <summary>
    /// Unit steps per direction, used to offset the teleport markers and to nudge orb views.
    /// </summary>
    private Dictionary<M3_Utils.Direction, Vector3> offsetVectors = new Dictionary<M3_Utils.Direction, Vector3>
    {
	{M3_Utils.Direction.Down, new Vector3(0,-1,0)},
	{M3_Utils.Direction.Left, new Vector3(-1,0,0)},
	{M3_Utils.Direction.Up, new Vector3(0,1,0)},
	{M3_Utils.Direction.Right, new Vector3(1,0,0)}
    };
    
    private List<M3_Field> startFields;
    
    /// <summary>
    /// Indexes of fields already placed on some path, shared by all paths built in one
    /// PreparePathsForAnimation call.
    /// </summary>
    private List<int> usedFieldIndex;
    
    /// <summary>
    /// One particle system per path. Spawn path i uses index i, and the other paths follow after
    /// all spawn paths.
    /// </summary>
    private List<ParticleSystem> gravityIndicatorPool;    
    
    private List<List<M3_Field>> pathsForAnimationFromSpawn;

    private List<List<M3_Field>> pathsForAnimationOther;

    bool ready;
    #endregion
    public class TeleportViewPair
    {
        public M3_TeleportView inView;
        public M3_Utils.Direction inDirection;
        public M3_TeleportView outView;
        public M3_Utils.Direction outDirection;
    }

    public TeleportViewPair CreateTeleportView(M3_Field enter, M3_Utils.Direction enterDirection,
        M3_Field exit, M3_Utils.Direction exitDirection)
    {
        var inView = Instantiate(m_teleportInPrefab, m_teleportsParent);
        inView.transform.Rotate(0, 0, rotationMap[enterDirection]);
        inView.transform.position = enter.WorldPosition;
        // The entry marker sits a quarter orb distance toward the entry gravity, and the exit
        // marker sits three quarters back against the exit gravity. For example, OrbDistance 1
        // with Down entry gives an offset of (0, -0.25, 0).
        inView.positionWithOffset = (Vector3)enter.WorldPosition + offsetVectors[enterDirection] * (M3_Board.Instance.OrbDistance * 0.25f);
        
        var outView = Instantiate(m_teleportOutPrefab, m_teleportsParent);
        outView.transform.Rotate(0, 0, rotationMap[exitDirection]);
        outView.transform.position = exit.WorldPosition;
        outView.positionWithOffset = (Vector3)exit.WorldPosition - offsetVectors[exitDirection] * (M3_Board.Instance.OrbDistance * 0.75f);
        

        return new TeleportViewPair
        {
            inView = inView,
            inDirection = enterDirection,
            outView = outView,
            outDirection = exitDirection
        };
    }

    public void SetFieldsForGravityVisualisation(List<M3_Field> fields)
    {
        startFields = fields;
	// RemoveAll edits the given list itself, so the caller's list also loses the fields with no
	// main head.
	startFields.RemoveAll(f => f.MainHead == null);
        // The paths must exist before the pool is sized from their count.
        PreparePathsForAnimation();
        PrepareParticlesPool();
        StartCoroutine(ShowGravity());
    }

    private void PrepareParticlesPool()
    {
        if (gravityIndicatorPool == null)
            gravityIndicatorPool = new List<ParticleSystem>();
        // The pool only grows; a later call with fewer paths keeps the extra particles, stopped.
        var count = pathsForAnimationFromSpawn.Count + pathsForAnimationOther.Count;

        while (gravityIndicatorPool.Count < count)
        {
            var particle = Instantiate(gravityIndicatorPrefab, m_teleportsParent);
            particle.Stop();
            gravityIndicatorPool.Add(particle);
        }
    }

    private void PreparePathsForAnimation()
    {
        // Spawn paths are built first so they claim their fields before other start fields are
        // walked.
        var spawnFields = startFields.FindAll(x => x.SpawnField);
        usedFieldIndex = new List<int>();
        pathsForAnimationFromSpawn = new List<List<M3_Field>>();
        
        foreach (var spawnField in spawnFields)
        {
            var path = new List<M3_Field>();
            
            path.Add(spawnField);
            for (var currFields = GetNextField(spawnField);
                currFields != null;
                currFields = GetNextField(currFields))
            {
                path.Add(currFields);
            }

            // A lone field makes no path.
            if (path.Count > 1)
            {
                pathsForAnimationFromSpawn.Add(path);
            }
        }
        
        pathsForAnimationOther = new List<List<M3_Field>>();
        var notSpawnFields = startFields.FindAll(x => !x.SpawnField);
        
        foreach (var field in notSpawnFields)
        {
            // A non-spawn start field already reached by an earlier path starts no path.
            if (usedFieldIndex.Contains(field.Index)) continue;
            
            var path = new List<M3_Field>();
            
            path.Add(field);
            for (var currFields = GetNextField(field);
                currFields != null;
                currFields = GetNextField(currFields))
            {
                path.Add(currFields);
            }

            if (path.Count > 1)
            {
                pathsForAnimationOther.Add(path);
            }
        }
    }

    private IEnumerator ShowGravity()
    {
        // Polls every half second until the board and the event system exist.
        while (M3_Board.Instance == null || !M3_EventSystem.Initialized)
        {
            yield return new WaitForSeconds(0.5f);
        }
        
        var activationTime = Time.time + firstAnimationTimeOffset;

        while (true)
        {
            // While the board refuses moves, the due time moves forward by each half-second tick.
            // The remaining delay therefore holds until moves are allowed again.
            if (M3_Board.Instance.CanMakeMove && Time.time > activationTime)
            {
                yield return StartCoroutine(AnimatePaths());
                // The next round is timed from the end of the launch sequence, not from when the
                // particles arrive.
                activationTime = Time.time + gravityAnimationTimeOffset;
            }
            else
            {
               if (!M3_Board.Instance.CanMakeMove)
                {
                    activationTime += 0.5f;
                }

               yield return new WaitForSeconds(0.5f);
            }
        }      
    }
    
    private IEnumerator AnimatePaths()
    {
        if (pathsForAnimationFromSpawn != null)
        {
            for (var i = 0; i < pathsForAnimationFromSpawn.Count; i++)
            {
                // Each path runs in its own coroutine, started 0.05 s apart, so the paths overlap.
                StartCoroutine(AnimateOnePath(pathsForAnimationFromSpawn[i], i));
                yield return new WaitForSeconds(0.05f);
            }

            yield return new WaitForSeconds(0.5f);
            
            for (var i = 0; i < pathsForAnimationOther.Count; i++)
            {
                // Indexes continue after the spawn paths so each path keeps its own particle.
                StartCoroutine(AnimateOnePath(pathsForAnimationOther[i], i + pathsForAnimationFromSpawn.Count));
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    IEnumerator AnimateOnePath(List<M3_Field> path, int i)
    {
        gravityIndicatorPool[i].transform.position = path[0].WorldPosition;
        gravityIndicatorPool[i].Play();
        
        foreach (var field in path)
        {
            // Orbs on the path are nudged toward their field's main direction as the particle
            // reaches them.
            if (field.Orb?.View != null)
            {
                field.Orb?.View.AnimateGravity(offsetVectors[field.MainDirection]);
            }
            
            // A jump of more than two orb distances, such as through a teleport, is made instantly
            // with the particle stopped.
            if (((Vector2)gravityIndicatorPool[i].transform.position - field.WorldPosition).magnitude
                > 2 * M3_Board.Instance.OrbDistance)
            {
                gravityIndicatorPool[i].Stop();
                gravityIndicatorPool[i].transform.position = field.WorldPosition;
                continue;
            }
            
            gravityIndicatorPool[i].Play();
            
            
            // Moves at 600 units per second using DOTween's speed-based mode, and waits for
            // arrival before the next field.
            yield return gravityIndicatorPool[i].transform
                .DOMove(field.WorldPosition, 600)
                .SetSpeedBased()
                .WaitForCompletion();
        }

        gravityIndicatorPool[i].Stop();
    }

    private M3_Field GetNextField(M3_Field field)
    {
        // Prefers an unused main head, then the unused head link with the largest Priority value,
        // and marks the choice as used.
        if (field.MainHead != null && !usedFieldIndex.Contains(field.MainHead.Index))
        {
            usedFieldIndex.Add(field.MainHead.Index);
            return field.MainHead;
        }
        if (field.HeadLinks != null && field.HeadLinks.Count > 0)
        {
            
            var unused = field.HeadLinks.FindAll(x => !usedFieldIndex.Contains(x.Field.Index));
            
            if (unused != null && unused.Count > 0)
            {
                int maxPriority = unused.Max(x => x.Priority);
                
                var result = unused.Find(x => x.Priority == maxPriority)?.Field;
                if (result != null)
                {
                    usedFieldIndex.Add(result.Index);
                }
                
                return result;
            }
        }

        // When every head is used, it still returns the main head, or else the head link with the
        // largest priority. A path therefore runs on through fields of earlier paths and ends only
        // at a field with no main head and no head links.
        if (field.MainHead != null)
        {
            usedFieldIndex.Add(field.MainHead.Index);
            return field.MainHead;
        }
        if (field.HeadLinks != null && field.HeadLinks.Count > 0)
        {
            return field.HeadLinks.OrderByDescending(x => x.Priority).First().Field;
        }

        return null;
    }
}
