/*
 * Load states that a LazyObject's handle sets; alias names reuse the four values.
 */
namespace AM.LazySystem
{
    public enum LazyState
    {
        Unloaded,
        Loading,
        Loaded,
        Error,

        Idle = Unloaded,
        Pending = Loading,
        Ready = Loaded
    }
}
