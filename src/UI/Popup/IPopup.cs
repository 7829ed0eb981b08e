/*
 * Contract for a popup that exposes its GameObject and reacts to escape; the lowercase name
 * matches the Unity Component property.
 */
using UnityEngine;

namespace UI.Popup
{
	public interface IPopup
	{
		GameObject gameObject { get; }

		void OnEscapePressed();
	}
}
