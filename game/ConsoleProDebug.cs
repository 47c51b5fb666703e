/// <summary>
/// ConsoleProDebug class for integration with the 
/// Console Pro Unity plugin.
/// </summary>
public static class ConsoleProDebug
{
	/// <summary>
	/// Clears the logs of the console.
	/// </summary>
	public static void Clear()
	{
	}

	/// <summary>
	/// Logs a message to a specified filter in the ConsolePro window
	/// </summary>
	/// <param name="inLog">
	/// The message to be logged
	/// </param>
	/// <param name="inFilterName">
	/// The filter to have the message logged in
	/// </param>
	public static void LogToFilter(string inLog, string inFilterName)
	{
		// Console Pro reads the trailing CPAPI line as a command; the message itself stays an
		// ordinary Debug.Log entry.
		UnityEngine.Debug.Log(inLog + "\nCPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
	}

	/// <summary>
	/// Adds a watchpoint to the specified value
	/// </summary>
	/// <param name="inName">
	/// A watchpoint
	/// </param>
	/// <param name="inValue">
	/// A value to watch
	/// </param>
	public static void Watch(string inName, string inValue)
	{
		// The value appears only in the message text; the command carries just the watch name.
		UnityEngine.Debug.Log(inName + " : " + inValue + "\nCPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
	}

	/// <summary>
	/// Adds a command to start searching for the specified text, then calls the logger function
	/// </summary>
	/// <param name="inText">
	/// Text to be searched for
	/// </param>
	public static void Search(string inText)
	{
		// The message is only the command, beginning with a newline.
		UnityEngine.Debug.Log("\nCPAPI:{\"cmd\":\"Search\" \"text\":\"" + inText + "\"}");
	}

}
