/*
 * Sends a token flying from the position of each non-null orb reported by OnCollectPowerGold to
 * m_animTarget. The subscription is made in Start only when the event system is initialized, and
 * it is bound to this object's lifetime. Each event runs an end-of-frame micro-coroutine. That
 * coroutine spawns a random flight effect, flips the token while it moves along a sideways arc,
 * hides the token on arrival, waits 0.5 s and then destroys the effect.
 */
using System;
using System.Collections;
using AM;
using AM.AudioSystem;
using DG.Tweening;
using M3_Utils;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class M3_DragonbankSfx : MonoBehaviour
{
    /// <summary>
    /// The length in seconds of the straight move to the target.
    /// </summary>
    public static readonly float TokenAnimationDuration = 1.0f;

    [SerializeField] private GameObject m_animTarget;
    [SerializeField] private GameObject[] m_tokenFlightFX;
    [SerializeField] private AudioSample m_tokenFlightSound;

    private void Start()
    {
        // Start runs only once, so if the event system isn't ready here, this component never
        // subscribes.
        if (!M3_EventSystem.Initialized)
        {
            return;
        }

        M3_EventSystem.Instance.OnCollectPowerGold()
            .Where(orb => orb != null)
            .Select(orb => orb.Position)
            .Subscribe(StartSpecialOrbCoroutine)
            .AddTo(this);
    }

    private void StartSpecialOrbCoroutine(Vector2 startPos)
    {
        MainThreadDispatcher.StartEndOfFrameMicroCoroutine(SpecialOrbCreatedCoroutine(startPos));
    }

    private IEnumerator SpecialOrbCreatedCoroutine(Vector2 startPos)
    {
        // The coroutine runs on the dispatcher rather than on this component, so `this == null`
        // catches a destroyed component.
        if (this == null || m_tokenFlightFX == null || m_animTarget == null)
        {
            yield break;
        }

        var flightFX = Instantiate(m_tokenFlightFX[UnityEngine.Random.Range(0, m_tokenFlightFX.Length)],
            m_animTarget.transform);
        flightFX.transform.position = startPos;
        var token = flightFX.GetComponentInChildren<Image>();

        Helpers.SetActive(flightFX, true);
        Vector2 normalVector = (Vector2) m_animTarget.transform.position - startPos;
        // The arc bends up or down by 100 units at random. Its two 0.5 s yoyo loops return to zero
        // at 1 s, just as the straight move ends.
        Vector2 sinTangent = new Vector2(0, Rand.uniform > 0.5 ? 100 : -100);

        M3_Utils.M3_Helpers.SetParticlesActive(flightFX, true);
        M3_LowPriorityAudio.TryPlayOnce(m_tokenFlightSound);

        token.transform.DOScaleY(-1.0f, 0.5f).SetLoops(2, LoopType.Yoyo);
        flightFX.transform.DOBlendableMoveBy(sinTangent, 0.5f).SetEase(Ease.OutSine).SetLoops(2, LoopType.Yoyo);
        var tween = flightFX.transform.DOBlendableMoveBy(normalVector, TokenAnimationDuration).SetEase(Ease.Linear);

        // The waits poll each frame with yield return null, which is what UniRx micro-coroutines
        // advance on.
        while (tween.IsPlaying())
        {
            yield return null;
        }

        token.SetActiveGameObject(false);
        var awaiter = Observable.Timer(TimeSpan.FromSeconds(0.5f)).GetAwaiter();
        while (!awaiter.IsCompleted)
        {
            yield return null;
        }

        // The effect may have been destroyed during the wait, so it is checked before removal.
        if (flightFX != null)
        {
            flightFX.DestroySelf();
        }
    }
}
