/*
 * Supplies a null-to-empty string extension and builds key/value pairs from a deserialized
 * dictionary, leaving any missing entry null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using com.calroRix.VkUnityPlugin;

public static class Extentions
{//shortcut for safe string operation
	public static string safe(this string str)
	{
		if (str == null) return "";
		return str;
	}
}

public class VKVariable
{
	public string key{get;set;}
	public string value{get;set;}

	public static VKVariable Deserialize(object variable)
	{
		VKVariable v = new VKVariable();
		// Throws if variable is not a Dictionary<string, object>; a non-string key or value also
		// makes its string cast throw.
		var dict = (Dictionary<string, object>) variable;
		object key;
		if (dict.TryGetValue("key", out key)) v.key = (string) key;
		object value;
		if (dict.TryGetValue("value", out value)) v.value = (string) value;
		return v;
	}
}
