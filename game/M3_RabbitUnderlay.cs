/*
 * Rabbit underlay that hops between neighbouring grass orbs and finally flies to the task HUD.
 * AttemptToRunAwayOrCollect starts one micro-coroutine, guarded by IsMoving, that waits until the
 * rabbit animation is idle and then picks a free neighbouring grass field. It plays the run-away
 * animation and shakes the grass on both fields. After the animation, the coroutine moves Field to
 * TargetField. With no free neighbour, a rabbit on grass plays a hit animation; otherwise it is
 * collected, reported to the mode and removed from its field.
 */
using System.Collections;
using System.Linq;
using AM.ScreenSystem;
using M3_Utils;
using MetaModel;
using UniRx;
using UnityEngine;

public class M3_RabbitUnderlay : M3_FieldComponent {

    public M3_RabbitUnderlay(M3_Utils.Modes.M3_RabbitMode mode) {
        Mode = mode;
    }
    public M3_Utils.Modes.M3_RabbitMode Mode { get; }
    public M3_Field TargetField { get; private set; }
    public bool IsMoving { get; private set; }
    public M3_RabbitAnimation Animation { get; private set; }
    public M3_OrbView View { get; private set; }

    #region M3_Underlay

    public M3_Field Field { get; set; }
    /// <summary>
    /// The rabbit itself ignores normal hits and hammer hits and is never a hammer target;
    /// FishPriority has no setter and stays 0.
    /// </summary>
    public bool Hit(bool hitCenter) {
        return false;
    }

    public bool HammerHit() {
        return false;
    }

    public bool IsHammerTarget() {
        return false;
    }

    public int FishPriority { get; }

    /// <summary>
    /// Field must already be set, since the view is placed at its position. A field without a grass
    /// orb reports stage -1.
    /// </summary>
    public void CreateView(M3_OrbView prefab) {
        View = M3_OrbPool.Instance.CreateOrbView(Field.WorldPosition, prefab, M3_OrbPool.M3_PrefabParent.UnderlayParent);
        Animation = View.gameObject.GetComponentInChildren<M3_RabbitAnimation>();
        if (Animation == null) {
            Debug.LogError($"Missing M3_RabbitAnimation component on GameObject {View.gameObject.name}");
            return;
        }

        Animation.Rabbit = this;
        M3_Field origField = Field;
        int origStage = (Field.Orb as M3_RabbitGrassOrb)?.Stage ?? -1;
        Animation.PlayCreationAnimation(origField, origStage);
    }

    #endregion

    public void AttemptToRunAwayOrCollect() {
        // IsMoving stays true for the whole run, including any restarts, so repeated calls cannot
        // start a second coroutine.
        if (IsMoving) {
            return;
        }

        IsMoving = true;

        MainThreadDispatcher.StartUpdateMicroCoroutine(RunawayOrCollectMicroCoroutine());
    }

    private IEnumerator RunawayOrCollectMicroCoroutine() {
        // wait until animating == false
        yield return null;
        while (Animation.IsAnimating) {
            yield return null;
        }

        // run
        M3_Field origField = Field;
        M3_RabbitGrassOrb stageOrb = Field.Orb as M3_RabbitGrassOrb;
        int origStage = stageOrb?.Stage ?? -1;
        M3_Field newField = GetRunawayField();
        if (newField == null) {
            // if no empty free fields => collect
            if (stageOrb != null && origStage >= 0) {
                // No move here: TargetField stays null, so after the wait below the rabbit keeps
                // its field.
                Animation.PlayHitAnimation(origField, origStage);
            }
            else {
                Animation.PlayCollectAnimation(origField, Mode.TaskHUDWorldPosition);
                // Waits for the fly-to-HUD animation before reporting and removing the rabbit.
                while (Animation.IsAnimating) {
                    yield return null;
                }

                IsMoving = false;
                Mode.OnRabbitReachedHUD(this);
                // Clears Field.Underlay only if it still points at this rabbit, then destroys the
                // view.
                DestroyViewAndRemoveUnderlay();
                yield break;
            }
        }
        else {
            M3_Field targetField = newField;
            M3_RabbitGrassOrb targetStageOrb = newField.Orb as M3_RabbitGrassOrb;
            int targetStage = targetStageOrb?.Stage ?? -1;
            // TargetField is set before any animation, so other rabbits' HeadingForOrAtField
            // checks treat the target as taken at once.
            TargetField = targetField;
            Animation.PlayRunawayAnimation(Field, origStage, targetField, targetStage);

            // set animation for grass
            stageOrb?.Animation?.PerformEscapingRabbitAnimation(this, origField, origStage, targetField, targetStage);
            if (targetStageOrb != null) {
                targetStageOrb.Animation?.PerformIncomingRabbitAnimation(this, origField, origStage, targetField, targetStage);
            }
        }

        // wait again until animating == false
        while (Animation.IsAnimating) {
            yield return null;
        }

        // after end
        if (TargetField != null) {
            Field = TargetField;
            TargetField = null;
        }

        // If the field's orb is not grass, a fresh coroutine tries again while IsMoving stays
        // true.
        if (!(Field.Orb is M3_RabbitGrassOrb)) {
            // try to escape again
            MainThreadDispatcher.StartUpdateMicroCoroutine(RunawayOrCollectMicroCoroutine());
        }
        else {
            IsMoving = false;
        }
    }

    private void DestroyViewAndRemoveUnderlay() {
        if (Field != null && Field.Underlay == this) {
            Field.Underlay = null;
        }

        if (View != null) {
            Object.Destroy(View.gameObject);
            View = null;
        }

        Animation.Rabbit = null;
    }

    private M3_Field GetRunawayField() {
        if (Field == null) return null;
        // Keeps the 4-neighbours that hold grass and that no rabbit in Mode.Rabbits sits on or
        // heads for. The highest stage wins and ties are broken at random; with neighbour stages
        // 2, 2 and 0, one of the two stage-2 fields is taken. The result is null if none qualify.
        M3_Field field = Field.Neighbours4()
                              .Where(f => f.Orb is M3_RabbitGrassOrb &&
                                          !Mode.Rabbits.Any(fish => fish.HeadingForOrAtField(f)))
                              .OrderByDescending(f => ((M3_RabbitGrassOrb)f.Orb).Stage)
                              .ThenBy(f => Random.value)
                              .FirstOrDefault();
        return field;
    }

    /// <summary>
    /// Called on other rabbits too, so that a field claimed by any rabbit, sitting there or heading
    /// there, is excluded.
    /// </summary>
    private bool HeadingForOrAtField(M3_Field field) {
        if (field == null) {
            return false;
        }

        return field == Field || field == TargetField;
    }
}
