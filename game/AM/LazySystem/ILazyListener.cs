/*
 * Callback contract for code that waits on a LazyObject handle to finish.
 */
namespace AM.LazySystem
{
    public interface ILazyListener
    {
        void OnLazyLoaded(LazyObject.Handle handle);
    }
}
