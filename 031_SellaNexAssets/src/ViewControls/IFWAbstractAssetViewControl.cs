using System;
using System.Windows;
using System.Windows.Media;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Controls;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ViewControls
{
    //////////////////////////////////////////
    /// 
    /// <summary>
    /// Classe abstraite pour les composants visuels relatifs à des objets métiers instanciés dans le contexte d'IFW
    /// </summary>
    /// 
    /// Description:
    /// 
    /// Possède
    /// - DependencyProperty DomainComponent
    /// - DependencyProperty ForceTransparentBackground
    /// 
    /// A deux paramètres d'encapsulation
    /// - T : Type d'interface abstraite liée qui doit intégrer IFWAssetViewVM<U>. C'est le type que devrait aussi
    ///   posséder le VM associé, ou une classe dérivée.
    /// - U : Type du contrat métier à encapsuler
    /// 
    /// </summary>
    public abstract partial class IFWAbstractAssetViewControl<T, U>
        : IFWAbstractViewControl<T>
          ,
          IIFWContainableViewControl
        where T : IFWAssetViewVM<U>
        where U : class, IIFWContract
    {
        #region Constants & Statics ------------------------------------------------------------------------------------

        #region DependencyProperty DomainComponent

        /// <summary>
        /// Read-only to callers: the key stays private, so only this class and subclasses (through
        /// SetDomainComponent) can change the value. Its change callback forwards old and new
        /// values to the instance method.
        /// </summary>
        private static readonly DependencyPropertyKey DomainComponentPropertyKey = DependencyProperty
            .RegisterReadOnly(
                "DomainComponent",
                typeof (U),
                typeof (IFWAbstractAssetViewControl<T, U>),
                new FrameworkPropertyMetadata(null, OnDomainComponentChanged)
                );

        /// <summary>
        /// Public handle for binding and reading; writes through it are rejected because the
        /// property was registered read-only.
        /// </summary>
        public static readonly DependencyProperty DomainComponentProperty = DomainComponentPropertyKey.DependencyProperty;

        #endregion

        #region DependencyProperty ForceTransparentBackground

        /// <summary>
        /// AffectsRender makes any change trigger a new OnRender pass, so the transparent rectangle
        /// is added or dropped right away.
        /// </summary>
        public static readonly DependencyProperty ForceTransparentBackgroundProperty = DependencyProperty.Register(
            "ForceTransparentBackground",
            typeof (bool),
            typeof (IFWAbstractAssetViewControl<T, U>),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.AffectsRender
                )
            );

        #endregion

        #endregion

        //////////////////////////////////////////////////////////////////////
        /// Members
        //////////////////////////////////////////////////////////////////////

        #region Fields -------------------------------------------------------------------------------------------------

        #endregion

        //////////////////////////////////////////////////////////////////////
        /// Constructors
        //////////////////////////////////////////////////////////////////////

        #region Construction - Destruction -----------------------------------------------------------------------------

        protected IFWAbstractAssetViewControl()
        {
        }

        #endregion

        //////////////////////////////////////////////////////////////////////
        /// Properties
        //////////////////////////////////////////////////////////////////////

        #region Properties ---------------------------------------------------------------------------------------------

        /// <summary>
        /// Gets the DomainComponent property.
        /// This associated domain object is used to configure the control.
        /// </summary>
        public U DomainComponent
        {
            // The cast gives null while no interface is bound, since the default value is null and
            // U is a reference type.
            get { return (U) GetValue(DomainComponentProperty); }
        }

        /// <summary>
        /// Gets the ForceTransparentBackground property. 
        /// This property indicates whether the background of the control should be transparent
        /// </summary>
        public bool ForceTransparentBackground
        {
            get { return (bool) GetValue(ForceTransparentBackgroundProperty); }
            set { SetValue(ForceTransparentBackgroundProperty, value); }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////
        /// Methods
        //////////////////////////////////////////////////////////////////////

        #region Overridden Methods -------------------------------------------------------------------------------------

        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            // Unsubscribe before the base swaps the interface, so events raised by the old view
            // model can no longer reach this control.
            if (refOldValue != null)
            {
                // Clean up old interface, providers and subscriptions
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                // Cleared while the old view model is still attached, so handlers of the change
                // see the old component go away before the new one comes in.
                SetDomainComponent(null);
                refOldValue.DomainComponentChanged -= OnInterfaceDomainComponentChanged;
            }
            // The base runs between the cleanup and the setup. The component is null at that
            // moment, and the new one is set only after the base has accepted the new interface.
            base.OnTypedInterfaceChanged(refOldValue, refNewValue);
            // A null new value leaves DomainComponent null with nothing subscribed.
            if (refNewValue != null)
            {
                // Setup new interface and provider and corresponding subscriptions
                SetDomainComponent(refNewValue.DomainComponent);
                // The initial value is copied before subscribing. A change raised between the two
                // would be missed, so both stay on the UI thread.
                refNewValue.DomainComponentChanged += OnInterfaceDomainComponentChanged;
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
            }
        }

        /// <summary>
        /// Called after DomainComponent has changed, with the old and new components.
        /// </summary>
        protected virtual void OnDomainComponentChanged(U oldValue, U newValue)
        {
        }

        /// <summary>
        /// Called when the view model's containment relation changes.
        /// </summary>
        protected virtual void OnContainerContentRelationChanged(object sender, IFWPropertyChangedEventArgs<ContainerContentRelations> args)
        {
        }

        private void OnInterfaceDomainComponentChanged(object sender, IFWPropertyChangedEventArgs<U> e)
        {
            // Keeps the read-only property in line with the view model, whichever way it changed.
            SetDomainComponent(e.NewValue);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (ForceTransparentBackground)
            {
                // Draws a transparent rectangle over the whole control in place of an empty area,
                // so the full surface is still hit-testable even when no background is set.
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, ActualWidth,ActualHeight));
            }
        }
        #endregion

        #region Event and Property Changed Callbacks Methods -----------------------------------------------------------

        /// <summary>
        ///  Properties callbacks
        /// </summary>
        /// 
        private static void OnDomainComponentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((IFWAbstractAssetViewControl<T, U>) d)
                .OnDomainComponentChanged(((U) e.OldValue), ((U) e.NewValue));
        }

        /// <summary>
        /// Accepts object so null can be passed. A value that is not a U fails in SetValue with a
        /// type mismatch.
        /// </summary>
        protected void SetDomainComponent(object value)
        {
            SetValue(DomainComponentPropertyKey, value);
        }

        #endregion
    }
}
