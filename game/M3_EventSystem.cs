/*
 * Board events are kept on a per-board M3_EventSystem object, reached through the current board,
 * and the static events let callers subscribe without holding that object. Each static event's add
 * and remove accessors route to a private delegate field on the instance that
 * M3_Board.Instance.EventSystem returns. Game code raises events through the public Invoke
 * methods, which call that delegate if one is set and do nothing otherwise. Two streams,
 * power-gold collection and the task window closing, use UniRx subjects instead of delegates.
 * Handlers are stored per instance, so a handler added while one board is current is not seen by
 * another board's event system.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MetaModel;
using UniRx;

/// <summary>
/// Central hub for board events; each static event forwards to the instance owned by the current
/// board.
/// </summary>
public class M3_EventSystem
{
	public static event System.Action OnBoardQuiet
	{
		// The accessors go through Instance, so adding or removing a handler before the board
		// exists throws; check Initialized first.
		add { Instance.m_onBoardQuiet += value; }
		remove { Instance.m_onBoardQuiet -= value; }
	}
	/// <summary>
	/// Backing delegate for OnBoardQuiet; null until the first handler is added, and back to null
	/// once every handler is removed.
	/// </summary>
	private System.Action m_onBoardQuiet;

	/// <summary>
	/// Raised through InvokeOnLastActionOnBoard, the only invoker here that also writes a log line.
	/// </summary>
	public static event System.Action OnLastActionOnBoard
	{
		add { Instance.m_onLastActionOnBoard += value; }
		remove { Instance.m_onLastActionOnBoard -= value; }
	}
	private System.Action m_onLastActionOnBoard;
	
	/// <summary>
	/// The handler gets the movesLeft value exactly as the caller of InvokeOnUserPerformMove passed
	/// it; this class does not count moves.
	/// </summary>
	public static event OnUserPerformMoveFunc OnUserPerformedMove
	{
		add { Instance.m_onUserPerformMove += value; }
		remove { Instance.m_onUserPerformMove -= value; }
	}
	private OnUserPerformMoveFunc m_onUserPerformMove;

	public static event Action<M3_Orb> OnOrbConverted
	{
		add { Instance.m_onOrbConverted += value; }
		remove { Instance.m_onOrbConverted -= value; }
	}
	private Action<M3_Orb> m_onOrbConverted;

	/// <summary>
	/// Paired with OnOrbBeforeDestroy below: the before event carries the hitCenter flag, while the
	/// after event carries the field the orb was on.
	/// </summary>
	public static event OnOrbAfterDestroyFunc OnOrbAfterDestroy
	{
		add { Instance.m_onOrbAfterDestroy += value; }
		remove { Instance.m_onOrbAfterDestroy -= value; }
	}
	private OnOrbAfterDestroyFunc m_onOrbAfterDestroy;
	
	public static event OnOrbBeforeDestroyFunc OnOrbBeforeDestroy
	{
		add { Instance.m_onOrbBeforeDestroy += value; }
		remove { Instance.m_onOrbBeforeDestroy -= value; }
	}
	private OnOrbBeforeDestroyFunc m_onOrbBeforeDestroy;
	
	/// <summary>
	/// Both before-hit events pass the target orb first, then what hit it: a special orb here, and
	/// a field plus tool in OnBeforeHitFromTool.
	/// </summary>
	public static event OnBeforeHitFromSpecialOrbFunc OnBeforeHitFromSpecialOrb
	{
		add { Instance.m_onBeforeHitFromSpecialOrb += value; }
		remove { Instance.m_onBeforeHitFromSpecialOrb -= value; }
	}
	private OnBeforeHitFromSpecialOrbFunc m_onBeforeHitFromSpecialOrb;
	
	public static event OnBeforeHitFromToolFunc OnBeforeHitFromTool
	{
		add { Instance.m_onBeforeHitFromTool += value; }
		remove { Instance.m_onBeforeHitFromTool -= value; }
	}
	private OnBeforeHitFromToolFunc m_onBeforeHitFromTool;
	
	public static event OnInstantMatchFunc OnInstantMatch
	{
		add { Instance.m_onInstantMatch += value; }
		remove { Instance.m_onInstantMatch -= value; }
	}
	private OnInstantMatchFunc m_onInstantMatch;

	public static event Action<M3_SpecialOrb> OnSpecialOrbBeforeDestroy
	{
		add { Instance.m_onSpecialOrbBeforeDestroy += value; }
		remove { Instance.m_onSpecialOrbBeforeDestroy -= value; }
	}
	private Action<M3_SpecialOrb> m_onSpecialOrbBeforeDestroy;

	public static event Action OnMovesBought
	{
		add { Instance.m_onMovesBought += value; }
		remove { Instance.m_onMovesBought -= value; }
	}
	private Action m_onMovesBought;

	/// <summary>
	/// Subscribers receive the same callback delegate the invoker supplied; whether and when it
	/// runs is up to them.
	/// </summary>
	public static event OnTaskFullfilledFunc OnTaskFullfilled
	{
		add { Instance.m_onTaskFullfilled += value; }
		remove { Instance.m_onTaskFullfilled -= value; }
	}
	private OnTaskFullfilledFunc m_onTaskFullfilled;

	public static event OnGameFinishedFunc OnGameFinished
	{
		add { Instance.m_onGameFinished += value; }
		remove { Instance.m_onGameFinished -= value; }
	}
	private OnGameFinishedFunc m_onGameFinished;

	public static event Action<M3_Field> OnFieldTapped
	{
		add { Instance.m_onFieldTapped += value; }
		remove { Instance.m_onFieldTapped -= value; }
	}
	private Action<M3_Field> m_onFieldTapped;

	public static event Action OnBoardShake
	{
		add { Instance.m_onBoardShake += value; }
		remove { Instance.m_onBoardShake -= value; }
	}
	private System.Action m_onBoardShake;

	public static event Action OnSwipe
	{
		add { Instance.m_onSwipe += value; }
		remove { Instance.m_onSwipe -= value; }
	}
	private Action m_onSwipe;

	public static event Action OnAnyInput
	{
		add { Instance.m_onAnyInput += value; }
		remove { Instance.m_onAnyInput -= value; }
	}
	private Action m_onAnyInput;

	public static event Action OnFinalCrushEnd
	{
		add { Instance.m_onFinalCrushEnd += value; }
		remove { Instance.m_onFinalCrushEnd -= value; }
	}
	private Action m_onFinalCrushEnd;

	public static event OnConvertMoveToSpecialOrbFunc OnConvertMoveToSpecialOrb
	{
		add { Instance.m_onConvertMoveToSpecialOrb += value; }
		remove { Instance.m_onConvertMoveToSpecialOrb -= value; }
	}
	private OnConvertMoveToSpecialOrbFunc m_onConvertMoveToSpecialOrb;

	public static event Action OnDoubleFishPowerupActivated
	{
		add { Instance.m_onDoubleFishPowerupActivated += value; }
		remove { Instance.m_onDoubleFishPowerupActivated -= value; }
	}
	private System.Action m_onDoubleFishPowerupActivated;

	/// <summary>
	/// The bool is passed straight through from InvokeOnCheatEndGame(win).
	/// </summary>
	public static event Action<bool> OnCheatEndGame
	{
		add { Instance.m_onCheatEndGame += value; }
		remove { Instance.m_onCheatEndGame -= value; }
	}
	private System.Action<bool> m_onCheatEndGame;

	public static event Action OnTutorialStepCompleted
	{
		add { Instance.m_onTutorialStepCompleted += value; }
		remove { Instance.m_onTutorialStepCompleted -= value; }
	}
	private System.Action m_onTutorialStepCompleted;

	/// <summary>
	/// The will-change and changed events share one delegate type, so handlers can be reused for
	/// both; the int means the next colour here and the previous colour in OnOrbChangedColor.
	/// </summary>
	public static event OnOrbColorChangeFunc OnOrbWillChangeColor
	{
		add { Instance.m_onOrbWillChangeColor += value; }
		remove { Instance.m_onOrbWillChangeColor -= value; }
	}
	private OnOrbColorChangeFunc m_onOrbWillChangeColor;

	public static event OnOrbColorChangeFunc OnOrbChangedColor
	{
		add { Instance.m_onOrbChangedColor += value; }
		remove { Instance.m_onOrbChangedColor -= value; }
	}
	private OnOrbColorChangeFunc m_onOrbChangedColor;

	public static event System.Action OnFinalCascadeSkip
	{
		add { Instance.m_onFinalCascadeSkip += value; }
		remove { Instance.m_onFinalCascadeSkip -= value; }
	}
	private System.Action m_onFinalCascadeSkip;

	/// <summary>
	/// Unlike the delegate fields, this subject is created by the first call to OnCollectPowerGold,
	/// not by subscribing to an event.
	/// </summary>
	private Subject<M3_SpecialOrb> m_collectPowerGold;
	/// <summary>
	/// Created lazily, so OnNext before the first subscription is lost.
	/// </summary>
	public IObservable<M3_SpecialOrb> OnCollectPowerGold() => m_collectPowerGold ?? (m_collectPowerGold = new Subject<M3_SpecialOrb>());

	private Subject<Unit> m_levelTaskWindowClosed;
	/// <summary>
	/// Same lazy creation as OnCollectPowerGold; InvokeLevelTaskWindowClosed sends nothing until
	/// this has been called once.
	/// </summary>
	public IObservable<Unit> OnLevelTaskWindowClosed() => m_levelTaskWindowClosed ?? (m_levelTaskWindowClosed = new Subject<Unit>());

	/// <summary>
	/// True only while a board instance exists.
	/// </summary>
	public static bool Initialized => M3_Board.Instance != null;

	/// <summary>
	/// Returns whatever EventSystem the current board holds, so every accessor and subscription
	/// depends on M3_Board.Instance at the time of the call.
	/// </summary>
	public static M3_EventSystem Instance => M3_Board.Instance.EventSystem;


	/// <summary>
	/// With several handlers, a multicast invoke calls them in the order they were added; an
	/// exception in one stops the later ones.
	/// </summary>
	public void InvokeOnBoardQuiet()
	{
		m_onBoardQuiet?.Invoke();
	}

	public void InvokeOnLastActionOnBoard()
	{
		// Checked before logging so the log appears only when someone is listening.
		if (m_onLastActionOnBoard == null)
		{
			return;
		}
		Debug.Log("Calling last action");
		m_onLastActionOnBoard();
	}

	/// <summary>
	/// Like most invokers here, this reads the field once with ?. so an empty handler list is a
	/// no-op.
	/// </summary>
	public void InvokeOnUserPerformMove(int movesLeft)
	{
		m_onUserPerformMove?.Invoke(movesLeft);
	}

	public void InvokeOnOrbBeforeDestroy(M3_Orb orb, bool hitCenter)
	{
		m_onOrbBeforeDestroy?.Invoke(orb, hitCenter);
	}

	public void InvokeOnInstantMatch(IList<M3_Orb> orbs)
	{
		m_onInstantMatch?.Invoke(orbs);
	}

	/// <summary>
	/// Despite its name, this raises OnOrbAfterDestroy.
	/// </summary>
	public void InvokeOnOrbDestroyed(M3_Orb orb, M3_Field field)
	{
		m_onOrbAfterDestroy?.Invoke(orb, field);
	}

	public void InvokeOnOrbConverted(M3_Orb orb)
	{
		m_onOrbConverted?.Invoke(orb);
	}

	public void InvokeOnSpecialOrbBeforeDestroy(M3_SpecialOrb orb)
	{
		m_onSpecialOrbBeforeDestroy?.Invoke(orb);
	}

	public void InvokeOnMovesBought()
	{
		m_onMovesBought?.Invoke();
	}

	public void InvokeOnTaskFullfilled(MetaMatch3TaskType taskType, Action<Vector2, Action> callback)
	{
		m_onTaskFullfilled?.Invoke(taskType, callback);
	}

	/// <summary>
	/// The win and finalCascade flags are forwarded unchanged; this class keeps no game-over state.
	/// </summary>
	public void InvokeOnGameFinished(bool win, bool finalCascade)
	{
		m_onGameFinished?.Invoke(win, finalCascade);
	}

	public void InvokeOnFieldTapped(M3_Field field)
	{
		m_onFieldTapped?.Invoke(field);
	}

	public void InvokeOnBoardShake()
	{
		m_onBoardShake?.Invoke();
	}

	public void InvokeOnSwipe()
	{
		m_onSwipe?.Invoke();
	}

	public void InvokeOnAnyInput()
	{
		m_onAnyInput?.Invoke();
	}

	public void InvokeOnFinalCrushEnd()
	{
		m_onFinalCrushEnd?.Invoke();
	}

	/// <summary>
	/// Subscribers get a factory taking a float and returning a Vector2; this class never calls it
	/// itself.
	/// </summary>
	public void InvokeOnConvertMoveToSpecialOrb(Func<float, Vector2> createSpecialOrb)
	{
		m_onConvertMoveToSpecialOrb?.Invoke(createSpecialOrb);
	}

	public void InvokeOnDoubleFishPowerupActivated()
	{
		m_onDoubleFishPowerupActivated?.Invoke();
	}

	public void InvokeOnCheatEndGame(bool win)
	{
		m_onCheatEndGame?.Invoke(win);
	}

	public void InvokeOnTutorialStepCompleted()
	{
		m_onTutorialStepCompleted?.Invoke();
	}

	public void InvokeOnCollectPowerGold(M3_SpecialOrb orb, float delay = 0f)
	{
		// Null orbs and orbs of type None are ignored.
		if (orb == null || orb.Type == M3_SpecialOrbType.None)
		{
			return;
		}
		// Mathf.Approximately counts tiny positive delays as zero, so those are delivered at once
		// within this call rather than through a timer.
		if (Mathf.Approximately(delay, 0f))
		{
			// If OnCollectPowerGold has never been called, the subject is still null and this orb
			// is dropped.
			m_collectPowerGold?.OnNext(orb);
		}
		else
		{
			// Delayed delivery adds an extra 0.1 s to the requested delay; the subject is read at
			// fire time, so an earlier subscriber still receives it.
			Observable.Timer(TimeSpan.FromSeconds(delay + 0.1f)).Subscribe(_ => m_collectPowerGold?.OnNext(orb));
		}
	}

	/// <summary>
	/// Unit.Default is the only payload; subscribers learn only that the window closed.
	/// </summary>
	public void InvokeLevelTaskWindowClosed()
	{
		m_levelTaskWindowClosed?.OnNext(Unit.Default);
	}

	public void InvokeOnBeforeHitFromSpecialOrb(M3_Orb targetOrb, M3_SpecialOrb specialOrb)
	{
		m_onBeforeHitFromSpecialOrb?.Invoke(targetOrb, specialOrb);
	}

	public void InvokeOnBeforeHitFromTool(M3_Orb targetOrb, M3_Field selectedField, MetaTool tool)
	{
		m_onBeforeHitFromTool?.Invoke(targetOrb, selectedField, tool);
	}

	/// <summary>
	/// Called after the colour change with the old colour; source is null when no special orb
	/// caused the change.
	/// </summary>
	public void InvokeOnOrbChangedColor(M3_Orb orb, int previousColor, M3_SpecialOrb source = null)
	{
		m_onOrbChangedColor?.Invoke(orb, previousColor, source);
	}

	/// <summary>
	/// Called before the change with the colour the orb is about to take.
	/// </summary>
	public void InvokeOnOrbWillChangeColor(M3_Orb orb, int nextColor, M3_SpecialOrb source = null)
	{
		m_onOrbWillChangeColor?.Invoke(orb, nextColor, source);
	}

	public void InvokeOnFinalCascadeSkip()
	{
		m_onFinalCascadeSkip?.Invoke();
	}


	/// <summary>
	/// Handlers can set consumeHit through ref.
	/// </summary>
	public delegate void OnFieldHitFunc(M3_Field field, bool hammerHit, ref bool consumeHit);
	/// <summary>
	/// These delegate types are nested in M3_EventSystem, so code outside names them as
	/// M3_EventSystem.OnUserPerformMoveFunc and so on.
	/// </summary>
	public delegate void OnUserPerformMoveFunc(int movesLeft);
	public delegate void OnOrbAfterDestroyFunc(M3_Orb orb, M3_Field field);
	public delegate void OnOrbBeforeDestroyFunc(M3_Orb orb, bool hitCenter);
	public delegate void OnBeforeHitFromSpecialOrbFunc(M3_Orb targetOrb, M3_SpecialOrb specialOrb);
	public delegate void OnBeforeHitFromToolFunc(M3_Orb targetOrb, M3_Field selectedField, MetaTool tool);
	public delegate void OnInstantMatchFunc(IList<M3_Orb> orbs);
	public delegate void OnTaskFullfilledFunc(MetaMatch3TaskType taskType, Action<Vector2, Action> callback);
	public delegate void OnGameFinishedFunc(bool win, bool finalCascade);
	public delegate void OnConvertMoveToSpecialOrbFunc(Func<float, Vector2> createSpecialOrb);
	/// <summary>
	/// The color parameter's meaning depends on the event, either the next or the previous colour,
	/// as set by the matching invoker.
	/// </summary>
	public delegate void OnOrbColorChangeFunc(M3_Orb orb, int color, M3_SpecialOrb source);
}
