/*
 * Models one piece on the match-3 board: a color id, the field it sits in, an optional overlay
 * component and a view taken from the orb pool. A frozen orb counts as busy, so it cannot match,
 * swap, change color or be hit. The timed operations freeze first and schedule their follow-up as
 * board delayed actions keyed to this orb. Hits go to the overlay first and only then to the
 * overridable PerformHit, whose default destroys the orb, frees its field and raises events.
 * ReleaseView hands the view object to the caller and leaves the orb without one, so later view
 * calls depend on InitView running again.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class M3_Orb : M3_FieldComponent
{
	protected M3_OrbView m_view;

	private M3_Field m_field;

	private M3_OrbComponent m_overlay;

	/// <summary>
	/// Matches and CanChangeColor both reject this color, so an orb with it never matches and
	/// cannot be recolored.
	/// </summary>
	public static readonly int NoneColor = -2;

	public static readonly int UndefinedColor = -1;

	public virtual int Color { get; set; }

	public M3_Field Field
	{
		get
		{
			return m_field;
		}
		set
		{
			M3_Field field = m_field;
			m_field = value;
			// The casts force a plain reference comparison, so assigning the same field again does
			// not overwrite PreviousField with the current field.
			if ((object)field != (object)m_field)
			{
				PreviousField = field;
			}
		}
	}

	public M3_Field PreviousField { get; private set; }

	public virtual bool Moveable
	{
		get
		{
			return m_moveable;
		}
		set
		{
			m_moveable = value;
		}
	}

	public bool Moving
	{
		get
		{
			if (!(m_view != null))
			{
				return false;
			}
			return m_view.Busy;
		}
	}

	public bool CanMove
	{
		get
		{
			if (Moveable && !Frozen && m_view != null)
			{
				// A moving orb may still start a new move once its view reports reaching a
				// waypoint.
				if (m_view.Busy)
				{
					return m_view.ReachedWaypoint;
				}
				return true;
			}
			return false;
		}
	}

	public int LastMoveTime
	{
		get
		{
			return m_view.LastMoveTime;
		}
	}

	public bool GraphMoveStopped
	{
		get
		{
			// An orb with no view is treated as stopped, so it does not hold up checks that wait
			// for movement to end.
			if (!(m_view == null))
			{
				return m_view.GraphMoveStopped;
			}
			return true;
		}
	}

	public virtual bool Busy
	{
		get
		{
			// Frozen alone makes the orb busy, even when its view is idle.
			if (!Frozen)
			{
				return Moving;
			}
			return true;
		}
	}

	public M3_OrbView Prefab
	{
		get
		{
			return GetPrefab();
		}
	}

	public virtual MetaMatch3TaskType TaskType
	{
		get
		{
			// The task value is offset by one from the color, e.g. color 0 gives 1 and
			// UndefinedColor (-1) gives 0.
			return (MetaMatch3TaskType)(1 + Color);
		}
	}

	public virtual bool FishTarget => true;

	/// <summary>
	/// True only for the exact base type; any subclass returns false.
	/// </summary>
	public bool OrdinaryOrb => GetType() == typeof(M3_Orb);

	public virtual int FishPriority => 0;

	public Vector2 Position
	{
		get
		{
			// The view position is preferred while a view exists; otherwise the field's world
			// position, then the origin.
			if (m_view != null)
			{
				return m_view.Position;
			}
			if (Field != null)
			{
				return Field.WorldPosition;
			}
			return Vector2.zero;
		}
	}

	public M3_OrbView View => m_view;

	private bool Frozen { get; set; }

	public bool SkipDefaultDestroyAnim
	{
		set
		{
			if (m_view != null)
			{
				m_view.SkipDefaultDestroyAnim = value;
			}
		}
	}

	private bool CanSwap
	{
		get
		{
			if (!Busy && CanMove)
			{
				// The board makes the final decision only after the orb's own busy and movement
				// checks pass.
				return M3_Board.Instance.SwapPossible(this);
			}
			return false;
		}
	}

	public M3_OrbComponent Overlay
	{
		get
		{
			return m_overlay;
		}
		set
		{
			// SetOverlay points the component back at this orb; assigning null clears the overlay.
			m_overlay = SetOverlay(value);
		}
	}

	public bool Interactable { get; set; } = true;

	private bool m_moveable = true;

	public M3_Orb(int color)
	{
		Color = color;
	}

	/// <summary>
	/// The new view is placed at Position; with m_view still null, that comes from
	/// Field.WorldPosition.
	/// </summary>
	public void InitView()
	{
		if (Field == null)
		{
			Debug.LogError("Can't create orb view without field");
			return;
		}
		m_view = CreateView();
		m_view.SetOrbDistance(M3_Board.Instance.OrbDistance);
		m_view.OnCreate();
	}

	public virtual M3_OrbView CreateView()
	{
		return M3_OrbPool.Instance.CreateOrbView(this);
	}

	protected virtual M3_OrbView GetPrefab()
	{
		return M3_Board.Instance.GetOrbPrefab(Color);
	}

	protected virtual bool CanMatch => true;

	public bool Matches(M3_Orb other)
	{
		// Both orbs must share a color other than NoneColor, both must allow matching, and neither
		// may be busy.
		if (other != null && Color != NoneColor && Color == other.Color && CanMatch && other.CanMatch && !Busy)
		{
			return !other.Busy;
		}
		return false;
	}

	/// <summary>
	/// A zero time leaves the orb unfrozen; otherwise the board clears Frozen after freezeTime.
	/// </summary>
	protected void Freeze(float freezeTime)
	{
		if (Frozen)
		{
			Debug.LogError("Can't freeze already frozen orb");
			return;
		}
		if (freezeTime == 0f)
		{
			return;
		}
		Frozen = true;
		// Passing this as owner lets StopDelayedActions(this) in DestroyOrb and ConvertToOrb
		// cancel the pending unfreeze.
		M3_Board.Instance.StartDelayedAction(freezeTime, delegate
		{
			Frozen = false;
		}, this);
	}

	/// <summary>
	/// Freeze and Unfreeze must alternate; a repeated call only logs an error and changes nothing.
	/// </summary>
	public void Freeze()
	{
		if (Frozen)
		{
			Debug.LogError("Can't freeze already frozen orb");
		}
		else
		{
			Frozen = true;
		}
	}

	public void Unfreeze()
	{
		if (!Frozen)
		{
			Debug.LogError("Can't unfreeze not frozen orb");
		}
		else
		{
			Frozen = false;
		}
	}

	public void Move(M3_MoveData moveData, M3_Orb nextOrb)
	{
		m_view.Move(moveData, nextOrb?.m_view);
	}

	public void StopMove()
	{
		if (m_view == null)
		{
			Debug.LogError($"M3_Orb - Trying to stop orb {GetType()} move, but orb view is null");
		}
		else if (Field == null)
		{
			Debug.LogError("M3_Orb - Trying to stop orb move, but field is null, cannot determine final position");
		}
		else
		{
			m_view.StopMove(Field.WorldPosition, this);
		}
	}

	public virtual bool CanChangeColor()
	{
		if (!Busy)
		{
			return Color != NoneColor;
		}
		return false;
	}

	/// <summary>
	/// Busy orbs are skipped. The freeze is stretched to cover the color change, e.g. delay 0.3
	/// with freezeTime 0.1 becomes 0.3, so the orb stays frozen until the new view exists. The
	/// will-change event fires at once, before the delay.
	/// </summary>
	public void FreezeAndChangeColor(float changeColorDelay, float freezeTime, int color, M3_SpecialOrb source = null)
	{
		if (!Busy)
		{
			if (freezeTime < changeColorDelay)
			{
				freezeTime = changeColorDelay;
			}
			Freeze();
			M3_Board.Instance.EventSystem.InvokeOnOrbWillChangeColor(this, color, source);
			M3_Board.Instance.StartDelayedAction(changeColorDelay, delegate
			{
				ChangeColor(color, source);
			}, this);
			M3_Board.Instance.StartDelayedAction(freezeTime, delegate
			{
				Unfreeze();
			}, this);
		}
	}

	/// <summary>
	/// The old view is destroyed without animation and a new one is built from the prefab for the
	/// new color; the overlay then reattaches to it. The changed event fires only if the color
	/// actually differs.
	/// </summary>
	public void ChangeColor(int color, M3_SpecialOrb source = null)
	{
		int oldColor = Color;
		ReleaseView().DestroyView();
		Color = color;
		InitView();
		Overlay?.ReassignView();
		if (oldColor != color)
		{
			M3_Board.Instance.EventSystem.InvokeOnOrbChangedColor(this, oldColor, source);
		}
	}

	/// <summary>
	/// Returns whether the hit was consumed: false while frozen, true if the overlay absorbs it,
	/// otherwise whatever PerformHit sets (the default leaves it false).
	/// </summary>
	public bool Hit(bool hitCenter)
	{
		if (Frozen)
		{
			return false;
		}
		bool consumeHit = false;
		if (Overlay != null && Overlay.Hit(hitCenter))
		{
			return true;
		}
		PerformHit(hitCenter, ref consumeHit);
		return consumeHit;
	}

	public bool HammerHit()
	{
		if (Frozen)
		{
			return false;
		}
		bool consumeHit = false;
		if (Overlay != null && Overlay.HammerHit())
		{
			return true;
		}
		PerformHammerHit(ref consumeHit);
		return consumeHit;
	}

	public virtual bool IsHammerTarget()
	{
		return true;
	}

	/// <summary>
	/// Unfreeze must come before the hit because Hit rejects frozen orbs. The hit goes through the
	/// field, so it lands on whatever orb the field holds then.
	/// </summary>
	public void FreezeAndHit(float delay = 0f, bool hitCenter = false)
	{
		if (Frozen)
		{
			Debug.LogError("Can't freeze and hit frozen orb");
			return;
		}
		Freeze();
		M3_Board.Instance.StartDelayedAction(delay, delegate
		{
			Unfreeze();
			Field?.Hit(hitCenter);
		}, this);
	}

	public void FreezeAndHammerHit(float delay)
	{
		if (Frozen)
		{
			Debug.LogError("Can't freeze and hammer hit busy orb");
			return;
		}
		Freeze();
		M3_Board.Instance.StartDelayedAction(delay, delegate
		{
			Unfreeze();
			Field?.HammerHit();
		}, this);
	}

	public void FreezeAndConvertToOrb(float delay, M3_Orb orb)
	{
		if (Frozen)
		{
			Debug.LogError("Can't freeze and convert busy orb");
			return;
		}
		Freeze();
		M3_Board.Instance.StartDelayedAction(delay, delegate
		{
			Unfreeze();
			ConvertToOrb(orb);
		}, this);
	}

	protected virtual void PerformHit(bool hitCenter, ref bool consumeHit)
	{
		if (Frozen)
		{
			Debug.LogError("Trying to destroy frozen orb");
		}
		else
		{
			if (Busy)
			{
				Debug.LogWarning("Destroying busy orb");
			}
			DestroyOrb(hitCenter);
		}
	}

	protected virtual void PerformHammerHit(ref bool consumeHit)
	{
		PerformHit(hitCenter: false, ref consumeHit);
	}

	/// <summary>
	/// The field is saved before ReleaseOrb because the new orb is placed into it afterwards. The
	/// overlay moves to the new orb, whose setter relinks it there.
	/// </summary>
	public virtual void ConvertToOrb(M3_Orb orb)
	{
		if (Frozen)
		{
			Debug.LogError("Trying to convert frozen orb");
			return;
		}
		M3_Field field = Field;
		BeforeDestroy();
		if (m_view != null)
		{
			ReleaseView().AnimAndDestroyView();
		}
		M3_Board.Instance.StopDelayedActions(this);
		Field.ReleaseOrb(0f);
		field.Orb = orb;
		orb.InitView();
		orb.Overlay = Overlay;
		M3_EventSystem.Instance.InvokeOnOrbConverted(orb);
	}

	/// <summary>
	/// Order matters: the subclass hook and before-destroy event run while the orb still has its
	/// view and field, pending delayed actions are cancelled so no unfreeze or recolor fires on a
	/// removed orb, and the destroyed event gets the saved field.
	/// </summary>
	protected void DestroyOrb(bool hitCenter = false)
	{
		M3_Field field = Field;
		if (field == null && m_view == null)
		{
			Debug.LogErrorFormat("Orb already destroyed? Field and view are empty. Color {0}", Color);
		}
		BeforeDestroy();
		M3_EventSystem.Instance.InvokeOnOrbBeforeDestroy(this, hitCenter);
		Overlay?.ReleaseView();
		M3_OrbView m3_OrbView = ReleaseView();
		if (m3_OrbView != null)
		{
			m3_OrbView.AnimAndDestroyView();
		}
		M3_Board.Instance.StopDelayedActions(this);
		field?.ReleaseOrb(null);
		M3_EventSystem.Instance.InvokeOnOrbDestroyed(this, field);
	}

	/// <summary>
	/// Transfers the view to the caller; returns null if there is none.
	/// </summary>
	public M3_OrbView ReleaseView()
	{
		if (m_view == null)
		{
			return null;
		}
		M3_OrbView result = m_view;
		m_view = null;
		return result;
	}

	protected virtual void BeforeDestroy()
	{
	}

	public void InputSwap(M3_Utils.Direction dir)
	{
		InputSwap(Field.GetFieldInDir(dir));
	}

	public void InputSwap(M3_Field field)
	{
		// The swap needs a target that can hold an orb and an interactable, swappable source. An
		// empty target is allowed, but an occupied one must also be swappable and interactable.
		if (field == null || !field.CanKeepOrb || !CanSwap || !Interactable)
		{
			return;
		}
		M3_Orb neighbour = field.Orb;
		if (neighbour != null && (!neighbour.CanSwap || !neighbour.Interactable))
		{
			return;
		}
		Action unfreeze = delegate
		{
			Unfreeze();
			neighbour?.Unfreeze();
		};
		// Both orbs stay frozen during the 0.2 second animation so nothing else can hit or swap
		// them mid-flight.
		Freeze();
		neighbour?.Freeze();
		neighbour?.FlyTo(Field.WorldPosition, 0.2f);
		this.FlyTo(field.WorldPosition, 0.2f, linear: true, delegate
		{
			if (Field == null || field == null)
			{
				Debug.LogError("Orb was destroyed during swap");
				unfreeze();
			}
			else
			{
				unfreeze();
				M3_Field startField = Field;
				// The orbs swap fields only after the animation ends. If the board rejects the
				// move, both orbs are frozen again, animated back and swapped back, and the
				// unfreeze waits until the return flight ends.
				Field.SwapOrbs(field);
				if (!M3_Board.Instance.OrbMoveIsValid(field, startField))
				{
					Freeze();
					neighbour?.Freeze();
					neighbour?.FlyTo(Field.WorldPosition, 0.2f);
					this.FlyTo(startField.WorldPosition, 0.2f, linear: true, unfreeze);
					Field.SwapOrbs(startField);
				}
			}
		});
	}

	/// <summary>
	/// Swaps without animation or a validity check and snaps both views to their new fields; the
	/// target field may be empty.
	/// </summary>
	public void SwapInstantly(M3_Field field)
	{
		M3_Orb orb = field.Orb;
		Field.SwapOrbs(field);
		m_view.Position = Field.WorldPosition;
		if (orb != null)
		{
			orb.m_view.Position = orb.Field.WorldPosition;
		}
	}

	public void FlyTo(Vector2 pos, float duration, bool linear = true, Action onEndAction = null, Ease? ease = null)
	{
		// Only position, duration, linearity, end callback and ease are forwarded; curve and fx
		// are always off.
		m_view.FlyTo(pos, duration, linear, onEndAction, null, curve: false, fx: false, ease);
	}

	public void ScaleTo(float endValue, float duration, float delay, bool linear = true)
	{
		m_view.ScaleTo(endValue, duration, delay, linear);
	}

	public virtual void FlyToHUD(Vector2 position, Action onEndAction)
	{
		// The view leaves the orb before flying, so the orb is viewless afterwards.
		ReleaseView().FlyToHUD(position, onEndAction);
	}

	public void SetViewActive(bool show)
	{
		if (!(m_view == null))
		{
			m_view.SetViewActive(show);
		}
	}

	private M3_OrbComponent SetOverlay(M3_OrbComponent component)
	{
		if (component == null)
		{
			return null;
		}
		component.Orb = this;
		return component;
	}
}
