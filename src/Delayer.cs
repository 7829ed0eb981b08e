/*
 * Runs a stored callback once after a timeout via MonoBehaviour.Invoke; a second call replaces the
 * stored action.
 */
using UnityEngine;

public class Delayer : MonoBehaviour
{
    private System.Action _action;
    public void Invoke(System.Action action, float timeout)
    {
        _action = action;
        Invoke("Call", timeout);
    }

    private void Call()
    {
        _action?.Invoke();
    }
}
