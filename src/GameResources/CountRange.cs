/*
 * Serializable integer pair; the constructor sets Min and Max without checking their order.
 */
using System;

namespace GameResources
{
    [Serializable]
    public struct CountRange
    {
        public int Min;
        public int Max;

        public CountRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }
}
