using System.Collections.Generic;
using Tracking;
using UnityEngine;

/// <summary>
/// Base of the analytics trackers under TrackerManager. Each tracker names its service through
/// Type; Granted asks TrackPermissions whether the event may go to that service.
/// </summary>
public abstract class BaseTracker : MonoBehaviour
{
    protected abstract TrackerMask Type { get; }

    public virtual IUserPropertiesTracker UserPropertiesTracker => null;

    public virtual void Init()
    {
        Debug.Log($"Tracker {Type} initialised");
    }

    public virtual void SendEvent(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        Debug.Log($"Tracker {Type}: {TrackPermissions.Instance.GetTrackEventName(eventId)} ({attributes.Count} attributes)");
    }

    /// <summary>
    /// Services without a tutorial funnel of their own get tutorial steps only as plain events.
    /// </summary>
    public virtual void SendTutorialEvent(TrackEventName eventId)
    {
    }

    protected bool Granted(TrackEventName eventId)
    {
        return TrackPermissions.Instance.IsGranted(eventId, Type);
    }

    /// <summary>
    /// Turns the attributes into plain values; an array becomes its items joined by commas.
    /// </summary>
    protected static Dictionary<string, object> ConvertArray(TrackEventName eventId, Dictionary<string, TrackValue> attributes)
    {
        var result = new Dictionary<string, object>();
        foreach (var pair in attributes)
        {
            switch (pair.Value.GetType())
            {
                case TrackValue.HETVType.eInt:
                    result[pair.Key] = pair.Value.GetIValue();
                    break;
                case TrackValue.HETVType.eFloat:
                    result[pair.Key] = pair.Value.GetFValue();
                    break;
                case TrackValue.HETVType.eString:
                    result[pair.Key] = pair.Value.GetSValue();
                    break;
                case TrackValue.HETVType.eBool:
                    result[pair.Key] = pair.Value.GetBValue();
                    break;
                case TrackValue.HETVType.eArray:
                    result[pair.Key] = string.Join(",", pair.Value.GetAValue());
                    break;
            }
        }

        return result;
    }

    /// <summary>
    /// The store's local price of the product, 0 while the store does not know it.
    /// </summary>
    protected static double GetPriceBySKU(string sku)
    {
        var biller = FindObjectOfType<Biller>();
        return biller == null ? 0 : (double) biller.GetLocalizedPrice(sku);
    }
}
