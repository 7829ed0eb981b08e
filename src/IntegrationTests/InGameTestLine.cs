/*
 * One row of the in-game test list. Awake caches the child Text and Button. Setup reparents the
 * row, shows the test name and binds the click action.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IntegrationTests
{
	public class InGameTestLine : MonoBehaviour
	{
		private Text _text;
		private Button _button;
		private RectTransform _transform;

		private void Awake()
		{
			_text = GetComponentInChildren<Text>();
			_button = GetComponentInChildren<Button>();
			_transform = GetComponent<RectTransform>();
		}

		public void Setup(RectTransform parent, string testName, Action onClick)
		{
			_transform.SetParent(parent);
			_text.text = testName;
			// Clearing first means a row set up twice calls only the latest action, not both.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => { onClick(); });
		}
	}
}
