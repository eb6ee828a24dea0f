// Stand-in for the maker's QuaroRen.Extensions / FrontIT.Extensions helpers (not served):
// the called members only, written for this project.
using System.Collections.Generic;

namespace QuaroRen.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Splits the sequence into consecutive batches of at most batchSize items.
        /// </summary>
        public static IEnumerable<IList<T>> BatchBy<T>(this IEnumerable<T> source, int batchSize)
        {
            var batch = new List<T>(batchSize);
            foreach (var item in source)
            {
                batch.Add(item);
                if (batch.Count == batchSize)
                {
                    yield return batch;
                    batch = new List<T>(batchSize);
                }
            }
            if (batch.Count > 0) yield return batch;
        }
    }
}
