/*
 * Ring over a fixed array: _start is the slot of the oldest item and Size counts the stored items.
 * A logical index i maps to slot (_start + i) % capacity, and the indexer, Back and the enumerator
 * all read through that one mapping. While the array has room, PushBack writes just after the
 * newest item. Once it is full, PushBack overwrites the oldest slot and moves _start on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Keeps the last items up to its capacity; PushBack past capacity drops the oldest. Index 0 and
    /// enumeration start at the oldest item, Back() is the newest.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;

        public CircularBuffer(int capacity)
        {
            if (capacity <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "capacity must be positive");
            }

            _items = new T[capacity];
        }

        public int Size { get; private set; }

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return _items[(_start + index) % _items.Length];
            }
        }

        public void PushBack(T item)
        {
            if (Size < _items.Length)
            {
                _items[(_start + Size) % _items.Length] = item;
                Size++;
            }
            else
            {
                // The slot at _start holds the oldest item, so writing there and advancing _start
                // keeps the order. Capacity 3 holding a,b,c, push d: slot 0 becomes d, _start
                // becomes 1, and the order reads b,c,d.
                _items[_start] = item;
                _start = (_start + 1) % _items.Length;
            }
        }

        public T Back()
        {
            if (Size == 0)
            {
                throw new InvalidOperationException("buffer is empty");
            }

            return this[Size - 1];
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Size; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= Size)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"index {index} is outside 0..{Size - 1}");
            }
        }
    }
}
