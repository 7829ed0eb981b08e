/*
 * Holds one tracking value of a single kind (int, float, string, bool or string array), chosen by
 * whichever constructor runs. myType records that kind, and the other fields keep their defaults.
 * Each typed getter returns its field only when myType matches. Otherwise it logs through
 * Debug.LogError and returns a default (0, 0f, empty string, false or an empty array) instead of
 * throwing. ToString formats the value according to myType.
 */
using UnityEngine;
using System.Globalization;

public class TrackValue
{
    public enum HETVType
    {
        eUndefined = 0,
        eInt = 1,
        eFloat = 2,
        eString = 3,
        eBool = 4,
        eArray = 5,
    }

    private int i_value = 0;
    private float f_value = 0.0f;
    private string s_value = "";
    private bool b_value = false;
    private string[] a_value = new string[0];
    private HETVType myType;

    public TrackValue(int value)
    {
        myType = HETVType.eInt;
        i_value = value;
    }

    public TrackValue(float value)
    {
        myType = HETVType.eFloat;
        f_value = value;
    }

    /// <summary>
    /// A null argument is stored as it is, so GetSValue and ToString then return null.
    /// </summary>
    public TrackValue(string value)
    {
        myType = HETVType.eString;
        s_value = value;
    }

    public TrackValue(bool value)
    {
        myType = HETVType.eBool;
        b_value = value;
    }

    public TrackValue(string[] value)
    {
        myType = HETVType.eArray;
        a_value = value;
    }

    public HETVType GetType() { return myType; }

    /// <summary>
    /// Follows the same pattern as the other four getters. A mismatch, such as GetIValue on a value
    /// built from 2.5f, logs and returns 0, so callers unsure of the kind should check GetType
    /// first.
    /// </summary>
    public int GetIValue()
    {
        int ret = 0;
        if (myType != HETVType.eInt)
            Debug.LogError("Error in TrackValue, wrong type");
        else
            ret = i_value;

        return ret; }

    public float GetFValue()
    {
        float ret = 0.0f;
        if (myType != HETVType.eFloat)
            Debug.LogError("Error in TrackValue, wrong type");
        else
            ret = f_value;

        return ret;
    }

    public string GetSValue()
    {
        string ret = "";
        if (myType != HETVType.eString)
            Debug.LogError("Error in TrackValue, wrong type");
        else
            ret = s_value;

        return ret;
    }

    public bool GetBValue()
    {
        bool ret = false;
        if (myType != HETVType.eBool)
            Debug.LogError("Error in TrackValue, wrong type");
        else
            ret = b_value;

        return ret;
    }

    public string[] GetAValue()
    {
        string[] ret = new string[0];
        if (myType != HETVType.eArray)
            Debug.LogError("Error in TrackValue, wrong type");
        else
            ret = a_value;

        return ret;
    }

    public override string ToString()
    {
        switch (myType)
        {
            case HETVType.eInt:
                return i_value.ToString();
            case HETVType.eBool:
                return b_value.ToString();
            case HETVType.eFloat:
                // Invariant culture keeps '.' as the decimal separator, so 2.5f becomes "2.5"
                // whatever the device locale.
                return f_value.ToString(CultureInfo.InvariantCulture);
            case HETVType.eArray:
                return a_value.ToString();
            default:
                return s_value;
        }
    }
}
