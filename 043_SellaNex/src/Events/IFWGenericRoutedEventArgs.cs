/*
 * Routed event argument classes that carry one or two typed values next to the standard routing
 * data; the values are fixed at construction and exposed read-only.
 */
using System;
using System.Windows;

namespace SellaNex.Events
{
    /// <summary>
    /// Generic type routedEventArgs
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IFWGenericRoutedEventArgs<T> : RoutedEventArgs
    {
        T m_refParam;
        public T Param { get { return m_refParam; } }

        /// <summary>
        /// The base constructor leaves RoutedEvent unset, so it must be assigned before the args
        /// are raised.
        /// </summary>
        public IFWGenericRoutedEventArgs(T refParam)
        {
            m_refParam = refParam;
        }
    }

    /// <summary>
    /// Double generic type routedEventArgs
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class IFWGenericRoutedEventArgs<T, U> : RoutedEventArgs
    {
        T m_refFirstParam;
        public T FirstParam { get { return m_refFirstParam; } }

        U m_refSecondParam;
        public U SecondParam { get { return m_refSecondParam; } }

        public IFWGenericRoutedEventArgs(T refFirstParam, U refSecondParam) : base()
        {
            m_refFirstParam = refFirstParam;
            m_refSecondParam = refSecondParam;
        }
    }
}
