/*
 * Wraps a properties subcategory for the property manager tree, tracking its position and a
 * deferred collection of its properties that works through the given dispatcher. Setting
 * SubCategory disposes the previous collection and builds a new one over the new subcategory's
 * Properties. Setting DisplayedProperties moves the Synchronized and Desynchronized subscriptions
 * onto the new collection. Those events recompute IsPropertiesDisplayCompleted, which is true only
 * while a collection exists and reports IsSynchronized, and each change raises a bubbling tree
 * event. Dispose clears the subcategory first, so the collection is released before the dispatcher
 * reference is dropped.
 */
using SellaNex.Collections;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System;
using System.Windows.Threading;

namespace SellaNex.Composer.Extensibility
{
  public class SubCategoryInPropertyManagerVM : IFWTreeViewModel
    {
        #region Fields
        /// <summary>
        /// Static tree event shared by all instances; it is raised with this instance as its source
        /// each time IsPropertiesDisplayCompleted flips, and bubbles so that ancestors in the tree
        /// can react to any child's display finishing.
        /// </summary>
        public static IFWTreeEvent s_ISPROPERTIESDISPLAYCOMPLETEDCHANGED = new IFWTreeEvent("IsPropertiesDisplayCompletedChangedEvent", IFWRoutingMode.Bubbling);

        protected int m_refPosition;
        protected PropertiesSubCategoryVM m_refSubCategory;
        protected IFWDeferredCollection<Common.NamedValueViewVM> m_refDisplayedProperties;
        protected bool m_refIsPropertiesDisplayCompleted;
        #endregion

        #region Properties
        public int Position
        {
            get
            {
                return m_refPosition;
            }
            set
            {
                if (m_refPosition != value)
                {
                    this.m_refPosition = value;

                    NotifyPropertyChanged("Position");
                }
            }
        }

