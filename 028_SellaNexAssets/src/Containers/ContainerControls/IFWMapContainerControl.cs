/*
 * A WPF control shows a container viewmodel's nested component with an optional icon, thumbnail
 * and visual host, and converts between latitude/longitude and local coordinates through an
 * enclosing IFWGreatMaps. Setting ContainerInterface takes a reference on the viewmodel, applies
 * its style as the ControlTemplate, subscribes to its change events and fills the template parts;
 * each change event then reruns only the Update methods it affects. OnApplyTemplate rebuilds the
 * OpenItem command binding, fetches the parts again and hooks the "CloseStatesGroup" visual
 * states. CloseState and those visual states drive each other, and m_bIsUserActionEnabled stops
 * that from looping. Dispose unhooks everything and finally clears ContainerInterface, which
 * releases the viewmodel.
 */
#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Assets.Visuals;
using SellaNex.Commands;
using SellaNex.Common;
using SellaNex.Maps.Controls.GreatMaps;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using Microsoft.Surface.Presentation;

#endregion

namespace SellaNex.Assets.Containers.ContainerControls
{
    /// <summary>
    /// Represents a Container View which displays its nested component at a geographic position on a map.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWMapContainerVM))]
    [TemplateVisualState(Name = "Closed", GroupName = "CloseStatesGroup")]
    [TemplatePart(Name = "PART_Icon", Type = typeof(Medias.AssetViewControls.IFWDefaultIconViewControl))]
    [TemplatePart(Name = "PART_Thumbnail", Type = typeof(Medias.AssetViewControls.IFWDefaultThumbnailableViewControl))]
    [TemplateVisualState(Name = "Opened", GroupName = "CloseStatesGroup")]
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(SellaNex.Assets.Controls.IFWVisualHostControl))]
    public class IFWMapContainerControl : ContentControl, SellaNex.Assets.Controls.IIFWContainerControl
    {
        #region Dependency properties

        /// <summary>
        /// Dependency property Interface.
        /// </summary>
        public static readonly DependencyProperty InterfaceProperty =
            DependencyProperty.Register("Interface", typeof(IFWAbstractViewVM), typeof(IFWMapContainerControl),
                                        new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this .
        /// </summary>
        [Description("Gets or sets the Interface property. This dependency property indicates the interface (viewmodel) of this ."), Category("IFWListViewView Properties")]
        public IFWAbstractViewVM Interface
        {
            // The value has no change callback; in this class it is only reset to null by Dispose.
            get { return (IFWAbstractViewVM)GetValue(InterfaceProperty); }
            set { SetValue(InterfaceProperty, value); }
        }

        /// <summary>
        /// Dependency property ContainerInterface.
        /// </summary>
        public static readonly DependencyProperty ContainerInterfaceProperty =
            DependencyProperty.Register("ContainerInterface", typeof(IFWContainerVM), typeof(IFWMapContainerControl),
                                        new FrameworkPropertyMetadata(null, OnContainerInterfaceChanged));

        /// <summary>
        /// Gets or sets the ContainerInterface property. This dependency property indicates the ContainerInterface (viewmodel) of this container.
        /// </summary>
        [Description("Gets or sets the ContainerInterface property. This dependency property indicates the ContainerInterface (viewmodel) of this container."), Category("VisualsCollectionIFWMapContainerControl Properties")]
        public IFWContainerVM ContainerInterface
        {
            get { return (IFWContainerVM)GetValue(ContainerInterfaceProperty); }
            set { SetValue(ContainerInterfaceProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ContainerInterface property.
        /// </summary>
        private static void OnContainerInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Both casts are direct, so any value assigned to ContainerInterface must implement
            // IFWMapContainerVM or the callback throws InvalidCastException; the new value is read
            // back from the control rather than from e.NewValue.
            var target = (IFWMapContainerControl)d;
            var oldContainerInterface = (IFWMapContainerVM)e.OldValue;
            var newContainerInterface = (IFWMapContainerVM)target.ContainerInterface;
            target.OnContainerInterfaceChanged(oldContainerInterface, newContainerInterface);
        }

        protected virtual void OnContainerInterfaceChanged(IFWMapContainerVM oldContainerInterface, IFWMapContainerVM newContainerInterface)
        {
            // The old model is released first: dropping the template, unsubscribing every handler
            // that the new-model branch adds, then RemoveReference to balance the AddReference
            // taken when it was attached, so the old model can no longer update this control.
            if (oldContainerInterface != null)
            {
                // Unbinds from model
                this.Template = null;
                oldContainerInterface.StyleChanged -= OnContainerInterfaceStyleChanged;
                oldContainerInterface.VisualChanged -= OnContainerInterfaceVisualChanged;
                oldContainerInterface.ShowIconChanged -= OnContainerInterfaceShowIconChanged;
                oldContainerInterface.DisplayThumbnailChanged -= OnContainerInterfaceDisplayThumbnailChanged;
                oldContainerInterface.IsTapEnabledChanged -= OnContainerInterfaceIsTapEnabledChanged;
                oldContainerInterface.NestedViewChanged -= OnContainerInterfaceNestedViewChanged;
                oldContainerInterface.NestedDomainComponentChanged -= OnContainerInterfaceNestedDomainChanged;
                oldContainerInterface.RemoveReference();
            }
            if (newContainerInterface != null)
            {
                // Binds to model
                newContainerInterface.AddReference();
                UpdateStyle();
                newContainerInterface.StyleChanged += OnContainerInterfaceStyleChanged;
                newContainerInterface.VisualChanged += OnContainerInterfaceVisualChanged;
                newContainerInterface.ShowIconChanged += OnContainerInterfaceShowIconChanged;
                newContainerInterface.DisplayThumbnailChanged += OnContainerInterfaceDisplayThumbnailChanged;
                newContainerInterface.IsTapEnabledChanged += OnContainerInterfaceIsTapEnabledChanged;
                newContainerInterface.NestedViewChanged += OnContainerInterfaceNestedViewChanged;
                newContainerInterface.NestedDomainComponentChanged += OnContainerInterfaceNestedDomainChanged;
                // This fills whatever parts the last OnApplyTemplate fetched; when the new
                // Template is applied, OnApplyTemplate fetches the new parts and calls
                // InitializeTemplateParts again.
                InitializeTemplateParts();
            }
        }

        /// <summary>
        /// Dependency property ServicesLocator.
        /// </summary>
        public static readonly DependencyProperty ServicesLocatorProperty =
            DependencyProperty.Register("ServicesLocator", typeof(ServicesLocator.Interfaces.IIFWServicesLocator),
                                        typeof(IFWMapContainerControl),
                                        new FrameworkPropertyMetadata(null, OnServicesLocatorChanged));

        /// <summary>
        /// Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container.
        /// </summary>
        [Description("Gets or sets the ServicesLocator property. This dependency property indicates the ServicesLocator (viewmodel) of this container."), Category("VisualsCollectionIFWMapContainerControl Properties")]
        public ServicesLocator.Interfaces.IIFWServicesLocator ServicesLocator
        {
            get { return (ServicesLocator.Interfaces.IIFWServicesLocator)GetValue(ServicesLocatorProperty); }
            set { SetValue(ServicesLocatorProperty, value); }
        }

        /// <summary>
        /// Handles changes to the ServicesLocator property.
        /// </summary>
        private static void OnServicesLocatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWMapContainerControl)d;
            var oldServicesLocator = (ServicesLocator.Interfaces.IIFWServicesLocator)e.OldValue;
            var newServicesLocator = target.ServicesLocator;
            target.OnServicesLocatorChanged(oldServicesLocator, newServicesLocator);
        }

        /// <summary>
        /// Empty hook: the locator is only stored, and derived classes may override this to react
        /// to it.
        /// </summary>
        protected virtual void OnServicesLocatorChanged(ServicesLocator.Interfaces.IIFWServicesLocator oldServicesLocator, ServicesLocator.Interfaces.IIFWServicesLocator newServicesLocator)
        {
        }

        /// <summary>
        /// Dependency property CloseState.
        /// </summary>
        public static readonly DependencyProperty CloseStateProperty =
            DependencyProperty.Register("CloseState", typeof(IFWClosableState), typeof(IFWMapContainerControl),
                                        new FrameworkPropertyMetadata(IFWClosableState.Opened, OnCloseStateChanged));

        /// <summary>
        /// Gets or sets the CloseState property. This dependency property indicates the open/close state of this container.
        /// </summary>
        public IFWClosableState CloseState
        {
            get { return (IFWClosableState)GetValue(CloseStateProperty); }
            set { SetValue(CloseStateProperty, value); }
        }

        /// <summary>
        /// Handles changes to the CloseState property.
        /// </summary>
        private static void OnCloseStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (IFWMapContainerControl)d;
            var oldCloseState = (IFWClosableState)e.OldValue;
            var newCloseState = target.CloseState;
            target.OnCloseStateChanged(oldCloseState, newCloseState);
        }

        protected virtual void OnCloseStateChanged(IFWClosableState oldCloseState, IFWClosableState newCloseState)
        {
            // A change made inside the visual state callbacks reaches ManageCloseState too, but
            // the m_bIsUserActionEnabled guard turns it into a no-op.
            ManageCloseState(newCloseState);
        }

        #endregion

        /// <summary>
        /// Raised at the start of Dispose, before the template parts and the viewmodel are
        /// released, so handlers still see the control's current state.
        /// </summary>
        public event EventHandler Disposing;
        protected void RaiseDisposing()
        {
            if (Disposing != null)
                Disposing(this, new EventArgs());
        }

        #region Events handling

        /// <summary>
        /// Handles changes to the ContainerInterface.NestedView property.
        /// </summary>
        protected void OnContainerInterfaceNestedViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAbstractContainableViewVM> args)
        {
            // A new nested view invalidates the icon and thumbnail built from the old one;
            // InitializeTemplateParts resets their initialized flags so they are rebuilt.
            InitializeTemplateParts();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.NestedDomainComponent property.
        /// </summary>
        protected void OnContainerInterfaceNestedDomainChanged(object sender, IFWPropertyChangedEventArgs<DomainComponents.IFWDomainComponentVM> args)
        {
            // Same as a nested view change: the thumbnail and the icon depend on the nested domain
            // component, so both are rebuilt.
            InitializeTemplateParts();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.Style property.
        /// </summary>
        protected virtual void OnContainerInterfaceStyleChanged(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // Reapplies the ControlTemplate carried by the new style, which in turn causes
            // OnApplyTemplate to fetch the new parts.
            UpdateStyle();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.ShowIcon property.
        /// </summary>
        protected virtual void OnContainerInterfaceShowIconChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // UpdateIcon may give the icon a new Interface, so tap behaviour is applied again to
            // set CanRaiseOpenItemCommand on it.
            UpdateIcon();
            ManageAllBehaviors();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.DisplayThumbnail property.
        /// </summary>
        protected virtual void OnContainerInterfaceDisplayThumbnailChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            // DisplayThumbnail affects all three parts: the thumbnail's visibility, whether the
            // icon stands in as a large icon, and the visual host, which is collapsed while a
            // thumbnail is displayed.
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();
            ManageAllBehaviors();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.Visual property.
        /// </summary>
        protected virtual void OnContainerInterfaceVisualChanged(object sender, IFWPropertyChangedEventArgs<IFWContainableVisualVM> args)
        {
            // A new Visual can change what the visual host shows and what the icon and thumbnail
            // render.
            UpdateIcon();
            UpdateThumbnail();
            UpdateVisualHost();
        }

        /// <summary>
        /// Handles changes to the ContainerInterface.IsTapEnabled 
        /// </summary>
        protected virtual void OnContainerInterfaceIsTapEnabledChanged(object sender, IFWPropertyChangedEventArgs<bool> args)
        {
            ManageTapBehavior();
            // Makes WPF query CanExecuteOpenItem again, since its result depends on IsTapEnabled
            // and would otherwise stay stale.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Handles the changing 'close state' event.
        /// </summary>
        protected virtual void OnCloseVisualStateChanging(object sender, VisualStateChangedEventArgs e)
        {
            // The flag is raised so that setting CloseState here does not feed back through
            // ManageCloseState into another GoToState; Opening/Closing are only reported when the
            // last Open or Close asked for transitions.
            m_bIsUserActionEnabled = true;
            if (m_bUseTransitions)
            {
                //if open starts
                if (e.NewState.Name == "Opened")
                    CloseState = IFWClosableState.Opening;
                //else if close starts
                else if (e.NewState.Name == "Closed")
                    CloseState = IFWClosableState.Closing;
            }

            m_bIsUserActionEnabled = false;
        }

        /// <summary>
        /// Handles the changed 'close state' event.
        /// </summary>
        protected virtual void OnCloseVisualStateChanged(object sender, VisualStateChangedEventArgs e)
        {
            // Trace: CloseState set to Closing calls Close(true), GoToState begins the transition,
            // and when it completes this sets CloseState to Closed; ManageCloseState then skips
            // Close(false) because the flag is true.
            m_bIsUserActionEnabled = true;
            //if open complete
            if (e.NewState.Name == "Opened")
            {
                CloseState = IFWClosableState.Opened;
            }
            //else if close complete
            else if (e.NewState.Name == "Closed")
            {
                CloseState = IFWClosableState.Closed;
            }
            m_bIsUserActionEnabled = false;
        }

        #endregion

        #region Regular implementation of IIFWContainer
        protected virtual void ExecuteOpenItem(object sender, ExecutedRoutedEventArgs e)
        {
            // Reached through the command binding added in BindToTemplateParts; the command
            // parameter carries the drop position.
            OpenItem(e);
        }

        protected virtual void CanExecuteOpenItem(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command stays disabled without a container viewmodel or while tapping is
            // disabled on it.
            e.CanExecute = ContainerInterface != null && ContainerInterface.IsTapEnabled;
        }
        #endregion

        #region Regular implementation for templated controls

        /// <summary>
        /// True only while the visual state callbacks write CloseState back; it tells
        /// ManageCloseState not to start another state change.
        /// </summary>
        protected bool m_bIsUserActionEnabled;
        /// <summary>
        /// Records whether the last Open or Close asked for transitions; OnCloseVisualStateChanging
        /// reads it.
        /// </summary>
        private bool m_bUseTransitions;
        /// <summary>
        /// The template's "CloseStatesGroup", kept so its handlers can be removed when the template
        /// changes or the control is disposed.
        /// </summary>
        private VisualStateGroup m_refCloseStatesGroup;

        protected SellaNex.Assets.Controls.IFWVisualHostControl m_refPARTVisualHost;
        protected Medias.AssetViewControls.IFWDefaultThumbnailableViewControl m_refPARTThumbnail;
        protected Medias.AssetViewControls.IFWDefaultIconViewControl m_refPARTIcon;
        /// <summary>
        /// Set once the thumbnail viewmodel has been created; InitializeTemplateParts resets it so
        /// a new one is built for new content.
        /// </summary>
        protected bool m_bIsThumbnailInitialized;
        /// <summary>
        /// Set once the icon's Iconable and Interface are assigned; it is reset on each
        /// InitializeTemplateParts.
        /// </summary>
        protected bool m_bIsIconInitialized;
        /// <summary>
        /// The small icon's size and alignment, saved before UpdateThumbnail turns the icon into a
        /// stretched large icon, so UpdateIcon can restore them.
        /// </summary>
        protected Size m_refIconSize;
        protected HorizontalAlignment? m_refIconHorizontalAlignment;
        protected VerticalAlignment? m_refIconVerticalAlignment;

        /// <summary>
        /// This method is called when a new template is applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            //unregister visual close state changed callback
            if (m_refCloseStatesGroup != null)
            {
                // Handlers come off the previous template's group before a new one is fetched, so
                // a discarded template cannot change CloseState.
                m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
            }

            //calls the base class..
            base.OnApplyTemplate();

            // In the designer, part binding and filling are skipped, but the close states group is
            // still hooked below.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                //unbinds from old template
                UnbindFromTemplateParts();
                //clears the template parts
                ClearTemplateParts();

                //gets all new template
                GetTemplateParts();
                //binds to the new template
                BindToTemplateParts();

                // Resets the initialized flags and fills the freshly fetched parts from
                // ContainerInterface.
                InitializeTemplateParts();
            }

            // The direct cast requires the template element named "CloseStatesGroup", if present,
            // to be a VisualStateGroup. ManageCloseState then moves the new template to the
            // current CloseState; for the default Opened this is Open(false), with no transition.
            m_refCloseStatesGroup = (VisualStateGroup)GetTemplateChild("CloseStatesGroup");
            //close states group detected
            if (m_refCloseStatesGroup != null)
            {
                //register visual close state changed callback
                m_refCloseStatesGroup.CurrentStateChanging += OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged += OnCloseVisualStateChanged;

                //close or open according current state
                ManageCloseState(CloseState);
            }
        }


        protected virtual void UnbindFromTemplateParts()
        {
            // Removes every command binding on this control, not only the one BindToTemplateParts
            // adds.
            CommandBindings.Clear();
        }

        protected virtual void BindToTemplateParts()
        {
            // OpenItem executed on this control or routed up to it from its content is handled by
            // ExecuteOpenItem, gated by CanExecuteOpenItem.
            CommandBindings.Add(new CommandBinding(IFWItemContainerCommands.OpenItem, ExecuteOpenItem, CanExecuteOpenItem));
        }

        protected virtual void GetTemplateParts()
        {
            // The "as" casts give null when a part is missing or of another type; every Update
            // method returns early on a null part.
            m_refPARTVisualHost = GetTemplateChild("PART_VisualHost") as SellaNex.Assets.Controls.IFWVisualHostControl;
            m_refPARTThumbnail = GetTemplateChild("PART_Thumbnail") as Medias.AssetViewControls.IFWDefaultThumbnailableViewControl;
            m_refPARTIcon = GetTemplateChild("PART_Icon") as Medias.AssetViewControls.IFWDefaultIconViewControl;
        }

        protected virtual void ClearTemplateParts()
        {
            //clears visual host
            if (m_refPARTVisualHost != null)
            {
                // The host's Visual is cleared before it is disposed, and the field is nulled so
                // later updates skip it.
                m_refPARTVisualHost.Visual = null;
                m_refPARTVisualHost.Dispose();
                m_refPARTVisualHost = null;
            }

            //clears thumb view
            if (ContainerInterface is ContainerFamilies.IIFWScrolledContainerFamily)
            {
                ((ContainerFamilies.IIFWScrolledContainerFamily)ContainerInterface).ThumbView = null;
            }

            // The thumbnail viewmodel created in UpdateThumbnail is detached from both the part
            // and, above, the container's ThumbView before the part is disposed.
            if (m_refPARTThumbnail != null)
            {
                m_refPARTThumbnail.Interface = null;
                m_refPARTThumbnail.Dispose();
                m_refPARTThumbnail = null;
            }

            //clears icon
            if (m_refPARTIcon != null)
            {
                m_refPARTIcon.Interface = null;
                m_refPARTIcon.Dispose();
                m_refPARTIcon = null;
            }

            // The icon and thumbnail fields are already null here, so this only resets
            // CanRaiseOpenItemCommand on the nested view.
            RemoveTapBehavior();
        }


        protected virtual void InitializeTemplateParts()
        {
            // The flags are cleared so UpdateThumbnail and UpdateIcon rebuild their viewmodels.
            // UpdateThumbnail runs before UpdateIcon because it may save the icon's small size and
            // make it large first, and behaviours come last so they reach the newly assigned
            // interfaces.
            m_bIsIconInitialized = false;
            m_bIsThumbnailInitialized = false;
            UpdateVisualHost();
            UpdateThumbnail();
            UpdateIcon();
            ManageAllBehaviors();
        }

        protected void UpdateStyle()
        {
            // Callers must ensure ContainerInterface is non-null. A style whose Data is not a
            // ControlTemplate sets Template to null.
            if (ContainerInterface.Style != null)
            {
                Template = ContainerInterface.Style.Data as ControlTemplate;
            }
        }

        /// <summary>
        /// Opened and Closed switch state without a transition, Opening and Closing with one;
        /// nothing happens while m_bIsUserActionEnabled is set by the visual state callbacks.
        /// </summary>
        private void ManageCloseState(IFWClosableState refCloseState)
        {
            switch (refCloseState)
            {
                case IFWClosableState.Opened:
                    if (!m_bIsUserActionEnabled)
                        Open(false);
                    break;
                case IFWClosableState.Opening:
                    if (!m_bIsUserActionEnabled)
                        Open(true);
                    break;
                case IFWClosableState.Closing:
                    if (!m_bIsUserActionEnabled)
                        Close(true);
                    break;
                case IFWClosableState.Closed:
                    if (!m_bIsUserActionEnabled)
                        Close(false);
                    break;
            }
        }
        #endregion

        #region Specific implementation

        protected void AddTapBehavior()
        {
            // Nothing is enabled without a nested view; with one, the thumbnail and icon
            // viewmodels are enabled too when they exist.
            if (ContainerInterface != null && ContainerInterface.NestedView != null)
            {
                ContainerInterface.NestedView.CanRaiseOpenItemCommand = true;
                if (m_refPARTThumbnail != null && m_refPARTThumbnail.Interface != null)
                {
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = true;
                }
                if (m_refPARTIcon != null && m_refPARTIcon.Interface != null)
                {
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = true;
                }
            }
        }

        protected void RemoveTapBehavior()
        {
            // Mirrors AddTapBehavior, including skipping everything when there is no nested view.
            if (ContainerInterface != null && ContainerInterface.NestedView != null)
            {
                ContainerInterface.NestedView.CanRaiseOpenItemCommand = false;
                if (m_refPARTThumbnail != null && m_refPARTThumbnail.Interface != null)
                {
                    m_refPARTThumbnail.Interface.CanRaiseOpenItemCommand = false;
                }
                if (m_refPARTIcon != null && m_refPARTIcon.Interface != null)
                {
                    m_refPARTIcon.Interface.CanRaiseOpenItemCommand = false;
                }
            }
        }

        protected virtual void ManageTapBehavior()
        {
            if (ContainerInterface == null)
                return;
            // IsTapEnabled alone decides whether the open-item flags are set or cleared.
            if (ContainerInterface.IsTapEnabled)
            {
                AddTapBehavior();
            }
            else
            {
                RemoveTapBehavior();
            }
        }

        protected void ManageAllBehaviors()
        {
            if (ContainerInterface != null)
                ManageTapBehavior();
        }

        #endregion

        #region Common implementation of a list container

        #region Thumb View

        protected virtual void UpdateThumbnail()
        {
            // Three outcomes: collapsed when the container is not a scrolled family or does not
            // display thumbnails; a thumbnail when the nested domain component is thumbnailable;
            // otherwise no thumbnail, with the icon stretched to fill its place.
            if (m_refPARTThumbnail == null)
                return;

            var containerInterface = ContainerInterface as ContainerFamilies.IIFWScrolledContainerFamily;
            if (containerInterface == null || !containerInterface.DisplayThumbnail)
            {
                m_refPARTThumbnail.Visibility = Visibility.Collapsed;
            }
            else if (ContainerInterface.NestedDomainComponent is Features.Contracts.IIFWThumbnailable)
            {
                if (!m_bIsThumbnailInitialized)
                {
                    // Built only once per InitializeTemplateParts; the same viewmodel is given to
                    // the part and to the container's ThumbView.
                    var defaultThumbView = new Medias.AssetViews.IFWDefaultThumbnailableViewVM
                    {
                        DomainComponent =
                            (ContainerInterface.NestedDomainComponent as Features.Contracts.IIFWThumbnailable)
                    };
                    defaultThumbView.AddTapListener();
                    m_refPARTThumbnail.Interface = defaultThumbView;
                    containerInterface.ThumbView = defaultThumbView;
                    m_bIsThumbnailInitialized = true;
                }
                m_refPARTThumbnail.Visibility = Visibility.Visible;
            }
            else
            {
                // Without a thumbnailable component the ThumbView is cleared and the icon, when
                // present, is shown as a large icon instead.
                containerInterface.ThumbView = null;
                m_refPARTThumbnail.Interface = null;
                m_refPARTThumbnail.Visibility = Visibility.Collapsed;
                if (m_refPARTIcon != null)
                {
                    m_refPARTIcon.Visibility = Visibility.Visible;
                    // Size and alignment are saved only while the icon is still small, so a second
                    // pass does not overwrite them with NaN and Stretch. Example: a 48x48
                    // left-aligned icon is saved as 48x48/Left, then becomes auto-sized and
                    // stretched.
                    if (!m_refPARTIcon.IsLargeIcon)
                    {
                        m_refIconSize = new Size(m_refPARTIcon.Width, m_refPARTIcon.Height);
                        m_refIconHorizontalAlignment = m_refPARTIcon.HorizontalAlignment;
                        m_refIconVerticalAlignment = m_refPARTIcon.VerticalAlignment;
                    }
                    // NaN means auto size in WPF, so together with Stretch the icon fills the
                    // thumbnail's space.
                    m_refPARTIcon.Width = Double.NaN;
                    m_refPARTIcon.Height = Double.NaN;
                    m_refPARTIcon.IsLargeIcon = true;
                    m_refPARTIcon.HorizontalAlignment = HorizontalAlignment.Stretch;
                    m_refPARTIcon.VerticalAlignment = VerticalAlignment.Stretch;
                }
            }
        }
        #endregion

        #region Icon

        protected virtual void UpdateIcon()
        {
            if (m_refPARTIcon == null)
                return;
            if (ContainerInterface == null)
            {
                // Without a container the icon is emptied and hidden.
                m_refPARTIcon.Interface = null;
                m_refPARTIcon.Iconable = null;
                m_refPARTIcon.Visibility = Visibility.Collapsed;
                return;
            }

            bool bIconVisible = false;
            bool bIconLarge = false;
            var containerInterface = ContainerInterface as ContainerFamilies.IIFWScrolledContainerFamily;
            // Shown when ShowIcon is set, or when thumbnails are wanted but the component is not
            // thumbnailable; only the latter makes it large. Example: ShowIcon false,
            // DisplayThumbnail true, non-thumbnailable component gives visible and large; ShowIcon
            // true, DisplayThumbnail false gives visible and small.
            if (containerInterface != null && (containerInterface.ShowIcon ||
                (containerInterface.DisplayThumbnail && !(ContainerInterface.NestedDomainComponent is Features.Contracts.IIFWThumbnailable))))
            {
                bIconVisible = true;
                bIconLarge = containerInterface.DisplayThumbnail &&
                             !(ContainerInterface.NestedDomainComponent is Features.Contracts.IIFWThumbnailable);
            }
            // The nested view is preferred as the icon source; the domain component is used only
            // when the view is not iconable.
            var refIconable = ContainerInterface.NestedView as Interfaces.IIFWIconable ??
                              ContainerInterface.NestedDomainComponent as Interfaces.IIFWIconable;//asset view -> domain component -> domain object (default hook)

            if (bIconVisible && refIconable!=null)
            {
                // Iconable and Interface are assigned once per InitializeTemplateParts, then only
                // visibility and size change.
                if (!m_bIsIconInitialized)
                {
                    m_refPARTIcon.Iconable = refIconable;
                    m_refPARTIcon.Interface = ContainerInterface.NestedView;

                    m_bIsIconInitialized = true;
                }
                m_refPARTIcon.Visibility = Visibility.Visible;

                // A small icon gets back the size and alignments saved by UpdateThumbnail; when
                // none were saved (size 0x0, alignments null) the template's values stay. A large
                // icon keeps the stretch set by UpdateThumbnail.
                if (!bIconLarge)
                {
                    if (m_refIconSize.Height > 0 && m_refIconSize.Height > 0)
                    {
                        m_refPARTIcon.Width = m_refIconSize.Width;
                        m_refPARTIcon.Height = m_refIconSize.Height;
                    }
                    if (m_refIconHorizontalAlignment.HasValue)
                    {
                        m_refPARTIcon.HorizontalAlignment = m_refIconHorizontalAlignment.Value;
                    }
                    if (m_refIconVerticalAlignment.HasValue)
                    {
                        m_refPARTIcon.VerticalAlignment = m_refIconVerticalAlignment.Value;
                    }
                    m_refPARTIcon.IsLargeIcon = false;
                }
            }
            else
            {
                m_refPARTIcon.Visibility = Visibility.Collapsed;
            }
        }
        #endregion

        #region Visual host
        protected virtual void UpdateVisualHost()
        {
            if (m_refPARTVisualHost == null)
                return;

            var ownerContainerView = ContainerInterface as ContainerFamilies.IIFWScrolledContainerFamily;
            // The visual host shows ContainerInterface.Visual only for a scrolled container family
            // that is not displaying thumbnails.
            if (ownerContainerView == null || ownerContainerView.DisplayThumbnail)
            {
                m_refPARTVisualHost.Visibility = Visibility.Collapsed;
            }
            else
            {
                m_refPARTVisualHost.Visibility = Visibility.Visible;
                m_refPARTVisualHost.Visual = ContainerInterface.Visual;
            }
        }
        #endregion

        #region Behavior
        protected void OpenItem(ExecutedRoutedEventArgs e)
        {
            double xPos = 0;
            double yPos = 0;
            double orientation = 0;
            bool bSuccess = false;

            // An IFWItemDroppedEventArgs supplies its position and orientation as they are; other
            // parameter types leave bSuccess false and nothing is opened.
            if (e.Parameter is IFWItemDroppedEventArgs)
            {
                var oArgs = ((IFWItemDroppedEventArgs)e.Parameter);
                xPos = oArgs.X;
                yPos = oArgs.Y;
                orientation = oArgs.Orientation;
                bSuccess = true;
            }
            else if (e.Parameter is SurfaceDragDropEventArgs)
            {
                var oArgs = ((SurfaceDragDropEventArgs)e.Parameter);
                // Without a containing window the cursor position cannot be converted, so the open
                // is abandoned.
                var refSender = Helpers.IFWVisualHelper.GetWindow(this);
                if (refSender == null)
                    return;
                // The cursor position relative to the window is converted to screen coordinates;
                // e.g. a cursor at (100,50) in a window whose client origin is at screen (200,300)
                // gives (300,350) with no display scaling.
                var oPos = oArgs.Cursor.GetPosition(refSender);
                var oScreenPoint = refSender.PointToScreen(oPos);
                xPos = oScreenPoint.X;
                yPos = oScreenPoint.Y;
                orientation = oArgs.Cursor.GetOrientation(refSender);
                bSuccess = true;
            }
            // Opening is delegated to the scrolled container family; other containers ignore the
            // request.
            if (bSuccess)
            {
                var view = ContainerInterface as ContainerFamilies.IIFWScrolledContainerFamily;
                if (view != null)
                {
                    view.OpenItem(xPos, yPos, orientation);
                }
            }
        }
        #endregion

        public void Open(bool bUserTransition)
        {
            // Stored before GoToState because the state-changing callback it triggers reads it to
            // decide whether to report Opening.
            m_bUseTransitions = bUserTransition;
            VisualStateManager.GoToState(this, "Opened", bUserTransition);
        }

        public void Close(bool bUserTransition)
        {
            // Same as Open: the flag must be set before GoToState so the callback can report
            // Closing.
            m_bUseTransitions = bUserTransition;
            VisualStateManager.GoToState(this, "Closed", bUserTransition);
        }

        public Point GetCurrentLocalPosition()
        {
            // Without an enclosing IFWGreatMaps the result is (0,0). With one, ContainerInterface
            // must be an IIFWMapContainerFamily carrying latitude and longitude values, which are
            // converted to the map's local coordinates.
            IFWGreatMaps refContainingGreatMaps = Helpers.IFWVisualHelper.FindAncestor<IFWGreatMaps>(this);
            if (refContainingGreatMaps != null)
            {
                var map = (ContainerFamilies.IIFWMapContainerFamily)ContainerInterface;
                var pos = refContainingGreatMaps.FromLatLngToLocal(new GMap.NET.PointLatLng(map.Latitude.Value, map.Longitude.Value));
                return new Point(pos.X, pos.Y);
            }

            return new Point();
        }

        public GMap.NET.PointLatLng GetLatLongPosition(int localX, int localY)
        {
            // Without an enclosing map this returns PointLatLng.Zero, the same value as a real
            // position at latitude 0, longitude 0.
            IFWGreatMaps refContainingGreatMaps = Helpers.IFWVisualHelper.FindAncestor<IFWGreatMaps>(this);
            if (refContainingGreatMaps != null)
            {
                return refContainingGreatMaps.FromLocalToLatLng(localX, localY);
            }

            return GMap.NET.PointLatLng.Zero;
        }

        public Point GetLocalPositionFromLatLon(double lat, double lon)
        {
            // Like GetCurrentLocalPosition but for caller-given coordinates; it also returns (0,0)
            // when there is no enclosing map.
            IFWGreatMaps refContainingGreatMaps = Helpers.IFWVisualHelper.FindAncestor<IFWGreatMaps>(this);
            if (refContainingGreatMaps != null)
            {
                var pos = refContainingGreatMaps.FromLatLngToLocal(new GMap.NET.PointLatLng(lat, lon));
                return new Point(pos.X, pos.Y);
            }

            return new Point();
        }

        #endregion

        #region IIFWDisposable

        public virtual void Dispose()
        {
            // Order matters: visual state handlers come off first so later clearing cannot change
            // CloseState, Disposing is raised while the control is still intact, then commands and
            // parts are released.
            if (m_refCloseStatesGroup != null)
            {
                m_refCloseStatesGroup.CurrentStateChanging -= OnCloseVisualStateChanging;
                m_refCloseStatesGroup.CurrentStateChanged -= OnCloseVisualStateChanged;
            }
            RaiseDisposing();
            this.DisposeGeneric();
            UnbindFromTemplateParts();
            ClearTemplateParts();
            Interface = null;
            // Clearing ContainerInterface runs OnContainerInterfaceChanged with the old model,
            // which drops the template, unsubscribes the model's events and calls RemoveReference.
            ContainerInterface = null;
        }

        #endregion
    }
}
