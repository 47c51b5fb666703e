/*
 * Base type for custom actions that an Event runs through Invoke.
 */
namespace AM.Actions
{
    public abstract class ActionBase
    {
        public abstract void Invoke();
    }
}
