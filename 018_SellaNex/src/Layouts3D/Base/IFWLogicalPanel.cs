#region Using Directives

using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace SellaNex.Layouts3D.Base
{
    /// <summary>
    /// Acts as a 2D panel with a conceptual visual tree but with a logical tree that mirrors it
    /// </summary>
    public class IFWLogicalPanel : IFWConceptualPanel
    {
        #region Members

        /// <summary>
        /// Indicates wheither the panel is used as an ItemsHost in an ItemsControl.
        /// </summary>
        private bool m_isItemsHost = false;

        /// <summary>
        /// Panel's ItemsOwner.
        /// </summary>
        private UIElement m_ItemsOwner = null;

        /// <summary>
        /// Method info for System.Windows.LogicalTreeHelper.RemoveLogicalChild
        /// </summary>
        private static System.Reflection.MethodInfo m_MI_RemoveLogicalChild = null;

        /// <summary>
        /// Method info for System.Windows.LogicalTreeHelper.AddLogicalChild
        /// </summary>
        private static System.Reflection.MethodInfo m_MI_AddLogicalChild = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Static constructor.
        /// </summary>
        static IFWLogicalPanel()
        {
            // Reflection is used here to call LogicalTreeHelper methods with a parent argument; if
            // a method is not found, its MethodInfo stays null and the matching call does nothing.
            System.Reflection.MethodInfo[] methods = typeof(System.Windows.LogicalTreeHelper).GetMethods(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);

            foreach (System.Reflection.MethodInfo m in methods)
            {
                if (m.Name == "RemoveLogicalChild" && m.GetParameters().Length == 2)
                {
                    m_MI_RemoveLogicalChild = m;
                    break;
                }
            }

            // Fetch methode infos for AddLogicalChild
            foreach (System.Reflection.MethodInfo m in methods)
            {
                if (m.Name == "AddLogicalChild" && m.GetParameters().Length == 2)
                {
                    m_MI_AddLogicalChild = m;
                    // Returns once found; this is the last lookup in the constructor.
                    return;
                }
            }
        }

        #endregion

        #region FrameworkElement members

        /// <summary>
        /// Occurs when IsItemsHost is set to true.
        /// </summary>
        protected override void OnIsItemsHostChanged(bool oldIsItemsHost, bool newIsItemsHost)
        {
            base.OnIsItemsHostChanged(oldIsItemsHost, newIsItemsHost);

            m_isItemsHost = newIsItemsHost;

            // If the items owner has already been assigned, remove all children from the logical tree
            //
            if (m_ItemsOwner != null)
            {
                // Detaching from the previous owner before reattaching stops a child from having
                // two logical parents.
                foreach (UIElement child in this.Children)
                    this._RemoveLogicalChild(m_ItemsOwner, child);
            }

            // IsItemsHost has been set to true which means this panel is loaded within an ItemsControl
            // In this case, the panel  parent must not be added in the logical tree but the items owner (ItemsControl)
            if (newIsItemsHost == true)
            {
                // Inside an ItemsControl, children are parented to the owning ItemsControl, not to
                // this panel.
                m_ItemsOwner = ItemsControl.GetItemsOwner(this);

                foreach (UIElement child in this.Children)
                    _AddLogicalChild(m_ItemsOwner, child);
            }
            else
            {
                // If IsItemsHost has been set to false, we set the items owner to this and
                // do the same thing as in OnChildAdded
                m_ItemsOwner = this;

                foreach (UIElement child in this.Children)
                    this.AddLogicalChild(child);
            }
        }

        /// <summary>
        /// Adds the child to the logical tree when it has no logical parent yet
        /// </summary>
        /// <param name="child">The added child</param>
        protected sealed override void OnChildAdded(UIElement child)
        {
            // If this child doesn't already have has parent
            if (LogicalTreeHelper.GetParent(child) == null)
            {
                //
                // If this panel is used as a panel for a ITemsControl
                // We must attach the child to the ItemsControl to avoid
                // parenting limitations.
                //

                if (m_isItemsHost)
                    _AddLogicalChild(m_ItemsOwner, child);
                else
                    this.AddLogicalChild(child);
            }

            // Raised even when the child already had a logical parent, so subclasses see every
            // addition.
            OnLogicalChildrenChanged(child, null);
        }

        protected sealed override void OnChildRemoved(UIElement child)
        {
            if (LogicalTreeHelper.GetParent(child) == this)
            {
                this.RemoveLogicalChild(child);
            }
            else
            {
                // A child parented elsewhere, for example to the items owner, is detached from
                // that parent through reflection.
                _RemoveLogicalChild(LogicalTreeHelper.GetParent(child), child);
            }

            OnLogicalChildrenChanged(null, child);
        }

        protected virtual void OnLogicalChildrenChanged(UIElement childAdded, UIElement childRemoved)
        {

        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calls System.Windows.LogicalTreeHelper.RemoveLogicalChild using Reflection
        /// </summary>
        private void _RemoveLogicalChild(DependencyObject parent, Object child)
        {
            if (m_MI_RemoveLogicalChild != null)
                m_MI_RemoveLogicalChild.Invoke(null, new Object[] { parent, child });
        }

        /// <summary>
        /// Calls System.Windows.LogicalTreeHelper.AddLogicalChild using Reflection.
        /// </summary> 
        private void _AddLogicalChild(DependencyObject parent, Object child)
        {
            if (m_MI_AddLogicalChild != null)
                m_MI_AddLogicalChild.Invoke(null, new Object[] { ItemsControl.GetItemsOwner(this), child });
        }

        #endregion

        #region IIFWDisposable Members

        public override void Dispose()
        {
            base.Dispose();

            // Clearing the owner only drops the reference; children are not detached from it here.
            if (m_ItemsOwner != null)
            {
                m_ItemsOwner = null;
            }
        }

        #endregion
    }
}
