/*
 * Copies a list of equally long arrays into a rectangular array, with row i holding arrays[i]; two
 * arrays of length 3, for example, give a [2,3] array.
 */
using System;
using System.Collections.Generic;

namespace Utils {
  public static class CollectionUtils {
    public static T[,] CreateTwoDimensionalArray<T>(this IList<T[]> arrays) {
      if (arrays.IsEmpty()) {
        return new T[0,0];
      }
      int firstLen = arrays.Count;
      int secondLen = arrays[0].Length;
      T[,] result = new T[firstLen, secondLen];
      for (int i = 0; i < firstLen; i++) {
        T[] curr = arrays[i];
        // The first array sets the width, and a row of any other length throws, so the partial
        // result is discarded.
        if (curr.Length != secondLen) {
          throw new ArgumentException("All arrays must be the same length");
        }
        for (int j = 0; j < secondLen; j++) {
          result[i, j] = curr[j];
        }
      }
      return result;
    }
  }
}
