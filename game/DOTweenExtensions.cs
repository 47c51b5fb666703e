/*
 * Lets a DOTween Tween or Sequence be awaited. Each GetAwaiter adds an onComplete handler that
 * removes itself and completes a TaskCompletionSource, so the await resumes only when the
 * completion callback fires.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DG.Tweening;

public static class DOTweenExtensions
{
    public static TaskAwaiter<Tween> GetAwaiter(this Tween self) {
        var tcs = new TaskCompletionSource<Tween>();
        TweenCallback onComplete = null;
        onComplete = () => {
            self.onComplete -= onComplete;
            tcs.SetResult(self);
        };
        self.onComplete += onComplete;

        return tcs.Task.GetAwaiter();
    }
    
    /// <summary>
    /// The Sequence overload yields true rather than the tween itself.
    /// </summary>
    public static TaskAwaiter<bool> GetAwaiter(this Sequence seq)
    {
        var tcs = new TaskCompletionSource<bool>();
        TweenCallback callback = null;
        callback = () =>
        {
            seq.onComplete -= callback;
            tcs.SetResult(true);
        };
        seq.onComplete += callback;
        return tcs.Task.GetAwaiter();
    }
}
