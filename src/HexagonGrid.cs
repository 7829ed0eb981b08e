/*
 * Registers the most recently awakened instance as the static Instance together with its
 * RectTransform and clears it on destroy; IsMouseOver is set from UI pointer enter and exit
 * events.
 */
using Data;
using UnityEngine;
using UnityEngine.EventSystems;

public class HexagonGrid : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public static HexagonGrid Instance { get; private set; }
	public RectTransform Transform { get; private set; }

	public bool IsMouseOver;

	public void OnPointerEnter(PointerEventData eventData) => IsMouseOver = true;
	public void OnPointerExit(PointerEventData eventData) => IsMouseOver = false;

	private void Awake()
	{
		Instance = this;
		Transform = GetComponent<RectTransform>();
	}

	private void OnDestroy()
	{
		Instance = null;
	}
}
