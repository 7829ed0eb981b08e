/*
 * Plays a click sound chosen by whether the same object's Selectable, found in Start, is
 * interactable; with no Selectable, or before Start, clicks stay silent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Audio
{
	public class AudioEventTrigger : MonoBehaviour, IPointerClickHandler
	{
		private Selectable _selectable;

		private void Start()
		{
			_selectable = GetComponent<Selectable>();
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (_selectable == null)
			{
				return;
			}
			
			if (_selectable.interactable)
			{
				AudioManager.Instance.PlayButton();
			}
			else
			{
				AudioManager.Instance.PlayButtonInvalid();
			}
		}
	}
}
