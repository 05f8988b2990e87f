/*
 * Flattens a tree lazily in depth-first pre-order: each item is yielded before its descendants,
 * and fnRecurse supplies the children of each item.
 */
using System;
using System.Collections.Generic;


namespace SellaNex.Composer.Utilities
{
    public static class LinqExtensions
    {
        public static IEnumerable<T> Traverse<T>(
            this IEnumerable<T> source,
            Func<T, IEnumerable<T>> fnRecurse)
        {
            foreach (T item in source)
            {
                yield return item;

                // Children are fetched only after the parent has been consumed, and a null result
                // is treated as having no children.
                IEnumerable<T> seqRecurse = fnRecurse(item);

                if (seqRecurse != null)
                {
                    foreach (T itemRecurse in
                        Traverse(seqRecurse, fnRecurse))
                    {
                        yield return itemRecurse;
                    }
                }
            }
        }
    }
}
