/*
 * Holds the style settings of an experience asset view: colours, radii, flags, icon URIs and
 * labels for container, tool, drawing and media-control buttons. Most setters follow one path: a
 * change test or a virtual Validate call, storing the backing field, an optional virtual Handle
 * hook, NotifyPropertyChanged with the literal property name, and then a typed changed event
 * carrying the old and new values. Every drawing-tool icon hook calls UpdateDrawingToolsIcons.
 * That method copies the icons onto the four stroke presets and onto the annotation configuration
 * built in the constructor, and the drawing commands forward to the same configuration. On a
 * parent change the view follows its container and mirrors the container's display-button colours
 * into four WPF Color properties.
 */
#pragma warning disable 67
using SellaNex.Assets.AssetViews;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Maths;
using SellaNex.Attributes;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.Assets.Features.AssetViews;
using System;
using SellaNex.SystemCore.Reflection;
using ViewModel = SellaNex.MVVM.ViewModel;
using Reflection = SellaNex.SystemCore.Reflection;
using System.ComponentModel.Composition;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.SystemCore;
using SellaNex.Assets;
using SellaNex.Assets.Common;
using SellaNex.Assets.Containers;
using System.Windows;
using System.Windows.Media;
using SellaNex.Assets.Visuals;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// View model class of style  <see cref="IIFWExperienceStyleAssetContract"/>.
    /// </summary> 
    [SellaNex.Assets.Attributes.IFWAssetViewDefinitionAttribute(Name = "ExperienceStyleAsset", ContractType = typeof(IIFWExperienceStyleAssetContract))]
    [IFWComposerAttribute(DisplayedName = "Default", IsBrowsable = false)]
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
    {
        #region Properties

        #region ContainerButtonsBackgroundColor property
        /// <summary>
        /// This is a WPF Color struct rather than an IFWColor, so a binding can use it directly.
        /// Inside this class it is written only through the property setter, and only from
        /// UpdateColorsForBinding. It keeps the struct's default value until a pinnable container
        /// supplies a fill colour.
        /// </summary>
        protected System.Windows.Media.Color m_refContainerButtonsBackgroundColor;
        /// <summary>
        /// Mirrors the container's display-button fill colour. Unlike most properties here it has
        /// no Validate or Handle hook and raises no typed changed event, so listeners learn of a
        /// change only through NotifyPropertyChanged.
        /// </summary>
        public System.Windows.Media.Color ContainerButtonsBackgroundColor
        {
            get
            {
                return m_refContainerButtonsBackgroundColor;
            }
            set
            {
                // Color is a value type, so this compares channel values rather than instances.
                // UpdateColorsForBinding builds a fresh Color on every refresh, and when its
                // channels match the stored ones nothing is written and nothing is raised.
                if (m_refContainerButtonsBackgroundColor != value)
                {
                    m_refContainerButtonsBackgroundColor = value;
                    NotifyPropertyChanged("ContainerButtonsBackgroundColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsBorderColor property
        /// <summary>
        /// Mirrors the container's display-button outline colour, which UpdateColorsForBinding
        /// fills. It keeps Color's default value until then.
        /// </summary>
        protected System.Windows.Media.Color m_refContainerButtonsBorderColor;
        public System.Windows.Media.Color ContainerButtonsBorderColor
        {
            get
            {
                return m_refContainerButtonsBorderColor;
            }
            set
            {
                // Uses the same value test as the background colour, so a refresh that brings back
                // the same outline colour stays silent.
                if (m_refContainerButtonsBorderColor != value)
                {
                    m_refContainerButtonsBorderColor = value;
                    NotifyPropertyChanged("ContainerButtonsBorderColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsPressedColor property
        /// <summary>
        /// Mirrors the container's display-button pressed colour. Like its three siblings, its only
        /// change signal is NotifyPropertyChanged.
        /// </summary>
        protected System.Windows.Media.Color m_refContainerButtonsPressedColor;
        public System.Windows.Media.Color ContainerButtonsPressedColor
        {
            get
            {
                return m_refContainerButtonsPressedColor;
            }
            set
            {
                if (m_refContainerButtonsPressedColor != value)
                {
                    m_refContainerButtonsPressedColor = value;
                    NotifyPropertyChanged("ContainerButtonsPressedColor");
                }
            }
        }
        #endregion

        #region ContainerButtonsCheckedColor property
        /// <summary>
        /// Mirrors the container's display-button checked colour. Each of the container's four
        /// colour events rewrites all four mirrors together, whichever colour actually changed, and
        /// the value tests keep the unchanged ones quiet.
        /// </summary>
        protected System.Windows.Media.Color m_refContainerButtonsCheckedColor;
        public System.Windows.Media.Color ContainerButtonsCheckedColor
        {
            get
            {
                return m_refContainerButtonsCheckedColor;
            }
            set
            {
                if (m_refContainerButtonsCheckedColor != value)
                {
                    m_refContainerButtonsCheckedColor = value;
                    NotifyPropertyChanged("ContainerButtonsCheckedColor");
                }
            }
        }
        #endregion

        #region ShowContainerButtons property
        /// <summary>
        /// The backing field m_refShowContainerButtons is declared with the other fields and starts
        /// true. The composer attribute sets IsBrowsable to false here, unlike the tool-button
        /// style properties that follow.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show container buttons", IsBrowsable = false)]
        public bool ShowContainerButtons
        {
            get
            {
                return m_refShowContainerButtons;
            }
            set
            {
                // The old value is read before the test so the typed event can carry it. For a
                // bool a change is always a flip, so when the event fires the old value is the
                // negation of the new one, for example true then false.
                bool refOldValue = m_refShowContainerButtons;
                if (m_refShowContainerButtons != value)
                {
                    m_refShowContainerButtons = value;
                    // The generic notification goes out first, so typed subscribers of
                    // ShowContainerButtonsChanged run after the property-name notification has
                    // been sent.
                    NotifyPropertyChanged("ShowContainerButtons");
                    
                    RaiseShowContainerButtonsChanged(refOldValue, m_refShowContainerButtons);
                }
            }            
        }        
        /// <summary>
        /// A field-like event. Inside the class its name reads the delegate of the current
        /// subscribers, which is null while none are attached.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowContainerButtonsChanged;
        protected void RaiseShowContainerButtonsChanged(bool refOldValue, bool refNewValue)
        {
            // The call is guarded because invoking a null delegate throws a
            // NullReferenceException. With no subscribers the raise does nothing.
            if (ShowContainerButtonsChanged != null)
            {
                ShowContainerButtonsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ToolButtonsFlat
        /// <summary>
        /// Has no initializer, so it starts false.
        /// </summary>
        protected bool m_refToolButtonsFlat;
        /// <summary>
        /// The setter compares, stores, calls NotifyPropertyChanged and then raises
        /// ToolButtonsFlatChanged. There is no Validate or Handle hook, so a derived class can
        /// react only through the event or the notification.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsFlat
        {
            get
            {
                return m_refToolButtonsFlat;
            }
            set
            {
                bool refOldValue = m_refToolButtonsFlat;
                // Assigning the current value returns without any notification, so repeated writes
                // of the same flag cost nothing downstream.
                if (m_refToolButtonsFlat != value)
                {
                    m_refToolButtonsFlat = value;
                    NotifyPropertyChanged("ToolButtonsFlat");

                    RaiseToolButtonsFlatChanged(refOldValue, m_refToolButtonsFlat);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;
        protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsFlatChanged != null)
            {
                ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsShadow
        /// <summary>
        /// Starts false. The backing field's declaration sits right here, while most other backing
        /// fields are collected in the Fields region further down.
        /// </summary>
        protected bool m_refToolButtonsShadow;
        [IFWComposerAttribute(DisplayedName = "Shadow", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public bool ToolButtonsShadow
        {
            get
            {
                return m_refToolButtonsShadow;
            }
            set
            {
                bool refOldValue = m_refToolButtonsShadow;
                // Uses the same compare, store, notify and raise sequence as ToolButtonsFlat, with
                // no virtual hooks.
                if (m_refToolButtonsShadow != value)
                {
                    m_refToolButtonsShadow = value;
                    NotifyPropertyChanged("ToolButtonsShadow");

                    RaiseToolButtonsShadowChanged(refOldValue, m_refToolButtonsShadow);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;
        protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ToolButtonsShadowChanged != null)
            {
                ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsRadius
        /// <summary>
        /// The range constraint of 0 to 20 with precision 1 is metadata on the property only. The
        /// setter neither clamps nor rounds, so a value such as 25 assigned from code is stored as
        /// given. The backing field starts at 5.0.
        /// </summary>
        [IFWComposerRangeConstraintAttribute(Min = 0.0, Max = 20.0, Precision = 1.0)]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public double ToolButtonsRadius
        {
            get
            {
                return m_refToolButtonsRadius;
            }
            set
            {
                double refOldValue = m_refToolButtonsRadius;
                // Compared through IFWMathHelper.Equal rather than ==, so any pair of values that
                // helper reports as equal counts as no change and raises nothing.
                if (IFWMathHelper.Equal(m_refToolButtonsRadius, value) == false)
                {
                    m_refToolButtonsRadius = value;
                    NotifyPropertyChanged("ToolButtonsRadius");

                    // Raised with the value captured before the write. For example, moving the
                    // radius from the default 5.0 to 8.0 delivers old 5.0 and new 8.0.
                    RaiseToolButtonsRadiusChanged(refOldValue, m_refToolButtonsRadius);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;
        protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ToolButtonsRadiusChanged != null)
            {
                ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsFillColor
        /// <summary>
        /// The backing field starts as an IFWColor built from an ARGB hex string. The setter
        /// follows the same compare, store, notify and raise path as the other tool-button styles.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsFillColor
        {
            get
            {
                return m_refToolButtonsFillColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsFillColor;
                // The change test is IFWColor's != operator, the same one ToolButtonsPressedColor
                // relies on. Whether two instances holding the same colour pass it depends on that
                // operator.
                if (m_refToolButtonsFillColor != value)
                {
                    m_refToolButtonsFillColor = value;
                    NotifyPropertyChanged("ToolButtonsFillColor");

                    RaiseToolButtonsFillColorChanged(refOldValue, m_refToolButtonsFillColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;
        protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsFillColorChanged != null)
            {
                ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsOutlineColor
        /// <summary>
        /// Outline colour of the tool buttons. Its field starts from the same ARGB hex string as
        /// the fill and pressed colours, but each is a separate IFWColor instance.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        [IFWViewModelInterfaceProperty]
        public IFWColor ToolButtonsOutlineColor
        {
            get
            {
                return m_refToolButtonsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsOutlineColor;
                // Uses the same IFWColor != test as the fill colour. Both notifications are sent
                // only when that test passes.
                if (m_refToolButtonsOutlineColor != value)
                {
                    m_refToolButtonsOutlineColor = value;
                    NotifyPropertyChanged("ToolButtonsOutlineColor");

                    RaiseToolButtonsOutlineColorChanged(refOldValue, m_refToolButtonsOutlineColor);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;
        protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsOutlineColorChanged != null)
            {
                ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region ToolButtonsActivatedColor
        /// <summary>
        /// The composer shows this as the checked colour, although the member is named Activated.
        /// Its field starts from its own ARGB hex string.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Checked color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsActivatedColor
        {
            get
            {
                return m_refToolButtonsActivatedColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsActivatedColor;
                // The old value is kept for the event, and the typed event fires only after
                // NotifyPropertyChanged.
                if (m_refToolButtonsActivatedColor != value)
                {
                    m_refToolButtonsActivatedColor = value;
                    NotifyPropertyChanged("ToolButtonsActivatedColor");

                    RaiseToolButtonsActivatedColorChanged(refOldValue, m_refToolButtonsActivatedColor);
                }
            }
        }
        /// <summary>
        /// A field-like event whose subscribers receive the old and new IFWColor instances.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsActivatedColorChanged;
        protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ToolButtonsActivatedColorChanged != null)
            {
                ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion
        #region Properties

        #region Common

        /// <summary>
        /// Gets or sets the pressed color of the tool buttons.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
        public IFWColor ToolButtonsPressedColor
        {
            get
            {
                return m_refToolButtonsPressedColor;
            }
            set
            {
                IFWColor refOldValue = m_refToolButtonsPressedColor;
                // The comparison is by reference, as IFWColor defines no equality operator. A
                // different IFWColor instance holding the same colour still counts as a change, so
                // both notifications fire. Assigning the instance already held does nothing.
                if (m_refToolButtonsPressedColor != value)
                {
                    // The field is stored before any notification, so handlers that read
                    // ToolButtonsPressedColor see the new instance.
                    m_refToolButtonsPressedColor = value;

                    NotifyPropertyChanged("ToolButtonsPressedColor");
                    // The typed event is raised after NotifyPropertyChanged. Its handlers are kept
                    // in the private delegate field ca rather than behind a field-like event.
                    RaiseToolButtonsPressedColorChanged(refOldValue, m_refToolButtonsPressedColor);
                }
            }
        }
		
        /// <summary>
        /// Occurs when [tool buttons pressed color changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged
        {
            // The explicit accessors combine into ca and remove from it. Adding the same handler
            // twice makes it run twice, and removing a handler that was never added leaves ca
            // unchanged.
            add { ca += value; }
            remove { ca -= value; }
        }

        /// <summary>
        /// Raises the <see cref="ToolButtonsPressedColorChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            // ca is null until the first handler is added and becomes null again after the last
            // one is removed.
            if (ca != null)
            {
                ca(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        
        #endregion

        #region Tool

        /// <summary>
        /// <para>Gets or sets the export button icon.</para>
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of export", DisplayedName = "Sharing", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri ExportButtonIcon
        {
            // This icon URI has no initializer, so it starts null. The setter calls the virtual
            // ValidateExportButtonIconChange, which lets a derived class veto or force a change.
            get
            {
                return m_refExportButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refExportButtonIcon;
                // By default Validate is a plain inequality test, so the rest of the setter runs
                // only for a different URI.
                if (this.ValidateExportButtonIconChange(refOldValue, value))
                {
                    m_refExportButtonIcon = value;
                    // The hook runs after the field is written but before NotifyPropertyChanged.
                    // Anything it updates is therefore already current when bindings and the typed
                    // event see the change.
                    this.HandleExportButtonIconChanged(refOldValue, this.m_refExportButtonIcon);
                    this.NotifyPropertyChanged("ExportButtonIcon");
                    this.RaiseExportButtonIconChanged(refOldValue, this.m_refExportButtonIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [export button icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconChanged
        {
            // Subscriptions for this event are kept in the private delegate cb.
            add { cb += value; }
            remove { cb -= value; }
        }

        /// <summary>
        /// Raises the <see cref="ExportButtonIconChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (cb != null)
            {
                // The event arguments are the URI before the write and the URI after it.
                cb(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the export button icon change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate export button icon change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateExportButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri overloads !=, so this compares URI values rather than instances. Two Uri objects
            // built from the same string count as equal, and the setter then does nothing. Two
            // nulls also compare equal, so clearing an icon that is already empty is ignored.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Any change to this icon re-runs UpdateDrawingToolsIcons, which rewrites every
            // drawing-tool icon it handles, not only the one that changed.
            UpdateDrawingToolsIcons();
        }
        
        /// <summary>
        /// <para>Gets or sets the export button icon when it is selected.</para>
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of export when it's selected", DisplayedName = "Selected sharing", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri ExportButtonIconSelected
        {
            get
            {
                return m_refExportButtonIconSelected;
            }
            set
            {
                Uri refOldValue = m_refExportButtonIconSelected;
                // Follows the same Validate, store, Handle, notify and raise sequence as
                // ExportButtonIcon.
                if (this.ValidateExportButtonIconSelectedChange(refOldValue, value))
                {
                    m_refExportButtonIconSelected = value;
                    this.HandleExportButtonIconSelectedChanged(refOldValue, this.m_refExportButtonIconSelected);
                    this.NotifyPropertyChanged("ExportButtonIconSelected");
                    this.RaiseExportButtonIconSelectedChanged(refOldValue, this.m_refExportButtonIconSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [export button icon selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> ExportButtonIconSelectedChanged
        {
            // Handlers for ExportButtonIconSelectedChanged are kept in cc.
            add { cc += value; }
            remove { cc -= value; }
        }

        /// <summary>
        /// Raises the <see cref="ExportButtonIconSelectedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if ((cc != null))
            {
                cc(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the export button icon selected change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate export button icon selected change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateExportButtonIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            // The default test is URI inequality. Override it to accept or reject a requested icon
            // differently.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            // Routes this icon change into the shared UpdateDrawingToolsIcons refresh as well.
            UpdateDrawingToolsIcons();
        }
        
        /// <summary>
        /// <para>Gets or sets the annotation pen icon.</para>
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of the annotation pen", DisplayedName = "Pen", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri AnnotationPenIcon
        {
            // Starts null. When UpdateDrawingToolsIcons runs, its value is converted to a string
            // and written to the StrokeIcon of m_refPenStroke.
            get
            {
                return m_refAnnotationPenIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationPenIcon;
                if (this.ValidateAnnotationPenIconChange(refOldValue, value))
                {
                    m_refAnnotationPenIcon = value;
                    // The hook runs before NotifyPropertyChanged, so the pen stroke preset already
                    // carries the new icon text when bindings learn of the change.
                    this.HandleAnnotationPenIconChanged(refOldValue, this.m_refAnnotationPenIcon);
                    this.NotifyPropertyChanged("AnnotationPenIcon");
                    this.RaiseAnnotationPenIconChanged(refOldValue, this.m_refAnnotationPenIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation pen icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationPenIconChanged
        {
            // Handlers for AnnotationPenIconChanged are kept in cd.
            add { cd += value; }
            remove { cd -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationPenIconChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationPenIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (cd != null)
            {
                cd(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        
        /// <summary>
        /// Validates the annotation pen icon change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation pen icon change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationPenIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation pen icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationPenIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Copies all drawing icons again; UpdateDrawingToolsIcons shows what is written where.
            UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// <para>Gets or sets the annotation pen icon when it is selected.</para>
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the annotation pen when it's selected", DisplayedName = "Selected pen", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri AnnotationPenIconSelected
        {
            // The selected-state pen icon goes to m_refPenStroke.SelectedStrokeIcon through
            // UpdateDrawingToolsIcons.
            get
            {
                return m_refAnnotationPenIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationPenIconSelected;
                if (this.ValidateAnnotationPenIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationPenIconSelected = value;
                    // Same ordering as the other icon setters: the hook runs first, then the name
                    // notification, then the typed event.
                    this.HandleAnnotationPenIconSelectedChanged(refOldValue, this.m_refAnnotationPenIconSelected);
                    this.NotifyPropertyChanged("AnnotationPenIconSelected");
                    this.RaiseAnnotationPenIconSelectedChanged(refOldValue, this.m_refAnnotationPenIconSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation pen icon selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationPenIconSelectedChanged
        {
            // Handlers for AnnotationPenIconSelectedChanged are kept in ce.
            add { ce += value; }
            remove { ce -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationPenIconSelectedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationPenIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if ((ce != null))
            {
                ce(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the annotation pen icon selected change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation pen icon selected change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationPenIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation pen icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationPenIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateDrawingToolsIcons();
        }
        
        /// <summary>
        /// Gets or sets the annotation highlighter icon.
        /// </summary>
        /// <value>The annotation highlighter icon.</value>
        [IFWComposer(Description = "Indicates the icon of the annotation highlighter", DisplayedName = "Highlighter", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri AnnotationHighlighterIcon
        {
            // Feeds m_refHighlighterStroke.StrokeIcon through UpdateDrawingToolsIcons and starts
            // null.
            get
            {
                return m_refAnnotationHighlighterIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationHighlighterIcon;
                // The virtual Validate lets a derived class reject a requested icon. When it
                // returns false, nothing is stored and no notification is sent.
                if (this.ValidateAnnotationHighlighterIconChange(refOldValue, value))
                {
                    m_refAnnotationHighlighterIcon = value;
                    this.HandleAnnotationHighlighterIconChanged(refOldValue, this.m_refAnnotationHighlighterIcon);
                    this.NotifyPropertyChanged("AnnotationHighlighterIcon");
                    this.RaiseAnnotationHighlighterIconChanged(refOldValue, this.m_refAnnotationHighlighterIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation highlighter icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationHighlighterIconChanged
        {
            // Handlers for AnnotationHighlighterIconChanged are kept in cf.
            add { cf += value; }
            remove { cf -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationHighlighterIconChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationHighlighterIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (cf != null)
            {
                cf(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the annotation highlighter icon change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation highlighter icon change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationHighlighterIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation highlighter icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationHighlighterIconChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// Gets or sets the annotation highlighter icon selected.
        /// </summary>
        /// <value>The annotation highlighter icon selected.</value>
        [IFWComposer(Description = "Indicates the icon of the annotation highlighter when it's selected", DisplayedName = "Selected highlighter", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri AnnotationHighlighterIconSelected
        {
            // The selected highlighter icon becomes m_refHighlighterStroke.SelectedStrokeIcon when
            // the drawing icons are refreshed.
            get
            {
                return m_refAnnotationHighlighterIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationHighlighterIconSelected;
                if (this.ValidateAnnotationHighlighterIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationHighlighterIconSelected = value;
                    this.HandleAnnotationHighlighterIconSelectedChanged(refOldValue, this.m_refAnnotationHighlighterIconSelected);
                    this.NotifyPropertyChanged("AnnotationHighlighterIconSelected");
                    this.RaiseAnnotationHighlighterIconSelectedChanged(refOldValue, this.m_refAnnotationHighlighterIconSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation highlighter icon selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationHighlighterIconSelectedChanged
        {
            // Handlers for AnnotationHighlighterIconSelectedChanged are kept in cg.
            add { cg += value; }
            remove { cg -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationHighlighterIconSelectedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationHighlighterIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if ((cg != null))
            {
                cg(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the annotation highlighter icon selected change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation highlighter icon selected change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationHighlighterIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation highlighter icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationHighlighterIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateDrawingToolsIcons();
        }
        
        /// <summary>
        /// Gets or sets the annotation light brush icon.
        /// </summary>
        /// <value>The annotation brush light icon.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of the light brush", DisplayedName = "Light brush", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri AnnotationBrushLightIcon
        {
            // Feeds m_refBrushLightStroke.StrokeIcon as a string through UpdateDrawingToolsIcons
            // and starts null.
            get
            {
                return m_refAnnotationBrushLightIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLightIcon;
                if (this.ValidateAnnotationBrushLightIconChange(refOldValue, value))
                {
                    m_refAnnotationBrushLightIcon = value;
                    this.HandleAnnotationBrushLightIconChanged(refOldValue, this.m_refAnnotationBrushLightIcon);
                    this.NotifyPropertyChanged("AnnotationBrushLightIcon");
                    this.RaiseAnnotationBrushLightIconChanged(refOldValue, this.m_refAnnotationBrushLightIcon);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation brush light icon changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationBrushLightIconChanged
        {
            // Handlers for AnnotationBrushLightIconChanged are kept in ch.
            add { ch += value; }
            remove { ch -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationBrushLightIconChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationBrushLightIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ch != null)
            {
                ch(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the annotation brush light icon change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation brush light icon change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationBrushLightIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation brush light icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationBrushLightIconChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// Gets or sets the annotation brush light icon selected.
        /// </summary>
        /// <value>The annotation brush light icon selected.</value>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of the light brush when it's selected", DisplayedName = "Selected light brush", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri AnnotationBrushLightIconSelected
        {
            // The selected light-brush icon becomes m_refBrushLightStroke.SelectedStrokeIcon on
            // each refresh.
            get
            {
                return m_refAnnotationBrushLightIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLightIconSelected;
                if (this.ValidateAnnotationBrushLightIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationBrushLightIconSelected = value;
                    this.HandleAnnotationBrushLightIconSelectedChanged(refOldValue, this.m_refAnnotationBrushLightIconSelected);
                    this.NotifyPropertyChanged("AnnotationBrushLightIconSelected");
                    this.RaiseAnnotationBrushLightIconSelectedChanged(refOldValue, this.m_refAnnotationBrushLightIconSelected);
                }
            }
        }

        /// <summary>
        /// Occurs when [annotation brush light icon selected changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> AnnotationBrushLightIconSelectedChanged
        {
            // Handlers for AnnotationBrushLightIconSelectedChanged are kept in ci.
            add { ci += value; }
            remove { ci -= value; }
        }

        /// <summary>
        /// Raises the <see cref="AnnotationBrushLightIconSelectedChanged"/> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseAnnotationBrushLightIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if ((ci != null))
            {
                ci(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the annotation brush light icon selected change.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refRequestedValue">The ref requested value.</param>
        /// <returns>
        ///   <c>true</c> if [validate annotation brush light icon selected change] [the specified ref old value]; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool ValidateAnnotationBrushLightIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation brush light icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationBrushLightIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            UpdateDrawingToolsIcons();
        }

        #endregion

        #endregion
        #region Properties

        /// <summary>
        /// Feeds m_refBrushLargeStroke.StrokeIcon. It is written in a shorter style but runs the
        /// same Validate, store, Handle, notify and raise sequence as the icons above.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the large brush", 
                DisplayedName = "Large brush",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Image,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationBrushLargeIcon
        {
            get { return m_refAnnotationBrushLargeIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLargeIcon;

                // Proceeds only when the virtual Validate accepts the request, which by default
                // means the URI differs by value.
                if (this.ValidateAnnotationBrushLargeIconChange(refOldValue, value))
                {
                    m_refAnnotationBrushLargeIcon = value;

                    this.HandleAnnotationBrushLargeIconChanged(refOldValue, m_refAnnotationBrushLargeIcon);
                    this.NotifyPropertyChanged("AnnotationBrushLargeIcon");

                    this.RaiseAnnotationBrushLargeIconChanged(refOldValue, m_refAnnotationBrushLargeIcon);
                }
            }
        }
        /// <summary>
        /// A field-like event, unlike the delegate-field events of the icons above. For subscribers
        /// the behaviour is the same.
        /// </summary>
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationBrushLargeIconChanged;
        protected void RaiseAnnotationBrushLargeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationBrushLargeIconChanged != null)
            {
                this.AnnotationBrushLargeIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// By default it accepts any URI that differs by value from the current one, including null
        /// replacing a set icon.
        /// </summary>
        protected virtual bool ValidateAnnotationBrushLargeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationBrushLargeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Goes through the same UpdateDrawingToolsIcons refresh as every other drawing-tool
            // icon.
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// The selected large-brush icon becomes m_refBrushLargeStroke.SelectedStrokeIcon on each
        /// refresh.
        /// </summary>
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        [IFWComposer(Description = "Indicates the icon of the large brush when it's selected",
                DisplayedName = "Selected large brush",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Image,
                IsBrowsable = true)]
        public Uri AnnotationBrushLargeIconSelected
        {
            get { return m_refAnnotationBrushLargeIconSelected; }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLargeIconSelected;

                if (this.ValidateAnnotationBrushLargeIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationBrushLargeIconSelected = value;

                    this.HandleAnnotationBrushLargeIconSelectedChanged(refOldValue, m_refAnnotationBrushLargeIconSelected);
                    this.NotifyPropertyChanged("AnnotationBrushLargeIconSelected");

                    this.RaiseAnnotationBrushLargeIconSelectedChanged(refOldValue, m_refAnnotationBrushLargeIconSelected);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationBrushLargeIconSelectedChanged;
        protected void RaiseAnnotationBrushLargeIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationBrushLargeIconSelectedChanged != null)
            {
                this.AnnotationBrushLargeIconSelectedChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationBrushLargeIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationBrushLargeIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// UpdateDrawingToolsIcons copies this icon as a Uri to AnnotationConfiguration.EraserIcon;
        /// it is not converted to a string like the stroke icons.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the eraser",
                DisplayedName = "Eraser",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Image,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationEraserIcon
        {
            get { return m_refAnnotationEraserIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationEraserIcon;

                if (this.ValidateAnnotationEraserIconChange(refOldValue, value))
                {
                    m_refAnnotationEraserIcon = value;

                    this.HandleAnnotationEraserIconChanged(refOldValue, m_refAnnotationEraserIcon);
                    this.NotifyPropertyChanged("AnnotationEraserIcon");

                    this.RaiseAnnotationEraserIconChanged(refOldValue, m_refAnnotationEraserIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationEraserIconChanged;
        protected void RaiseAnnotationEraserIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationEraserIconChanged != null)
            {
                this.AnnotationEraserIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationEraserIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationEraserIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// The selected eraser icon goes to AnnotationConfiguration.EraserIconSelected as a Uri.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the eraser when it's selected",
                DisplayedName = "Selected eraser",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Image,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationEraserIconSelected
        {
            get { return m_refAnnotationEraserIconSelected; }
            set
            {
                Uri refOldValue = m_refAnnotationEraserIconSelected;

                if (this.ValidateAnnotationEraserIconSelectedChange(refOldValue, value))
                {
                    m_refAnnotationEraserIconSelected = value;

                    this.HandleAnnotationEraserIconSelectedChanged(refOldValue, m_refAnnotationEraserIconSelected);
                    this.NotifyPropertyChanged("AnnotationEraserIconSelected");

                    this.RaiseAnnotationEraserIconSelectedChanged(refOldValue, m_refAnnotationEraserIconSelected);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationEraserIconSelectedChanged;
        protected void RaiseAnnotationEraserIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationEraserIconSelectedChanged != null)
            {
                this.AnnotationEraserIconSelectedChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationEraserIconSelectedChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationEraserIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// Copied to AnnotationConfiguration.WipeIcon. This icon has no selected variant.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of wiping everything",
                DisplayedName = "Clear all",
                Category = "Tools", SubCategory = "Drawing tools",
                Role = Reflection.IFWComposerResourceRole.Image,
                IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationWipeIcon
        {
            get { return m_refAnnotationWipeIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationWipeIcon;

                if (this.ValidateAnnotationWipeIconChange(refOldValue, value))
                {
                    m_refAnnotationWipeIcon = value;

                    this.HandleAnnotationWipeIconChanged(refOldValue, m_refAnnotationWipeIcon);
                    this.NotifyPropertyChanged("AnnotationWipeIcon");

                    this.RaiseAnnotationWipeIconChanged(refOldValue, m_refAnnotationWipeIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationWipeIconChanged;
        protected void RaiseAnnotationWipeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationWipeIconChanged != null)
            {
                this.AnnotationWipeIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationWipeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationWipeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// Copied to AnnotationConfiguration.TakeSnapshotIcon and, like the wipe icon, has no
        /// selected variant.
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of taking a snapshot",
               DisplayedName = "Snapshot",
               Category = "Tools", SubCategory = "Drawing tools",
               Role = Reflection.IFWComposerResourceRole.Image,
               IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public Uri AnnotationTakeSnapshotIcon
        {
            get { return m_refAnnotationTakeSnapshotIcon; }
            set
            {
                Uri refOldValue = m_refAnnotationTakeSnapshotIcon;

                if (this.ValidateAnnotationTakeSnapshotIconChange(refOldValue, value))
                {
                    m_refAnnotationTakeSnapshotIcon = value;

                    this.HandleAnnotationTakeSnapshotIconChanged(refOldValue, m_refAnnotationTakeSnapshotIcon);
                    this.NotifyPropertyChanged("AnnotationTakeSnapshotIcon");

                    this.RaiseAnnotationTakeSnapshotIconChanged(refOldValue, m_refAnnotationTakeSnapshotIcon);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<Uri> AnnotationTakeSnapshotIconChanged;
        protected void RaiseAnnotationTakeSnapshotIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.AnnotationTakeSnapshotIconChanged != null)
            {
                this.AnnotationTakeSnapshotIconChanged(this, new ViewModel.IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAnnotationTakeSnapshotIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        protected virtual void HandleAnnotationTakeSnapshotIconChanged(Uri refOldValue, Uri refNewValue)
        {
            this.UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// Starts true. There is no Validate or Handle hook, and an unchanged assignment is simply
        /// ignored.
        /// </summary>
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        [IFWComposer(DisplayedName = "Show tool buttons", IsBrowsable = false)]
        public bool ShowToolButtons
        {
            get { return m_refShowToolButtons; }
            set
            {
                bool refOldValue = m_refShowToolButtons;

                if (m_refShowToolButtons != value)
                {
                    m_refShowToolButtons = value;

                    this.NotifyPropertyChanged("ShowToolButtons");
                    this.RaiseShowToolButtonsChanged(refOldValue, m_refShowToolButtons);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<bool> ShowToolButtonsChanged;
        protected void RaiseShowToolButtonsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowToolButtonsChanged != null)
            {
                this.ShowToolButtonsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Virtual and starts false. Unlike most setters here there is no change test, so assigning
        /// the current value still runs the hook, NotifyPropertyChanged and ShowDrawingToolsChanged
        /// with equal old and new values.
        /// </summary>
        [IFWComposer(DisplayedName = "Show drawing tools", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools")]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public virtual bool ShowDrawingTools
        {
            get { return m_refShowDrawingTools; }
            set
            {
                bool refOldValue = m_refShowDrawingTools;

                m_refShowDrawingTools = value;

                // Handle receives the old and new values even when they are equal. An override
                // that should act only on a real change must compare them itself.
                this.HandleShowDrawingToolsChanged(refOldValue, m_refShowDrawingTools);

                this.NotifyPropertyChanged("ShowDrawingTools");
                this.RaiseShowDrawingToolsChanged(refOldValue, m_refShowDrawingTools);
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<bool> ShowDrawingToolsChanged;
        protected void RaiseShowDrawingToolsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowDrawingToolsChanged != null)
            {
                this.ShowDrawingToolsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// An empty extension point for derived classes.
        /// </summary>
        protected virtual void HandleShowDrawingToolsChanged(bool refOldValue, bool refNewValue)
        {

        }

        /// <summary>
        /// Starts null, and nothing in this class fills it. The Family value is a single space.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available colors", Description = "Available colors.", IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public IFWColorCollection AvailableColors
        {
            get { return m_refAvailableColors; }
            set
            {
                IFWColorCollection refOldValue = m_refAvailableColors;

                // The default Validate uses the collection type's != test, so the rest runs only
                // when that test reports a different collection. Changes made inside the current
                // collection do not pass through this setter at all.
                if (this.ValidateAvailableColorsChange(refOldValue, value))
                {
                    m_refAvailableColors = value;

                    this.HandleAvailableColorsChanged(refOldValue, m_refAvailableColors);
                    this.NotifyPropertyChanged("AvailableColors");

                    this.RaiseAvailableColorsChanged(refOldValue, m_refAvailableColors);
                }
            }
        }
        public event ViewModel.IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;
        protected void RaiseAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {
            if (this.AvailableColorsChanged != null)
            {
                this.AvailableColorsChanged(this, new ViewModel.IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateAvailableColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        /// <summary>
        /// Empty, so setting this property does not forward the colours to the annotation
        /// configuration.
        /// </summary>
        protected virtual void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
        {

        }

        /// <summary>
        /// This view model's own stroke list, separate from
        /// AnnotationConfiguration.AvailableStrokes, which the constructor fills with the four
        /// stroke presets. m_refAvailableStrokes starts null.
        /// </summary>
        [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available widths", Description = "Available widths.", IsBrowsable = true)]
        [ViewModel.Attributes.IFWViewModelInterfaceProperty()]
        public IFWStrokeInfoCollection AvailableStrokes
        {
            get { return m_refAvailableStrokes; }
            set
            {
                IFWStrokeInfoCollection refOldValue = m_refAvailableStrokes;

                if (this.ValidateAvailableStrokesChange(refOldValue, value))
                {
                    m_refAvailableStrokes = value;

                    // HandleAvailableStrokesChanged is empty, so the new list is not pushed to the
                    // configuration here.
                    this.HandleAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                    this.NotifyPropertyChanged("AvailableStrokes");

                    this.RaiseAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                }
            }
        }

        #endregion
		/// <summary>
		/// The explicit accessors work on the private delegate cs.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> AvailableStrokesChanged
		{
			add { cs += value; }
			remove { cs -= value; }
		}

		protected void RaiseAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
		{
			// Copying the delegate into a local means the null test and the call use the same
			// value, even if a handler is removed between them.
			var refHandler = cs;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<IFWStrokeInfoCollection>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Default test: the change passes only when the collections compare unequal with !=.
		/// </summary>
		protected virtual bool ValidateAvailableStrokesChange(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
		{
		}

		/// <summary>
		/// Virtual and starts false. Like ShowDrawingTools, the setter has no change test, so every
		/// assignment raises both notifications.
		/// </summary>
		[IFWComposer(DisplayedName = "Show drawing grid", IsBrowsable = true, SubCategory = @"Drawing tools", Category = @"Tools")]
		[IFWViewModelInterfaceProperty]
		public virtual bool ShowDrawingGrid
		{
			get
			{
				return m_refShowDrawingGrid;
			}
			set
			{
				bool refOldValue = m_refShowDrawingGrid;
				// Stored unconditionally, so the old and new values handed on may be equal.
				m_refShowDrawingGrid = value;
				HandleShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
				NotifyPropertyChanged(@"ShowDrawingGrid");
				RaiseShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
			}
		}

		/// <summary>
		/// Subscriptions are kept in ct.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ShowDrawingGridChanged
		{
			add { ct += value; }
			remove { ct -= value; }
		}

		protected void RaiseShowDrawingGridChanged(bool refOldValue, bool refNewValue)
		{
			// The local copy keeps the null test and the invocation on the same delegate.
			var refHandler = ct;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// Starts true. Unlike the grid and tools flags, this setter goes through
		/// ValidateShowDrawingLabelChange, so a repeated value is ignored.
		/// </summary>
		[IFWComposer(Description = @"Indicates if we show drawing mode label or not", DisplayedName = @"Show drawing mode label", SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public bool ShowDrawingLabel
		{
			get
			{
				return m_refShowDrawingLabel;
			}
			set
			{
				bool refOldValue = m_refShowDrawingLabel;
				if (ValidateShowDrawingLabelChange(refOldValue, value))
				{
					m_refShowDrawingLabel = value;
					HandleShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
					NotifyPropertyChanged(@"ShowDrawingLabel");
					RaiseShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> ShowDrawingLabelChanged
		{
			// Subscriptions are kept in cu.
			add { cu += value; }
			remove { cu -= value; }
		}

		protected void RaiseShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
		{
			var refHandler = cu;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateShowDrawingLabelChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
		{
		}

		/// <summary>
		/// Starts as IFWAnnotationConfiguration.DRAWING_LABEL. Nothing in this class passes the
		/// text on to the annotation configuration, and HandleDrawingLabelChanged is empty.
		/// </summary>
		[IFWComposer(Description = @"Indicates the drawing mode label text", DisplayedName = @"Drawing mode label text", SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public string DrawingLabel
		{
			get
			{
				return m_refDrawingLabel;
			}
			set
			{
				string refOldValue = m_refDrawingLabel;
				// String != compares contents, so assigning an equal string built elsewhere does
				// nothing. null and the empty string count as different values, so switching
				// between them does notify.
				if (ValidateDrawingLabelChange(refOldValue, value))
				{
					m_refDrawingLabel = value;
					HandleDrawingLabelChanged(refOldValue, m_refDrawingLabel);
					NotifyPropertyChanged(@"DrawingLabel");
					RaiseDrawingLabelChanged(refOldValue, m_refDrawingLabel);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> DrawingLabelChanged
		{
			// Subscriptions are kept in cv.
			add { cv += value; }
			remove { cv -= value; }
		}

		protected void RaiseDrawingLabelChanged(string refOldValue, string refNewValue)
		{
			var refHandler = cv;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDrawingLabelChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleDrawingLabelChanged(string refOldValue, string refNewValue)
		{
		}

		/// <summary>
		/// Starts as IFWAnnotationConfiguration.ERASE_ALL_LABEL and uses the same string comparison
		/// and empty hook as DrawingLabel.
		/// </summary>
		[IFWComposer(Description = @"Indicates the Erase All label text", DisplayedName = @"Erase All label text", SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public string EraseAllLabel
		{
			get
			{
				return m_refEraseAllLabel;
			}
			set
			{
				string refOldValue = m_refEraseAllLabel;
				if (ValidateEraseAllLabelChange(refOldValue, value))
				{
					m_refEraseAllLabel = value;
					HandleEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);
					NotifyPropertyChanged(@"EraseAllLabel");
					RaiseEraseAllLabelChanged(refOldValue, m_refEraseAllLabel);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<string> EraseAllLabelChanged
		{
			// Subscriptions are kept in cw.
			add { cw += value; }
			remove { cw -= value; }
		}

		protected void RaiseEraseAllLabelChanged(string refOldValue, string refNewValue)
		{
			var refHandler = cw;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateEraseAllLabelChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleEraseAllLabelChanged(string refOldValue, string refNewValue)
		{
		}

		/// <summary>
		/// Its composer role is Icon rather than Image as for the tool icons above. The hook copies
		/// it to AnnotationConfiguration.DrawingToolsIcon.
		/// </summary>
		[IFWComposer(Description = @"Indicates the icon of drawing tools", DisplayedName = @"Drawing tools", Role = IFWComposerResourceRole.Icon, SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public Uri DrawingToolsIcon
		{
			get
			{
				return m_refDrawingToolsIcon;
			}
			set
			{
				Uri refOldValue = m_refDrawingToolsIcon;
				if (ValidateDrawingToolsIconChange(refOldValue, value))
				{
					m_refDrawingToolsIcon = value;
					// The hook runs UpdateDrawingToolsIcons before notification, so the
					// configuration holds the new icon first.
					HandleDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
					NotifyPropertyChanged(@"DrawingToolsIcon");
					RaiseDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconChanged
		{
			// Subscriptions are kept in cx.
			add { cx += value; }
			remove { cx -= value; }
		}

		protected void RaiseDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
		{
			var refHandler = cx;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDrawingToolsIconChange(Uri refOldValue, Uri refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
		{
			UpdateDrawingToolsIcons();
		}

		/// <summary>
		/// Copied to AnnotationConfiguration.DrawingToolsIconActivated by the shared refresh, and
		/// starts null.
		/// </summary>
		[IFWComposer(Description = @"Indicates the icon of drawing tools when activated", DisplayedName = @"Selected drawing tools", Role = IFWComposerResourceRole.Icon, SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public Uri DrawingToolsIconActivated
		{
			get
			{
				return m_refDrawingToolsIconActivated;
			}
			set
			{
				Uri refOldValue = m_refDrawingToolsIconActivated;
				if (ValidateDrawingToolsIconActivatedChange(refOldValue, value))
				{
					m_refDrawingToolsIconActivated = value;
					HandleDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);
					NotifyPropertyChanged(@"DrawingToolsIconActivated");
					RaiseDrawingToolsIconActivatedChanged(refOldValue, m_refDrawingToolsIconActivated);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconActivatedChanged
		{
			// Subscriptions are kept in cy.
			add { cy += value; }
			remove { cy -= value; }
		}

		protected void RaiseDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
		{
			var refHandler = cy;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateDrawingToolsIconActivatedChange(Uri refOldValue, Uri refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
		{
			UpdateDrawingToolsIcons();
		}

		/// <summary>
		/// The composer attribute sets IsBrowsable to false, and the field starts from an ARGB hex
		/// string. The setter uses IFWColor's != directly instead of a Validate method, but still
		/// calls the virtual HandleStrokeColorChanged.
		/// </summary>
		[IFWComposer(DisplayedName = @"Stroke color", IsBrowsable = false, SubCategory = @"Drawing tools", Category = @"Tools")]
		[IFWViewModelInterfaceProperty]
		public IFWColor StrokeColor
		{
			get
			{
				return m_refStrokeColor;
			}
			set
			{
				IFWColor refOldValue = m_refStrokeColor;
				// Only a value that this != test reports as different reaches the hook and the
				// notifications.
				if (m_refStrokeColor != value)
				{
					m_refStrokeColor = value;
					HandleStrokeColorChanged(refOldValue, m_refStrokeColor);
					NotifyPropertyChanged(@"StrokeColor");
					RaiseStrokeColorChanged(refOldValue, m_refStrokeColor);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWColor> StrokeColorChanged
		{
			// Subscriptions are kept in cz.
			add { cz += value; }
			remove { cz -= value; }
		}

		protected void RaiseStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			var refHandler = cz;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Empty, so the stroke colour is not forwarded anywhere by this class.
		/// </summary>
		protected virtual void HandleStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
		}

		/// <summary>
		/// The range metadata is 1 to 40 with precision 1, and the setter does not enforce it. The
		/// field starts at 1.0.
		/// </summary>
		[IFWComposer(DisplayedName = @"Stroke width", IsBrowsable = false, SubCategory = @"Drawing tools", Category = @"Tools")]
		[IFWComposerRangeConstraint(Precision = 1d, Min = 1d, Max = 40d)]
		[IFWViewModelInterfaceProperty]
		public double StrokeWidth
		{
			get
			{
				return m_refStrokeWidth;
			}
			set
			{
				double refOldValue = m_refStrokeWidth;
				// Here IFWMathHelper.Equal gets a third argument of 1, unlike the two-argument
				// calls used for the radii. A new width counts as a change only when that call
				// returns false.
				if (!SellaNex.Maths.IFWMathHelper.Equal(m_refStrokeWidth, value, 1d))
				{
					m_refStrokeWidth = value;
					HandleStrokeWidthChanged(refOldValue, m_refStrokeWidth);
					NotifyPropertyChanged(@"StrokeWidth");
					RaiseStrokeWidthChanged(refOldValue, m_refStrokeWidth);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> StrokeWidthChanged
		{
			// Subscriptions are kept in da.
			add { da += value; }
			remove { da -= value; }
		}

		protected void RaiseStrokeWidthChanged(double refOldValue, double refNewValue)
		{
			var refHandler = da;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}

		protected virtual void HandleStrokeWidthChanged(double refOldValue, double refNewValue)
		{
		}

		/// <summary>
		/// The composer attribute sets IsBrowsable to false, and DisplayedName and Category are
		/// each a single space. The value starts as IFWInkEditingMode.Ink.
		/// </summary>
		[IFWComposer(Description = @"Indicates the editing mode", DisplayedName = @" ", Category = @" ", IsBrowsable = false)]
		[IFWViewModelInterfaceProperty]
		public IFWInkEditingMode EditingMode
		{
			get
			{
				return m_refEditingMode;
			}
			set
			{
				IFWInkEditingMode refOldValue = m_refEditingMode;
				// Through the virtual Validate, a repeated mode is ignored by default.
				if (ValidateEditingModeChange(refOldValue, value))
				{
					m_refEditingMode = value;
					HandleEditingModeChanged(refOldValue, m_refEditingMode);
					NotifyPropertyChanged(@"EditingMode");
					RaiseEditingModeChanged(refOldValue, m_refEditingMode);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<IFWInkEditingMode> EditingModeChanged
		{
			// Subscriptions are kept in db.
			add { db += value; }
			remove { db -= value; }
		}

		protected void RaiseEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
		{
			var refHandler = db;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<IFWInkEditingMode>(refOldValue, refNewValue));
			}
		}

		protected virtual bool ValidateEditingModeChange(IFWInkEditingMode refOldValue, IFWInkEditingMode refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleEditingModeChanged(IFWInkEditingMode refOldValue, IFWInkEditingMode refNewValue)
		{
		}
        #region Properties

        #region IIFWToolAssetView Members

        /// <summary>
        /// Gets or sets the IsToolActivated.
        /// </summary>
        public bool IsToolActivated
        {
            // Carries neither the view-model nor the composer attributes. The constructor sets it
            // to true, which runs the full setter path: false to true passes Validate, the empty
            // hook runs, then both notifications are sent.
            get
            {
                return m_refIsToolActivated;
            }
            set
            {
                var refOldValue = m_refIsToolActivated;
                // A derived class can override the Validate method to refuse activation; the field
                // then keeps its value.
                if (ValidateIsToolActivatedChange(refOldValue, value))
                {
                    m_refIsToolActivated = value;
                    HandleIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                    NotifyPropertyChanged("IsToolActivated");
                    RaiseIsToolActivatedChanged(refOldValue, m_refIsToolActivated);
                }
            }
        }

        /// <summary>
        /// Occurs when [IsToolActivated changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsToolActivatedChanged;

        /// <summary>
        /// Raises the <see cref="IsToolActivatedChanged"/> event.
        /// </summary>
        protected void RaiseIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
            if (IsToolActivatedChanged != null)
            {
                IsToolActivatedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a IsToolActivated change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateIsToolActivatedChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the IsToolActivated changed.
        /// </summary>
        protected virtual void HandleIsToolActivatedChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
        /// <summary>
        /// Gets or sets the AnnotationVeilColor.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Drawing mode mask", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools", Description = "Indicates mask color when drawing mode is on")]
        public IFWColor AnnotationVeilColor
        {
            // Starts from an ARGB hex string. It is stored only in this view, and nothing in this
            // class copies it to the annotation configuration.
            get
            {
                return m_refAnnotationVeilColor;
            }
            set
            {
                var refOldValue = m_refAnnotationVeilColor;
                // The default Validate uses IFWColor's !=, so the change is applied only when that
                // operator reports a difference.
                if (ValidateAnnotationVeilColorChange(refOldValue, value))
                {
                    m_refAnnotationVeilColor = value;
                    HandleAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                    NotifyPropertyChanged("AnnotationVeilColor");
                    RaiseAnnotationVeilColorChanged(refOldValue, m_refAnnotationVeilColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [AnnotationVeilColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> AnnotationVeilColorChanged;

        /// <summary>
        /// Raises the <see cref="AnnotationVeilColorChanged"/> event.
        /// </summary>
        protected void RaiseAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (AnnotationVeilColorChanged != null)
            {
                AnnotationVeilColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a AnnotationVeilColor change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateAnnotationVeilColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the AnnotationVeilColor changed.
        /// </summary>
        protected virtual void HandleAnnotationVeilColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
        }

        #region IIFWAnnotateConfigurableAssetView Members

        /// <summary>
        /// Gets or sets the AnnotationConfiguration.
        /// </summary>
        public IFWAssetAnnotationConfiguration AnnotationConfiguration
        {
            // Set in the constructor to a new IFWAssetAnnotationConfiguration. The drawing
            // commands below and UpdateDrawingToolsIcons work through it.
            get
            {
                return m_refAnnotationConfiguration;
            }
            // Only this class and derived classes can replace the configuration. A replacement
            // goes through Validate and then the reference hook, which releases the old object and
            // then retains the new one.
            protected set
            {
                var refOldValue = m_refAnnotationConfiguration;
                if (ValidateAnnotationConfigurationChange(refOldValue, value))
                {
                    m_refAnnotationConfiguration = value;
                    // Runs before NotifyPropertyChanged, so listeners see a configuration whose
                    // reference has already been added.
                    HandleAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                    NotifyPropertyChanged("AnnotationConfiguration");
                    RaiseAnnotationConfigurationChanged(refOldValue, m_refAnnotationConfiguration);
                }
            }
        }

        /// <summary>
        /// Occurs when [AnnotationConfiguration changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAssetAnnotationConfiguration> AnnotationConfigurationChanged;

        /// <summary>
        /// Raises the <see cref="AnnotationConfigurationChanged"/> event.
        /// </summary>
        protected void RaiseAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            if (AnnotationConfigurationChanged != null)
            {
                AnnotationConfigurationChanged(this, new IFWPropertyChangedEventArgs<IFWAssetAnnotationConfiguration>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates a AnnotationConfiguration change. Default behavior is if (OldValue != Value).
        /// </summary>
        protected virtual bool ValidateAnnotationConfigurationChange(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }


        /// <summary>
        /// Handles the AnnotationConfiguration changed.
        /// </summary>
        protected virtual void HandleAnnotationConfigurationChanged(IFWAssetAnnotationConfiguration refOldValue, IFWAssetAnnotationConfiguration refNewValue)
        {
            // A null old value means there was no previous configuration, as during construction,
            // so nothing is released then.
            if (refOldValue != null)
            {
                // Gives up this view's reference on the configuration being replaced.
                refOldValue.RemoveReference();
            }

            if (refNewValue != null)
            {
                // Each configuration assigned through this setter receives one AddReference. When
                // a different instance later replaces it, it receives one RemoveReference.
                refNewValue.AddReference();
            }
        }

        #region Events

        /// <summary>
        /// Occurs when [DrawingModeActivated].
        /// </summary>
        public event IFWTreeEventHandler DrawingModeActivated
        {
            // Tree events are not stored in a delegate field here. Handlers are registered with
            // the base class under DrawingModeActivatedTreeEvent, which is declared with bubbling
            // routing.
            add
            {
                AddTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(DrawingModeActivatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="DrawingModeActivated"/> event.
        /// </summary>
        protected void RaiseDrawingModeActivated()
        {
            // The event arguments name this view as the source, and routing then follows the tree
            // event's bubbling mode.
            RaiseEvent(new IFWTreeEventArgs(DrawingModeActivatedTreeEvent, this));
        }

        /// <summary>
        /// Occurs when [DrawingModeDeactivated].
        /// </summary>
        public event IFWTreeEventHandler DrawingModeDeactivated
        {
            // Handlers are registered with the base class under DrawingModeDeactivatedTreeEvent.
            add
            {
                AddTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(DrawingModeDeactivatedTreeEvent, value);
            }
        }

        /// <summary>
        /// Raises the <see cref="DrawingModeDeactivated"/> event.
        /// </summary>
        protected void RaiseDrawingModeDeactivated()
        {
            // Raised with this view as the source, through the same base-class routing as the
            // activation event.
            RaiseEvent(new IFWTreeEventArgs(DrawingModeDeactivatedTreeEvent, this));
        }

        #endregion

        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Turn Drawing Mode on", Description = "Turn Drawing Mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode on.")]
        public void TurnDrawingModeOn()
        {
            // Forwarded to the annotation configuration. When the configuration is null, the call
            // is silently ignored and no exception is thrown.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnDrawingModeOn();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Turn Drawing Mode off", Description = "Turn Drawing Mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn Drawing Mode off.")]
        public void TurnDrawingModeOff()
        {
            // Same null-guarded forwarding as TurnDrawingModeOn.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnDrawingModeOff();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Erase all drawings", Description = "Erase all drawings.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Erase all drawings.")]
        public void EraseAll()
        {
            // Erasing is done entirely by the configuration, and a null configuration makes this a
            // no-op.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.EraseAll();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Turn Erase Mode on", Description = "Turn Erase Mode on.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode on.")]
        public void TurnEraseModeOn()
        {
            // Forwarded only when a configuration is present.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnEraseModeOn();
            }
        }

        [IFWComposer(Category = "Drawing", SubCategory = "Erase", Family = " ", DisplayedName = "Turn Erase Mode off", Description = "Turn Erase Mode off.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Turn erase mode off.")]
        public void TurnEraseModeOff()
        {
            // Forwarded only when a configuration is present, mirroring TurnEraseModeOn.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.TurnEraseModeOff();
            }
        }

        /// <summary>
        /// Both indices default to 0 in the interface metadata. They are passed through unchecked,
        /// so any range handling is up to AnnotationConfiguration.ChangeStroke.
        /// </summary>
        [IFWComposer(Category = "Drawing", SubCategory = "Drawing", Family = " ", DisplayedName = "Change stroke", Description = "Change the width and color of the active pen", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Change stroke.")]
        public void ChangeStroke([IFWComposer(DisplayedName = "Stroke index"), IFWViewModelInterfaceMethodArgument(Description = "Stroke index", DefaultValue = 0)]
        int nStrokeIndex, [IFWComposer(DisplayedName = "Stroke color index"), IFWViewModelInterfaceMethodArgument(Description = "Stroke color index", DefaultValue = 0)]
        int nStrokeColorIndex)
        {
            // Negative or too large indices reach the configuration as given; this method adds no
            // check of its own.
            if (AnnotationConfiguration != null)
            {
                AnnotationConfiguration.ChangeStroke(nStrokeIndex, nStrokeColorIndex);
            }
        }

        #endregion

        #region IIFWControlsBarAssetView Members


        #region ControlsFlat
        /// <summary>
        /// Gets or sets the ControlsFlat.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Flat", IsBrowsable = true)]
        public bool ControlsFlat
        {
            // Starts false and follows the same simple path as the tool-button flags: compare,
            // store, notify and raise, with no hooks.
            get
            {
                return m_refControlsFlat;
            }
            set
            {
                var refOldValue = m_refControlsFlat;
                if (m_refControlsFlat != value)
                {
                    m_refControlsFlat = value;
                    NotifyPropertyChanged("ControlsFlat");
                    RaiseControlsFlatChanged(refOldValue, m_refControlsFlat);
                }

            }
        }

        /// <summary>
        /// Occurs when <see cref="ControlsFlat"/> changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFlatChanged"/> event.
        /// </summary>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsFlatChanged != null)
            {
                ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ControlsShadow
        /// <summary>
        /// Gets or sets the ControlsShadow.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Shadow", IsBrowsable = true)]
        public bool ControlsShadow
        {
            // Starts false, with the same hook-free path as ControlsFlat.
            get
            {
                return m_refControlsShadow;
            }
            set
            {
                var refOldValue = m_refControlsShadow;
                if (m_refControlsShadow != value)
                {
                    m_refControlsShadow = value;
                    NotifyPropertyChanged("ControlsShadow");
                    RaiseControlsShadowChanged(refOldValue, m_refControlsShadow);
                }

            }
        }

        /// <summary>
        /// Occurs when <see cref="ControlsShadow"/> changed.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Raises the <see cref="ControlsShadowChanged"/> event.
        /// </summary>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (ControlsShadowChanged != null)
            {
                ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ControlsRadius
        /// <summary>
        /// Gets or sets the border radius.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Radius", IsBrowsable = true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        public double ControlsRadius
        {
            // The range metadata is 0 to 60 and is not enforced by the setter. The field starts at
            // 10.0.
            get
            {
                return m_refControlsRadius;
            }
            set
            {
                var tempOldValue = m_refControlsRadius;
                // The same IFWMathHelper.Equal test as ToolButtonsRadius decides whether anything
                // is stored or raised.
                if (!IFWMathHelper.Equal(m_refControlsRadius, value))
                {
                    m_refControlsRadius = value;
                    NotifyPropertyChanged("ControlsRadius");
                    RaiseControlsRadiusChanged(tempOldValue, m_refControlsRadius);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsRadius changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises the <see cref="ControlsRadiusChanged"/> event.
        /// </summary>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (ControlsRadiusChanged != null)
            {
                ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsFillColor
        /// <summary>
        /// Gets or sets the fill color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Fill color", IsBrowsable = true)]
        public IFWColor ControlsFillColor
        {
            // The field starts from an ARGB hex string, and a change is detected with IFWColor's
            // !=.
            get
            {
                return m_refControlsFillColor;
            }
            set
            {
                var refOldValue = m_refControlsFillColor;
                if (m_refControlsFillColor != value)
                {
                    m_refControlsFillColor = value;
                    NotifyPropertyChanged("ControlsFillColor");
                    RaiseControlsFillColorChanged(refOldValue, m_refControlsFillColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsFillColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFillColorChanged"/> event.
        /// </summary>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsFillColorChanged != null)
            {
                ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region ControlsOutlineColor
        /// <summary>
        /// Gets or sets the outline color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "Controls", SubCategory = "Controls style", DisplayedName = "Outline color", IsBrowsable = true)]
        public IFWColor ControlsOutlineColor
        {
            // The field starts from an ARGB hex string, and the setter uses the same compare,
            // store, notify and raise path as the fill colour.
            get
            {
                return m_refControlsOutlineColor;
            }
            set
            {
                var refOldValue = m_refControlsOutlineColor;
                if (m_refControlsOutlineColor != value)
                {
                    m_refControlsOutlineColor = value;
                    NotifyPropertyChanged("ControlsOutlineColor");
                    RaiseControlsOutlineColorChanged(refOldValue, m_refControlsOutlineColor);
                }
            }
        }

        /// <summary>
        /// Occurs when [ControlsOutlineColor changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsOutlineColorChanged"/> event.
        /// </summary>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (ControlsOutlineColorChanged != null)
            {
                ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion
        #endregion

        #endregion
        /// <summary>
        /// The delegate field dk holds the subscribers. This event is declared ahead of its
        /// property.
        /// </summary>
        public event IFWPropertyChangedEventHandler<SellaNex.Common.IFWColor> TrackingBarFontColorChanged
        {
            add { dk += value; }
            remove { dk -= value; }
        }
        protected void RaiseTrackingBarFontColorChanged(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refNewValue)
        {
            if (dk != null)
            {
                dk(this, new IFWPropertyChangedEventArgs<SellaNex.Common.IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Unlike the other IFWColor setters, this test is ReferenceEquals. Any different instance
        /// passes, even one holding the same colour, while assigning the instance already held is
        /// ignored.
        /// </summary>
        protected virtual bool ValidateTrackingBarFontColorChange(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refRequestedValue)
        { return !ReferenceEquals(refOldValue, refRequestedValue); }
        /// <summary>
        /// An empty extension point, called before the notifications.
        /// </summary>
        protected virtual void HandleTrackingBarFontColorChanged(SellaNex.Common.IFWColor refOldValue, SellaNex.Common.IFWColor refNewValue)
        { }

		/// <summary>
        /// Indicates tracking bar font color
        /// </summary>
        [IFWComposer(Description = "Indicates tracking bar font color", DisplayedName = "Timeline font color",
            Category = "Appearance", SubCategory = "Controls style", IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public SellaNex.Common.IFWColor TrackingBarFontColor
        {
            // The composer lists this under the Appearance category with a Controls style
            // subcategory. The field starts from an ARGB hex string.
            get { return m_refTrackingBarFontColor; }
            set
            {
                SellaNex.Common.IFWColor refOldValue = m_refTrackingBarFontColor;
                if (ValidateTrackingBarFontColorChange(refOldValue, value))
                {
                    m_refTrackingBarFontColor = value;
                    HandleTrackingBarFontColorChanged(refOldValue, m_refTrackingBarFontColor);
                    this.NotifyPropertyChanged("TrackingBarFontColor");
                    this.RaiseTrackingBarFontColorChanged(refOldValue, m_refTrackingBarFontColor);
                }
            }
        }

        /// <summary>
        /// The delegate field dl holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> PlayButtonIconChanged
        {
            add { dl += value; }
            remove { dl -= value; }
        }
        protected void RaisePlayButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dl != null)
            {
                dl(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Uri's != compares values, so an equal URI is rejected and nothing is raised.
        /// </summary>
        protected virtual bool ValidatePlayButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandlePlayButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates play button icon
        /// </summary>
        [IFWComposer(Description = "Indicates play button icon", DisplayedName = "Play", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri PlayButtonIcon
        {
            // Starts null. Its hooks are empty, so changing it only sends notifications and does
            // not touch the annotation configuration.
            get { return m_refPlayButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refPlayButtonIcon;
                // The same Validate, Handle, notify and raise order as the drawing icons, minus
                // the shared refresh.
                if (ValidatePlayButtonIconChange(refOldValue, value))
                {
                    m_refPlayButtonIcon = value;
                    HandlePlayButtonIconChanged(refOldValue, m_refPlayButtonIcon);
                    this.NotifyPropertyChanged("PlayButtonIcon");
                    this.RaisePlayButtonIconChanged(refOldValue, m_refPlayButtonIcon);
                }
            }
        }

		
        /// <summary>
        /// The delegate field dm holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> PauseButtonIconChanged
        {
            add { dm += value; }
            remove { dm -= value; }
        }
        protected void RaisePauseButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dm != null)
            {
                dm(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidatePauseButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandlePauseButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates pause button icon
        /// </summary>
        [IFWComposer(Description = "Indicates pause button icon", DisplayedName = "Pause", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri PauseButtonIcon
        {
            // Starts null and is only stored and announced, since its hook is empty.
            get { return m_refPauseButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refPauseButtonIcon;
                if (ValidatePauseButtonIconChange(refOldValue, value))
                {
                    m_refPauseButtonIcon = value;
                    HandlePauseButtonIconChanged(refOldValue, m_refPauseButtonIcon);
                    this.NotifyPropertyChanged("PauseButtonIcon");
                    this.RaisePauseButtonIconChanged(refOldValue, m_refPauseButtonIcon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field dn holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> RewindButtonIconChanged
        {
            add { dn += value; }
            remove { dn -= value; }
        }
        protected void RaiseRewindButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dn != null)
            {
                dn(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateRewindButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleRewindButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates rewind button icon
        /// </summary>
        [IFWComposer(Description = "Indicates rewind button icon", DisplayedName = "Rewind", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri RewindButtonIcon
        {
            // Starts null. It follows the same store-and-announce pattern as the play and pause
            // icons.
            get { return m_refRewindButtonIcon; }
            set
            {
                System.Uri refOldValue = m_refRewindButtonIcon;
                if (ValidateRewindButtonIconChange(refOldValue, value))
                {
                    m_refRewindButtonIcon = value;
                    HandleRewindButtonIconChanged(refOldValue, m_refRewindButtonIcon);
                    this.NotifyPropertyChanged("RewindButtonIcon");
                    this.RaiseRewindButtonIconChanged(refOldValue, m_refRewindButtonIcon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field dp holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> MuteIconChanged
        {
            add { dp += value; }
            remove { dp -= value; }
        }
        protected void RaiseMuteIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dp != null)
            {
                dp(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateMuteIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleMuteIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates mute icon
        /// </summary>
        [IFWComposer(Description = "Indicates mute icon", DisplayedName = "Mute", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri MuteIcon
        {
            // Starts null, and is stored and announced only when Validate accepts the new URI.
            get { return m_refMuteIcon; }
            set
            {
                System.Uri refOldValue = m_refMuteIcon;
                if (ValidateMuteIconChange(refOldValue, value))
                {
                    m_refMuteIcon = value;
                    HandleMuteIconChanged(refOldValue, m_refMuteIcon);
                    this.NotifyPropertyChanged("MuteIcon");
                    this.RaiseMuteIconChanged(refOldValue, m_refMuteIcon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field dq holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel1IconChanged
        {
            add { dq += value; }
            remove { dq -= value; }
        }
        protected void RaiseVolumeLevel1IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dq != null)
            {
                dq(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVolumeLevel1IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel1IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 1
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 0%-33%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel1Icon
        {
            // First of three volume icons, shown in the composer for 0% to 33%. This view only
            // stores them.
            get { return m_refVolumeLevel1Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel1Icon;
                if (ValidateVolumeLevel1IconChange(refOldValue, value))
                {
                    m_refVolumeLevel1Icon = value;
                    HandleVolumeLevel1IconChanged(refOldValue, m_refVolumeLevel1Icon);
                    this.NotifyPropertyChanged("VolumeLevel1Icon");
                    this.RaiseVolumeLevel1IconChanged(refOldValue, m_refVolumeLevel1Icon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field dr holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel2IconChanged
        {
            add { dr += value; }
            remove { dr -= value; }
        }
        protected void RaiseVolumeLevel2IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dr != null)
            {
                dr(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVolumeLevel2IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel2IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 2
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 33%-66%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel2Icon
        {
            // Second volume icon, shown in the composer for 33% to 66%.
            get { return m_refVolumeLevel2Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel2Icon;
                if (ValidateVolumeLevel2IconChange(refOldValue, value))
                {
                    m_refVolumeLevel2Icon = value;
                    HandleVolumeLevel2IconChanged(refOldValue, m_refVolumeLevel2Icon);
                    this.NotifyPropertyChanged("VolumeLevel2Icon");
                    this.RaiseVolumeLevel2IconChanged(refOldValue, m_refVolumeLevel2Icon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field ds holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> VolumeLevel3IconChanged
        {
            add { ds += value; }
            remove { ds -= value; }
        }
        protected void RaiseVolumeLevel3IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (ds != null)
            {
                ds(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateVolumeLevel3IconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleVolumeLevel3IconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates volume icone level 3
        /// </summary>
        [IFWComposer(Description = "Indicates volume icone level 1", DisplayedName = "Sound 66%-100%", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri VolumeLevel3Icon
        {
            // Third volume icon, shown in the composer for 66% to 100%.
            get { return m_refVolumeLevel3Icon; }
            set
            {
                System.Uri refOldValue = m_refVolumeLevel3Icon;
                if (ValidateVolumeLevel3IconChange(refOldValue, value))
                {
                    m_refVolumeLevel3Icon = value;
                    HandleVolumeLevel3IconChanged(refOldValue, m_refVolumeLevel3Icon);
                    this.NotifyPropertyChanged("VolumeLevel3Icon");
                    this.RaiseVolumeLevel3IconChanged(refOldValue, m_refVolumeLevel3Icon);
                }
            }
        }
		
        /// <summary>
        /// The delegate field dt holds the subscribers.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> KeyboardButtonIconChanged
        {
            add { dt += value; }
            remove { dt -= value; }
        }
        protected void RaiseKeyboardButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (dt != null)
            {
                dt(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateKeyboardButtonIconChange(System.Uri refOldValue, System.Uri refRequestedValue)
        { return refOldValue != refRequestedValue; }
        protected virtual void HandleKeyboardButtonIconChanged(System.Uri refOldValue, System.Uri refNewValue)
        { }


        /// <summary>
        /// Indicates keyboard button icon
        /// </summary>
        [IFWComposer(Description = "Indicates keyboard button icon", DisplayedName = "Keyboard", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri KeyboardButtonIcon
        {
            // Starts null, with empty hooks, so only the two notifications follow a change.
            get { return m_refKeyboardButtonIcon; }
            set {
                System.Uri refOldValue = m_refKeyboardButtonIcon;
                if (ValidateKeyboardButtonIconChange(refOldValue, value))
                {
                    m_refKeyboardButtonIcon = value;
                    HandleKeyboardButtonIconChanged(refOldValue, m_refKeyboardButtonIcon);
                    this.NotifyPropertyChanged("KeyboardButtonIcon");
                    this.RaiseKeyboardButtonIconChanged(refOldValue, m_refKeyboardButtonIcon);
                }
            }
        }
		
        /// <summary>
        /// Indicates refresh button icon
        /// </summary>
        [IFWComposer(Description = "Indicates refresh button icon", DisplayedName = "Refresh", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public System.Uri RefreshButtonIcon
        {
            // Its event, Validate and Handle members are declared further down with the other
            // control icons. The setter follows the same sequence.
            get { return m_refRefreshButtonIcon; }
            set {
                System.Uri refOldValue = m_refRefreshButtonIcon;
                if (ValidateRefreshButtonIconChange(refOldValue, value))
                {
                    m_refRefreshButtonIcon = value;
                    HandleRefreshButtonIconChanged(refOldValue, m_refRefreshButtonIcon);
                    this.NotifyPropertyChanged("RefreshButtonIcon");
                    this.RaiseRefreshButtonIconChanged(refOldValue, m_refRefreshButtonIcon);
                }
            }
        }
        #region Properties
        /// <summary>
        /// Four stroke presets created with each view instance. The constructor passes these
        /// instances to the stroke collection it gives the configuration, and
        /// UpdateDrawingToolsIcons later sets their icon properties. Each string argument is a WPF
        /// pack URI into an assembly's resources.
        /// </summary>
        private IFWStrokeInfo m_refPenStroke = new IFWStrokeInfo(5, 5, 1.0, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt1.png", false);
        /// <summary>
        /// The last argument is true for the highlighter and both brushes and false for the pen,
        /// and the numeric arguments grow from the pen to the large brush.
        /// </summary>
        private IFWStrokeInfo m_refHighlighterStroke = new IFWStrokeInfo(12, 12, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt2.png", true);
        private IFWStrokeInfo m_refBrushLightStroke = new IFWStrokeInfo(20, 20, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt3.png", true);
        private IFWStrokeInfo m_refBrushLargeStroke = new IFWStrokeInfo(30, 30, 0.7, "pack://application:,,,/IFWControls;Component/Resources/Bitmaps/Annotations/pt4.png", true);
        #endregion

        #region Fields
        /// <summary>
        /// Starts true, so container buttons are shown by default.
        /// </summary>
        protected bool m_refShowContainerButtons = true;
        protected double m_refToolButtonsRadius = 5.0;
        /// <summary>
        /// Each IFWColor default is built from an ARGB hex string, so every view instance gets its
        /// own IFWColor objects.
        /// </summary>
        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");
        protected bool m_refShowToolButtons = true;
        protected bool m_refShowDrawingLabel = true;
        /// <summary>
        /// The label defaults come from constants on IFWAnnotationConfiguration.
        /// </summary>
        protected string m_refDrawingLabel = IFWAnnotationConfiguration.DRAWING_LABEL;
        protected string m_refEraseAllLabel = IFWAnnotationConfiguration.ERASE_ALL_LABEL;
        protected IFWColor m_refStrokeColor = new IFWColor("#FF000000");
        /// <summary>
        /// Starts at 1.0, the lower end of the 1 to 40 range declared on StrokeWidth.
        /// </summary>
        protected double m_refStrokeWidth = 1.0;
        protected IFWInkEditingMode m_refEditingMode = IFWInkEditingMode.Ink;
        protected IFWColor m_refAnnotationVeilColor = new IFWColor("#40FFFFFF");

        /// <summary>
        /// 10.0 lies inside the 0 to 60 range declared on ControlsRadius.
        /// </summary>
        protected double m_refControlsRadius = 10.0;
        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");
        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");
        protected IFWColor m_refTrackingBarFontColor = new IFWColor("#FFFFFFFF");
        /// <summary>
        /// These four flags start true, unlike the unset flags further down, which start false.
        /// </summary>
        protected bool m_refShowControls = true;
        protected bool m_refShowControlsButtons = true;
        protected IFWColor m_refSimulatedBackgroundColor = new IFWColor("#FFE8E8E8");
        protected bool m_refAreButtonsChecked = true;
        /// <summary>
        /// Backing fields of the remaining properties; they start at their type's default.
        /// </summary>
        protected Uri m_refAnnotationBrushLargeIcon;
        protected Uri m_refAnnotationBrushLargeIconSelected;
        protected Uri m_refAnnotationBrushLightIcon;
        protected Uri m_refAnnotationBrushLightIconSelected;
        /// <summary>
        /// Holds the configuration that HandleAnnotationConfigurationChanged has added a reference
        /// to.
        /// </summary>
        protected IFWAssetAnnotationConfiguration m_refAnnotationConfiguration;
        protected Uri m_refAnnotationEraserIcon;
        protected Uri m_refAnnotationEraserIconSelected;
        protected Uri m_refAnnotationHighlighterIcon;
        protected Uri m_refAnnotationHighlighterIconSelected;
        protected Uri m_refAnnotationPenIcon;
        protected Uri m_refAnnotationPenIconSelected;
        protected Uri m_refAnnotationTakeSnapshotIcon;
        protected Uri m_refAnnotationWipeIcon;
        protected IFWColorCollection m_refAvailableColors;
        protected IFWStrokeInfoCollection m_refAvailableStrokes;
        protected bool m_refControlsFlat;
        protected bool m_refControlsShadow;
        protected Uri m_refDrawingToolsIcon;
        protected Uri m_refDrawingToolsIconActivated;
        protected Uri m_refExportButtonIcon;
        protected Uri m_refExportButtonIconSelected;
        protected bool m_refIsToolActivated;
        protected System.Uri m_refKeyboardButtonIcon;
        protected System.Uri m_refMuteIcon;
        protected Uri m_refNavigationIcon;
        protected System.Uri m_refPauseButtonIcon;
        protected System.Uri m_refPlayButtonIcon;
        protected System.Uri m_refRefreshButtonIcon;
        protected Uri m_refResetButtonIcon;
        protected System.Uri m_refRewindButtonIcon;
        protected bool m_refShowDrawingGrid;
        protected bool m_refShowDrawingTools;
        protected Uri m_refStopLoadingButtonIcon;
        protected System.Uri m_refVolumeLevel1Icon;
        protected System.Uri m_refVolumeLevel2Icon;
        protected System.Uri m_refVolumeLevel3Icon;
        /// <summary>
        /// Handlers of the typed changed events whose add and remove accessors name them.
        /// </summary>
        private IFWPropertyChangedEventHandler<IFWColor> ca;
        private IFWPropertyChangedEventHandler<Uri> cb;
        private IFWPropertyChangedEventHandler<Uri> cc;
        private IFWPropertyChangedEventHandler<Uri> cd;
        private IFWPropertyChangedEventHandler<Uri> ce;
        private IFWPropertyChangedEventHandler<Uri> cf;
        private IFWPropertyChangedEventHandler<Uri> cg;
        private IFWPropertyChangedEventHandler<Uri> ch;
        private IFWPropertyChangedEventHandler<Uri> ci;
        private IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> cs;
        private IFWPropertyChangedEventHandler<bool> ct;
        private IFWPropertyChangedEventHandler<bool> cu;
        private IFWPropertyChangedEventHandler<string> cv;
        private IFWPropertyChangedEventHandler<string> cw;
        private IFWPropertyChangedEventHandler<Uri> cx;
        private IFWPropertyChangedEventHandler<Uri> cy;
        private IFWPropertyChangedEventHandler<IFWColor> cz;
        private IFWPropertyChangedEventHandler<double> da;
        private IFWPropertyChangedEventHandler<IFWInkEditingMode> db;
        private IFWPropertyChangedEventHandler<SellaNex.Common.IFWColor> dk;
        private IFWPropertyChangedEventHandler<System.Uri> dl;
        private IFWPropertyChangedEventHandler<System.Uri> dm;
        private IFWPropertyChangedEventHandler<System.Uri> dn;
        private IFWPropertyChangedEventHandler<System.Uri> dp;
        private IFWPropertyChangedEventHandler<System.Uri> dq;
        private IFWPropertyChangedEventHandler<System.Uri> dr;
        private IFWPropertyChangedEventHandler<System.Uri> ds;
        private IFWPropertyChangedEventHandler<System.Uri> dt;
        #endregion

        #region Constructors

        /// <summary>
        /// Field initializers, including the four stroke presets, run before base(). The body then
        /// activates the tool, builds the annotation configuration and calls
        /// UpdateColorsForBinding.
        /// </summary>
        public IFWExperienceStyleAssetViewVM()
            : base()
        {
            // Goes through the setter, so Validate, Handle and both notifications run. Overrides
            // of those virtual methods in a derived class run here, before the derived constructor
            // body.
            IsToolActivated = true;
            // The object initializer fills AvailableStrokes before the result is assigned, so
            // HandleAnnotationConfigurationChanged calls AddReference on a configuration that
            // already has its strokes. The old value is null, so nothing is released.
            AnnotationConfiguration = new IFWAssetAnnotationConfiguration(this, true)
            {
                AvailableStrokes = new IFWStrokeInfoCollection()
                {
                    m_refPenStroke,
                    m_refHighlighterStroke,
                    m_refBrushLightStroke,
                    m_refBrushLargeStroke
                }
            };

            // With a null argument UpdateColorsForBinding assigns nothing, so the four
            // container-button colours keep their defaults here. They are filled once
            // OnContainerInterfaceChanged sees a pinnable container.
            UpdateColorsForBinding(null);
        }

        #endregion

        #region PropertyChangedEvents

        /// <summary>
        /// A field-like event for RefreshButtonIcon, whose property is declared above.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> RefreshButtonIconChanged;

        protected void RaiseRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (RefreshButtonIconChanged != null)
            {
                RefreshButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Uri's != compares values, so a URI equal to the current one is rejected.
        /// </summary>
        protected virtual bool ValidateRefreshButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleRefreshButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Starts null and has composer role Icon. Its hooks are empty, so the value is only stored
        /// and announced.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates stop loading button icon", DisplayedName = "Stop loading",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Icon, IsBrowsable = true)]
        public Uri StopLoadingButtonIcon
        {
            get { return m_refStopLoadingButtonIcon; }
            set
            {
                Uri refOldValue = m_refStopLoadingButtonIcon;
                if (this.ValidateStopLoadingButtonIconChange(refOldValue, value))
                {
                    m_refStopLoadingButtonIcon = value;
                    this.HandleStopLoadingButtonIconChanged(refOldValue, m_refStopLoadingButtonIcon);
                    this.NotifyPropertyChanged("StopLoadingButtonIcon");
                    this.RaiseStopLoadingButtonIconChanged(refOldValue, m_refStopLoadingButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> StopLoadingButtonIconChanged;

        protected void RaiseStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (StopLoadingButtonIconChanged != null)
            {
                StopLoadingButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStopLoadingButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleStopLoadingButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Starts null. It follows the same pattern as StopLoadingButtonIcon, with an empty hook.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates navigation icon", DisplayedName = "Navigation",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Icon, IsBrowsable = true)]
        public Uri NavigationIcon
        {
            get { return m_refNavigationIcon; }
            set
            {
                Uri refOldValue = m_refNavigationIcon;
                if (this.ValidateNavigationIconChange(refOldValue, value))
                {
                    m_refNavigationIcon = value;
                    this.HandleNavigationIconChanged(refOldValue, m_refNavigationIcon);
                    this.NotifyPropertyChanged("NavigationIcon");
                    this.RaiseNavigationIconChanged(refOldValue, m_refNavigationIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> NavigationIconChanged;

        protected void RaiseNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (NavigationIconChanged != null)
            {
                NavigationIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateNavigationIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleNavigationIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Shown in the composer as Reset 3D. It starts null and has an empty hook.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(Description = "Indicates reset button icon", DisplayedName = "Reset 3D",
            Category = "Controls", Role = SellaNex.SystemCore.Reflection.IFWComposerResourceRole.Icon, IsBrowsable = true)]
        public Uri ResetButtonIcon
        {
            get { return m_refResetButtonIcon; }
            set
            {
                Uri refOldValue = m_refResetButtonIcon;
                if (this.ValidateResetButtonIconChange(refOldValue, value))
                {
                    m_refResetButtonIcon = value;
                    this.HandleResetButtonIconChanged(refOldValue, m_refResetButtonIcon);
                    this.NotifyPropertyChanged("ResetButtonIcon");
                    this.RaiseResetButtonIconChanged(refOldValue, m_refResetButtonIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> ResetButtonIconChanged;

        protected void RaiseResetButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (ResetButtonIconChanged != null)
            {
                ResetButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateResetButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleResetButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        /// <summary>
        /// Starts true and uses the simple compare, store, notify and raise path without hooks.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        public bool ShowControls
        {
            get
            {
                return m_refShowControls;
            }
            set
            {
                bool refOldValue = m_refShowControls;
                if (m_refShowControls != value)
                {
                    m_refShowControls = value;
                    this.NotifyPropertyChanged("ShowControls");
                    this.RaiseShowControlsChanged(refOldValue, m_refShowControls);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsChanged != null)
            {
                ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts true. The composer attribute sets IsBrowsable to false, and the setter follows
        /// the same hook-free path.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show control buttons", IsBrowsable = false)]
        public bool ShowControlsButtons
        {
            get
            {
                return m_refShowControlsButtons;
            }
            set
            {
                bool refOldValue = m_refShowControlsButtons;
                if (m_refShowControlsButtons != value)
                {
                    m_refShowControlsButtons = value;
                    this.NotifyPropertyChanged("ShowControlsButtons");
                    this.RaiseShowControlsButtonsChanged(refOldValue, m_refShowControlsButtons);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ShowControlsButtonsChanged;

        protected void RaiseShowControlsButtonsChanged(bool refOldValue, bool refNewValue)
        {
            if (ShowControlsButtonsChanged != null)
            {
                ShowControlsButtonsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// The field starts from an ARGB hex string. The composer lists it under Appearance with a
        /// Background color subcategory.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Simulate background color", IsBrowsable = true, Category = "Appearance", SubCategory = "Background color")]
        public IFWColor SimulatedBackgroundColor
        {
            get
            {
                return m_refSimulatedBackgroundColor;
            }
            set
            {
                IFWColor refOldValue = m_refSimulatedBackgroundColor;
                if (m_refSimulatedBackgroundColor != value)
                {
                    m_refSimulatedBackgroundColor = value;
                    this.NotifyPropertyChanged("SimulatedBackgroundColor");
                    this.RaiseSimulatedBackgroundColorChanged(refOldValue, m_refSimulatedBackgroundColor);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWColor> SimulatedBackgroundColorChanged;

        protected void RaiseSimulatedBackgroundColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (SimulatedBackgroundColorChanged != null)
            {
                SimulatedBackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Starts true. The composer attribute sets IsBrowsable to false, and the setter follows
        /// the simple path with the bool flip rule.
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Are buttons checked", IsBrowsable = false)]
        [IFWViewModelInterfaceProperty]
        public bool AreButtonsChecked
        {
            get
            {
                return m_refAreButtonsChecked;
            }
            set
            {
                bool refOldValue = m_refAreButtonsChecked;
                if (m_refAreButtonsChecked != value)
                {
                    m_refAreButtonsChecked = value;
                    this.NotifyPropertyChanged("AreButtonsChecked");
                    this.RaiseAreButtonsCheckedChanged(refOldValue, m_refAreButtonsChecked);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AreButtonsCheckedChanged;

        protected void RaiseAreButtonsCheckedChanged(bool refOldValue, bool refNewValue)
        {
            if (AreButtonsCheckedChanged != null)
            {
                AreButtonsCheckedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region Containers
        /// <summary>
        /// Runs when the parent visual reports a new container, once HandleParentVisualChanged has
        /// subscribed to that parent. It moves the four colour subscriptions from the old container
        /// to the new one and then copies the new colours.
        /// </summary>
        private void OnContainerInterfaceChanged(object sender, IFWPropertyChangedEventArgs<IFWContainerVM> args)
        {
            // `is` is false for null, so a missing old container, or one of another type, is
            // skipped. Removal uses new delegate instances; delegates compare equal by target and
            // method, so the handlers added earlier are detached.
            if(args.OldValue is IFWPinnableScatterViewContainerVM)
            {
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsFillColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsFillColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsOutlineColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsOutlineColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsPressedColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsPressedColorChanged);
                (args.OldValue as IFWPinnableScatterViewContainerVM).DisplayButtonsCheckedColorChanged -= new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsCheckedColorChanged);
            }
            // Only pinnable scatter-view containers expose the display-button colours. For any
            // other new container no subscriptions are made, and the mirrored colours keep their
            // last values.
            if(args.NewValue is IFWPinnableScatterViewContainerVM)
            {
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsFillColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsFillColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsOutlineColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsOutlineColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsPressedColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsPressedColorChanged);
                (args.NewValue as IFWPinnableScatterViewContainerVM).DisplayButtonsCheckedColorChanged += new IFWPropertyChangedEventHandler<IFWColor>(OnContainerVMDisplayButtonsCheckedColorChanged);
                // Copies the new container's current colours immediately, so the mirrors match it
                // without waiting for one of its colour events.
                UpdateColorsForBinding(args.NewValue as IFWPinnableScatterViewContainerVM);
            }
        }

        /// <summary>
        /// Whichever colour changed, all four mirrors are recomputed. If the sender is not a
        /// pinnable container, the cast yields null and UpdateColorsForBinding does nothing.
        /// </summary>
        private void OnContainerVMDisplayButtonsOutlineColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding(sender as SellaNex.Assets.Containers.IFWPinnableScatterViewContainerVM);
        }

        /// <summary>
        /// Same full recomputation as the outline handler, driven by the sender cast.
        /// </summary>
        private void OnContainerVMDisplayButtonsFillColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding(sender as SellaNex.Assets.Containers.IFWPinnableScatterViewContainerVM);
        }

        #endregion
        /// <summary>
        /// Static tree-event descriptors shared by all instances, both with bubbling routing. The
        /// add and remove accessors and the raise methods pass them to the base class.
        /// </summary>
        public static IFWTreeEvent DrawingModeActivatedTreeEvent = new IFWTreeEvent("DrawingModeActivated", IFWRoutingMode.Bubbling);
        public static IFWTreeEvent DrawingModeDeactivatedTreeEvent = new IFWTreeEvent("DrawingModeDeactivated", IFWRoutingMode.Bubbling);

        #region ColorsChanged
        /// <summary>
        /// Refreshes all four mirrors from the sending container when its checked colour changes.
        /// </summary>
        private void OnContainerVMDisplayButtonsCheckedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding((sender as IFWPinnableScatterViewContainerVM));
        }

        /// <summary>
        /// Refreshes all four mirrors from the sending container when its pressed colour changes.
        /// </summary>
        private void OnContainerVMDisplayButtonsPressedColorChanged(object sender, IFWPropertyChangedEventArgs<IFWColor> args)
        {
            UpdateColorsForBinding((sender as IFWPinnableScatterViewContainerVM));
        }

        /// <summary>
        /// Keeps the container subscription in step with the parent visual.
        /// </summary>
        protected override void HandleParentVisualChanged(IFWVisualVM refOldValue, IFWVisualVM refNewValue)
        {
            // The base implementation runs first, before this view adjusts its own subscriptions.
            base.HandleParentVisualChanged(refOldValue, refNewValue);

            // Unsubscribes from the previous parent, so a view that has moved stops reacting to
            // its former parent's container changes.
            if (refOldValue is IFWContainableVisualVM)
            {
                (refOldValue as IFWContainableVisualVM).ContainerInterfaceChanged -= OnContainerInterfaceChanged;
            }

            // Only containable parents report container changes; other parents leave the view
            // without this subscription.
            if (refNewValue is IFWContainableVisualVM)
            {
                (refNewValue as IFWContainableVisualVM).ContainerInterfaceChanged += OnContainerInterfaceChanged;
            }
        }

        /// <summary>
        /// Translates the container's IFWColor values into WPF Colors through their A, R, G and B
        /// components. For example, a fill colour with A 128, R 255, G 0 and B 0 becomes
        /// Color.FromArgb(128, 255, 0, 0) in ContainerButtonsBackgroundColor.
        /// </summary>
        private void UpdateColorsForBinding(IFWPinnableScatterViewContainerVM refPinnableContainerVM = null)
        {
            // A null argument, whether passed by the constructor or produced by a failed cast,
            // leaves all four properties unchanged.
            if (refPinnableContainerVM != null)
            {
                // Each assignment goes through the property setter, so only colours that differ
                // from the current mirror raise NotifyPropertyChanged.
                ContainerButtonsBackgroundColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsFillColor.A, 
                    refPinnableContainerVM.DisplayButtonsFillColor.R,
                    refPinnableContainerVM.DisplayButtonsFillColor.G,
                    refPinnableContainerVM.DisplayButtonsFillColor.B);

                ContainerButtonsBorderColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsOutlineColor.A,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.R,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.G,
                    refPinnableContainerVM.DisplayButtonsOutlineColor.B);

                ContainerButtonsPressedColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsPressedColor.A,
                    refPinnableContainerVM.DisplayButtonsPressedColor.R,
                    refPinnableContainerVM.DisplayButtonsPressedColor.G,
                    refPinnableContainerVM.DisplayButtonsPressedColor.B);

                ContainerButtonsCheckedColor = System.Windows.Media.Color.FromArgb(
                    refPinnableContainerVM.DisplayButtonsCheckedColor.A,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.R,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.G,
                    refPinnableContainerVM.DisplayButtonsCheckedColor.B);
            }
        }
        #endregion

        #region ConfigurationModel
        /// <summary>
        /// Pushes the current drawing-tool icons into the annotation configuration and the four
        /// stroke presets. Every drawing-tool icon hook calls it, so each icon change rewrites all
        /// of these values. It reads AnnotationConfiguration, which the constructor sets.
        /// </summary>
        private void UpdateDrawingToolsIcons()
        {
            // The drawing-tools icons are handed over as Uri values.
            AnnotationConfiguration.DrawingToolsIcon = DrawingToolsIcon;
            AnnotationConfiguration.DrawingToolsIconActivated = DrawingToolsIconActivated;

            // The stroke presets take string icons, so each Uri is converted with ToString; every
            // preset gets a normal and a selected icon.
            m_refPenStroke.StrokeIcon = AnnotationPenIcon.ToString();
            m_refPenStroke.SelectedStrokeIcon = AnnotationPenIconSelected.ToString();
            m_refHighlighterStroke.StrokeIcon = AnnotationHighlighterIcon.ToString();
            m_refHighlighterStroke.SelectedStrokeIcon = AnnotationHighlighterIconSelected.ToString();
            m_refBrushLightStroke.StrokeIcon = AnnotationBrushLightIcon.ToString();
            m_refBrushLightStroke.SelectedStrokeIcon = AnnotationBrushLightIconSelected.ToString();
            m_refBrushLargeStroke.StrokeIcon = AnnotationBrushLargeIcon.ToString();
            m_refBrushLargeStroke.SelectedStrokeIcon = AnnotationBrushLargeIconSelected.ToString();
            // The eraser, wipe and snapshot icons go to the configuration as Uri values, not to
            // any stroke preset.
            AnnotationConfiguration.EraserIcon = AnnotationEraserIcon;
            AnnotationConfiguration.EraserIconSelected = AnnotationEraserIconSelected;       
            AnnotationConfiguration.WipeIcon = AnnotationWipeIcon;
            AnnotationConfiguration.TakeSnapshotIcon = AnnotationTakeSnapshotIcon;
        }
        #endregion
    }
}
