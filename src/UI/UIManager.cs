/*
 * Keeps a registry of UI elements and locks or unlocks them in bulk. The last lock or unlock rule
 * is remembered in _exceptSelector, so elements registered later get the same state. The last
 * instance to run Awake becomes the static Instance that the static register helpers use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UI.Controls;
using UnityEngine;

namespace UI {
	public class UIManager : MonoBehaviour {
		public static UIManager Instance { get; private set; }

		private readonly HashSet<IUIElement> _uiElements = new HashSet<IUIElement>();

		[CanBeNull]
		private Func<IUIElement, bool> _exceptSelector;

		private void Awake() {
			Instance = this;
		}

		public static void RegisterStatic(IUIElement element) {
			Instance.Register(element);
		}

		public static void DeregisterStatic(IUIElement element) {
			Instance.Deregister(element);
		}

		public void Register(IUIElement element) {
			_uiElements.Add(element);
			
			// With no rule stored, the null-conditional gives null, not false, so the element is
			// unlocked. Only a rule that rejects the element locks it.
			if (_exceptSelector?.Invoke(element) == false) {
				element.Lock();
			}
			else {
				element.Unlock();
			}
		}

		public void Deregister(IUIElement element) {
			_uiElements.Remove(element);
		}

		/// <summary>
		/// Clearing the rule means later registrations are unlocked too.
		/// </summary>
		public void Unlock() {
			_exceptSelector = null;
			
			foreach (var element in _uiElements) {
				element.Unlock();
			}
		}

		/// <summary>
		/// Same outcome as Lock with a predicate: matching elements are unlocked and all others
		/// locked.
		/// </summary>
		public void Unlock([NotNull] Func<IUIElement, bool> unlockElements) {
			_exceptSelector = unlockElements;

			foreach (var element in _uiElements) {
				if (unlockElements(element)) {
					element.Unlock();
				}
				else {
					element.Lock();
				}
			}
		}

		public void LockAll() {
			_exceptSelector = _ => false;
			
			foreach (var element in _uiElements) {
				element.Lock();
			}
		}

		public void Lock([NotNull] Func<IUIElement, bool> except) {
			_exceptSelector = except;
			
			foreach (IUIElement element in _uiElements) {
				if (except(element)) {
					element.Unlock();
				}
				else {
					element.Lock();
				}
			}
		}

		public void Lock(MonoBehaviour except) {
			// A MonoBehaviour that is not an IUIElement leaves every element and the stored rule
			// unchanged.
			if (except is IUIElement exceptElement) {
				Lock(exceptElement);
			}
		}

		/// <summary>
		/// Matches by reference, so only that exact element stays unlocked.
		/// </summary>
		public void Lock(IUIElement except) {
			Lock(x => ReferenceEquals(x, except));
		}
		
		public void Lock(string exceptName) {
			Lock(x => x.name == exceptName);
		}
		
		public void Lock(params string[] exceptElements) {
			Lock(x => exceptElements.Contains(x.name));
		}

		public void Unlock(params string[] unlockElements) {
			Unlock(x => unlockElements.Contains(x.name));
		}
	}
}
