/*
 * Shows a promo placement by id; onComplete, when given, receives a result string.
 */
using System;

namespace Advertisement
{
    public interface IPromoPlacements
    {
        void ShowPlacement(string id, Action<string> onComplete = null);
    }
}
