using System.Collections;
using AM.WindowSystem;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Window that opens by scaling up from zero and closes by scaling down to zero, each over 0.2s.
/// </summary>
public class WindowScreen : Window
{
    protected const float DefaultOpeningAnimTime = 0.2f;
    protected const float DefaultClosingAnimTime = 0.2f;

    private const Ease DefaultOpeningAnimEase = Ease.OutExpo;
    private const Ease DefaultClosingAnimEase = Ease.InExpo;

    public object GetContext()
    {
        return context;
    }

    public override IEnumerator WindowOpeningAnim()
    {
        transform.localScale = Vector3.zero;
        var seq = DOTween.Sequence();
        // The expo ease applies to the whole sequence. SetUpdate(true) runs it on unscaled time,
        // so it still plays while the time scale is 0.
        seq.Append(transform.DOScale(1.0f, DefaultOpeningAnimTime)).SetEase(DefaultOpeningAnimEase).SetUpdate(true);

        yield return seq.WaitForCompletion();
    }

    public override IEnumerator WindowClosingAnim()
    {
        var seq = DOTween.Sequence();
        // Closing uses InExpo, so the window starts slowly and speeds up as it shrinks.
        seq.Append(transform.DOScale(0, DefaultClosingAnimTime)).SetEase(DefaultClosingAnimEase).SetUpdate(true);

        yield return seq.WaitForCompletion();
    }
}
