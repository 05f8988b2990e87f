/*
 * True when a string is neither null nor empty; whitespace-only text still counts as having a
 * value.
 */
using System;

namespace SellaNex.Extensions
{
    public static class IFWStringExtensions
    {
        public static bool HasValue(this String input)
        {
            return !String.IsNullOrEmpty(input);
        } 
    }
}
