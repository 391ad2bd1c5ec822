/*
 * Wraps any ICache so every operation runs under one SpinLock, which turns check-then-act
 * sequences such as Contains followed by Add or Get into single atomic steps. Each method enters
 * the lock, calls the inner cache and, in finally, releases the lock only if Enter actually took
 * it. Reads take the lock too, because Get on the inner cache may change state, as LfuCache's
 * frequency moves do.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;

namespace Telrario.Common.Utilities.Caching
{
    public class ThreadSafeCache<TKey, TValue>
    {
        private readonly ICache<TKey, TValue> _cache;
        /// <summary>
        /// SpinLock is a struct, so this field must stay non-readonly and never be copied, or Enter
        /// and Exit would act on separate copies.
        /// </summary>
        private SpinLock _lock;
        
        public ThreadSafeCache(ICache<TKey, TValue> cache)
        {
            _cache = cache;
        }

        public IReadOnlyCollection<TKey> GetKeys()
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);
                
                // ToList copies the keys while locked, so callers never enumerate the inner
                // collection while other threads change it.
                return _cache.GetKeys().ToList();
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }

        public bool TryAdd(TKey key, TValue item)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);

                // Checking first turns the inner Add's exception on a duplicate key into a false
                // result.
                if (_cache.Contains(key))
                {
                    return false;
                }

                _cache.Add(key, item);
                return true;
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }
        
        /// <summary>
        /// When the key already exists, the cached value is returned and the passed item is
        /// discarded.
        /// </summary>
        public TValue GetOrAdd(TKey key, TValue item)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);

                if (_cache.Contains(key))
                {
                    return _cache.Get(key);
                }

                _cache.Add(key, item);
                return item;
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }
        
        public TValue GetOrAdd(TKey key, Func<TKey, TValue> itemFactory)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);

                if (_cache.Contains(key))
                {
                    return _cache.Get(key);
                }

                // The factory runs while the lock is held, so other threads spin for its whole
                // duration; if it throws, nothing is added and finally still releases the lock.
                var item = itemFactory(key);
                _cache.Add(key, item);
                return item;
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }

        public bool TryRemove(TKey key, [NotNullWhen(true)]out TValue? value)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);

                // Contains guards Remove, whose behaviour on a missing key depends on the inner
                // cache.
                if (_cache.Contains(key))
                {
                    value = _cache.Remove(key);
                    return true;
                }

                value = default;
                return false;
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }
        
        public bool TryGet(TKey key, [NotNullWhen(true)]out TValue? value)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);

                // A hit goes through Get, so for LfuCache it counts as an access and raises the
                // key's frequency.
                if (_cache.Contains(key))
                {
                    value = _cache.Get(key);
                    return true;
                }

                value = default;
                return false;
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }

        public bool Contains(TKey key)
        {
            var lockTaken = false;
            try
            {
                _lock.Enter(ref lockTaken);
                // Unlike TryGet, this does not call Get, so for LfuCache it leaves access counts
                // unchanged.
                return _cache.Contains(key);
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.Exit();
                }
            }
        }
    }
}
