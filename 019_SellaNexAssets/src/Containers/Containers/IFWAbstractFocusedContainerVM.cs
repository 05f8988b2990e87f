namespace SellaNex.Assets.Containers.Containers
{
    using System;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Composites;
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.Attributes;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;
    using SellaNex.MVVM.ViewModel.TreeViewModel;

    #region IFWAbstractFocusedContainerVM
    /// <summary>
    /// Base class of the indexed containers whose items can be in focus
    /// </summary>
    public abstract class IFWAbstractFocusedContainerVM : IFWAbstractIndexedContainerVM, IIFWFocusedContainerFamily
    {
        /// <summary>
        /// Indicates if the current asset is in focus.
        /// </summary>        
        protected bool m_refIsFocused;

        /// <summary>        
        /// Gets an indication of whether the object currently has focus.
        /// </summary>
        /// <returns>
        /// true if the object has focus; otherwise, false.
        /// </returns>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Is in focus (When collection items are in focus, they are active)", DisplayedName = "Is in focus", Category = " ", IsBrowsable = false, IsReadOnly = true)]
        public bool IsFocused
        {
            get
            {
                return m_refIsFocused;
            }

            set
            {
                // The old value is captured first so the handler and both notifications can report
                // the transition after the field is overwritten.
                var refOldValue = m_refIsFocused;
                // Setting the same value again is a no-op by default, so no triggers fire twice
                // for a repeated assignment.
                if (ValidateIsFocusedChange(refOldValue, value))
                {
                    m_refIsFocused = value;
                    // The handler runs before the property notification, so focus triggers and the
                    // content relation update are already done when bindings and listeners see the
                    // new value.
                    HandleIsFocusedChanged(refOldValue, m_refIsFocused);
                    NotifyPropertyChanged("IsFocused");
                    RaiseIsFocusedChanged(refOldValue, m_refIsFocused);
                }
            }
        }


        /// <summary>
        /// Occurs when the value of <see cref="IFWAbstractFocusedContainerVM.IsFocused"/> is changed
        /// </summary>           
        public event IFWPropertyChangedEventHandler<bool> IsFocusedChanged;

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.IsFocusedChanged"/> event
        /// </summary>        
        protected void RaiseIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            // Copying the delegate first means a handler unsubscribing on another thread between
            // the check and the call cannot cause a null invocation.
            var event_ = IsFocusedChanged;
            if (event_ != null)
            {
                event_(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }


        /// <summary>
        /// Gets a value indicating whether <see cref="IFWAbstractFocusedContainerVM.IsFocused"/> may change.
        /// <para>The default implementation compares the <paramref name="refOldValue"/> and <paramref name="refRequestedValue"/> 
        /// to validate the change, override this functions in childs classes to add more business rules.</para>
        /// </summary>
        protected virtual bool ValidateIsFocusedChange(bool refOldValue, bool refRequestedValue)
        {            
            // Only a real change from false to true, or from true to false, passes; overrides can
            // add rules but should keep this check to avoid duplicate triggers.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Called to respond when the property <see cref="IFWAbstractFocusedContainerVM.IsFocused"/> changes.
        /// </summary>
        protected virtual void HandleIsFocusedChanged(bool refOldValue, bool refNewValue)
        {
            // Exactly one of the two tree events fires per accepted change: into focus on true,
            // out of focus on false.
            if (refNewValue)
            {
                RaiseMovedIntoFocus();
            }
            else
            {
                RaiseMovedOutOfFocus();
            }

            // The relation depends on IsFocused, so it must be recomputed after the field changes,
            // never before.
            UpdateContainerContentRelation();
        }

        #region FreedomSDKTutorials
        /// <summary>
        /// Occurs while "Scroll into focus" is activated by the user.	   
        /// </summary>                    
        public event EventHandler ScrollIntoFocusRequested;

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.ScrollIntoFocusRequested"/> event
        /// </summary>
        protected void RaiseScrollIntoFocusRequested()
        {
            var event_ = ScrollIntoFocusRequested;
            if (event_ != null)
            {
                // Listeners receive null event args, not an empty args object, so handlers must
                // not read them.
                event_(this, null);
            }
        }

        /// <summary>
        /// Route the given <see cref="IFWAbstractFocusedContainerVM.GoToPreviousRequestedTreeEvent"/> 
        /// to methods and invoke each handler implemented on the route.
        /// </summary>
        public static IFWTreeEvent GoToPreviousRequestedTreeEvent = new IFWTreeEvent("GoToPreviousRequested", IFWRoutingMode.Direct);

        /// <summary>
        /// Occurs when "Go to previous item" is activated by the user.
        /// </summary>
        public event IFWTreeEventHandler GoToPreviousRequested
        {
            // Handlers are kept in the tree event store rather than a delegate field, so they take
            // part in the Direct routing of this event.
            add { AddTreeEventHandler(GoToPreviousRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(GoToPreviousRequestedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.GoToPreviousRequested"/> on this element.
        /// </summary>
        protected void RaiseGoToPreviousRequested()
        {
            // With Direct routing the event is raised only on this element and does not travel up
            // or down the tree.
            RaiseEvent(new IFWTreeEventArgs(GoToPreviousRequestedTreeEvent, this));
        }

        /// <summary>
        /// Route the given <see cref="IFWAbstractFocusedContainerVM.GoToNextRequestedTreeEvent"/>
        ///  to methods and invoke each handler implemented on the route.
        /// </summary>
        public static IFWTreeEvent GoToNextRequestedTreeEvent = new IFWTreeEvent("GoToNextRequested", IFWRoutingMode.Direct);

        /// <summary>
        /// Occurs when "Go to next item" is activated by the user.
        /// </summary>
        public event IFWTreeEventHandler GoToNextRequested
        {
            add { AddTreeEventHandler(GoToNextRequestedTreeEvent, value); }
            remove { RemoveTreeEventHandler(GoToNextRequestedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.GoToNextRequested"/> on this element.
        /// </summary>
        protected void RaiseGoToNextRequested()
        {
            RaiseEvent(new IFWTreeEventArgs(GoToNextRequestedTreeEvent, this));
        }
        #endregion // FreedomSDKTutorials

        /// <summary>
        /// "Routed event" for an item moved into focus, invokable from the Composer.
        /// </summary>
        public static IFWTreeEvent MovedIntoFocusTreeEvent = new IFWDispatchableTreeEvent("MovedIntoFocus", IFWRoutingMode.Direct, IFWDispatchingModes.None);
        
        /// <summary>
        /// Occurs if the current item moved into focus.
        /// </summary>
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ", DisplayedName = "Moved into focus", Description = "Items in focus can be opened and accept trigger events", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved in focus")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        public event IFWTreeEventHandler MovedIntoFocus
        {
            // Registered through the tree event store so the Composer can wire this trigger to the
            // item.
            add { AddTreeEventHandler(MovedIntoFocusTreeEvent, value); }
            remove { RemoveTreeEventHandler(MovedIntoFocusTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.MovedIntoFocus"/> event
        /// </summary>
        public void RaiseMovedIntoFocus()
        {
            // Public so the trigger can also be fired from outside without changing IsFocused.
            RaiseEvent(new IFWTreeEventArgs(MovedIntoFocusTreeEvent, this));
        }

        /// <summary>
        /// Route the given <see cref="IFWAbstractFocusedContainerVM.MovedOutOfFocus"/> 
        /// to methods and invoke each handler implemented on the route.
        /// </summary>
        public static IFWTreeEvent MovedOutOfFocusTreeEvent = new IFWDispatchableTreeEvent("MovedOutOfFocus", IFWRoutingMode.Direct, IFWDispatchingModes.None);

        /// <summary>
        /// Occurs if the current contained asset is moved out of focus.
        /// </summary>        
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Raised when item is moved out of focus")]
        [IFWComposer(Category = "Triggers", SubCategory = " ", Family = " ", DisplayedName = "Moved out of focus", Description = "Raised when item is moved out of focus", IsBrowsable = true)]
        public event IFWTreeEventHandler MovedOutOfFocus
        {
            add { AddTreeEventHandler(MovedOutOfFocusTreeEvent, value); }
            remove { RemoveTreeEventHandler(MovedOutOfFocusTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="IFWAbstractFocusedContainerVM.MovedOutOfFocus"/> event
        /// </summary>
        public void RaiseMovedOutOfFocus()
        {
            // Public so the trigger can also be fired from outside without changing IsFocused.
            RaiseEvent(new IFWTreeEventArgs(MovedOutOfFocusTreeEvent, this));
        }      

        /// <summary>
        /// Items start unfocused, so the initial relation is Aggregation, matching what
        /// ComputeContainerContentRelation returns for IsFocused false.
        /// </summary>
        protected IFWAbstractFocusedContainerVM()
        {
            ContainerContentRelation = ContainerContentRelations.Aggregation;
        }

        #region IFWAbstractIndexedContainerVM

        /// <summary>
        /// Will trigger the "Scroll into focus" function.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Scroll into focus")]
        [IFWComposer(Category = "Actions", SubCategory = " ", Family = " ", DisplayedName = "Scroll into focus", Description = "Items in focus can be opened and accept trigger events", IsBrowsable = false)]
        public void ScrollIntoFocus()
        {
            // This only raises the request; the actual scrolling is done by whoever handles
            // ScrollIntoFocusRequested.
            RaiseScrollIntoFocusRequested();
        }

        /// <summary>
        /// Will trigger the "Go to previous item" function.
        /// </summary>
        public void Previous()
        {
            // Navigation is only requested here; nothing happens unless a handler is attached on
            // this element.
            RaiseGoToPreviousRequested();
        }

        /// <summary>
        /// Will trigger the "Go to next item" function.
        /// </summary>
        public void Next()
        {
            RaiseGoToNextRequested();
        }

        #endregion // IFWAbstractIndexedContainerVM
        #region IFWContainerVM

        /// <summary>
        /// Computes the container / content relation according to the item focus.
        /// </summary>
        protected override ContainerContentRelations ComputeContainerContentRelation()
        {
            // Both conditions are required: a focused item with interaction disabled, or an
            // unfocused item, stays in Aggregation.
            return IsInteractionEnabled && IsFocused ? ContainerContentRelations.Connected : ContainerContentRelations.Aggregation;
        }            
        #endregion // IFWContainerVM
    }
    #endregion // IFWAbstractFocusedContainerVM
}
