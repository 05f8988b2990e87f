using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SellaNex
{
    #region Class Utils

    /// <summary>
    /// Useful functions for Framework development.
    /// </summary>
    internal class Utils
    {
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public Utils()
        {
        }
        #endregion

        #region Static Methods and Fields
        /// <summary>
        /// Find any object that has been declare in the xaml.
        /// </summary>
        /// <param name="name">Name of the object we are looking for.</param>
        /// <param name="parent">Parent of the object we are looking for.</param>
        /// <returns>The desired object.</returns>
        public static DependencyObject FindName(string name, DependencyObject parent)
        {
            // Depth-first search over the visual tree: the parent itself is tested first, then
            // each visual child in index order, and the first match wins.
            DependencyObject depObject = parent;

            if (depObject != null)
            {
                // Check if foundObject is the object for which we are looking
                if (depObject.GetValue(FrameworkElement.NameProperty).Equals(name))
                {
                    // Returns on the first element whose Name equals the given name, so duplicate
                    // names yield the one found earliest in depth-first order.
                    return depObject;
                }
                else
                {
                    // If it's not continue the search

                    // get number of visual children of depObject
                    int childrenCount = VisualTreeHelper.GetChildrenCount(depObject);

                    // start the recursive search
                    for (int childCount = 0; childCount < childrenCount; childCount++)
                    {
                        // Get the visual child of depObject
                        DependencyObject child = VisualTreeHelper.GetChild(depObject, childCount);

                        // Recursive search
                        DependencyObject foundObject = FindName(name, child);
                        // A null result means the subtree had no match, so the loop moves on to
                        // the next sibling instead of stopping.
                        if (foundObject != null)
                        {
                            return foundObject;
                        }
                    }
                }
            }
            // else the object is not found
            return null;
        }

        /// <summary>
        /// Determine if the visual element is inside another visual element.
        /// </summary>
        /// <param name="elementToSearch">Visual element needed to be searched inside the parent element.</param>
        /// <param name="parent">Visual Element needed to be searched.</param>
        /// <returns>True if the second visual element is inside the other. False else.</returns>
        public static bool IsElementInside(DependencyObject elementToSearch, DependencyObject parent)
        {
            // Walks upward from parent towards the root, switching between the visual tree and the
            // logical tree depending on whether the node is a Visual.
            DependencyObject dependencyObject;

            /* Search, stop the research and return true/false when a root node is reached
             * A root node corresponds to either :
                 #   a viewport, which corresponds to the result returned by VisualTreeHelper.
                 #   the root object itself.
             */
            while (parent != null)
            {
                // Holds parent only when it is a Visual; non-visual nodes fall back to the logical
                // tree.
                Visual visual;

                // check if we have reached the desired element
                if ((parent == elementToSearch) || (parent.GetValue(FrameworkElement.NameProperty)==null))
                {
                    // The element was found
                    return (parent == elementToSearch);
                }

                visual = parent as Visual;
                if (visual != null)
                {
                    // A 3D model node is searched downward through its Children instead of upward,
                    // and its result ends the whole walk.
                    if (parent.GetType().Name == "ModelVisual3D")
                    {
                        System.Windows.Media.Media3D.Visual3DCollection dependencyObjectColl = (parent as System.Windows.Media.Media3D.ModelVisual3D).Children;
                        for (int i = 0; i < dependencyObjectColl.Count; i++)
                        {
                            if (Utils.IsElementInside(elementToSearch, dependencyObjectColl[i]))
                            {
                                return true;
                            }
                        }
                        // No 3D child contained the element, so the search stops here without
                        // climbing further above the 3D node.
                        return false;
                    }
                    else
                    {
                        // get the parent of an object
                        dependencyObject = VisualTreeHelper.GetParent(parent);
                    }
                }
                // else continue search
                else
                {
                    // Get the parent
                    dependencyObject = LogicalTreeHelper.GetParent(parent);
                }
                // continue search
                parent = dependencyObject;
            }
            // the element was not found
            return false;
        }

        /// <summary>
        /// Get if The application is running inside a designing tool.
        /// </summary>
        /// <param name="objPtr">Object to identify the parent DesignMode property. Must be the application itself.</param>
        /// <returns>True if the application is running inside a designing tool.</returns>
        public static bool GetIsInDesignTool(DependencyObject objPtr)
        {
            // Climbs the visual tree from the given object; a null start, such as a missing main
            // window, returns false at once.
            while (objPtr != null)
            {
                Type type = null;

                type = objPtr.GetType();

                // The check is by type name only, so any type with that exact name anywhere up the
                // chain makes this return true.
                if (type.Name.Equals("ComponentDesigner4"))
                {
                    return true;
                }

                objPtr = VisualTreeHelper.GetParent(objPtr);
            }

            return false;
        }
        #endregion
    }

    #endregion
}
