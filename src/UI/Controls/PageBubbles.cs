/*
 * Keeps a row of page indicator images in step with a page count and highlights the current page.
 * SetBubbleCount instantiates or destroys prefab copies under the container, and SetActive
 * recolours all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Controls
{
    public class PageBubbles : MonoBehaviour
    {
        [SerializeField]
        private Image _pageBubblePrefab;
        
        [SerializeField]
        private RectTransform _bubbleContainer;
        
        [SerializeField]
        private Color _activeColor;
        
        [SerializeField]
        private Color _inactiveColor;

        private readonly List<Image> _pageBubbles = new List<Image>();
        
        /// <summary>
        /// An index outside 0 to count-1 matches no bubble, so every bubble gets the inactive
        /// colour.
        /// </summary>
        public void SetActive(int index)
        {
            for (var i = 0; i < _pageBubbles.Count; i++)
            {
                _pageBubbles[i].color = i == index ? _activeColor : _inactiveColor;
            }
        }
        
        public void SetBubbleCount(int count)
        {
            while (_pageBubbles.Count < count)
                CreatePageBubble();
            
            // Surplus bubbles are taken from the front of the list. Neither branch recolours, so
            // new bubbles keep the prefab colour until SetActive runs again.
            while (_pageBubbles.Count > count)
            {
                var bubble = _pageBubbles[0];
                _pageBubbles.Remove(bubble);
                Destroy(bubble.gameObject);
            }
        }

        private void CreatePageBubble()
        {
            var pageBubble = Instantiate(_pageBubblePrefab);
            pageBubble.transform.SetParent(_bubbleContainer, false);
            _pageBubbles.Add(pageBubble);
        }
    }
    
}
