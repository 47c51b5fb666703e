/*
 * Declares cancel-input handler contracts, one variant also reporting an integer priority.
 */
namespace AM.Utils
{
    public interface IInputCancelHandler
    {
        bool OnCancel();
    }

    public interface IInputCancelPriorityHandler : IInputCancelHandler
    {
        int GetCancelPriority();
    }
}
