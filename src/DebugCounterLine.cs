/*
 * Row view for one debug counter: a text for the counter's id and a text for its formatted value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugCounterLine : MonoBehaviour
{
    [SerializeField]
    private Text _name;

    [SerializeField]
    private Text _value;

    public void SetName(string shortName)
    {
        _name.text = shortName;
    }

    public void SetValue(string value)
    {
        _value.text = value;
    }
}
