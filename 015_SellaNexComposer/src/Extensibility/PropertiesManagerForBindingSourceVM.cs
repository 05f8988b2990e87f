/*
 * Shows the properties of a binding source and keeps one binding service client and one
 * current-target named value, which it pushes into every property editor it holds. Setting either
 * property first updates the editors through its Handle method, then raises PropertyChanged, then
 * the typed change event. Editors are created only for browsable definitions, and sections are
 * switched to the binding-values view. Navigation to a child property walks down the editors whose
 * binding name is a prefix of the target's binding name, expanding complex values and opening
 * collection items on the way.
 */
using System;
using System.ComponentModel;
using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.Composer.Common.Interfaces.Providers;
using SellaNex.Presentation.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;
using SellaNex.SystemCore;

#region Disable warnings
// Disable warning on XML comments lacking for public classes, methods or properties
// Class file can contain public methods dedicated for Unit Testing
#pragma warning disable 1591
#endregion

namespace SellaNex.Composer.Extensibility
{
    public class PropertiesManagerForBindingSourceVM : PropertiesManagerVM
    {
        #region Fields

        /// <summary>
        /// Reference to the client to access ESI binding services.
        /// </summary>
        protected BindingServiceClientVM m_refBindingServiceClient;
        /// <summary>
        /// Reference to the binding source for edited target properties.
        /// </summary>
        protected DesignNamedValueVM m_refBindingSourceForCurrentTarget;

        #endregion

        #region Properties

