using System;
using System.Collections.Generic;

namespace SellaNex.Composer.Utilities
{
    /// <summary>
    /// Runs an action on every item of a sequence (written from its callers in this part; called
    /// both as ColletionUtils.ForEach(items, action) and as items.ForEach(action)).
    /// </summary>
    public static class ColletionUtils
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
        }
    }
}
