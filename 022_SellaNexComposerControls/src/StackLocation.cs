/*
 * Four plain values; FirstAndLast is a value of its own, not a flag combination.
 */
using System.Windows;

namespace SellaNex.Composer.Controls
{
    public enum StackLocation
    {
        First,
        Middle,
        Last,
        FirstAndLast
    }
}
