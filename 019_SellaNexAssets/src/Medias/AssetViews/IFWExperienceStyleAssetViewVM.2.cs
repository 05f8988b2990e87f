using System;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Contracts.Medias;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore.Reflection;

namespace SellaNex.Assets.Medias.AssetViews
{
    /// <summary>
    /// View model class of style  <see cref="IIFWExperienceStyleAssetContract"/>.
    /// </summary> 
    public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>,
                                                 IIFWControlsBarAssetView,
                                                 IIFWAnnotateConfigurableAssetView,
                                                 IIFWToolAssetView
    {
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
                // The comparison is by reference, because both sides are cast to object. A
                // different IFWColor instance holding the same colour still counts as a change, so
                // both notifications fire. Assigning the instance already held does nothing.
                if ((object)m_refToolButtonsPressedColor != (object)value)
                {
                    // The field is written before either notification, so handlers that read
                    // ToolButtonsPressedColor already see the new value.
                    m_refToolButtonsPressedColor = value;

                    // The property-changed notification goes out before the typed event. Unlike
                    // the icon setters, nothing refreshes the drawing tool icons here.
                    NotifyPropertyChanged("ToolButtonsPressedColor");
                    // The old value is captured before the field is overwritten, so handlers get
                    // both the previous and the new instance.
                    RaiseToolButtonsPressedColorChanged(refOldValue, m_refToolButtonsPressedColor);
                }
            }
        }
		
        /// <summary>
        /// Occurs when [tool buttons pressed color changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsPressedColorChanged
        {
            // Subscribers are kept in a backing delegate field, so adding the same handler twice
            // makes it run twice per change.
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
            // With no subscriber the event is skipped, and the property-changed notification
            // already sent is unaffected.
            if (ca != null)
            {
                // The sender is always this view model, and the arguments carry the old and new
                // colour as passed by the setter.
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
            get
            {
                return m_refExportButtonIcon;
            }
            set
            {
                Uri refOldValue = m_refExportButtonIcon;
                // The validator decides whether anything happens. When it returns false the field
                // stays as it was, and no icon refresh, notification or event follows.
                if (this.ValidateExportButtonIconChange(refOldValue, value))
                {
                    // The new value is stored before the handler runs, so UpdateDrawingToolsIcons
                    // reads the new export icon.
                    m_refExportButtonIcon = value;
                    // The icons are refreshed before listeners are told, so bindings that react to
                    // the notification see icons that already reflect the change.
                    this.HandleExportButtonIconChanged(refOldValue, this.m_refExportButtonIcon);
                    // The name passed here must match the property name exactly, or bindings on
                    // ExportButtonIcon will not update.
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
                // Listeners get the old and new Uri. Either may be null when the icon is cleared
                // or first set.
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
            // Uri's inequality operator compares values, not references. Two separate Uri
            // instances with the same address therefore count as no change, and null to null is no
            // change either. Overrides can tighten this rule, but returning true for equal values
            // triggers a needless refresh and notifications.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleExportButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Every icon property routes through this one refresh. An override that does not call
            // the base method leaves the drawing tool icons stale after this change.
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
                // The same guard applies as for the normal icon. A rejected or equal value leaves
                // the selected icon and all listeners untouched.
                if (this.ValidateExportButtonIconSelectedChange(refOldValue, value))
                {
                    // Stored first, so the refresh below sees the selected export icon as it is
                    // now.
                    m_refExportButtonIconSelected = value;
                    // The refresh runs before the notification and the event, in the same order as
                    // the other icon setters.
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
            // The check is by value and null-safe, so clearing an already empty icon raises
            // nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the export button icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleExportButtonIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            // The selected icon feeds the same refresh as the normal one. Dropping the call here
            // means selection icons update only when some other icon changes.
            UpdateDrawingToolsIcons();
        }
        
        /// <summary>
        /// <para>Gets or sets the annotation pen icon.</para>
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the icon of the annotation pen", DisplayedName = "Pen", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri AnnotationPenIcon
        {
            get
            {
                return m_refAnnotationPenIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationPenIcon;
                // A false result skips storing the value, the refresh and both notifications.
                if (this.ValidateAnnotationPenIconChange(refOldValue, value))
                {
                    // The field is set before the handler, so the pen icon used during the refresh
                    // is the requested one.
                    m_refAnnotationPenIcon = value;
                    // The refresh comes before listeners are told, so they see updated drawing
                    // tool icons.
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
            // This compares Uri values, so an equal address in a new instance is ignored.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation pen icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationPenIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // An override must keep this call, or the pen icon change is not reflected in the
            // drawing tools.
            UpdateDrawingToolsIcons();
        }

        /// <summary>
        /// <para>Gets or sets the annotation pen icon when it is selected.</para>
        /// </summary>
        [IFWComposer(Description = "Indicates the icon of the annotation pen when it's selected", DisplayedName = "Selected pen", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty]
        public Uri AnnotationPenIconSelected
        {
            get
            {
                return m_refAnnotationPenIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationPenIconSelected;
                // The same guard as the other icons. Equal or rejected values cause no side
                // effects.
                if (this.ValidateAnnotationPenIconSelectedChange(refOldValue, value))
                {
                    // The field is stored first, so the refresh and the handlers read the new
                    // selected pen icon.
                    m_refAnnotationPenIconSelected = value;
                    // The refresh precedes the notifications, as with every icon property.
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
            // Value comparison of Uri, which is null-safe on both sides.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation pen icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationPenIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            // The selected pen icon shares the common refresh. Removing this call leaves the
            // selection state showing the old image.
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
            get
            {
                return m_refAnnotationHighlighterIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationHighlighterIcon;
                // If the validator rejects the value, the highlighter icon and its listeners are
                // left untouched.
                if (this.ValidateAnnotationHighlighterIconChange(refOldValue, value))
                {
                    // Stored before the handler so the refresh uses the new highlighter icon.
                    m_refAnnotationHighlighterIcon = value;
                    // The refresh runs ahead of the notification and the event, so listeners
                    // observe refreshed icons.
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
            // Uri values are compared, not instances. Null to null is not a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation highlighter icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationHighlighterIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // An override that skips this call leaves the highlighter icon out of the drawing
            // tools until another icon changes.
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
            get
            {
                return m_refAnnotationHighlighterIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationHighlighterIconSelected;
                // The same guard as for the normal highlighter icon.
                if (this.ValidateAnnotationHighlighterIconSelectedChange(refOldValue, value))
                {
                    // Stored first, so the refresh reads the new selected highlighter icon.
                    m_refAnnotationHighlighterIconSelected = value;
                    // The refresh comes before listeners are notified, matching the other icon
                    // setters.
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
            // Value comparison of Uri, so an equal address set again triggers nothing.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation highlighter icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationHighlighterIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            // Shares the common refresh. Keep this call in overrides, or the selected highlighter
            // will not update.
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
            get
            {
                return m_refAnnotationBrushLightIcon;
            }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLightIcon;
                // A false result leaves the light brush icon and all listeners unchanged.
                if (this.ValidateAnnotationBrushLightIconChange(refOldValue, value))
                {
                    // Stored before the handler so the refresh uses the requested light brush
                    // icon.
                    m_refAnnotationBrushLightIcon = value;
                    // The refresh precedes both notifications, so bound views see up-to-date tool
                    // icons.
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
            // Uri value comparison, which is null-safe. Only a different address or a switch to or
            // from null passes.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation brush light icon changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationBrushLightIconChanged(Uri refOldValue, Uri refNewValue)
        {
            // Overrides must keep this refresh, or the light brush icon is not applied to the
            // drawing tools.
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
            get
            {
                return m_refAnnotationBrushLightIconSelected;
            }
            set
            {
                Uri refOldValue = m_refAnnotationBrushLightIconSelected;
                // The same guard as the normal light brush icon. A rejected value has no side
                // effects.
                if (this.ValidateAnnotationBrushLightIconSelectedChange(refOldValue, value))
                {
                    // The field is written first, so the refresh reads the new selected light
                    // brush icon.
                    m_refAnnotationBrushLightIconSelected = value;
                    // The refresh runs before the notification and the event, in the order used
                    // throughout this class.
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
            // Uri values are compared, so a new instance with the same address is not a change.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Handles the annotation brush light icon selected changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleAnnotationBrushLightIconSelectedChanged(Uri refOldValue, Uri refNewValue)
        {
            // The last icon property also funnels into the shared refresh. Without it the selected
            // light brush image stays stale.
            UpdateDrawingToolsIcons();
        }

        #endregion

        #endregion
    }
}
