/*
 * Runs an enumerator as an AsyncTask handle that can later be killed.
 */
using System.Collections;

namespace AM.AsyncHelpers
{
	public interface ITasksHolder
	{
		AsyncTask RunTask(IEnumerator asyncLogic);

		void KillTask(AsyncTask task);
	}
}
