/*
 * Availability levels reported by loaders; alias names share values, so OnDevice and
 * RemoteComplete equal Ready.
 */
namespace AM.LazySystem
{
    public enum LazyAvailability
    {
        NotPresent,
        Pending,
        Archived,
        Ready,
        Preinstalled,

        None = NotPresent,
        Incomplete = Pending,
        Available = Ready,
        OnDevice = Ready,
        RemoteComplete = Ready
    }
}
