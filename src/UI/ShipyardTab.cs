/*
 * A shipyard tab, identified by its serialized tab type, that is shown or hidden by activating its
 * game object. Also defines the event that carries the newly activated tab type and the previously
 * active one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace UI
{
    public sealed class ShipyardTab : MonoBehaviour, IShipyardTab
    {
        [SerializeField] private ShipyardTabType _type;

        public ShipyardTabType Type => _type;

        public void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
    
    public class ShipyardTabActivated : global::EventManager.IEvent
    {
        public ShipyardTabActivated(ShipyardTabType type, ShipyardTabType previous)
        {
            Type = type;
            Previous = previous;
        }

        public ShipyardTabType Type { get; }
        public ShipyardTabType Previous { get; }
    }
}
