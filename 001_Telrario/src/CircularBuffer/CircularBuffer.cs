/*
 * Keeps only the newest items, up to a fixed capacity, in a ring array. PushBack fills the slot
 * after the last item until the array is full; after that it overwrites the oldest slot and moves
 * the start forward. Enumeration walks count slots from the start, wrapping with the modulo.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CircularBuffer
{
    /// <summary>
    /// A fixed-size buffer: pushing onto a full buffer drops the oldest item. Enumerates oldest first.
    /// </summary>
    public class CircularBuffer<T> : IEnumerable<T>
    {
        private readonly T[] _items;
        private int _start;
        /// <summary>
        /// Holds values from 0 to capacity; once it reaches capacity it stays there.
        /// </summary>
        private int _count;

        public CircularBuffer(int capacity)
        {
            if (capacity < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity));
            }

            _items = new T[capacity];
        }

        public void PushBack(T item)
        {
            if (_count < _items.Length)
            {
                // With capacity 3, start 1 and count 1, the item goes to slot (1+1)%3 = 2 and
                // count becomes 2.
                _items[(_start + _count++) % _items.Length] = item;
                return;
            }

            // When full, the oldest slot takes the new item and start moves past it, so that slot
            // now holds the newest item.
            _items[_start] = item;
            _start = (_start + 1) % _items.Length;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
            {
                yield return _items[(_start + i) % _items.Length];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
