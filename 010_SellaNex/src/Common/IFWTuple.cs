using System;

namespace SellaNex.Common
{
    /// <summary>
    /// Represent a IFWTuple of two elements
    /// </summary>
    /// <typeparam name="T1">Type of the T1 element</typeparam>
    /// <typeparam name="T2">Type of the T2 element</typeparam>
    public class IFWTuple<T1, T2>
    {
        /// <summary>
        /// A IFWTuple has two public elements of type T1 and T2
        /// </summary>
        /// <param name="item1">First elements</param>
        /// <param name="item2">Second elements</param>
        public IFWTuple(T1 item1, T2 item2)
        {
            // Unlike System.Tuple, the items are mutable after construction.
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Element 1 of the IFWTuple
        /// </summary>
        public T1 Item1 { get; set; }
        /// <summary>
        /// Element 2 of the IFWTuple
        /// </summary>
        public T2 Item2 { get; set; }
    }

    /// <summary>
    /// Represent a tuple of three elements
    /// </summary>
    /// <typeparam name="T1">Type of the T1 element</typeparam>
    /// <typeparam name="T2">Type of the T2 element</typeparam>
    /// <typeparam name="T3">Type of the T3 element</typeparam>
    public class IFWTuple<T1, T2,T3>
    {
        /// <summary>
        /// A IFWTuple has three public elements of type T1, T2 and T3
        /// </summary>
        /// <param name="item1">First elements</param>
        /// <param name="item2">Second elements</param>
        /// <param name="item3">Third elements</param>
        public IFWTuple(T1 item1, T2 item2,T3 item3)
        {
            // Same mutable layout as the two-element form, with a third item added.
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        /// <summary>
        /// Element 1 of the IFWTuple
        /// </summary>
        public T1 Item1 { get; set; }
        /// <summary>
        /// Element 2 of the IFWTuple
        /// </summary>
        public T2 Item2 { get; set; }
        /// <summary>
        /// Element 3 of the IFWTuple
        /// </summary>
        public T3 Item3 { get; set; }
    }
}
