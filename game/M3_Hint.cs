/*
 * Shows an idle-move hint. After the board has stayed able to move for three seconds without
 * input, it asks M3_AI for a hint swap, hides the real orb views and animates temporary copies
 * swapping back and forth. Any input or a blocked board sets StopHint, and the loop then destroys
 * the copies and shows the real views again. Deactivate stops the loop and cleans up, while
 * Activate starts it only when the object is active in the hierarchy.
 */
using System.Collections;
using AM;
using M3_Utils;
using UniRx.Async;
using UnityEngine;

public class M3_Hint : SceneSingleton<M3_Hint>
{
    public bool StopHint { get; set; } = false;
    public bool InProgress { get; private set; } = false;

    M3_Swap swap;

    M3_OrbView view1;
    M3_OrbView view2;

    M3_Board Board => M3_Board.Instance;

    protected override IEnumerator OnInitialize()
    {
        //wait for init of M3 system
        while (null == Board)
        {
            yield return null;
        }

        // In gameplay scenes, hints wait until the match-3 scene has run its initial sequence.
        if (Singleton<SceneLoader>.Initialized && Singleton<SceneLoader>.Instance.InGameplay)
        {
            System.Func<bool> cond = () => SceneSingleton<Match3Scene>.Initialized && SceneSingleton<Match3Scene>.Instance.PerformedInitialSequence;
            yield return UniTask.WaitUntil(cond).ToCoroutine();
        }

        M3_EventSystem.OnAnyInput += OnAnyInput;
        Activate();
    }

    protected override void OnFinalize()
    {
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnAnyInput -= OnAnyInput;
        }
    }

    public void Activate()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StartCoroutine(HintCoroutine());
    }

    public void Deactivate()
    {
        StopAllCoroutines();
        if (swap != null)
        {
            StopAndCleanUpHint();
        }
    }

    private void OnAnyInput()
    {
        StopHint = true;
    }

    private IEnumerator HintCoroutine()
    {
        float hintTime = 3f;
        while (true)
        {
            // A non-null swap doubles as the flag that a hint is on screen, so cleanup runs only
            // then.
            if (!Board.CanMakeMove || StopHint)
            {
                if (swap != null)
                {
                    StopAndCleanUpHint();
                }
            }
            // Resetting the flag here means one input cancels only the current wait, not the whole
            // loop.
            StopHint = false;
            // A won board ends the loop, and only a new Activate call restarts it.
            if (Board.IsWin)
            {
                yield break;
            }
            yield return HintWait(hintTime);
            // An interrupted wait starts a new three-second wait instead of showing a hint.
            if (StopHint)
            {
                continue;
            }
            if (swap == null)
            {
                if (Board.CanMakeMove)
                {
                    swap = SceneSingleton<M3_AI>.Instance.GetHintSwap();
                    if (swap != null)
                    {
                        PrepareHint();
                        // The animation runs until StopHint is set; the next pass then cleans up
                        // and resets the flag.
                        yield return HintAnimation(hintTime);
                    }
                }
            }
        }
    }

    private IEnumerator HintWait(float time)
    {
        do
        {
            yield return null;
            time.CountDown();

            // A blocked board is folded into StopHint, so callers check a single flag after each
            // wait.
            if (!Board.CanMakeMove || StopHint)
            {
                StopHint = true;
                yield break;
            }
        }
        while (time > 0);
    }

    private IEnumerator HintAnimation(float hintTimeOffset)
    {
        InProgress = true;

        // Each cycle flies the copies to the opposite fields for 0.5 s, flies them back, then
        // pauses for hintTimeOffset (3 s) before repeating.
        while (!StopHint)
        {
            float flyTime = 0.5f;

            view1?.FlyTo(swap.Field2.WorldPosition, flyTime);
            view2?.FlyTo(swap.Field1.WorldPosition, flyTime);

            yield return HintWait(flyTime);
            if (StopHint)
            {
                break;
            }

            view1?.FlyTo(swap.Field1.WorldPosition, flyTime);
            view2?.FlyTo(swap.Field2.WorldPosition, flyTime);

            yield return HintWait(hintTimeOffset);
        }
    }

    private void StopAndCleanUpHint()
    {
        // The real orb views are shown again before the copies are destroyed.
        swap?.Orb1?.SetViewActive(true);
        swap?.Orb2?.SetViewActive(true);

        InProgress = false;

        view1?.DestroyView();
        view2?.DestroyView();

        swap = null;
        view1 = null;
        view2 = null;
    }

    private void PrepareHint()
    {
        // Either orb may be null, so a view is created and toggled only for an orb that exists.
        view1 = swap.Orb1?.CreateView();
        view2 = swap.Orb2?.CreateView();

        swap.Orb1?.SetViewActive(false);
        swap.Orb2?.SetViewActive(false);

        view1?.SetViewActive(true);
        view2?.SetViewActive(true);
    }
}
