using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Telrario.Common.Utilities
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Splits the sequence into consecutive lists of at most size items, reading it only once.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> source, int size)
        {
            var batch = new List<T>(size);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }

            if (batch.Count > 0)
            {
                yield return batch;
            }
        }

        /// <summary>
        /// Empties the queue by dequeuing (ConcurrentQueue has no Clear on net48).
        /// </summary>
        public static void ClearByDequeuing<T>(this ConcurrentQueue<T> queue)
        {
            while (queue.TryDequeue(out _))
            {
            }
        }
    }
}
