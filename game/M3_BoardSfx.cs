/*
 * Turns board events into on-screen text popups, a swap particle effect, swap sounds and a booster
 * timeline. Start subscribes to the static double-fish and board-quiet events, and other game code
 * calls MatchPerformed, MovesCountChanged and OrbsSwapped directly. Matches are summed in
 * m_matchesCount until the board goes quiet; the total then picks a chain popup and is reset.
 * Every popup follows one pattern: instantiate the prefab under m_textPopupParent, run its
 * PlayTextPopup as a nested coroutine, wait for it, then call DestroySelf on the instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using AM.AudioSystem;

public class M3_BoardSfx : MonoBehaviour
{
    #region Fields

    [Header("Chains")]
    [SerializeField]
    private int m_firstChainIndex = 3;
    [SerializeField]
    private M3_TextPopup[] m_chainPopups;
    [SerializeField]
    private Transform m_textPopupParent;

    [Header("Reshuffle")]
    [SerializeField]
    private M3_TextPopup m_reshufflePopup;

    [Header("LastMoves")]
    [SerializeField]
    private int m_movesLeftTrigger = 5;
    /// <summary>
    /// Set to false once the last-moves popup has fired. Nothing in this class sets it back, so the
    /// popup shows at most once per component.
    /// </summary>
    bool m_lastMovesReady = true;
    [SerializeField]
    private M3_TextPopup m_lastMovesPopup;

    [Header("Switch Sounds")]
    [SerializeField]
    private AudioSample m_switchGood;
    [SerializeField]
    private AudioSample m_switchFail;

    [Header("Swap FX")]
    [SerializeField]
    private ParticleSystem m_swapFX;

    [Header("Boosters")]
    [SerializeField]
    private PlayableDirector m_doubleFirefliesScenario;

    bool valuesFreezed = false;
    int m_matchesCount = 0;

    #endregion

    public enum BoardBackgroundType
    {
        Forest = 0,
        Water = 1,
        Sky = 2,
        Placeholder1 = 3,
        Placeholder2 = 4,
    }

    #region Methods

    #region Unity Methods

    private void Start()
    {
        M3_EventSystem.OnDoubleFishPowerupActivated += DoubleFishPowerupActivated;
        M3_EventSystem.OnBoardQuiet += BoardQuiet;
    }

    #endregion

    private void DoubleFishPowerupActivated()
    {
        if (m_doubleFirefliesScenario)
        {
            m_doubleFirefliesScenario.Play();
        }
    }

    public void MatchPerformed(int count)
    {
        m_matchesCount += count;
    }

    public void MovesCountChanged(int movesLeft)
    {
        // The test is equality, not less-or-equal, so the popup fires only if the count lands
        // exactly on the trigger value.
        if (movesLeft == m_movesLeftTrigger && m_lastMovesReady)
        {
            m_lastMovesReady = false;
            ShowLastMovesSfx();
        }
    }

    private void BoardQuiet()
    {
        // Uses the total accumulated since the previous quiet board, then zeroes it so the next
        // chain starts from nothing.
        ShowMatchBonusSfx(m_matchesCount);
        m_matchesCount = 0;
    }
    #region VFX

    private void ShowLastMovesSfx()
    {
        StartCoroutine(ShowLastMovesSfxCoroutine());
    }

    private void ShowMatchBonusSfx(int matchesCount)
    {
        if (m_chainPopups == null)
            return;

        if (m_textPopupParent == null)
            return;

        if (matchesCount < m_firstChainIndex)
            return;

        // Example with m_firstChainIndex 3 and three popups: a total of 4 gives index 1, and a
        // total of 9 gives 6, which is clamped to 2, the last popup. Totals below 3 have already
        // returned.
        matchesCount -= m_firstChainIndex;
        if (matchesCount > m_chainPopups.Length - 1)
            matchesCount = m_chainPopups.Length - 1;

        StartCoroutine(ShowMatchBonusSfxCoroutine(matchesCount));
    }

    private IEnumerator ShowMatchBonusSfxCoroutine(int matchesCount)
    {
        M3_TextPopup TextPopup = Instantiate(m_chainPopups[matchesCount], m_textPopupParent.transform);
        Coroutine routineCoroutine = StartCoroutine(TextPopup.PlayTextPopup());
        yield return routineCoroutine;
        TextPopup.gameObject.DestroySelf();
    }

    public IEnumerator ReshuffleSfx()
    {
        if (m_reshufflePopup == null)
            yield break;

        if (m_textPopupParent == null)
            yield break;

        M3_TextPopup TextPopup = Instantiate(m_reshufflePopup, m_textPopupParent.transform);
        Coroutine routineCoroutine = StartCoroutine(TextPopup.PlayTextPopup());
        yield return routineCoroutine;
        TextPopup.gameObject.DestroySelf();
    }

    /// <summary> Show MovesLeft Text </summary>
    public IEnumerator ShowLastMovesSfxCoroutine()
    {
        if (m_lastMovesPopup == null)
            yield break;

        if (m_textPopupParent == null)
            yield break;

        M3_TextPopup TextPopup = Instantiate(m_lastMovesPopup, m_textPopupParent.transform);
        Coroutine routineCoroutine = StartCoroutine(TextPopup.PlayTextPopup());
        yield return routineCoroutine;
        TextPopup.gameObject.DestroySelf();
    }

    public IEnumerator WinGameSfx()
    {
        yield return new WaitForSeconds(3.4f);
    }

    #endregion
    public void OrbsSwapped(bool swapIsValid, M3_Field field1, M3_Field field2)
    {
        // Equal x means the two fields share a column, so the effect is turned 90 degrees about z
        // to run vertically. Otherwise it stays unrotated for a horizontal swap.
        if (field1.BoardPosition.x == field2.BoardPosition.x)
        {
            m_swapFX.transform.localRotation = Quaternion.Euler(Vector3.forward * 90);
        }
        else
        {
            m_swapFX.transform.localRotation = Quaternion.Euler(Vector3.zero);
        }
        // Centres the effect between the two orbs; for example, (2,0) and (3,0) give (2.5,0).
        m_swapFX.transform.position = (field1.WorldPosition + field2.WorldPosition) * 0.5f;
        m_swapFX.Play();
        // The effect plays for every swap; only the sound tells a valid swap from a failed one.
        if (swapIsValid)
        {
            AudioManager.PlayOnce(m_switchGood);
        }
        else
        {
            AudioManager.PlayOnce(m_switchFail);
        }
    }

    public void FreezeValues()
    {
        valuesFreezed = true;
    }
    #endregion
}
