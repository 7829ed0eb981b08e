// Stand-in for the mobile native popup plug-in (MNPopup): no native dialog here; the shown popup is kept so a test or host can press a button.
using System;
using System.Collections.Generic;

public class MNPopup
{
    private readonly List<(string title, Action action)> _actions = new List<(string, Action)>();
    private Action _dismissListener;

    public MNPopup(string title, string message)
    {
        Title = title;
        Message = message;
    }

    // The popup on screen, if any.
    public static MNPopup Current { get; private set; }

    public string Title { get; }
    public string Message { get; }
    public IEnumerable<string> ActionTitles => _actions.ConvertAll(a => a.title);

    public void AddAction(string title, Action callback)
    {
        _actions.Add((title, callback));
    }

    public void AddDismissListener(Action callback)
    {
        _dismissListener = callback;
    }

    public void Show()
    {
        Current = this;
        UnityEngine.Debug.Log($"[MNPopup stand-in] {Title}: {Message} [{string.Join(" | ", ActionTitles)}]");
    }

    public void Press(string title)
    {
        var index = _actions.FindIndex(a => a.title == title);
        if (index < 0)
        {
            throw new ArgumentException("No popup action " + title);
        }
        Close();
        _actions[index].action?.Invoke();
    }

    public void Dismiss()
    {
        Close();
        _dismissListener?.Invoke();
    }

    private void Close()
    {
        if (Current == this)
        {
            Current = null;
        }
    }
}
