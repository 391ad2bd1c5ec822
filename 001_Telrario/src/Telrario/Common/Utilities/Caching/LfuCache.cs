/*
 * A least-frequently-used cache. A dictionary maps each key to its node, and each node sits in a
 * bucket that holds the items sharing one access count. Buckets form a linked list in ascending
 * frequency. Add puts items in a frequency-0 bucket at the front, and Get moves an item one bucket
 * higher. Evict takes the first item of the first bucket, which has the lowest count and, among
 * equals, arrived earliest. Empty buckets are dropped after every move or removal.
 */
using System;
using System.Collections.Generic;

namespace Telrario.Common.Utilities.Caching
{
    public class LfuCache<TKey, TValue>:ICache<TKey, TValue>
    {
        /// <summary>
        /// Eviction on overflow runs until Count is at most this value; with lower 8 and upper 10,
        /// adding to a full cache of 10 evicts two items and ends at 9.
        /// </summary>
        private readonly int _lowerCapacity;
        private readonly int _upperCapacity;

        public int Count => _itemNodeLookup.Count;

        public int DistinctFrequencyCount => _frequencyBuckets.Count;
        
        public LfuCache():this(Int32.MaxValue)
        {}

        public LfuCache(int upperCapacity):this(upperCapacity, upperCapacity)
        {}
        
        private readonly Dictionary<TKey, LinkedListNode<Item>> _itemNodeLookup = new();
        private readonly LinkedList<FrequencyBucket> _frequencyBuckets = new();

        public LfuCache(int lowerCapacity, int upperCapacity)
        {
            _lowerCapacity = lowerCapacity;
            _upperCapacity = upperCapacity;
        }

        public void Add(TKey key, TValue value)
        {
            if (_itemNodeLookup.ContainsKey(key))
            {
                throw new ArgumentException("Item already exists for key.", nameof(key));
            }

            if (_itemNodeLookup.Count + 1 > _upperCapacity)
            {
                do
                {
                    Evict();
                }
                while (_itemNodeLookup.Count > _lowerCapacity);
            }
            
            // Bucket frequencies rise from the front, so an existing frequency-0 bucket is always
            // first; otherwise one is created there.
            if (_frequencyBuckets.Count == 0 || _frequencyBuckets.First.Value.Frequency != 0)
            {
                _frequencyBuckets.AddFirst(new FrequencyBucket(0));
            }

            var bucketNode = _frequencyBuckets.First;
            // AddLast keeps arrival order within a bucket, so Evict removes the oldest item among
            // equal counts.
            var itemNode = bucketNode.Value.AddLast(new Item(bucketNode, key, value));
            _itemNodeLookup.Add(key, itemNode);
        }

        public TValue Remove(TKey key)
        {
            // A missing key makes the dictionary indexer throw KeyNotFoundException, unlike the
            // ArgumentException from Add and Get.
            var itemNode = _itemNodeLookup[key];

            var (currBucketNode, _, value) = itemNode.Value;
            itemNode.List.Remove(itemNode);
            _itemNodeLookup.Remove(key);
            // Without this, an empty bucket could stay at the front and Evict would read First of
            // an empty bucket.
            GcBucket(currBucketNode);
            return value;
        }

        public TValue Get(TKey key)
        {
            if (!_itemNodeLookup.ContainsKey(key))
            {
                throw new ArgumentException("Item does not exist for key.", nameof(key));
            }
            
            var itemNode = _itemNodeLookup[key];
            var (currBucketNode, _, value) = itemNode.Value;
            // Example: an item in bucket 2 whose next bucket is 4 gets a new bucket 3 inserted
            // between them, keeping the list ascending.
            var newFrequency = currBucketNode.Value.Frequency + 1;
            itemNode.List.Remove(itemNode);
            _itemNodeLookup.Remove(key);
            
            if (currBucketNode.Next != null && currBucketNode.Next.Value.Frequency == newFrequency)
            {
                var nextBucketNode = currBucketNode.Next;
                // The record copy points at its new bucket node, since GetKeyFrequency and later
                // moves read the bucket through the item.
                var newItemNode = nextBucketNode.Value.AddLast(
                    itemNode.Value with {FrequencyBucketNode = nextBucketNode}
                    );
                _itemNodeLookup.Add(key, newItemNode);
            }
            else // 'Next' is null or points to a bucket with a different frequency
            {
                var newBucketNode = _frequencyBuckets.AddAfter(currBucketNode, new FrequencyBucket(newFrequency));
                var newItemNode = newBucketNode.Value.AddLast(
                    itemNode.Value with {FrequencyBucketNode = newBucketNode}
                    );
                _itemNodeLookup.Add(key, newItemNode);
            }

            // The old bucket is dropped only after AddAfter, which needs it still in the list as
            // an anchor.
            GcBucket(currBucketNode);
            return value;
        }

        public bool Contains(TKey key)
        {
            return _itemNodeLookup.ContainsKey(key);
        }

        public void Evict()
        {
            // On an empty cache nothing is evicted and no exception is thrown.
            if (Count > 0)
            {
                var item = _frequencyBuckets.First!.Value.First!.Value;
                Remove(item.Key);
            }
        }

        public int GetKeyFrequency(TKey key)
        {
            if (!_itemNodeLookup.ContainsKey(key))
            {
                throw new ArgumentException("Item does not exist for key.", nameof(key));
            }

            return _itemNodeLookup[key].Value.FrequencyBucketNode.Value.Frequency;
        }

        /// <summary>
        /// Yields lazily from the live key collection; changing the cache while enumerating makes
        /// the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<(TKey Key, int Frequency)> GetAllKeyFrequencies()
        {
            foreach (TKey key in _itemNodeLookup.Keys)
            {
                yield return (key, GetKeyFrequency(key));
            }
        }
        
        /// <summary>
        /// Returns the dictionary's live key view, not a copy.
        /// </summary>
        public IEnumerable<TKey> GetKeys()
        {
            return _itemNodeLookup.Keys;
        }

        private void GcBucket(LinkedListNode<FrequencyBucket> frequencyBucket)
        {
            if (frequencyBucket.Value.Count == 0)
            {
                _frequencyBuckets.Remove(frequencyBucket);
            }
        }

        /// <summary>
        /// Items sharing one access count; the bucket itself is the linked list holding them.
        /// </summary>
        private class FrequencyBucket: LinkedList<Item>
        {
            public int Frequency { get; }
        
            public FrequencyBucket(int frequency)
            {
                Frequency = frequency;
            }
        }

        private record Item(LinkedListNode<FrequencyBucket> FrequencyBucketNode, TKey Key, TValue Value);
    }
}
