/*
 * Base detail view model that pairs a local composite with one of its properties for display. The
 * constructor stores the services locator, composite and property, then sets HasConverter from the
 * property's value type. Setting Composite moves a tagged reference from the old composite to the
 * new one. Setting Property derives PropertyName from the property definition. Every setter acts
 * only on a real change: it runs its Handle hook, then the property notification, then its typed
 * event. Dispose clears Composite and Property so that reference and name are released before the
 * base cleanup.
 */
using System.ComponentModel;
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
   public class CrossReferencePropertyBindingDetailVM : IFWViewModel
   {
      #region Properties

      #region Composite

      /// <summary>
      /// Assign through the Composite property so the reference tag on the composite stays
      /// balanced.
      /// </summary>
      protected DesignLocalCompositeVM m_refComposite;
      public DesignLocalCompositeVM Composite
      {
         get { return m_refComposite; }
         set
         {
            DesignLocalCompositeVM refOldValue = m_refComposite;
            if( m_refComposite != value )
            {
               m_refComposite = value;
               HandleCompositeChanged( refOldValue, m_refComposite );
               NotifyPropertyChanged( "Composite" );
               // Fires CompositeChanged only after the hook has moved the reference tag and
               // listeners have been notified.
               RaiseCompositeChanged( refOldValue, m_refComposite );
            }
         }
      }

      #region CompositeChanged Event

      public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> CompositeChanged;

      protected void RaiseCompositeChanged( DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue )
      {
         if( CompositeChanged != null )
         {
            CompositeChanged( this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region Property

      protected DesignPropertyVM m_refProperty;
      public DesignPropertyVM Property
      {
         get { return m_refProperty; }
         set
         {
            DesignPropertyVM refOldValue = m_refProperty;
            if( m_refProperty != value )
            {
               m_refProperty = value;
               // Runs before the notification, so PropertyName is already updated when "Property"
               // changes are observed.
               HandlePropertyChanged( refOldValue, m_refProperty );
               NotifyPropertyChanged( "Property" );
               RaisePropertyChanged( refOldValue, m_refProperty );
            }
         }
      }

      #region PropertyChanged Event

      /// <summary>
      /// A typed old/new event for the wrapped DesignPropertyVM, separate from the string-based
      /// NotifyPropertyChanged calls.
      /// </summary>
      public event IFWPropertyChangedEventHandler<DesignPropertyVM> PropertyChanged;

      protected void RaisePropertyChanged( DesignPropertyVM refOldValue, DesignPropertyVM refNewValue )
      {
         if( PropertyChanged != null )
         {
            PropertyChanged( this, new IFWPropertyChangedEventArgs<DesignPropertyVM>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region PropertyName

      protected string m_refPropertyName;
      public string PropertyName
      {
         get { return m_refPropertyName; }
         set
         {
            string refOldValue = m_refPropertyName;
            if( m_refPropertyName != value )
            {
               m_refPropertyName = value;
               HandlePropertyNameChanged( refOldValue, m_refPropertyName );
               NotifyPropertyChanged( "PropertyName" );
               RaisePropertyNameChanged( refOldValue, m_refPropertyName );
            }
         }
      }

      #region PropertyNameChanged Event

      public event IFWPropertyChangedEventHandler<string> PropertyNameChanged;

      protected void RaisePropertyNameChanged( string refOldValue, string refNewValue )
      {
         if( PropertyNameChanged != null )
         {
            PropertyNameChanged( this, new IFWPropertyChangedEventArgs<string>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region HasConverter

      /// <summary>
      /// True only when the constructor found a DesignConverterBindingValueVM on the property; it
      /// is not recomputed if Property later changes.
      /// </summary>
      protected bool m_refHasConverter;
      public bool HasConverter
      {
         get { return m_refHasConverter; }
         set
         {
            bool refOldValue = m_refHasConverter;
            if( m_refHasConverter != value )
            {
               m_refHasConverter = value;
               HandleHasConverterChanged( refOldValue, m_refHasConverter );
               NotifyPropertyChanged( "HasConverter" );
               RaiseHasConverterChanged( refOldValue, m_refHasConverter );
            }
         }
      }

      #region HasConverterChanged Event

      public event IFWPropertyChangedEventHandler<bool> HasConverterChanged;

      protected void RaiseHasConverterChanged( bool refOldValue, bool refNewValue )
      {
         if( HasConverterChanged != null )
         {
            HasConverterChanged( this, new IFWPropertyChangedEventArgs<bool>( refOldValue, refNewValue ) );
         }
      }

      #endregion

      #endregion
      #region ServicesLocator

      public IIFWServicesLocator ServicesLocator { get; protected set; }

      #endregion
      #endregion
      #region Constructeur(s) / Destructeur
      /// <summary>
      /// refProperty must not be null, because HasConverter reads Property.Value right after
      /// assignment. Assigning Property here already sets PropertyName through
      /// HandlePropertyChanged.
      /// </summary>
      public CrossReferencePropertyBindingDetailVM( IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite, DesignPropertyVM refProperty )
      {
         ServicesLocator = refServicesLocator;
         Composite = refComposite;
         Property = refProperty;

         // A plain binding value or a null value gives false; only a converter binding value gives
         // true.
         HasConverter = Property.Value != null && Property.Value is DesignConverterBindingValueVM;
      }
      #endregion
      #region Methodes
      #region Publiques
      #region Actions
      #endregion
      #region Commands
      #endregion
      #region Fonctions
      #endregion
      #endregion
      #region Protegees
      #region Actions

      /// <summary>
      /// The same tag string is removed from the old composite and added to the new one, so add and
      /// remove calls stay paired. They stay paired across reassignment and across Dispose, which
      /// sets Composite to null.
      /// </summary>
      protected virtual void HandleCompositeChanged( DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue )
      {
         if( refOldValue != null )
         {
            refOldValue.RemoveReference( "CRPBDt_C" );
         }
         if( refNewValue != null )
         {
            refNewValue.AddReference( "CRPBDt_C" );
         }
      }

      /// <summary>
      /// Switching from one property to another first sets PropertyName to null and then to the new
      /// definition's Name, so listeners see two changes. Setting the property to null leaves the
      /// name null.
      /// </summary>
      protected virtual void HandlePropertyChanged( DesignPropertyVM refOldValue, DesignPropertyVM refNewValue )
      {
         if( refOldValue != null )
         {
            PropertyName = null;
         }
         if( refNewValue != null )
         {
            PropertyName = refNewValue.Definition.Name;
         }
      }

      /// <summary>
      /// Empty extension points that subclasses may override; they run before the matching
      /// notifications.
      /// </summary>
      protected virtual void HandlePropertyNameChanged( string refOldValue, string refNewValue )
      {
      }

      protected virtual void HandleHasConverterChanged( bool refOldValue, bool refNewValue )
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
      /// Setting Composite to null removes the reference tag, and setting Property to null clears
      /// PropertyName. Both happen before the base disposal.
      /// </summary>
      public override void Dispose()
      {
         Composite = null;
         Property = null;

         base.Dispose();
      }
   }
}
