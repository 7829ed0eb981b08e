using UnityEngine;

/*
	This class gives you more power at runtime
	Filtering the logs for example
	Watching variables real-time
*/
public static class ConsoleProDebug
{
	/*
		Clear the contents of the Console
	*/
	public static void Clear()
	{
	}
	
	/*
		Force the ConsolePro to filter to
		the corresponding filter name
	*/
	public static void LogToFilter(string inLog, string inFilterName)
	{
		// The CPAPI line after the newline is the command ConsolePro reads. The filter name is put
		// in as is, so a quote inside it ends the command early.
		Debug.Log(inLog + "\n" + "CPAPI:{\"cmd\":\"Filter\" \"name\":\"" + inFilterName + "\"}");
	}
	
	public static void Watch(string inName, string inValue)
	{
		Debug.Log(inName + " : " + inValue + "\n" + "CPAPI:{\"cmd\":\"Watch\" \"name\":\"" + inName + "\"}");
	}

	/*
	Force the ConsolePro to search
	the corresponding text
	*/
	public static void Search(string inText)
	{
		Debug.Log("\n" + "CPAPI:{\"cmd\":\"Search\" \"text\":\"" + inText + "\"}");
	}
}
