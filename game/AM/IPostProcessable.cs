/*
 * One-method contract whose OnPostProcess takes no arguments and returns nothing.
 */
namespace AM
{
	public interface IPostProcessable
	{
		void OnPostProcess();
	}
}
