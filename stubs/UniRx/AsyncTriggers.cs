// Stands in for UniRx.Async.Triggers (awaitable MonoBehaviour messages). The game names the namespace in a
// using-directive but calls nothing from it, so it holds no members.
namespace UniRx.Async.Triggers
{
	public static class AsyncTriggerExtensions { }
}
