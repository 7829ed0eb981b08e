/*
 * Marks a child object as a player menu tab of a set type; showing or hiding the tab turns its
 * whole GameObject on or off.
 */
using System;
using UnityEngine;


namespace UI
{
    public sealed class PlayerMenuTab : MonoBehaviour, IPlayerMenuTab
    {
        [SerializeField] private PlayerMenuTabType _type = default;
        public PlayerMenuTabType Type => _type;
        public void SetActive(bool isActive) => gameObject.SetActive(isActive);
    }
}
