/*
 * Asks the player to confirm a ship replacement: Setup puts the ship name into the popup text and
 * stores the accept callback, which Accept runs before closing.
 */
using System;
using JetBrains.Annotations;
using UI.Popup;
using UnityEngine;
using UnityEngine.UI;
using Utils.Localization;
using Zenject;

public class ReplacePopup : Popup
{
    [SerializeField] private Text _text;
    [Inject] private readonly Localizer _localizer;
    private Action _customAcceptAction;

    public void Setup([NotNull] string shipName, [NotNull] Action onAccept)
    {
        _customAcceptAction = onAccept;
        _text.text = _localizer.Convert(_text.text, shipName);
    }

    [UsedImplicitly]
    public void Accept()
    {
        // Setup must run before Accept, since the stored action is called here.
        _customAcceptAction();
        Close();
    }

    [UsedImplicitly]
    public void Cancel()
    {
        Close();
    }
}
