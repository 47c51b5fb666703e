/*
 * Builds a directed graph over the board's fields, in which each field links to the fields its orb
 * may fall into, and moves orbs along it each time ProcessPaths runs. Init must run first: it
 * links fields by gravity, teleports and skip runs, breaks main-link cycles, and records the start
 * fields, the end fields and the ascending side priorities. ProcessPaths moves orbs along main
 * links (priority 0), walking up from each end field. It then tries one side move at the smallest
 * priority that succeeds and restarts after each success. When nothing more moves, it stops orbs
 * from the bottom up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static M3_Board;
using M3_Utils;
using static Utils.Helpers;

public class M3_Graph : MonoBehaviour 
{
    #region Params
    [SerializeField] SpriteRenderer m_debugLinePrefab;
    [SerializeField] GameObject m_debugDrawParent;
    [SerializeField] bool m_drawConnections;
    [SerializeField] Button m_disableGravityButton;

    #endregion
    
    /// <summary>
    /// Fields with no priority-0 tail link, which are the tops of the main chains.
    /// </summary>
    List<M3_Field> m_startFields = new List<M3_Field>();
    List<M3_Field> m_endFields = new List<M3_Field>();
    List<int> m_allPriorities = new List<int>();
    M3_Board m_board;
    List<M3_Field> m_allFields;
    M3_LevelLoader m_loader;
    M3_GraphView m_graphView;

    private void Awake()
    {
        m_graphView = GetComponent<M3_GraphView>();
    }

    private void Start()
    {
	m_disableGravityButton.AddListenerOnClick(SwitchActive);
    }

    void SwitchActive()
    {
        enabled = !enabled;
    }

    public void Init(List<M3_Field> allFields)
    {
	// m_board must be set before CreateLinks runs, and CreateLinks sets m_loader, which the end of
	// Init reads.
	m_board = GetComponent<M3_Board>();
        CreateLinks(allFields);
	bool MainTailExists(M3_Field field) => field.TailLinks.Exists(l => l.Priority == 0);
	m_startFields = allFields.FindAll(f => !MainTailExists(f));
	// Dropping a main link in a cycle can leave a field with no main tail, so the start fields are
	// collected again.
	BreakLoopedLinks();
	m_startFields = allFields.FindAll(f => !MainTailExists(f));
	m_endFields = allFields.FindAll(f => f.MainHead == null);	
	// Pairs every field with each of its head links and groups the pairs by link priority,
	// ascending; only the group keys are used.
	var groups = from a in (from field in allFields from link in field.HeadLinks 
		    select new { field, link })
                    group a by a.link.Priority into linkGroup
                    orderby linkGroup.Key ascending
                    select linkGroup;
	// Distinct side priorities, for example links of priority 0, 1, 2 and 3 give [1, 2, 3].
	m_allPriorities = (from @group in groups
			   where @group.Key > 0
			   select @group.Key).ToList();
        m_allFields = allFields;
        if (m_drawConnections)
            DrawConnections(allFields);
        // This passes m_startFields itself, and the view removes the entries with no main head
        // from that same list.
        if (m_graphView != null && m_loader.Match3Level.ShowGravityVisualisation)
            m_graphView.SetFieldsForGravityVisualisation(m_startFields);
    }

    public void ProcessPaths()
    {
	var changed = true;
	// Each pass first runs the main links and then makes at most one side move. After a success,
	// links are shuffled and the pass repeats so main links run again. The loop ends after a pass
	// with no side move.
	while(changed)
	{
	    changed = false;
	    foreach(var tail in m_endFields)
	    {
		ProcessMainPath(tail);
	    }
	    foreach(var priority in m_allPriorities)
	    {
		changed = ProcessLowerPriorityPaths(priority);
		if (changed) {
		    foreach (var connectedField in m_allFields)
		    {
			connectedField.ShuffleLinksOrder();			
		    }
		    break;
		}
	    }
        }
        // Orbs are stopped from each end field upward only once no further side move happens.
        foreach(var tail in m_endFields)
	{
	    StopOrbMove(tail);
	}
    }

    void StopOrbMove(M3_Field tail)
    {
	// An orb is stopped only if every head it could still flow into holds a non-moving orb. A side
	// link whose priority exceeds the target's moving-path priority is ignored, matching the test
	// that ProcessLowerPriorityPaths uses before taking such a link.
	if (tail.Orb != null && tail.Orb.GraphMoveStopped)
	{
	    bool result = true;
	    foreach (var link in tail.HeadLinks)
	    {
		if (link.Priority > 0 && link.Priority > GetMovingPathPriority(link.Field))
		    continue;
		var head = link.Field;
		if (head.Orb == null || head.Orb.Moving) 
		{		    
		    result = false;
		    break;
		}
	    }
	    if (result)
	    {
		tail.StopMoveOrb();
	    }
	}
	// Recurses up the main tails, so stopping spreads from the bottom of each chain upward.
	foreach (var zeroLink in tail.TailLinks.FindAll(l => l.Priority == 0))
	{
	    StopOrbMove(zeroLink.Field);
	}
    }
    
    void ProcessMainPath(M3_Field head)
    {	
    	foreach(var tailLink in head.TailLinks)
    	{
    	    // Returns at the first tail link that is not priority 0, so later tail links of this
    	    // field are not walked.
    	    if (tailLink.Priority != 0)
    	    {
    		return;
    	    }
    	    var tail = tailLink.Field;
	    // The tail's orb moves in only when the head is free, and CreateOrb is called first for a
	    // spawn tail. The recursion continues up either way.
	    if (head.AccessFree) 
	    {
		if (tail.SpawnField) {
		    m_board.CreateOrb(tail, head);
		}
		tail.MoveOrb(tailLink, head);
	    }
    	    ProcessMainPath(tail);
    	}
    }

    bool ProcessLowerPriorityPaths(int priority)
    {
    	foreach(var tail in m_startFields)
    	{
	    // Walks each main chain from its top, trying only links of the requested priority. It
	    // returns true on the first orb that actually moves, so the caller can restart.
	    for (var head = tail; head != null; head = head.MainHead)
    	    {
		
    		foreach(var link in head.HeadLinks) 
    		{
		    if (!link.Field.AccessFree)
			continue;
		    if (link.Priority == 0 && head.Orb != null && head.Orb.CanMove)
			continue;
    		    // A side link is used only if its priority does not exceed the priority of the
    		    // path already feeding that target. For example, a target whose main tail has a
    		    // moveable orb gives 0, so a priority-1 link into it waits.
    		    if (link.Priority == priority && link.Priority <= 
			GetMovingPathPriority(link.Field))
    		    {
			// A spawn field creates an orb for the side move only when its main head is free or
			// holds a stationary orb.
			if (head.SpawnField)
			{
			    if (head.MainHead.AccessFree ||
				(head.MainHead.Orb != null && !head.MainHead.Orb.Moving))
				m_board.CreateOrb(head, link.Field);
			}   
			if (head.MoveOrb(link, link.Field))
			{
    			    return true;
			}
		    }
		}
	    }
	}
	return false;
    }

    int GetMovingPathPriority(M3_Field head)
    {
	// Returns the priority of the first tail link, in list order, whose chain can still deliver an
	// orb. If none can, it returns Int32.MaxValue, which lets any side link through.
	foreach (var link in head.TailLinks)
	{
	    if (MainTailsMoving(link.Field))
		return link.Priority;
	}
	return Int32.MaxValue;
    }

    bool MainTailsMoving(M3_Field field)
    {
	// A spawn field or a moveable orb can deliver. The first orb found decides, and an empty field
	// defers to its main tails.
	if (field.SpawnField)
	    return true;
	if (field.Orb != null)
	    return field.Orb.Moveable;
	foreach (var link in field.TailLinks)
	    if (link.Priority == 0 && MainTailsMoving(link.Field))
		return true;
	return false;
    }

    void CreateLinks(List<M3_Field> allFields)
    {
        m_loader = GetComponent<M3_LevelLoader>();
        foreach(var tail in allFields)
        {
            if (m_loader.GetDescriptor(tail).Skip)
                continue;
            if (m_loader.GetDescriptor(tail).Wall)
                continue;
	    // A teleport links to its exit field. Other fields link to the next field along their
	    // gravity, and spawn fields use GetFieldBelowSpawn for this.
	    var isTeleport = m_loader.FieldIsTeleport(tail);
	    M3_GraphView.TeleportViewPair teleport = null;
	    M3_Field exitTeleport;
            if (isTeleport)
            {        
                exitTeleport = m_board.GetField(m_loader.GetDescriptor(tail).TeleportIndex);
                if (m_graphView != null)
                    teleport = m_graphView.CreateTeleportView(tail,
                        m_loader.GetDescriptor(tail).GravDir,
                        exitTeleport,
                        m_loader.GetDescriptor(exitTeleport).GravDir);
            } else
            {
                exitTeleport = tail.SpawnField ? m_board.GetFieldBelowSpawn(tail) : GetFieldBelow(tail);   
            }
	    
	    // When the target's own next field is this tail, linking would make a two-field loop, so
	    // this tail gets no links.
	    if (exitTeleport != null && tail == GetFieldBelow(exitTeleport)) 
		continue; // exit teleport point to this field. skipping links
	    // Spawn and teleport tails get only their single straight link.
	    var heads = GetHeads(tail, exitTeleport, tail.SpawnField || isTeleport);
	    for (var i = 0; i < heads.Count; i++)
	    {
		var head = heads[i].Key;
		if (m_loader.GetDescriptor(head).Wall)
		    continue;
		var basePriority = heads[i].Value;
		// A Skip head is not linked directly; CreateSkipLink links past the whole skip run
		// instead.
		if (!m_loader.GetDescriptor(head).Skip)
		{
		    tail.AddHead(head, basePriority, isTeleport, teleport);
		} else
		{
		    CreateSkipLink(tail, head, basePriority);		    
		}
	    }
        }
    }

    void CreateSkipLink(M3_Field startTail, M3_Field head, int basePriority)
    {
	// Only straight (0) and side (1) entries into a skip run are followed.
	if (basePriority > 1)
	    return;
	var _headAbove = GetFieldAbove(head);
	// Only the first field of a run, the one whose upstream field is not Skip, starts a path;
	// entries into the middle of a run are ignored.
	if (_headAbove != null) 
	{
	    if (m_loader.GetDescriptor(_headAbove).Skip)
		return;
	}
	M3_Field tail = null;
	var path = new List<M3_Field>();
	// Collects the run by following gravity. Two skip fields pointing at each other end the walk
	// with no link.
	while(head != null && m_loader.GetDescriptor(head).Skip 
	      && !m_loader.GetDescriptor(head).Wall)
	{
	    path.Add(head);
	    var _tail = tail;
	    tail = head;
	    head = GetFieldBelow(head);
	    if (head == _tail)
		return;
	}
        if (head == null)
	    return;            
	// The last run field is itself Skip, so GetHeads adds only the straight and diagonal exits.
	var heads = GetHeads(tail, head);
	for (var i = 0; i < heads.Count; i++)
	{
	    head = heads[i].Key;
	    if (m_loader.GetDescriptor(head).Wall || m_loader.GetDescriptor(head).Skip)
		continue;
	    // Priorities add up: a side entry (1) leaving diagonally (2) gives 3, while leaving
	    // straight gives 1.
	    var priority = basePriority + heads[i].Value;
	    path.Add(head);
	    // The path lists every skipped field plus the exit, and the exit is removed again before
	    // the next exit is tried.
	    startTail.AddHead(path, priority);
	    path.RemoveAt(path.Count - 1);
	}
    }

    M3_Field GetFieldBelow(M3_Field field)
    {
	return  m_board.GetFieldInDir(field, m_loader.GetDescriptor(field).GravDir);
    }
    M3_Field GetFieldAbove(M3_Field field)
    {
	return  m_board.GetFieldInDir(field, m_loader.GetDescriptor(field).GravDir.OppositeDir());	
    }

    List<KeyValuePair<M3_Field, int>> GetHeads(M3_Field tail, M3_Field below, bool onlyBelow = false)
    {
	// With onlyBelow set, the straight head is returned even when it is null.
	if (onlyBelow)
	{
	    return new List<KeyValuePair<M3_Field, int>> { new KeyValuePair<M3_Field, int>(below, 0) };
	}
	var result = new List<KeyValuePair<M3_Field, int>>();
	var dir = m_loader.GetDescriptor(tail).GravDir;
	var left = dir.DirToLeft();
	var right = dir.DirToRight();
	// A neighbour counts only if its own gravity is one of the given directions.
	void AddIfValidHead(M3_Field head, M3_Utils.Direction[] correctDirections, int priority)
	{
	    if (head == null)
	        return;
	    var headDir = m_loader.GetDescriptor(head).GravDir;
	    if (correctDirections.Contains(headDir))
		result.Add(new KeyValuePair<M3_Field, int>(head, priority));
	}
	
	if (below != null) 
	{
	    result.Add(new KeyValuePair<M3_Field, int>(below, 0));
	}
	// Side heads at priority 1 need their gravity pointing away from the tail, and Skip tails get
	// none. Diagonal heads below, at priority 2, may also share the tail's gravity.
	if (!m_loader.GetDescriptor(tail).Skip) 
	{
	    AddIfValidHead(m_board.GetFieldInDir(tail, left), new []{left}, 1);
	    AddIfValidHead(m_board.GetFieldInDir(tail, right), new []{right}, 1);
	}
	if (below != null)
	{
	    AddIfValidHead(m_board.GetFieldInDir(below, left), new []{dir, left}, 2);
	    AddIfValidHead(m_board.GetFieldInDir(below, right), new []{dir, right}, 2);
	}	
	return result;	
    }

    void BreakLoopedLinks()
    {
	foreach (var tail in m_startFields) 
	{
	    var allHeads = new List<M3_Field>();
	    M3_Field lastHead = null;
	    // Follows main heads from each start field. On reaching a field a second time, it drops
	    // the main link out of the last new field, which cuts the cycle.
	    for (var head = tail.MainHead; head != null; head = head.MainHead)
	    {
		if (allHeads.Contains(head))
		{
		    lastHead.DropMainHeadLink();
		    break;
		}
		allHeads.Add(head);
		lastHead = head;
	    }	    
	}
    }
    private void DrawConnections(List<M3_Field> allFields)
    {
        DrawConnections(allFields, true);
        DrawConnections(allFields, false);
    }
    private void DrawConnections(List<M3_Field> allFields, bool highestPriority)
    {
        foreach(var field in allFields)
        {
            foreach(var headLink in field.HeadLinks)
            {
                if (headLink.Priority == 0 || highestPriority)
                {
                    if (headLink.Priority > 0 && highestPriority)
                        continue;
                    // The width is 3 minus the priority, so a main link is 3 units wide.
                    DrawLine(field.WorldPosition, headLink.Field.WorldPosition, 3 - headLink.Priority,
                        headLink.Priority == 0 ? Color.white : Color.red);
                }
            }
        }
    }
    private void DrawLine(Vector3 pointA, Vector3 pointB, float lineWidth, Color col)
    {
        Vector3 difference = pointB - pointA;
        SpriteRenderer lineObj = Instantiate(m_debugLinePrefab, m_debugDrawParent.transform);
        lineObj.color = col;
        var lineTransform = lineObj.transform;
        // The sprite is stretched along local x to the distance between the points and along y to
        // lineWidth. It is then placed at pointA and turned about z to face pointB.
        lineTransform.localScale = new Vector2(difference.magnitude, lineWidth);
        lineTransform.position = pointA;
        float angle = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        lineTransform.rotation = Quaternion.Euler(0f, 0f, angle);
    }
}
