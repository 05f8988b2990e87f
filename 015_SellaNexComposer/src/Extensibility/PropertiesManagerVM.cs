/*
 * Keeps a property panel in step with whichever properties provider is assigned, and rebuilds
 * everything that depends on it each time that provider changes. Setting PropertiesProvider starts
 * a cascade of setters and handlers. A new provider creates the Editors collection, which creates
 * a new PropertiesViewVM, which sets DisplayedCategory, which creates the deferred and wrapped
 * sub-category collections. Each setter passes both the old and the new value to its Handle
 * method, so the old objects are unhooked or disposed before the new ones are wired.
 * IsSubCategoriesDisplayCompleted is recomputed whenever the deferred collection synchronizes or a
 * wrapped sub-category reports a change through a tree event. Subclasses supply the manager type
 * and the per-property view through CreatePropertyView.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Threading;
using SellaNex.Collections;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

#endregion

namespace SellaNex.Composer.Extensibility
{
    #region PropertiesManagerVM

    /// <summary>
    ///     View model of the properties manager
    /// </summary>
    public abstract class PropertiesManagerVM : IFWTreeViewModel
    {
        #region Constants

        public const string c_strSectionTag = "SECTION";

        #endregion
        
        #region Properties
        
        /// <summary>
        ///     ViewModel type of the properties manager
        /// </summary>
        public abstract PropertiesManagerTypes PropertiesManagerType { get; }
        
        #endregion

        #region Fields
        
        /// <summary>
        ///     Properties provider
        /// </summary>
        protected IPropertiesProvider m_refPropertiesProvider;

        /// <summary>
        ///     Property editors
        /// </summary>
        protected IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM> m_refEditors;

        /// <summary>
        ///    VM for properties display
        /// </summary>
        protected PropertiesViewVM m_refPropertiesView;

        /// <summary>
        ///     Editors that can impact the properties view display
        /// </summary>
        protected IFWObservableCollection<IPropertiesViewImpactor> m_refPropertiesViewImpactors;

        /// <summary>
        ///    category view description
        /// </summary>
        protected PropertiesSectionDescription m_refPropertiesSection;

        /// <summary>
        /// Category whose sub-categories are currently shown. It follows the view's selected
        /// category but is never cleared by a null selection.
        /// </summary>
        protected PropertiesCategoryVM m_refDisplayedCategory;

        /// <summary>
        /// Sub-categories of DisplayedCategory, filled through the application dispatcher at Input
        /// priority rather than all at once.
        /// </summary>
        protected IFWDeferredCollection<PropertiesSubCategoryVM> m_refDisplayedSubCategories;

        /// <summary>
        /// SubCategoryInPropertyManagerVM wrappers built one per item of
        /// m_refDisplayedSubCategories. Their completion flags feed
        /// IsSubCategoriesDisplayCompleted.
        /// </summary>
        protected IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> m_refDisplayedManagerSubCategories;

        /// <summary>
        /// Backing value for IsSubCategoriesDisplayCompleted, written only through that property so
        /// that changes are notified.
        /// </summary>
        protected bool m_refIsSubCategoriesDisplayCompleted;

        #endregion

        #region ViewModels properties & associated events

        #region PropertiesProvider

        /// <summary>
        ///     Gets or sets the PropertiesProvider property
        /// </summary>
        public IPropertiesProvider PropertiesProvider
        {
            get { return m_refPropertiesProvider; }
            set
            {
                IPropertiesProvider refOldValue = m_refPropertiesProvider;

                // Every reference-typed property below follows this same order. A reassignment of
                // the same instance is ignored. Otherwise the field is stored, the Handle method
                // rebuilds dependent state, PropertyChanged is raised, and then the typed event
                // carries both values. Because the Handle method runs first, listeners of either
                // notification already see the rebuilt dependents.
                if (!ReferenceEquals(m_refPropertiesProvider, value))
                {
                    m_refPropertiesProvider = value;
                    // Replaces the section and the impactors, and recreates the Editors
                    // collection, which in turn recreates PropertiesView. The whole panel is
                    // therefore rebuilt before anyone is notified.
                    HandlePropertiesProviderChanged(refOldValue, m_refPropertiesProvider);
                    NotifyPropertyChanged("PropertiesProvider");

                    RaisePropertiesProviderChanged(refOldValue, m_refPropertiesProvider);
                }
            }
        }

        /// <summary>
        ///     Raised when the PropertiesProvider property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IPropertiesProvider> PropertiesProviderChanged;

        /// <summary>
        ///     Raises the PropertiesProviderChanged event
        /// </summary>
        protected void RaisePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            if (PropertiesProviderChanged != null)
            {
                PropertiesProviderChanged(this, new IFWPropertyChangedEventArgs<IPropertiesProvider>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region .Editors

        /// <summary>
        ///     Gets or sets the Editors property
        /// </summary>
        public IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM> Editors
        {
            get { return m_refEditors; }
            set
            {
                IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM> refOldValue = m_refEditors;

                if (!ReferenceEquals(m_refEditors, value))
                {
                    m_refEditors = value;
                    // Rewires the item events and creates a fresh PropertiesViewVM from the new
                    // collection, or sets none when the collection is null.
                    HandleEditorsChanged(refOldValue, m_refEditors);
                    NotifyPropertyChanged("Editors");

                    RaiseEditorsChanged(refOldValue, m_refEditors);
                }
            }
        }

        /// <summary>
        ///     Raised when the Editors property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM>> EditorsChanged;

        /// <summary>
        ///     Raises the EditorsChanged event
        /// </summary>
        protected void RaiseEditorsChanged(IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM> refOldValue,
            IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM> refNewValue)
        {
            if (EditorsChanged != null)
            {
                EditorsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM>>(refOldValue, refNewValue));
            }
        }

        #endregion
        
        #region PropertiesView

        /// <summary>
        ///     Gets or sets the PropertiesView property
        /// </summary>
        public PropertiesViewVM PropertiesView
        {
            get { return m_refPropertiesView; }
            set
            {
                PropertiesViewVM refOldValue = m_refPropertiesView;

                if (!ReferenceEquals(m_refPropertiesView, value))
                {
                    m_refPropertiesView = value;
                    // Disposes the old view, follows the new view's selected category, and
                    // re-initializes or clears the impactors to match.
                    HandlePropertiesViewChanged(refOldValue, m_refPropertiesView);
                    NotifyPropertyChanged("PropertiesView");

                    RaisePropertiesViewChanged(refOldValue, m_refPropertiesView);
                }
            }
        }

        /// <summary>
        ///     Raised when the PropertiesView property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertiesViewVM> PropertiesViewChanged;

        /// <summary>
        ///     Raises the PropertiesViewChanged event
        /// </summary>
        protected void RaisePropertiesViewChanged(PropertiesViewVM refOldValue, PropertiesViewVM refNewValue)
        {
            if (PropertiesViewChanged != null)
            {
                PropertiesViewChanged(this, new IFWPropertyChangedEventArgs<PropertiesViewVM>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region .PropertiesViewImpactors

        /// <summary>
        ///     Gets or sets the PropertiesViewImpactors property
        /// </summary>
        public IFWObservableCollection<IPropertiesViewImpactor> PropertiesViewImpactors
        {
            get { return m_refPropertiesViewImpactors; }
            set
            {
                IFWObservableCollection<IPropertiesViewImpactor> refOldValue = m_refPropertiesViewImpactors;

                if (!ReferenceEquals(m_refPropertiesViewImpactors, value))
                {
                    m_refPropertiesViewImpactors = value;
                    // Moves the add and remove subscriptions to the new collection, so a removed
                    // impactor is cleared only while it belongs to the current collection.
                    HandlePropertiesViewImpactorsChanged(refOldValue, m_refPropertiesViewImpactors);
                    NotifyPropertyChanged("PropertiesViewImpactors");

                    RaisePropertiesViewImpactorsChanged(refOldValue, m_refPropertiesViewImpactors);
                }
            }
        }

        /// <summary>
        ///     Raised when the PropertiesViewImpactors property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<IPropertiesViewImpactor>> PropertiesViewImpactorsChanged;

        /// <summary>
        ///     Raises the PropertiesViewImpactorsChanged event
        /// </summary>
        protected void RaisePropertiesViewImpactorsChanged(IFWObservableCollection<IPropertiesViewImpactor> refOldValue,
            IFWObservableCollection<IPropertiesViewImpactor> refNewValue)
        {
            if (PropertiesViewImpactorsChanged != null)
            {
                PropertiesViewImpactorsChanged(this, new IFWPropertyChangedEventArgs<IFWObservableCollection<IPropertiesViewImpactor>>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region .PropertiesSection

        /// <summary>
        ///     Gets or sets the PropertiesSection property
        /// </summary>
        public PropertiesSectionDescription PropertiesSection
        {
            get { return m_refPropertiesSection; }
            set
            {
                PropertiesSectionDescription refOldValue = m_refPropertiesSection;

                if (!ReferenceEquals(m_refPropertiesSection, value))
                {
                    m_refPropertiesSection = value;
                    // Disposes the previous section, so a section handed to this property becomes
                    // owned by the manager until it is replaced.
                    HandlePropertiesSectionChanged(refOldValue, m_refPropertiesSection);
                    NotifyPropertyChanged("PropertiesSection");

                    RaisePropertiesSectionChanged(refOldValue, m_refPropertiesSection);
                }
            }
        }


        /// <summary>
        ///     Raised when the PropertiesSection property has changed
        /// </summary>
        public event IFWPropertyChangedEventHandler<PropertiesSectionDescription> PropertiesSectionChanged;

        /// <summary>
        ///     Raises the PropertiesSectionChanged event
        /// </summary>
        protected void RaisePropertiesSectionChanged(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refNewValue)
        {
            if (PropertiesSectionChanged != null)
            {
                PropertiesSectionChanged(this, new IFWPropertyChangedEventArgs<PropertiesSectionDescription>(refOldValue, refNewValue));
            }
        }
        #endregion


        public PropertiesCategoryVM DisplayedCategory
        {
            get { return m_refDisplayedCategory; }
            set
            {
                PropertiesCategoryVM refOldValue = m_refDisplayedCategory;

                if (!ReferenceEquals(m_refDisplayedCategory, value))
                {
                    m_refDisplayedCategory = value;
                    // Disposes the old sub-category collection and builds a new deferred one for
                    // the new category, which also rebuilds the wrapped manager sub-categories.
                    HandleDisplayedCategoryChanged(refOldValue, m_refDisplayedCategory);
                    NotifyPropertyChanged("DisplayedCategory");

                    RaiseDisplayedCategoryChanged(refOldValue, m_refDisplayedCategory);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<PropertiesCategoryVM> DisplayedCategoryChanged;

        protected void RaiseDisplayedCategoryChanged(PropertiesCategoryVM refOldValue, PropertiesCategoryVM refNewValue)
        {
            // Copying the delegate to a local keeps the null check and the invocation on the same
            // handler list, even if a handler unsubscribes in between.
            var eh = DisplayedCategoryChanged;

            if (eh != null)
            {
                eh(this, new IFWPropertyChangedEventArgs<PropertiesCategoryVM>(refOldValue, refNewValue));
            }
        }

        public IFWDeferredCollection<PropertiesSubCategoryVM> DisplayedSubCategories
        {
            get { return m_refDisplayedSubCategories; }
            set
            {
                IFWDeferredCollection<PropertiesSubCategoryVM> refOldValue = m_refDisplayedSubCategories;

                if (!ReferenceEquals(m_refDisplayedSubCategories, value))
                {
                    m_refDisplayedSubCategories = value;
                    // Moves the Synchronized and Desynchronized subscriptions and recreates
                    // DisplayedManagerSubCategories over the new collection.
                    HandleDisplayedSubCategoriesChanged(refOldValue, m_refDisplayedSubCategories);
                    NotifyPropertyChanged("DisplayedSubCategories");

                    RaiseDisplayedSubCategoriesChanged(refOldValue, m_refDisplayedSubCategories);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWDeferredCollection<PropertiesSubCategoryVM>> DisplayedSubCategoriesChanged;

        protected void RaiseDisplayedSubCategoriesChanged(IFWDeferredCollection<PropertiesSubCategoryVM> refOldValue, IFWDeferredCollection<PropertiesSubCategoryVM> refNewValue)
        {
            var eh = DisplayedSubCategoriesChanged;

            if (eh != null)
            {
                eh(this, new IFWPropertyChangedEventArgs<IFWDeferredCollection<PropertiesSubCategoryVM>>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Children of this collection can raise tree events such as
        /// s_ISPROPERTIESDISPLAYCOMPLETEDCHANGED, and the handler registered in the constructor
        /// listens for it.
        /// </summary>
        [IFWRegisterChildrenCollection]
        public IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> DisplayedManagerSubCategories
        {
            get { return m_refDisplayedManagerSubCategories; }
            set
            {
                IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> refOldValue = m_refDisplayedManagerSubCategories;

                if (!ReferenceEquals(m_refDisplayedManagerSubCategories, value))
                {
                    m_refDisplayedManagerSubCategories = value;
                    HandleDisplayedManagerSubCategoriesChanged(refOldValue, m_refDisplayedManagerSubCategories);
                    NotifyPropertyChanged("DisplayedManagerSubCategories");

                    RaiseDisplayedManagerSubCategoriesChanged(refOldValue, m_refDisplayedManagerSubCategories);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM>> DisplayedManagerSubCategoriesChanged;

        protected void RaiseDisplayedManagerSubCategoriesChanged(IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> refOldValue, IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> refNewValue)
        {
            var eh = DisplayedManagerSubCategoriesChanged;

            if (eh != null)
            {
                eh(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM>>(refOldValue, refNewValue));
            }
        }

        public bool IsSubCategoriesDisplayCompleted
        {
            get { return m_refIsSubCategoriesDisplayCompleted; }
            set
            {
                // A plain bool needs no handler or typed event, so only PropertyChanged is raised,
                // and only on a real change.
                if (m_refIsSubCategoriesDisplayCompleted != value)
                {
                    m_refIsSubCategoriesDisplayCompleted = value;
                    NotifyPropertyChanged("IsSubCategoriesDisplayCompleted");
                }
            }
        }

        #endregion

        #region Services

        /// <summary>
        ///     Services locator
        /// </summary>
        public IIFWServicesLocator ServicesLocator { get; set; }

        #endregion

        #region Constructor / Destructor

        /// <summary>
        ///     Constructor of the PropertiesManagerVM class
        /// </summary>
        /// <param name="refServicesLocator">Composer services locator</param>
        /// <param name="refPropertiesProvider">Properties provider to use</param>
        public PropertiesManagerVM(IIFWServicesLocator refServicesLocator, IPropertiesProvider refPropertiesProvider)
        {
            ServicesLocator = refServicesLocator;

            // Add tree event handlers
            AddTreeEventHandler(SubCategoryInPropertyManagerVM.s_ISPROPERTIESDISPLAYCOMPLETEDCHANGED, new IFWTreeEventHandler(OnSubCategoryIsPropertiesDisplayCompletedChanged));

            // The impactor collection must exist before the provider is assigned. The provider
            // handler calls PropertiesViewImpactors.Clear(), which would fail on a null
            // collection.
            PropertiesViewImpactors = new IFWObservableCollection<IPropertiesViewImpactor>();
            // Assigning through the property, not the field, runs the full build cascade: the
            // editors, the view, the section, the impactors and the categories.
            PropertiesProvider = refPropertiesProvider;
        }

        protected void OnSubCategoryIsPropertiesDisplayCompletedChanged(IFWTreeViewModel sender, IFWTreeEventArgs refArgs)
        {
            // Called when any wrapped sub-category changes its properties-display-completed state.
            // The whole aggregate is recomputed rather than adjusted per item.
            UpdateIsSubCategoriesDisplayCompleted();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Event handler called when properties impactors of the properties provider have changed
        /// </summary>
        /// <param name="sender">Properties provider</param>
        /// <param name="args">Event data</param>
        protected void OnImpactorsChanged(object sender, EventArgs args)
        {
            // The provider reports that its impactor list changed, so the local collection is
            // rebuilt from GetImpactors and initialized again against the current view.
            UpdatePropertiesImpactors();
        }

        /// <summary>
        /// Event handler called to notify that an editor has been added
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        protected virtual void OnEditorItemAdded(Object sender, IFWGenericEventArgs<Object> e)
        {
        }

        /// <summary>
        /// Event handler called to notify that an editor has been removed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        protected virtual void OnEditorItemRemoved(Object sender, IFWGenericEventArgs<Object> e)
        {
        }

        /// <summary>
        /// Event handler called when an impactor has been added
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        protected void OnEditionImpactorItemAdded(Object sender, IFWGenericEventArgs<Object> e)
        {
        }

        /// <summary>
        /// Event handler called when an impactor has been removed
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Event data</param>
        protected void OnEditionImpactorItemRemoved(Object sender, IFWGenericEventArgs<Object> e)
        {
            (e.Param as IPropertiesViewImpactor).Clear();
        }

        /// <summary>
        /// Subscribed to the current provider only. Re-reading the description assigns a new
        /// section. If the provider returns the same instance, the setter ignores it, and nothing
        /// is disposed or re-initialized.
        /// </summary>
        public void OnProviderPropertiesSectionChanged(object sender, EventArgs e)
        {
            PropertiesSection = PropertiesProvider.GetPropertiesSectionDescription();
        }

        protected void OnDisplayedSubCategoriesSynchronizedChanged(object sender, EventArgs e)
        {
            // Raised on both Synchronized and Desynchronized. Once the deferred collection is
            // desynchronized the flag drops to false, and it becomes true again only after
            // synchronization completes.
            UpdateIsSubCategoriesDisplayCompleted();
        }

        protected void OnSelectedCategoryChanged(object sender, IFWPropertyChangedEventArgs<PropertiesCategoryVM> args)
        {
            // A null selection is ignored, so DisplayedCategory and its sub-categories stay on the
            // last real category when the view's selection is cleared.
            if (args.NewValue != null)
            {
                DisplayedCategory = args.NewValue;
            }
        }

        #endregion

        #region ViewModels properties handlers

        /// <summary>
        ///     Internal handler called when the PropertiesProvider property has changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandlePropertiesProviderChanged(IPropertiesProvider refOldValue, IPropertiesProvider refNewValue)
        {
            // Tear-down of the old provider. The section is nulled first so its disposal happens
            // while the provider is still hooked. Then the event subscriptions are removed and the
            // editors are disposed.
            if (refOldValue != null)
            {
                // Setting null runs HandlePropertiesSectionChanged, which disposes the old
                // section.
                PropertiesSection = null;
                refOldValue.PropertiesSectionDescriptionChanged -= OnProviderPropertiesSectionChanged;

                PropertiesViewImpactors.Clear();
                refOldValue.ImpactorsChanged -= OnImpactorsChanged;

                // Disposing and nulling Editors runs HandleEditorsChanged. That sets
                // PropertiesView to null, which disposes the old view and clears every impactor.
                if (Editors != null)
                {
                    Editors.Dispose();
                    Editors = null;
                }

                refOldValue.RemoveReference("PM_PP");
            }

            if (refNewValue != null)
            {
                // This runs before Editors exists, so PropertiesView is still null here and the
                // impactors are only filled and cleared. They are initialized once the new view is
                // created by the Editors assignment below.
                UpdatePropertiesImpactors();

                refNewValue.AddReference("PM_PP");
                // The collection is built from the provider's "Properties" with three callbacks:
                // EvaluateEditorCreation decides whether an editor is made, CreateEditor builds
                // it, and FinalizeEditor disposes it. Assigning it creates the new PropertiesView.
                Editors = new IFWSynchronizedCollection<DesignPropertyVM, NamedValueViewVM>(refNewValue, "Properties", EvaluateEditorCreation, CreateEditor,
                    FinalizeEditor);

                refNewValue.ImpactorsChanged += OnImpactorsChanged;
                refNewValue.PropertiesSectionDescriptionChanged += OnProviderPropertiesSectionChanged;

                // The section is set after Editors, so that HandlePropertiesSectionChanged
                // initializes it with the new PropertiesView rather than a null one.
                PropertiesSection = PropertiesProvider.GetPropertiesSectionDescription();
                // PropertiesView is non-null here, because Editors was just assigned a new
                // collection.
                PropertiesView.InitializePropertiesCategories();
            }
        }

        /// <summary>
        ///     Internal handler called when the Editors property has changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandleEditorsChanged(IFWObservableCollection<NamedValueViewVM> refOldValue, IFWObservableCollection<NamedValueViewVM> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnEditorItemAdded;
                refOldValue.ItemRemoved -= OnEditorItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnEditorItemAdded;
                refNewValue.ItemRemoved += OnEditorItemRemoved;
            }

            // Each new editors collection gets a brand-new PropertiesViewVM. A null collection
            // leaves no view.
            UpdatePropertiesView();
        }

        /// <summary>
        ///     Internal handler called when the PropertiesView property has changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandlePropertiesViewChanged(PropertiesViewVM refOldValue, PropertiesViewVM refNewValue)
        {
            if (refOldValue != null)
            {
                // Setting DisplayedCategory to null before unhooking disposes the sub-category
                // collections built for the old view.
                DisplayedCategory = null;
                refOldValue.SelectedCategoryChanged -= OnSelectedCategoryChanged;
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                // Starts from the new view's current selection, which may be null. Later
                // selections arrive through OnSelectedCategoryChanged.
                DisplayedCategory = refNewValue.SelectedCategory;
                refNewValue.SelectedCategoryChanged += OnSelectedCategoryChanged;
            }

            // The impactors are initialized with the new view, or cleared when there is none. This
            // is what finishes impactor setup after a provider change.
            InitializePropertiesImpactorsFromEdition();
        }

        /// <summary>
        ///     Internal handler called when the PropertiesViewImpactors property has changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandlePropertiesViewImpactorsChanged(IFWObservableCollection<IPropertiesViewImpactor> refOldValue,
            IFWObservableCollection<IPropertiesViewImpactor> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnEditionImpactorItemAdded;
                refOldValue.ItemRemoved -= OnEditionImpactorItemRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnEditionImpactorItemAdded;
                refNewValue.ItemRemoved += OnEditionImpactorItemRemoved;
            }
        }

        /// <summary>
        ///     Internal handler called when the PropertiesSection property has changed
        /// </summary>
        /// <param name="refOldValue">Old value of the property</param>
        /// <param name="refNewValue">New value of the property</param>
        protected virtual void HandlePropertiesSectionChanged(PropertiesSectionDescription refOldValue, PropertiesSectionDescription refNewValue)
        {
            if (refOldValue != null)
            {
                // The manager disposes a section only when replacing it, including with null at
                // provider tear-down.
                refOldValue.Dispose();
            }

            if (refNewValue != null)
            {
                // The section is given the provider, the current view and the subclass's manager
                // type. This is why callers set it only after PropertiesView is built.
                refNewValue.Initialize(PropertiesProvider, PropertiesView, PropertiesManagerType);
            }
        }

        protected virtual void HandleDisplayedCategoryChanged(PropertiesCategoryVM refOldValue, PropertiesCategoryVM refNewValue)
        {
            // The sub-categories are only disposed when a previous category existed. Disposing and
            // nulling them also disposes the wrapped manager sub-categories through
            // HandleDisplayedSubCategoriesChanged.
            if (refOldValue != null)
            {
                if (DisplayedSubCategories != null)
                {
                    DisplayedSubCategories.Dispose();
                    DisplayedSubCategories = null;
                }
            }

            // Without a WPF Application, or for a category with no sub-categories, no deferred
            // collection is created, and IsSubCategoriesDisplayCompleted stays false.
            if (refNewValue != null && refNewValue.SubCategories != null && System.Windows.Application.Current != null)
            {
                DisplayedSubCategories = new IFWDeferredCollection<PropertiesSubCategoryVM>(System.Windows.Application.Current.Dispatcher, refNewValue.SubCategories, null,
                    DispatcherPriority.Input, "PROPERTIES_SUBCATEGORIES");
            }

            // Recomputed even when nothing was built, so the flag drops to false for a category
            // without sub-categories.
            UpdateIsSubCategoriesDisplayCompleted();
        }

        protected virtual void HandleDisplayedSubCategoriesChanged(IFWDeferredCollection<PropertiesSubCategoryVM> refOldValue, IFWDeferredCollection<PropertiesSubCategoryVM> refNewValue)
        {
            if (refOldValue != null)
            {
                // The same handler serves both events, since either one changes whether the
                // deferred collection counts as synchronized.
                refOldValue.Synchronized -= OnDisplayedSubCategoriesSynchronizedChanged;
                refOldValue.Desynchronized -= OnDisplayedSubCategoriesSynchronizedChanged;

                if (DisplayedManagerSubCategories != null)
                {
                    DisplayedManagerSubCategories.Dispose();
                    DisplayedManagerSubCategories = null;
                }
            }

            if (refNewValue != null)
            {
                refNewValue.Synchronized += OnDisplayedSubCategoriesSynchronizedChanged;
                refNewValue.Desynchronized += OnDisplayedSubCategoriesSynchronizedChanged;

                // Each PropertiesSubCategoryVM that reaches the deferred collection is wrapped by
                // CreateManagerSubCategory, and its wrapper is disposed by
                // FinalizeManagerSubCategory.
                DisplayedManagerSubCategories = new IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM>(
                    refNewValue, CreateManagerSubCategory, FinalizeManagerSubCategory);
            }

            UpdateIsSubCategoriesDisplayCompleted();
        }

        protected virtual void HandleDisplayedManagerSubCategoriesChanged(IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> refOldValue, IFWSynchronizedCollection<PropertiesSubCategoryVM, SubCategoryInPropertyManagerVM> refNewValue)
        {
        }

        protected SubCategoryInPropertyManagerVM CreateManagerSubCategory(PropertiesSubCategoryVM refSubCategory)
        {
            // Relies on Application.Current being set. The deferred collection feeding this
            // factory is only created when it is, as checked in HandleDisplayedCategoryChanged.
            return new SubCategoryInPropertyManagerVM(System.Windows.Application.Current.Dispatcher, refSubCategory);
        }

        protected void FinalizeManagerSubCategory(SubCategoryInPropertyManagerVM refSubCategory)
        {
            // Disposes each wrapper when it leaves the synchronized collection.
            refSubCategory.Dispose();
        }

        protected void UpdateIsSubCategoriesDisplayCompleted()
        {
            // False is the default whenever the deferred collection is missing or not yet
            // synchronized, or the wrappers do not exist yet.
            bool refValue = false;

            // Example: with a synchronized deferred collection and three wrappers whose second
            // reports false, the loop stops at the second item and the result is false. With zero
            // wrappers the loop finds nothing incomplete and the result is true.
            if (DisplayedSubCategories != null && DisplayedSubCategories.IsSynchronized && DisplayedManagerSubCategories != null)
            {
                bool svValue = false;

                foreach (var managerSubCategory in DisplayedManagerSubCategories)
                {
                    if (!managerSubCategory.IsPropertiesDisplayCompleted)
                    {
                        svValue = true;
                        break;
                    }
                }

                refValue = !svValue;
            }

            IsSubCategoriesDisplayCompleted = refValue;
        }

        /// <summary>
        ///     Evaluator for editor creation method
        /// </summary>
        /// <param name="refCandidate">Candidate item to evaluate</param>
        /// <returns>True if an editor can be created for this item, false otherwise</returns>
        protected virtual bool EvaluateEditorCreation(DesignPropertyVM refCandidate)
        {
            // Only writable, browsable properties get an editor. For instance, a read-only
            // property is rejected even if it is browsable. Definition must be a
            // DesignPropertyDefinitionVM, otherwise the 'as' cast yields null and the member
            // access throws.
            return !(refCandidate.Definition as DesignPropertyDefinitionVM).IsReadOnly && (refCandidate.Definition as DesignPropertyDefinitionVM).IsBrowsable;
        }

        /// <summary>
        ///     Method to create an editor from a component detail item
        /// </summary>
        /// <param name="refSource">Source for editor creation</param>
        /// <returns>Created editor</returns>
        protected virtual NamedValueViewVM CreateEditor(DesignPropertyVM refSource)
        {
            // The definition builds the property editor. The subclass then wraps it in the view
            // model that the panel displays, so each manager type can show the same editor
            // differently.
            PropertyEditor refEditor = (refSource.Definition as DesignPropertyDefinitionVM).CreatePropertyEditor(refSource);
            return CreatePropertyView(refEditor);
        }

        /// <summary>
        ///     Create the vm that embed the designer element, this method is called when create a property view
        /// </summary>
        /// <param name="refEditor">The designer properties</param>
        /// <returns>Property engine view model element</returns>
        protected abstract NamedValueViewVM CreatePropertyView(PropertyEditor refEditor);

        /// <summary>
        ///     Finalize method when editor is removed
        /// </summary>
        /// <param name="refItem">Editor to finalize</param>
        protected void FinalizeEditor(NamedValueViewVM refItem)
        {
            // Called for editors removed from the synchronized collection, which disposes the
            // wrapper the subclass created.
            refItem.Dispose();
        }

        /// <summary>
        ///     Method called to update the view when viewmodel collections have changed
        /// </summary>
        protected void UpdatePropertiesView()
        {
            if (Editors != null)
            {
                // A new view is created even when the editors collection simply changed. The
                // previous view is disposed by HandlePropertiesViewChanged.
                PropertiesView = new PropertiesViewVM(PropertiesProvider, Editors);
            }
            else
            {
                PropertiesView = null;
            }
        }

        /// <summary>
        ///     Method called to update the properties impactors
        /// </summary>
        protected void UpdatePropertiesImpactors()
        {
            // The collection is rebuilt from scratch. The remove handler clears any impactor
            // dropped this way.
            PropertiesViewImpactors.Clear();
            List<IPropertiesViewImpactor> refPropertiesImpactors = PropertiesProvider.GetImpactors();

            // A provider may return null, which leaves the impactor collection empty.
            if (refPropertiesImpactors != null)
            {
                foreach (IPropertiesViewImpactor refImpactor in refPropertiesImpactors)
                {
                    PropertiesViewImpactors.Add(refImpactor);
                }
            }

            InitializePropertiesImpactorsFromEdition();
        }

        protected void InitializePropertiesImpactorsFromEdition()
        {
            // Impactors are only initialized for a DesignLocalCompositeVM provider that has a
            // view. In every other case, including no provider or no view, each impactor is
            // cleared.
            if (PropertiesProvider != null && PropertiesProvider is DesignLocalCompositeVM)
            {
                if (PropertiesView != null)
                {
                    foreach (IPropertiesViewImpactor impactor in PropertiesViewImpactors)
                    {
                        impactor.Initialize(PropertiesProvider as DesignLocalCompositeVM, PropertiesView);
                    }
                }
                else
                {
                    foreach (IPropertiesViewImpactor impactor in PropertiesViewImpactors)
                    {
                        impactor.Clear();
                    }
                }
            }
            else
            {
                foreach (IPropertiesViewImpactor impactor in PropertiesViewImpactors)
                {
                    impactor.Clear();
                }
            }

        }

        /// <summary>
        /// Does nothing if there are no editors, view or categories, or if the property has no
        /// editor, for example because it was read-only.
        /// </summary>
        public virtual void NavigateToProperty(DesignPropertyVM refProperty)
        {
            if (Editors != null && PropertiesView != null && PropertiesView.Categories != null)
            {
                // Matches by reference, so an equal but distinct DesignPropertyVM instance is not
                // found.
                var refEditor = Editors.Where(item => (ReferenceEquals(item.NamedValue, refProperty))).FirstOrDefault();

                if (refEditor != null)
                {
                    // The flag is set even if no category contains the editor, in which case the
                    // selection is left as it is.
                    refEditor.IsScrollTarget = true;

                    var refCategory = PropertiesView.Categories.Where(item => (item.Properties.Contains(refEditor))).FirstOrDefault();

                    if (refCategory != null)
                    {
                        // Changing the view's selection raises SelectedCategoryChanged, which
                        // makes this category the DisplayedCategory and rebuilds its
                        // sub-categories.
                        PropertiesView.SelectedCategory = refCategory;
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Tear-down runs in dependency order: the tree handler first, then the provider cascade,
        /// then any remaining view and impactors, and the base class last.
        /// </summary>
        public override void Dispose()
        {
            // Unregisters the handler added in the constructor for the same event key.
            RemoveTreeEventHandler(SubCategoryInPropertyManagerVM.s_ISPROPERTIESDISPLAYCOMPLETEDCHANGED, new IFWTreeEventHandler(OnSubCategoryIsPropertiesDisplayCompletedChanged));

            // Clearing the provider runs the old-provider branch of
            // HandlePropertiesProviderChanged. That disposes the section and the editors, and
            // through them the properties view.
            PropertiesProvider = null;

            if (PropertiesView != null)
            {
                PropertiesView.Dispose();
                PropertiesView = null;
            }

            if (PropertiesViewImpactors != null)
            {
                // The impactors are cleared before the collection is dropped, so the remove
                // handler and the Clear calls run while the subscriptions are still in place.
                PropertiesViewImpactors.Clear();

                PropertiesViewImpactors = null;
            }

            base.Dispose();
        }
    }

    #endregion
}
