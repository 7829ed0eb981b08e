/*
 * Wraps another IIcon so it can be used wherever an AbstractIcon is expected. SetIcon clears the
 * value container, reparents the wrapped icon there at unit scale, and then forwards sprite,
 * colour and raycast settings to it.
 */
using GameResources;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using Object = UnityEngine.Object;
using Sprite = UnityEngine.Sprite;

namespace UI.Icons
{
	public class IconAdapter : AbstractIcon
	{
		[SerializeField] private RectTransform _valueTransform;

		private IIcon _value;

		public void SetIcon(IIcon icon)
		{
			_value = icon;
			// Unity defers Destroy to the end of the frame, so the old children still exist while
			// the new icon is parented.
			foreach (Transform child in _valueTransform)
			{
				Destroy(child.gameObject);
			}
			
			icon.Transform.SetParent(_valueTransform);
			
			icon.Transform.localScale = Vector3.one;
		}

		public void SetIcon(GameResourceVisualData data, bool ignoreScale = false)
		{
			SetIcon(data.WrappedIcon);
			SetSprite(data.Icon);
			SetColor(data.IconColor);
			if (ignoreScale is false)
			{
				// The visual data's scale is applied to this adapter itself, while the wrapped
				// icon stays at scale one.
				Transform.localScale = data.IconScale;
			}
		}

		#region AbstractIcon

		public override bool RaycastTarget
		{
			get => _value.RaycastTarget;
			set => _value.RaycastTarget = value;
		}

		/// <summary>
		/// Sprite and colour calls do nothing until an icon has been set.
		/// </summary>
		public override void SetSprite(Sprite sprite)
		{
			_value?.SetSprite(sprite);
		}

		public override void SetColor(Color color)
		{
			_value?.SetColor(color);
		}

		#endregion
	}
}