        public PropertiesSubCategoryVM SubCategory
        {
            get
            {
                return this.m_refSubCategory;
            }
            set
            {
                // The old value is captured before assignment so the handler and the event both
                // receive the previous and the new subcategory.
                PropertiesSubCategoryVM lRefOldValue = this.m_refSubCategory;

                if (this.m_refSubCategory != value)
                {
                    this.m_refSubCategory = value;

                    // The handler runs before PropertyChanged, so listeners told about SubCategory
                    // already see the matching Position and DisplayedProperties.
                    HandleSubCategoryChanged(lRefOldValue, this.m_refSubCategory);

                    NotifyPropertyChanged("SubCategory");
                   
                    RaiseSubCategoryChanged(lRefOldValue, this.m_refSubCategory);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertiesSubCategoryVM> SubCategoryChanged;
        protected void RaiseSubCategoryChanged(PropertiesSubCategoryVM refOldValue, PropertiesSubCategoryVM refNewValue)
        {
            if (SubCategoryChanged != null)
            {
                SubCategoryChanged(this, new IFWPropertyChangedEventArgs<PropertiesSubCategoryVM>(refOldValue, refNewValue));
            }
        }
        
        public IFWDeferredCollection<Common.NamedValueViewVM> DisplayedProperties
        {
            get
            {
                return this.m_refDisplayedProperties;
            }
            set
            {
                IFWDeferredCollection<Common.NamedValueViewVM> lRefOldValue = this.m_refDisplayedProperties;

                if (this.m_refDisplayedProperties != value)
                {
                    this.m_refDisplayedProperties = value;

                    HandleDisplayedPropertiesChanged(lRefOldValue, this.m_refDisplayedProperties);

                    NotifyPropertyChanged("DisplayedProperties");

                    RaiseDisplayedPropertiesChanged(lRefOldValue, this.m_refDisplayedProperties);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDeferredCollection<Common.NamedValueViewVM>> DisplayedPropertiesChanged;
        protected void RaiseDisplayedPropertiesChanged(IFWDeferredCollection<Common.NamedValueViewVM> refOldValue, IFWDeferredCollection<Common.NamedValueViewVM> refNewValue)
        {
            if (DisplayedPropertiesChanged != null)
            {
                DisplayedPropertiesChanged(this, new IFWPropertyChangedEventArgs<IFWDeferredCollection<Common.NamedValueViewVM>>(refOldValue, refNewValue));
            }
        }

        public bool IsPropertiesDisplayCompleted
        {
            get
            {
                return m_refIsPropertiesDisplayCompleted;
            }
            set
            {
                bool lRefOldValue = m_refIsPropertiesDisplayCompleted;

                if (m_refIsPropertiesDisplayCompleted != value)
                {
                    this.m_refIsPropertiesDisplayCompleted = value;

                    HandleIsPropertiesDisplayCompletedChanged(lRefOldValue, this.m_refIsPropertiesDisplayCompleted);

                    NotifyPropertyChanged("IsPropertiesDisplayCompleted");

                    // Completion is reported through the routed tree event rather than a plain C#
                    // event.
                    RaiseEvent(new IFWTreeEventArgs(s_ISPROPERTIESDISPLAYCOMPLETEDCHANGED, this));
                }
            }
        }

        public Dispatcher Dispatcher
        {
            get;
            protected set;
        }
        #endregion

        #region Constructor
        public SubCategoryInPropertyManagerVM(Dispatcher refDispatcher, PropertiesSubCategoryVM refSubCategory)
        {
            this.Dispatcher = refDispatcher;
            // Assigning through the property rather than the field runs HandleSubCategoryChanged,
            // so Dispatcher must be set first because the new deferred collection is created with
            // it.
            this.SubCategory = refSubCategory;
        }
        #endregion

        #region Methods
        #region Events
        protected void OnDisplayedPropertiesIsSynchronizedChanged(object sender, EventArgs e)
        {
            UpdateIsPropertiesDisplayCompletedChanged();
        }
        #endregion

        #region Protected methods
        protected virtual void HandleSubCategoryChanged(PropertiesSubCategoryVM refOldValue, PropertiesSubCategoryVM refNewValue)
        {
            // Replacing a subcategory resets Position to 0 and disposes the old collection.
            // Setting the collection to null through the property also unsubscribes its handlers
            // and drops completion to false.
            if (refOldValue != null)
            {
                Position = 0;

                if (DisplayedProperties != null)
                {
                    DisplayedProperties.Dispose();
                    DisplayedProperties = null;
                }
            }

            if (refNewValue != null)
            {
                // Example: a subcategory with Position 3 gives this wrapper Position 3, and a
                // later swap to null resets it to 0.
                Position = refNewValue.Position;

                // Assigning through the property subscribes to the new collection's sync events
                // and computes its initial completion state.
                DisplayedProperties = new Collections.IFWDeferredCollection<Common.NamedValueViewVM>(this.Dispatcher, refNewValue.Properties, null, DispatcherPriority.Input, "PROPERTIES_SUBCATEGORY", false);
            }
        }

        protected virtual void HandleDisplayedPropertiesChanged(IFWDeferredCollection<Common.NamedValueViewVM> refOldValue, IFWDeferredCollection<Common.NamedValueViewVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // Detaching from the old collection stops it from updating this wrapper after it
                // has been replaced.
                refOldValue.Synchronized -= this.OnDisplayedPropertiesIsSynchronizedChanged;
                refOldValue.Desynchronized -= this.OnDisplayedPropertiesIsSynchronizedChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.Synchronized += this.OnDisplayedPropertiesIsSynchronizedChanged;
                refNewValue.Desynchronized += this.OnDisplayedPropertiesIsSynchronizedChanged;
            }

            // The state is recomputed at once rather than waiting for an event, because a new
            // collection may already be synchronized and a null one means the display is not
            // complete.
            UpdateIsPropertiesDisplayCompletedChanged();
        }

        /// <summary>
        /// Empty hook for subclasses; it runs before PropertyChanged and before the tree event is
        /// raised.
        /// </summary>
        protected virtual void HandleIsPropertiesDisplayCompletedChanged(bool refOldValue, bool refNewValue)
        {
        }
        #endregion

        #region Protected methods
        protected void UpdateIsPropertiesDisplayCompletedChanged()
        {
            // Example: a null collection gives false, and a collection with IsSynchronized false
            // gives false; only both conditions together give true. The setter ignores unchanged
            // values, so repeated calls raise nothing.
            IsPropertiesDisplayCompleted = this.DisplayedProperties != null && this.DisplayedProperties.IsSynchronized;
        }
        #endregion

        #region IFWObservableObject Members
        public override void Dispose()
        {
            // Clearing SubCategory disposes the collection and detaches its handlers while the
            // dispatcher is still set; base.Dispose runs last.
            SubCategory = null;

            Dispatcher = null;

            base.Dispose();
        }
        #endregion
        #endregion
    }
}
