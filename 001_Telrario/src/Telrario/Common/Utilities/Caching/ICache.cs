/*
 * Contract for a keyed cache with explicit eviction, removal that returns the value, and key
 * enumeration.
 */
using System.Collections.Generic;

namespace Telrario.Common.Utilities.Caching;

public interface ICache<TKey, TValue>
{
    void Add(TKey key, TValue value);

    bool Contains(TKey key);

    TValue Get(TKey key);

    TValue Remove(TKey key);

    void Evict();

    IEnumerable<TKey> GetKeys();
}