        /// <summary>
        /// Setting the same value does nothing; otherwise the editors are updated before any
        /// listener is notified.
        /// </summary>
        public BindingServiceClientVM BindingServiceClient
        {
            get { return m_refBindingServiceClient; }
            set
            {
                // The old value is captured before assignment so that both the handler and the
                // event receive it.
                var refOldValue = m_refBindingServiceClient;
                if (m_refBindingServiceClient != value)
                {
                    m_refBindingServiceClient = value;

                    // Runs before the notifications, so listeners reacting to the change find
                    // every editor already holding the new client.
                    HandleBindingServiceClientChanged(refOldValue,
                                                      m_refBindingServiceClient);
                    NotifyPropertyChanged("BindingServiceClient");

                    RaiseBindingServiceClientChanged(refOldValue,
                                                     m_refBindingServiceClient);
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="BindingServiceClient"/> property has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<BindingServiceClientVM> BindingServiceClientChanged;

        /// <summary>
        /// Raises the <see cref="BindingServiceClientChanged"/> event.
        /// </summary>
        protected void RaiseBindingServiceClientChanged(BindingServiceClientVM refOldValue,
                                                        BindingServiceClientVM refNewValue)
        {
            // With no subscribers nothing is raised.
            if (BindingServiceClientChanged != null)
                BindingServiceClientChanged(this,
                                            new IFWPropertyChangedEventArgs<BindingServiceClientVM>(refOldValue,
                                                                                                    refNewValue));
        }

        /// <summary>
        /// Follows the same order as BindingServiceClient: field, editors, PropertyChanged, typed
        /// event.
        /// </summary>
        public DesignNamedValueVM BindingSourceForCurrentTarget
        {
            get { return m_refBindingSourceForCurrentTarget; }
            set
            {
                var refOldValue = m_refBindingSourceForCurrentTarget;
                if (m_refBindingSourceForCurrentTarget != value)
                {
                    m_refBindingSourceForCurrentTarget = value;

                    HandleBindingSourceForCurrentTargetChanged(refOldValue,
                                                               m_refBindingSourceForCurrentTarget);
                    NotifyPropertyChanged("BindingSourceForCurrentTarget");

                    RaiseBindingSourceForCurrentTargetChanged(refOldValue,
                                                              m_refBindingSourceForCurrentTarget);
                }
            }
        }

        /// <summary>
        /// Occurs when the <see cref="BindingSourceForCurrentTarget"/> property has been changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<DesignNamedValueVM> BindingSourceForCurrentTargetChanged;

        /// <summary>
        /// Raises the <see cref="BindingSourceForCurrentTargetChanged"/> event.
        /// </summary>
        protected void RaiseBindingSourceForCurrentTargetChanged(DesignNamedValueVM refOldValue,
                                                                 DesignNamedValueVM refNewValue)
        {
            if (BindingSourceForCurrentTargetChanged != null)
                BindingSourceForCurrentTargetChanged(this,
                                                     new IFWPropertyChangedEventArgs<DesignNamedValueVM>(refOldValue,
                                                                                                         refNewValue));
        }

        public override PropertiesManagerTypes PropertiesManagerType
        {
            // Always reports the binding-source view type, whatever the section or editors hold.
            get { return PropertiesManagerTypes.ePropertiesBindingSourceView; }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of PropertiesManagerForBindingSourceVM
        /// </summary>
        /// <param name="refServicesLocator">Services locator to retrieve services for the created view-models</param>
        public PropertiesManagerForBindingSourceVM(IIFWServicesLocator refServicesLocator,
                                                   IPropertiesProvider refPropertiesProvider)
            : base(refServicesLocator,
                   refPropertiesProvider)
        {
            // Goes through the property setter, so the handler runs and both change notifications
            // fire during construction.
            BindingServiceClient = new BindingServiceClientVM(ServicesLocator, null);
        }

        #endregion

        #region Method(s)

        protected virtual void HandleBindingServiceClientChanged(BindingServiceClientVM refOldValue,
                                                                 BindingServiceClientVM refNewValue)
        {
            // Update the binding client of each editors
            foreach (var refEditor in Editors)
            {
                // Reads the property rather than refNewValue; both hold the same reference here
                // because the field is assigned before this handler runs.
                refEditor.BindingServiceClient = BindingServiceClient;
            }
        }

        /// <summary>
        /// Each editor is cast to NamedValueViewForBindingSourceVM so that its UndimmedNamedValue
        /// can be set to the new source.
        /// </summary>
        protected virtual void HandleBindingSourceForCurrentTargetChanged(DesignNamedValueVM refOldValue,
                                                                          DesignNamedValueVM refNewValue)
        {
            // Update the undimmed named value of each editors
            foreach (var refEditor in Editors)
            {
                (refEditor as NamedValueViewForBindingSourceVM).UndimmedNamedValue = BindingSourceForCurrentTarget;
            }
        }

        /// <summary>
        /// Handles changes of the <see cref="PropertiesSectionDescription"/>.
        /// </summary>
        protected override void HandlePropertiesSectionChanged(PropertiesSectionDescription refOldValue,
                                                               PropertiesSectionDescription refNewValue)
        {
            // The base handling runs first, and only then is the new section marked as a
            // binding-values view; a null new section is left alone.
            base.HandlePropertiesSectionChanged(refOldValue,
                                                refNewValue);

            if (refNewValue != null)
            {
                refNewValue.ViewType = NamedValueViewTypes.eBindingValues;
            }
        }

        protected override bool EvaluateEditorCreation(DesignPropertyVM refCandidate)
        {
            // An editor is created only when the candidate's definition is browsable.
            return (refCandidate.Definition as DesignPropertyDefinitionVM).IsBrowsable;
        }

        protected override NamedValueViewVM CreatePropertyView(PropertyEditor refEditor)
        {
            // New views start from the current client and current target; later changes to either
            // reach them through the Handle methods.
            return NamedValueViewForBindingSourceVM.CreatePropertyView(PropertiesProvider,
                                                                       BindingServiceClient,
                                                                       refEditor,
                                                                       BindingSourceForCurrentTarget);
        }

        /// <summary>
        /// Requests to navigate to the requested property editor in the properties view.
        /// </summary>
        /// <param name="refOwningEditor">Editor that owns the requested property to display; can be null.</param>
        /// <param name="refProperty">Requested property to show.</param>
        public void NavigateToProperty(NamedValueViewForBindingSourceVM refOwningEditor,
                                       DesignChildPropertyVM refProperty)
        {
            // Navigation is best effort: any exception stops the descent silently, leaving
            // whatever was already expanded or selected as it is.
            try
            {
                var refDefinition = refProperty.Definition as DesignPropertyDefinitionVM;

                // Try to find the top-level editor owning the input binding
                if ((refOwningEditor == null) && refDefinition != null && refDefinition.BindingName != null)
                {
                    // The first editor, in Editors order, whose binding name is a prefix of the
                    // requested one wins. For example, a request for "A/B/[2]/C" matches an editor
                    // bound to "A/B".
                    var refEditor = Editors.Where(item => (item.NamedValue != null)
                                                          && item.NamedValue.Definition != null &&
                                                          refDefinition.BindingName.StartsWith(
                                                              (item.NamedValue.Definition as
                                                               DesignPropertyDefinitionVM).BindingName)).
                                            FirstOrDefault();

                    if (refEditor != null)
                    {
                        // The category that contains the matched editor is selected so that the
                        // editor is visible before the descent continues.
                        var refCategory = PropertiesView.Categories.Where(item => (item.Properties != null) &&
                                                                                  item.Properties.Contains(refEditor)).
                                                         FirstOrDefault();
                        if (refCategory != null)
                        {
                            PropertiesView.SelectedCategory = refCategory;
                        }

                        // Trace navigation in child properties sub-tree
                        NavigateToProperty(refEditor as NamedValueViewForBindingSourceVM, refProperty);
                    }
                }
                else // Lookup inside children
                {
                    // Reference equality of the named value ends the recursion by marking this
                    // editor as the scroll target.
                    if (refOwningEditor.NamedValue == refProperty)
                    {
                        refOwningEditor.IsScrollTarget = true;
                    }
                    else if (refOwningEditor is ComplexeValueViewForBindingSourceVM)
                    {
                        (refOwningEditor as ComplexeValueViewForBindingSourceVM).IsExpanded = true;

                        // The complex value is expanded first, and then its child editors are
                        // searched with the same prefix rule; if nothing matches, the descent
                        // stops at this level.
                        var refEditors = (refOwningEditor as ComplexeValueViewForBindingSourceVM).Editors;
                        if (refEditors != null)
                        {
                            var refEditor = refEditors.Where(
                                item => (item.NamedValue != null) && (item.NamedValue.Definition != null) &&
                                        refDefinition.BindingName.StartsWith(
                                            (item.NamedValue.Definition as DesignPropertyDefinitionVM).BindingName)).
                                                        FirstOrDefault();

                            if (refEditor != null)
                            {
                                NavigateToProperty(refEditor as NamedValueViewForBindingSourceVM, refProperty);
                            }
                        }
                    }
                    else if (refOwningEditor is CollectionValueViewForBindingSourceVM)
                    {
                        var refCollectionEditor = refOwningEditor as CollectionValueViewForBindingSourceVM;

                        // The collection's own binding name is stripped from the requested one to
                        // leave the part below the collection.
                        var refCollectionValue = refCollectionEditor.NamedValue;
                        var refCollectionBindingName = (refCollectionValue.Definition as DesignPropertyDefinitionVM).BindingName;
                        // For a collection bound to "A/B" and a request for "A/B/[2]/C", this
                        // yields "/[2]/C".
                        var refChildRelativeName = refDefinition.BindingName.Substring(refCollectionBindingName.Length);

                        // Parse the index of the collection the child property is bound to
                        if (refChildRelativeName.StartsWith("/["))
                        {
                            // With "/[2]/C", the closing bracket is at position 3, so Substring(2,
                            // 1) gives "2".
                            var refIndexEndPosition = refChildRelativeName.IndexOf(']');
                            var refProcessedText = refChildRelativeName.Substring(2,refIndexEndPosition-2);

                            try
                            {
                                // The index is parsed with the invariant culture. Text that is not
                                // a number throws before the item is opened, and the inner catch
                                // then ends navigation.
                                var refIndex = int.Parse(refProcessedText,
                                                System.Globalization.CultureInfo.InvariantCulture);

                                // The item is opened and its index set before OpenedItemView is
                                // read, so the view for that index is the one the recursion
                                // descends into.
                                refCollectionEditor.IsItemOpened = true;
                                refCollectionEditor.OpenedItemIndex = refIndex;

                                // Trace navigation in child properties sub-tree
                                NavigateToProperty(refCollectionEditor.OpenedItemView as NamedValueViewForBindingSourceVM,
                                                   refProperty);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Child properties go through the editor walk starting with no owning editor; every other
        /// property goes to the base navigation.
        /// </summary>
        public override void NavigateToProperty(DesignPropertyVM refProperty)
        {
            if (refProperty is DesignChildPropertyVM)
            {
                NavigateToProperty(null,
                                   refProperty as DesignChildPropertyVM);
            }
            else
            {
                base.NavigateToProperty(refProperty);
            }
        }

        /// <summary>
        /// Called when the view-model is asked to dispose resources it may use.
        /// </summary>
        public override void Dispose()
        {
            // Only a non-null client is released; after a first Dispose the property is null, so a
            // second call only reaches the base.
            if (BindingServiceClient != null)
            {
                // The client is held locally and the property is cleared first, so editors drop
                // their reference through the handler and listeners are told before the client is
                // disposed.
                var refDisposeBindingServiceClient = BindingServiceClient;
                BindingServiceClient = null;
                refDisposeBindingServiceClient.Dispose();
            }

            // The base is disposed last, after the editors have been detached from the client.
            base.Dispose();
        }

        #endregion
    }
}
