/*
 * A button that flips the static Settings.IsHealthGridVisible flag and shows the matching sprite,
 * syncing the sprite in Awake and after each click.
 */
using Data;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShipGridToggle : MonoBehaviour
{
    [SerializeField] private Image _image;
    [SerializeField] private Sprite _active;
    [SerializeField] private Sprite _inactive;

    private void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Toggle);
        SetState(Settings.IsHealthGridVisible);
    }

    private void Toggle()
    {
        // The new state is written to Settings before the sprite changes, so the flag and the icon
        // stay in step.
        var isActive = !Settings.IsHealthGridVisible;
        Settings.IsHealthGridVisible = isActive;
        SetState(isActive);
    }

    private void SetState(bool isActive)
    {
        _image.sprite = isActive ? _active : _inactive;
    }
} 
