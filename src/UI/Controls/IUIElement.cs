/*
 * Contract for a clickable UI element that can be locked and unlocked. The lowercase name matches
 * the Unity object property, so Unity components can fulfil it without extra code.
 */
using UnityEngine;
using UnityEngine.Events;
using UI.Popup;
using Zenject;
using Utils;

namespace UI.Controls
{
	public interface IUIElement
	{
        event System.Action Clicked;

		string name { get; }
		int GetHashCode();

		void Lock();
		void Unlock();
	}
}
