// Stand-in for the mobile native popup plug-in (MNPopup): no native dialog here; Show writes the popup and its buttons to the log.
using System;
using System.Collections.Generic;

public class MNPopup
{
    private readonly string _title;
    private readonly string _message;
    private readonly List<string> _actionTitles = new List<string>();

    public MNPopup(string title, string message)
    {
        _title = title;
        _message = message;
    }

    public void AddAction(string title, Action callback)
    {
        _actionTitles.Add(title);
    }

    public void AddDismissListener(Action callback)
    {
    }

    public void Show()
    {
        UnityEngine.Debug.Log($"[MNPopup stand-in] {_title}: {_message} [{string.Join(" | ", _actionTitles)}]");
    }
}
