/*
 * Applies a serialized sprite pair to the attached button: Active becomes the image sprite and the
 * pressed and highlighted sprites, and Inactive becomes the disabled sprite. Awake applies the
 * _onAndroid pair.
 */
using UI.Controls.Base;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
	[RequireComponent(typeof(Button))]
	public class PlatformRelativeButton : MonoBehaviour
	{
		[SerializeField]
		private ButtonSprites _onAndroid;
		[SerializeField]
		private ButtonSprites _onIos;

		private Button _thisButton;

		private void Awake()
		{
			_thisButton = GetComponent<Button>();
			SetSprites(_onAndroid);
		}

		private void SetSprites(ButtonSprites buttonSprites)
		{
			_thisButton.image.sprite = buttonSprites.Active;
			_thisButton.spriteState = new SpriteState
			{
				disabledSprite = buttonSprites.Inactive, 
				pressedSprite = buttonSprites.Active, 
				highlightedSprite = buttonSprites.Active
			};
		}
		
		/// <summary>
		/// Serializable so each pair can be set in the inspector.
		/// </summary>
		[System.Serializable]
		private struct ButtonSprites
		{
			public Sprite Active;
			public Sprite Inactive;

			public ButtonSprites(Sprite active, Sprite inactive)
			{
				Active = active;
				Inactive = inactive;
			}
		}
	}
}
