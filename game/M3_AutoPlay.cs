/*
 * Plays the board automatically. While active, each board-quiet event restarts a coroutine that
 * waits until the board accepts a move, asks M3_AI for its best swap and performs it. Activate and
 * Deactivate are guarded by m_active, so repeated calls do nothing. Together they toggle
 * background running, the hint system, instant orb logic and, in instant mode, a 100x time scale,
 * and Deactivate restores each of these. Initialization waits for M3_Hint because Activate
 * switches that hint off.
 */
using System.Collections;
using AM;
using UnityEngine;
using M3_Utils;

public class M3_AutoPlay : SceneSingleton<M3_AutoPlay>
{
    M3_Board Board => M3_Board.Instance;

    [SerializeField] bool m_activateOnStart;
    [SerializeField] bool m_instantMove = true;

    bool m_active = false;
    public bool Active => m_active;

    protected override IEnumerator OnInitialize()
    {
        // Activate uses M3_Hint.Instance, so setup waits for that singleton before
        // OnAfterInitialize can activate.
        yield return SceneSingleton<M3_Hint>.WaitUntilInitialized();
    }

    protected override void OnAfterInitialize()
    {
        if (m_activateOnStart)
        {
            Activate();
        }
    }

    protected override void OnFinalize()
    {
        Deactivate();
    }

    public void Activate()
    {
        if (m_active)
        {
            return;
        }

        Application.runInBackground = true;
        SceneSingleton<M3_Hint>.Instance.Deactivate();
        M3_OrbView.ActivateInstantLogic(true);
        M3_EventSystem.OnBoardQuiet += MakeMove;
        if (m_instantMove)
        {
            Time.timeScale = 100;
        }
        m_active = true;
        // Starts the first move at once instead of waiting for an OnBoardQuiet event.
        MakeMove();
    }

    public void Deactivate()
    {
        if (!m_active)
        {
            return;
        }

        Application.runInBackground = false;
        StopAllCoroutines();
        // During teardown the event system or hint singleton may already be gone, so each is
        // checked before it is used.
        if (M3_EventSystem.Initialized)
        {
            M3_EventSystem.OnBoardQuiet -= MakeMove;
        }
        if (m_instantMove)
        {
            Time.timeScale = 1;
        }
        if (SceneSingleton<M3_Hint>.Initialized)
        {
            SceneSingleton<M3_Hint>.Instance.Activate();
        }
        M3_OrbView.ActivateInstantLogic(false);
        m_active = false;
    }

    private void MakeMove()
    {
        // Stopping first keeps at most one pending move coroutine when quiet events arrive in
        // quick succession.
        StopAllCoroutines();
        StartCoroutine(DoMakeMove());
    }

    private IEnumerator DoMakeMove()
    {
        while (!Board.CanMakeMove)
        {
            yield return null;
        }

        M3_Swap swap = SceneSingleton<M3_AI>.Instance.GetBestSwap();
        // Polls every frame until the AI returns a swap while moves are allowed. If no swap is
        // found, the coroutine waits until it is stopped.
        while (swap == null || !Board.CanMakeMove)
        {
            yield return null;
            swap = SceneSingleton<M3_AI>.Instance.GetBestSwap();
        }

        // A swap may have one empty side, and the orb that exists moves to the other side's field.
        // For example, a null Orb1 moves Orb2 into Field1.
        M3_Orb orb = swap.Orb1 ?? swap.Orb2;
        M3_Field field = swap.Orb1 == null ? swap.Field1 : swap.Field2;

        // Captured before the swap so that the check afterwards compares the target field with the
        // starting field.
        M3_Field swapStartingField = orb.Field;
        if (m_instantMove)
        {
            orb.SwapInstantly(field);
            if (!Board.OrbMoveIsValid(field, swapStartingField))
            {
                Debug.LogError("Invalid swap in auto player");
            }
        }
        else //regular sim, needs some wait
        {
            yield return new WaitForSeconds(0.2f);
            orb.InputSwap(field);
        }
    }
}
