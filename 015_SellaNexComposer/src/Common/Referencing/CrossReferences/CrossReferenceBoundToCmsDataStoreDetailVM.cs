/*
 * Builds the detail shown for a property whose value is a binding rooted in a CMS resource. The
 * constructor walks the binding value back to the root of its original chain and asks the
 * presentation service for the CMS data store that owns that resource. It then fills the store's
 * name, small icon and source property name, and creates two commands. One command selects the
 * data store's model. The other makes the composite's model the single selection and publishes a
 * message asking to show the binding target. Every setter here acts only on a real change: it runs
 * its Handle hook, then the property notification, then its typed event.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using SellaNex.Composer.Contracts.Services;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Model.CMS;
using SellaNex.Presentation.Model.Common;
using SellaNex.Composer.Common.PropertiesManagement;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;
using System.ComponentModel.Composition;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
   /// <summary>
   /// Component view model to wrap a binding
   /// </summary>
   public class CrossReferenceBoundToCmsDataStoreDetailVM : CrossReferencePropertyBindingDetailVM
   {
      #region Properties

      #region SourceCmsDataStore

      protected DesignCmsDataStoreVM m_refSourceCmsDataStore;
      public DesignCmsDataStoreVM SourceCmsDataStore
      {
         get { return m_refSourceCmsDataStore; }
         set
         {
            DesignCmsDataStoreVM refOldValue = m_refSourceCmsDataStore;
            if( m_refSourceCmsDataStore != value )
            {
               m_refSourceCmsDataStore = value;
               // The hook runs before NotifyPropertyChanged, so overrides see the new field value
               // before any listener is told.
               HandleSourceCmsDataStoreChanged( refOldValue, m_refSourceCmsDataStore );
               NotifyPropertyChanged( "SourceCmsDataStore" );
               // This overload takes a DesignCmsDataStoreVM, so overload resolution picks it over
               // the base class's composite variant. It raises SourceCmsDataStoreChanged, not
               // CompositeChanged.
               RaiseCompositeChanged( refOldValue, m_refSourceCmsDataStore );
            }
         }
      }

      #region SourceCmsDataStoreChanged Event

      public event IFWPropertyChangedEventHandler<DesignCmsDataStoreVM> SourceCmsDataStoreChanged;

      /// <summary>
      /// Fires SourceCmsDataStoreChanged with the old and new store; with no subscribers it does
      /// nothing.
      /// </summary>
      protected void RaiseCompositeChanged( DesignCmsDataStoreVM refOldValue, DesignCmsDataStoreVM refNewValue )
      {
         if( SourceCmsDataStoreChanged != null )
         {
            SourceCmsDataStoreChanged( this, new IFWPropertyChangedEventArgs<DesignCmsDataStoreVM>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region SourceCmsDataStoreName

      protected string m_refSourceCmsDataStoreName;
      public string SourceCmsDataStoreName
      {
         get { return m_refSourceCmsDataStoreName; }
         set
         {
            string refOldValue = m_refSourceCmsDataStoreName;
            if( m_refSourceCmsDataStoreName != value )
            {
               m_refSourceCmsDataStoreName = value;
               HandleSourceCmsDataStoreNameChanged( refOldValue, m_refSourceCmsDataStoreName );
               NotifyPropertyChanged( "SourceCmsDataStoreName" );
               RaiseSourceCmsDataStoreNameChanged( refOldValue, m_refSourceCmsDataStoreName );
            }
         }
      }

      #region SourceCmsDataStoreNameChanged Event

      public event IFWPropertyChangedEventHandler<string> SourceCmsDataStoreNameChanged;

      protected void RaiseSourceCmsDataStoreNameChanged( string refOldValue, string refNewValue )
      {
         if( SourceCmsDataStoreNameChanged != null )
         {
            SourceCmsDataStoreNameChanged( this, new IFWPropertyChangedEventArgs<string>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region SourcePropertyName

      protected string m_refSourcePropertyName;
      public string SourcePropertyName
      {
         get { return m_refSourcePropertyName; }
         set
         {
            string refOldValue = m_refSourcePropertyName;
            if( m_refSourcePropertyName != value )
            {
               m_refSourcePropertyName = value;
               HandleSourcePropertyNameChanged( refOldValue, m_refSourcePropertyName );
               NotifyPropertyChanged( "SourcePropertyName" );
               RaiseSourcePropertyNameChanged( refOldValue, m_refSourcePropertyName );
            }
         }
      }

      #region SourcePropertyNameChanged Event

      public event IFWPropertyChangedEventHandler<string> SourcePropertyNameChanged;

      protected void RaiseSourcePropertyNameChanged( string refOldValue, string refNewValue )
      {
         if( SourcePropertyNameChanged != null )
         {
            SourcePropertyNameChanged( this, new IFWPropertyChangedEventArgs<string>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region SourceCmsDataStoreIcon

      /// <summary>
      /// Unlike the other source fields, the icon has no Handle hook and no typed event; only the
      /// property notification fires.
      /// </summary>
      protected string m_refSourceCmsDataStoreIcon;
      public string SourceCmsDataStoreIcon
      {
         get { return m_refSourceCmsDataStoreIcon; }
         set
         {
            if( m_refSourceCmsDataStoreIcon != value )
            {
               m_refSourceCmsDataStoreIcon = value;
               NotifyPropertyChanged( "SourceCmsDataStoreIcon" );
            }
         }
      }

      #endregion

      #region ShowSourceDetails
      /// <summary>
      /// Stays null unless the constructor resolved both a data store and a source property, so
      /// views bound to it get no command otherwise.
      /// </summary>
      public IFWDelegateCommand ShowSourceDetails { get; protected set; }
      #endregion
      #region ShowBindingDetails
      public IFWDelegateCommand ShowBindingDetails { get; protected set; }
      #endregion

      #endregion
      #region Constructeur(s) / Destructeur
      /// <summary>
      /// The base constructor runs first, so Composite, Property, PropertyName and HasConverter are
      /// already set when this body starts.
      /// </summary>
      public CrossReferenceBoundToCmsDataStoreDetailVM( IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignPropertyVM refProperty )
         : base( refServicesLocator, refComposite, refProperty )
      {
         // The property value must be a DesignBindingValueVM whose original chain root is a
         // DesignCmsResourceValueVM. For any other shape the as-casts give null, and the member
         // accesses that follow depend on them.
         DesignCmsResourceValueVM refCmsValue = ( refProperty.Value as DesignBindingValueVM ).GetOriginalBindingsChainsRoot() as DesignCmsResourceValueVM;
         // The store is looked up from the CMSModel ancestor of the bound resource, not from the
         // resource itself.
         SourceCmsDataStore = ServicesLocator.Resolve<IPresentationService>().Presentation.GetCmsDataStore(refCmsValue.Resource.FindAncestor<CMSModel>( true ));
         // When no store is found, the name, icon, source property name and both commands all stay
         // null.
         if( SourceCmsDataStore != null )
         {
            SourceCmsDataStoreName = SourceCmsDataStore.Name;
            // A store without an icon set leaves SourceCmsDataStoreIcon null instead of failing.
            if( SourceCmsDataStore.IconsSet != null )
            {
               SourceCmsDataStoreIcon = SourceCmsDataStore.IconsSet.SmallIcon;
            }

            // Maps the bound resource to the store's own property view model. A null result leaves
            // SourcePropertyName and the commands unset.
            DesignPropertyVM refSourceProperty = SourceCmsDataStore.GetPropertyFromModel( refCmsValue.Resource );
            if( refSourceProperty != null )
            {
               // For a converter binding, the converter definition formats the displayed input
               // name from the converter instance, the source property definition and the target
               // property definition. For a plain binding, the source definition's Name is shown
               // as is.
               if( refProperty.Value is DesignConverterBindingValueVM )
               {
                  DesignConverterBindingValueVM refConverter = refProperty.Value as DesignConverterBindingValueVM;
                  SourcePropertyName = refConverter.Definition.GetFormatedInputPropertyName( refConverter, refSourceProperty.Definition, refProperty.Definition );
               }
               else
               {
                  SourcePropertyName = refSourceProperty.Definition.Name;
               }
               ShowSourceDetails = new IFWDelegateCommand( ExecuteShowSourceDetails, CanExecuteShowSourceDetails );
               ShowBindingDetails = new IFWDelegateCommand( ExecuteShowBindingDetails, CanExecuteShowBindingDetails );
            }
         }
      }
      #endregion
      #region Methodes
      #region Publiques

      #region Actions
      #endregion
      #region Commands
      /// <summary>
      /// Repeats the CanExecute check, so a direct call with no store or no store model does
      /// nothing. It selects the store's model with true as the second argument.
      /// </summary>
      public void ExecuteShowSourceDetails( object objParam )
      {
         if( SourceCmsDataStore != null && CanExecuteShowSourceDetails( objParam ) )
         {
            ServicesLocator.Resolve<ISelectionService>().Select( SourceCmsDataStore.Model, true );
         }
      }
      public bool CanExecuteShowSourceDetails( object objParam )
      {
         return SourceCmsDataStore != null && SourceCmsDataStore.Model != null;
      }


      /// <summary>
      /// Does nothing unless the composite has a model and both the selection service and the event
      /// aggregator are registered.
      /// </summary>
      public void ExecuteShowBindingDetails( object objParam )
      {
         if( Composite.Model != null && ServicesLocator.HasService<ISelectionService>() && ServicesLocator.HasService<Composer.Common.Services.Events.IEventAggregator>() )
         {
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            var refSelected = refSelectionService.Selection.FirstOrDefault();

            // The composite is reselected unless it is already the only selection. Two selected
            // items, an empty selection, or one item with a different model all lead to
            // unselecting everything and selecting Composite.Model. A single selection already on
            // that model is left untouched.
            if( refSelectionService.Selection.Count() > 1 || refSelected == null || refSelected.GetModel() != Composite.Model )
            {
               ServicesLocator.Resolve<ISelectionService>().UnselectAll( false );
               ServicesLocator.Resolve<ISelectionService>().Select( Composite.Model, false );
            }

            // The message carries the wrapped property so subscribers can locate the binding
            // target. It is published even when the selection was left unchanged.
            ServicesLocator.Resolve<Composer.Common.Services.Events.IEventAggregator>().Publish( new ShowBindingTargetMessage( Property ) );
         }
      }
      /// <summary>
      /// Only Property is checked. The composite and service checks are made at execution time, so
      /// the command can be enabled and still do nothing.
      /// </summary>
      public bool CanExecuteShowBindingDetails( object objParam )
      {
         if (Property != null)
            return true;
         return false;
      }
      #endregion
      #region Fonctions
      #endregion
      #endregion
      #region Protegees
      #region Actions
      /// <summary>
      /// Empty extension points called from the setters before notification. They are also called
      /// when Dispose sets the store to null.
      /// </summary>
      protected virtual void HandleSourceCmsDataStoreChanged( DesignCmsDataStoreVM refOldValue, DesignCmsDataStoreVM refNewValue )
      {
      }

      protected virtual void HandleSourceCmsDataStoreNameChanged( string refOldValue, string refNewValue )
      {
      }

      protected virtual void HandleSourcePropertyNameChanged( string refOldValue, string refNewValue )
      {
      }
      #endregion
      #region Commands
      #endregion
      #region Fonctions
      #endregion
      #endregion
      #region Privees
      #region Actions

      #endregion
      #region Commands
      #endregion
      #region Fonctions
      #endregion
      #endregion
      #endregion

      /// <summary>
      /// Clearing the store first raises its notification and SourceCmsDataStoreChanged with a null
      /// new value. The base Dispose then clears the composite and property.
      /// </summary>
      public override void Dispose()
      {
         SourceCmsDataStore = null;
         base.Dispose();
      }
   }
}
