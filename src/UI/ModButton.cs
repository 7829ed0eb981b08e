/*
 * Button for one mod slot, labelled with a Roman numeral, that reports its index when clicked and
 * swaps sprites to show selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
	public class ModButton : MonoBehaviour
	{
		[SerializeField] private Button _button;
		[SerializeField] private Image _buttonImage;
		[SerializeField] private Text _text;
		[Space]
		[SerializeField] private Sprite _normalSprite;
		[SerializeField] private Sprite _selectedSprite;

		public void Init(int index, Color color, Action<int> onClick)
		{
			// Index 0 shows "I", index 1 "II".
			_text.text = StringUtil.ToRoman(index + 1);

			_text.color = color;

			// Old listeners are removed so a reused button calls only the latest handler.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => onClick(index));

			gameObject.SetActive(true);
		}

		public void SetSelected(bool isSelected)
		{
			_buttonImage.sprite = isSelected ? _selectedSprite : _normalSprite;
		}
	}
}
