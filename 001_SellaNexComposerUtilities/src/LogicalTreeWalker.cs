using System.Windows;
using System.Windows.Media;

namespace SellaNex.Composer.Utilities
{
    /// <summary>
    /// Classe permettant de gérer les rechercges sur le LVT (Logical Visual Tree)
    /// </summary>
    public static class LogicalTreeWalker
    {
        /// <summary>
        /// Recherche le premier élément ayant un parent logique dans le LVT
        /// </summary>
        private static DependencyObject FindClosestLogicalAncestor(DependencyObject initial)
        {
            // Climbs visual parents until it reaches an element that has a logical parent, and
            // returns that element. If none has one, the starting element is returned.
            DependencyObject reference = initial;
            var result = initial;

            while (null != reference)
            {
                var parent = LogicalTreeHelper.GetParent(reference);

                if (null != parent)
                {
                    result = reference;
                    break;
                }
                reference = VisualTreeHelper.GetParent(reference); 
            }

            return result;
        }

        /// <summary>
        /// Recherche le parent d'un type donné dans le LVT
        /// </summary>
        public static T FindParentOfType<T>(DependencyObject initial) where T : class
        {
            // The start element itself can match. Above it only logical parents are followed, and
            // null comes back when no T is found.
            var reference = FindClosestLogicalAncestor(initial);
            while (null != reference && !(reference is T))
                reference = LogicalTreeHelper.GetParent(reference);

            return reference as T;
        }
    }
}
