/*
 * Counts an int's set bits with a parallel add of bit pairs, nibbles and bytes, and tests for
 * exactly one.
 */
namespace Assets.Scripts.Utils
{
    public class BitmaskUtil
    {
        public static bool OnlyOneBitSet(int mask)
        {
            return CountSetBits(mask) == 1;
        }
        
        public static int CountSetBits(int mask)
        {
            mask = mask - ((mask >> 1) & 0x55555555);
            mask = (mask & 0x33333333) + ((mask >> 2) & 0x33333333);
            return (((mask + (mask >> 4)) & 0xF0F0F0F) * 0x1010101) >> 24;
        }
    }
}
