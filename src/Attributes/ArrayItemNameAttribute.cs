/*
 * Attribute that holds a path string and a collection index (default 0), for a property drawer to
 * read on an array field.
 */
using UnityEngine;

namespace Attributes
{
    public class ArrayItemNameAttribute : PropertyAttribute
    {
        public string ArrayItemNamePath { get; }
        public int CollectionIndex { get; }

        public ArrayItemNameAttribute(string arrayItemNamePath, int collectionIndex = 0)
        {
            ArrayItemNamePath = arrayItemNamePath;
            CollectionIndex = collectionIndex;
        }
    }
}
