/*
 * Keeps the first ErrorUI as Instance across scene loads, and each later copy destroys itself
 * immediately in Awake.
 */
using UnityEngine;
using UnityEngine.UI;

public class ErrorUI : MonoBehaviour
{
	static  ErrorUI Instance;

	private void Awake()
	{
		DontDestroyOnLoad(this.transform.gameObject);
		if (ErrorUI.Instance == null)
			ErrorUI.Instance = this;
		else
			DestroyImmediate(this.gameObject);
	}

}
