using System;

using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.Common;

using SellaNex.Attributes;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Inputs;

namespace SellaNex.Presentation.Views
{
	public partial class ScreenViewVM : IFWAbstractViewVM
  , IIFWAnnotateConfigurableAssetView
  , IIFWToolAssetView
  , IIFWInputHost
  , ServicesLocator.Interfaces.IIFWServicesClient
  {


		#region Tool buttons style

		#region Properties

    /*!
      Event notifying that the color highlighting the activated tool buttons has changed.
    */
    public event IFWPropertyChangedEventHandler<IFWColor>   ToolButtonsActivatedColorChanged;
    /*!
      Gets or sets the color highlighting the pressed tool buttons.
    */
    [IFWViewModelInterfaceProperty]
    [IFWComposer(DisplayedName = "Pressed color", IsBrowsable = true, Category = "Tools", SubCategory = "Tool buttons style")]
    public IFWColor                                               ToolButtonsPressedColor { get { return m_refToolButtonsPressedColor; } set { IFWColor l_refOldValue = m_refToolButtonsPressedColor; if (m_refToolButtonsPressedColor != value) { m_refToolButtonsPressedColor = value; NotifyPropertyChanged("ToolButtonsPressedColor"); RaiseToolButtonsPressedColorChanged(l_refOldValue, m_refToolButtonsPressedColor); } } }
    /*!
      Event notifying that the ToolButtonsPressedColor has changed its value.
    */
    public event IFWPropertyChangedEventHandler<IFWColor>         ToolButtonsPressedColorChanged;


		#endregion

		#region Event raisers

    /*!
      Raiser of the ToolButtonsActivatedColorChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see ToolButtonsActivatedColorChanged
    */
    protected void RaiseToolButtonsActivatedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
    {
      // With no subscribers nothing is created or raised. The args carry the old value first and
      // the new value second.
      if (ToolButtonsActivatedColorChanged != null)
        ToolButtonsActivatedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
    }

    /*!
      Raiser of the ToolButtonsPressedColorChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see ToolButtonsPressedColorChanged
    */
    protected void RaiseToolButtonsPressedColorChanged(IFWColor refOldValue, IFWColor refNewValue)
    {
      // Called from ToolButtonsPressedColor's setter only when the value differs by IFWColor's !=
      // operator, and after NotifyPropertyChanged. The args hand subscribers both values so they
      // need not keep the previous one.
      if (ToolButtonsPressedColorChanged != null)
        ToolButtonsPressedColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
    }

		#endregion

		#endregion


		#region IIFWAnnotateConfigurableAssetView's members

		#region IIFWAnnotateConfigurableAssetView property members

    #region ShowDrawingTools property members

    /// <summary>
    /// The property is virtual, so a derived view model can replace the whole setter, including the
    /// order of handler, NotifyPropertyChanged and ShowDrawingToolsChanged.
    /// </summary>
    [IFWComposer(DisplayedName = "Show drawing tools", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools")]
    [IFWViewModelInterfaceProperty]
    public virtual bool ShowDrawingTools
    {
      get
      {
        return m_refShowDrawingTools;
      }
      set
      {
        // Unlike the setters guarded by a Validate hook, this one has no equality check. Assigning
        // the current value still runs HandleShowDrawingToolsChanged, NotifyPropertyChanged and
        // ShowDrawingToolsChanged, with old and new values equal.
        bool l_refOldValue = m_refShowDrawingTools;
        m_refShowDrawingTools = value;

        // The hook runs after the field is assigned and before any listener is told. An override
        // therefore sees the new value in m_refShowDrawingTools, and whatever it changes is
        // already in place when bound views and ShowDrawingToolsChanged subscribers react.
        HandleShowDrawingToolsChanged(l_refOldValue, m_refShowDrawingTools);

        NotifyPropertyChanged("ShowDrawingTools");
        RaiseShowDrawingToolsChanged(l_refOldValue, m_refShowDrawingTools);
      }
    }

    /*!
      Event notifying that the ShowDrawingTools has changed its value.
    */
    public event IFWPropertyChangedEventHandler<bool>           ShowDrawingToolsChanged;

    /// <summary>
    /// The ShowDrawingTools setter calls this after NotifyPropertyChanged.
    /// </summary>
    protected void RaiseShowDrawingToolsChanged(bool refOldValue, bool refNewValue)
    {
      if (ShowDrawingToolsChanged != null)
      {
        ShowDrawingToolsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /*!
      Function called by ShowDrawingTools's setter before notifying external host.
      \param[in] refOldValue ShowDrawingTools's value before set.
      \param[in] refNewValue ShowDrawingTools's value after set.
    */
    protected virtual void HandleShowDrawingToolsChanged(bool refOldValue, bool refNewValue)
    {
    }

    #endregion


    /*!
      Gets or sets the colors available at the Drawing tools.
    */
    [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available colors", Description = "Available colors.", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public IFWColorCollection                                       AvailableColors
    {
      get
      {
        return m_refAvailableColors;
      }
      set
      {
        // The old reference is taken before validation so that the Validate hook, the handler and
        // the event args all receive the previous collection after the field has been replaced.
        IFWColorCollection l_refOldValue = m_refAvailableColors;
        if (ValidateAvailableColorsChange(l_refOldValue, value))
        {
          m_refAvailableColors = value;
          // The handler runs before NotifyPropertyChanged and the typed event, so an override can
          // adjust state that listeners will read when they react.
          HandleAvailableColorsChanged(l_refOldValue, m_refAvailableColors);
          NotifyPropertyChanged("AvailableColors");
          RaiseAvailableColorsChanged(l_refOldValue, m_refAvailableColors);
        }
      }
    }


    public event IFWPropertyChangedEventHandler<IFWColorCollection> AvailableColorsChanged;

    /*!
      Raiser of the AvailableColorsChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see AvailableColorsChanged
    */
    protected void RaiseAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
    {
      if (AvailableColorsChanged != null)
        AvailableColorsChanged(this, new IFWPropertyChangedEventArgs<IFWColorCollection>(refOldValue, refNewValue));
    }

    /*!
      Function called by AvailableColors's setter before changing its value while setting it.
      \param[in] refOldValue AvailableColors's value before set.
      \param[in] refRequestedValue AvailableColors's value that generates the set.
      \return True if the property AvailableColors can be set to the value \a refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateAvailableColorsChange(IFWColorCollection refOldValue, IFWColorCollection refRequestedValue)
    {
      // By default a set is accepted only when the requested value differs by IFWColorCollection's
      // != operator. Whether a new instance holding the same colours counts as a change depends on
      // that operator. An override returning false leaves the field unchanged and skips the
      // handler and both notifications.
      return refOldValue != refRequestedValue;
    }

    /*!
      Function called by AvailableColors's setter after changing its value.
      \param[in] refOldValue AvailableColors's value before set.
      \param[in] refNewValue AvailableColors's value after set.
    */
    protected virtual void HandleAvailableColorsChanged(IFWColorCollection refOldValue, IFWColorCollection refNewValue)
    {
    }


    /*!
      Gets or sets the widths available at the Drawing tools.
    */
    [IFWComposer(Category = "Tools", SubCategory = "Drawing tools", Family = " ", DisplayedName = "Available widths", Description = "Available widths.", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public IFWStrokeInfoCollection                                      AvailableStrokes
    {
      get
      {
        return m_refAvailableStrokes;
      }
      set
      {
        IFWStrokeInfoCollection l_refOldValue = m_refAvailableStrokes;
        if (ValidateAvailableStrokesChange(l_refOldValue, value))
        {
          m_refAvailableStrokes = value;
          // The order of steps matches AvailableColors: assign, handler, NotifyPropertyChanged,
          // then AvailableStrokesChanged, all skipped when validation fails.
          HandleAvailableStrokesChanged(l_refOldValue, m_refAvailableStrokes);
          NotifyPropertyChanged("AvailableStrokes");
          RaiseAvailableStrokesChanged(l_refOldValue, m_refAvailableStrokes);
        }
      }
    }


    public event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection>  AvailableStrokesChanged;

    /*!
      Raiser of the AvailableStrokesChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see AvailableStrokesChanged
    */
    protected void RaiseAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
    {
      if (AvailableStrokesChanged != null)
        AvailableStrokesChanged(this, new IFWPropertyChangedEventArgs<IFWStrokeInfoCollection>(refOldValue, refNewValue));
    }

    /*!
      Function called by AvailableStrokes's setter before changing its value while setting it.
      \param[in] refOldValue AvailableStrokes's value before set.
      \param[in] refRequestedValue AvailableStrokes's value that generates the set.
      \return True if the property AvailableStrokes can be set to the value \a refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateAvailableStrokesChange(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refRequestedValue)
    {
      // Same default rule as AvailableColors, using IFWStrokeInfoCollection's != operator. A
      // rejected set leaves m_refAvailableStrokes and all listeners untouched.
      return refOldValue != refRequestedValue;
    }




    /*!
      Function called by AvailableStrokes's setter after changing its value.
      \param[in] refOldValue AvailableStrokes's value before set.
      \param[in] refNewValue AvailableStrokes's value after set.
    */
    protected virtual void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
    {
    }

    #region ShowDrawingGrid property members

    /// <summary>
    /// Virtual like ShowDrawingTools. An override may reorder or drop the handler and both
    /// notifications, which the base setter always runs.
    /// </summary>
    [IFWComposer(DisplayedName = "Show drawing grid", IsBrowsable = true, Category = "Tools", SubCategory = "Drawing tools")]
    [IFWViewModelInterfaceProperty]
    public virtual bool ShowDrawingGrid
    {
      get
      {
        return m_refShowDrawingGrid;
      }
      set
      {
        // As with ShowDrawingTools, there is no equality check here. Setting the same value still
        // calls the handler and raises both notifications with identical old and new values.
        bool l_refOldValue = m_refShowDrawingGrid;
        m_refShowDrawingGrid = value;

        HandleShowDrawingGridChanged(l_refOldValue, m_refShowDrawingGrid);

        NotifyPropertyChanged("ShowDrawingGrid");
        RaiseShowDrawingGridChanged(l_refOldValue, m_refShowDrawingGrid);
      }
    }

    /*!
      Event notifying that the ShowDrawingGrid has changed its value.
    */
    public event IFWPropertyChangedEventHandler<bool>           ShowDrawingGridChanged;

    protected void RaiseShowDrawingGridChanged(bool refOldValue, bool refNewValue)
    {
      if (ShowDrawingGridChanged != null)
      {
        ShowDrawingGridChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
      }
    }

    /*!
      Function called by ShowDrawingGrid's setter before notifying external host.
      \param[in] refOldValue ShowDrawingGrid's value before set.
      \param[in] refNewValue ShowDrawingGrid's value after set.
    */
    protected virtual void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue)
    {
    }

    #endregion

    #region ShowDrawingLabel

    /*!
      Gets or sets if the drawing mode label must be displayed.
    */
    [IFWComposer(Description = "Indicates if we show drawing mode label or not", DisplayedName = "Show drawing mode label", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public bool ShowDrawingLabel
    {
      get
      {
        return m_refShowDrawingLabel;
      }
      set
      {
        // ShowDrawingLabel is not virtual, so derived classes change its behaviour only through
        // ValidateShowDrawingLabelChange and HandleShowDrawingLabelChanged.
        bool l_refOldValue = m_refShowDrawingLabel;

        if (ValidateShowDrawingLabelChange(l_refOldValue, value))
        {
          m_refShowDrawingLabel = value;
          HandleShowDrawingLabelChanged(l_refOldValue, m_refShowDrawingLabel);
          NotifyPropertyChanged("ShowDrawingLabel");
          RaiseShowDrawingLabelChanged(l_refOldValue, m_refShowDrawingLabel);
        }
      }
    }

    /*!
      Event notifying that the ShowDrawingLabel has changed its value.
    */
    public event IFWPropertyChangedEventHandler<bool>           ShowDrawingLabelChanged;

    /*!
      Raiser of the ShowDrawingLabelChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see ShowDrawingLabelChanged
    */
    protected void RaiseShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
    {
      if (ShowDrawingLabelChanged != null)
        ShowDrawingLabelChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }

    /*!
      Function called by ShowDrawingLabel's setter before changing its value while setting it.
      \param[in] refOldValue ShowDrawingLabel's value before set.
      \param[in] refRequestedValue ShowDrawingLabel's value that generates the set.
      \return True if the property ShowDrawingLabel can be set to the value \a refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateShowDrawingLabelChange(bool refOldValue, bool refRequestedValue)
    {
      // For a bool this default means a set only goes through when the value flips, so assigning
      // true while already true raises nothing.
      return refOldValue != refRequestedValue;
    }

    /*!
      Function called by ShowDrawingLabel's setter after changing its value.
      \param[in] refOldValue ShowDrawingLabel's value before set.
      \param[in] refNewValue ShowDrawingLabel's value after set.
    */
    protected virtual void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
    {
    }
    #endregion

    #region DrawingLabel

    /*!
      Gets or sets the drawing mode label text to display.
    */
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Indicates the drawing mode label text", DisplayedName = "Drawing mode label text", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
    public string DrawingLabel
    {
      get
      {
        return m_refDrawingLabel;
      }
      set
      {
        string l_refOldValue = m_refDrawingLabel;

        if (ValidateDrawingLabelChange(l_refOldValue, value))
        {
          m_refDrawingLabel = value;
          HandleDrawingLabelChanged(l_refOldValue, m_refDrawingLabel);
          NotifyPropertyChanged("DrawingLabel");
          RaiseDrawingLabelChanged(l_refOldValue, m_refDrawingLabel);
        }
      }
    }

    /*!
      Event notifying that the DrawingLabel has changed its value.
    */
    public event IFWPropertyChangedEventHandler<string>         DrawingLabelChanged;

    /*!
      Raiser of the DrawingLabelChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see DrawingLabelChanged
    */
    protected void RaiseDrawingLabelChanged(string refOldValue, string refNewValue)
    {
      if (DrawingLabelChanged != null)
        DrawingLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    /*!
      Function called by DrawingLabel's setter before changing its value while setting it.
      \param[in] refOldValue DrawingLabel's value before set.
      \param[in] refRequestedValue DrawingLabel's value that generates the set.
      \return True if the property DrawingLabel can be set to the value \a refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateDrawingLabelChange(string refOldValue, string refRequestedValue)
    {
      // For strings != compares content, so an equal string held in a different instance is
      // ignored. Null and any non-null string differ, so switching between them is accepted.
      return refOldValue != refRequestedValue;
    }

    /*!
      Function called by DrawingLabel's setter after changing its value.
      \param[in] refOldValue DrawingLabel's value before set.
      \param[in] refNewValue DrawingLabel's value after set.
    */
    protected virtual void HandleDrawingLabelChanged(string refOldValue, string refNewValue)
    {
    }
    #endregion

    #region EraseAllLabel

    /*!
      Gets or sets the erase all label text.
    */
    [IFWComposer(Description = "Indicates the Erase All label text", DisplayedName = "Erase All label text", Category = "Tools", SubCategory = "Drawing tools", IsBrowsable = true)]
    [IFWViewModelInterfaceProperty]
    public string EraseAllLabel
    {
      get
      {
        return m_refEraseAllLabel;
      }
      set
      {
        string l_refOldValue = m_refEraseAllLabel;

        if (ValidateEraseAllLabelChange(l_refOldValue, value))
        {
          m_refEraseAllLabel = value;
          // Overrides see the new label in m_refEraseAllLabel here, before bound views or
          // EraseAllLabelChanged subscribers are told.
          HandleEraseAllLabelChanged(l_refOldValue, m_refEraseAllLabel);

          NotifyPropertyChanged("EraseAllLabel");
          RaiseEraseAllLabelChanged(l_refOldValue, m_refEraseAllLabel);
        }
      }
    }

    /*!
      Event notifying that the EraseAllLabel has changed its value.
    */
    public event IFWPropertyChangedEventHandler<string>         EraseAllLabelChanged;

    /*!
      Raiser of the EraseAllLabelChanged event.
      \param refOldValue The old value of the EraseAllLabel property.
      \param refNewValue The new value of the EraseAllLabel property.
    */
    protected void RaiseEraseAllLabelChanged(string refOldValue, string refNewValue)
    {
      if (EraseAllLabelChanged != null)
        EraseAllLabelChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    /*!
      Function called by EraseAllLabel's setter before changing its value while setting it.
      \param[in] refOldValue EraseAllLabel's value before set.
      \param[in] refRequestedValue EraseAllLabel's value that generates the set.
      \return True if the property EraseAllLabel can be set to the value refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateEraseAllLabelChange(string refOldValue, string refRequestedValue)
    {
      // Same content comparison as DrawingLabel: only a different text, or a switch to or from
      // null, reaches the handler and the notifications.
      return refOldValue != refRequestedValue;
    }

    /*!
      Function called by EraseAllLabel's setter after changing its value.
      \param[in] refOldValue EraseAllLabel's value before set.
      \param[in] refNewValue EraseAllLabel's value after set.
    */
    protected virtual void HandleEraseAllLabelChanged(string refOldValue, string refNewValue)
    {
    }
    #endregion

    #region DrawingToolsIcon

    /*!
      Gets or sets the icon of drawing tools.
    */
    [IFWViewModelInterfaceProperty]
    [IFWComposer(Description = "Indicates the icon of drawing tools", DisplayedName = "Drawing tools", Category = "Tools", SubCategory = "Drawing tools", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
    public Uri DrawingToolsIcon
    {
      get
      {
        return m_refDrawingToolsIcon;
      }
      set
      {
        Uri l_refOldValue = m_refDrawingToolsIcon;

        if (ValidateDrawingToolsIconChange(l_refOldValue, value))
        {
          m_refDrawingToolsIcon = value;
          // The handler receives the stored Uri, which is null when the icon has just been
          // cleared.
          HandleDrawingToolsIconChanged(l_refOldValue, m_refDrawingToolsIcon);
          NotifyPropertyChanged("DrawingToolsIcon");
          RaiseDrawingToolsIconChanged(l_refOldValue, m_refDrawingToolsIcon);
        }
      }
    }

    /*!
      Event notifying that the DrawingToolsIcon has changed its value.
    */
    public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconChanged;

    /*!
      Raiser of the DrawingToolsIconChanged event.

      \param refOldValue The old value for this property.
      \param refNewValue The new value for this property.

      \see DrawingToolsIconChanged
    */
    protected void RaiseDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
    {
      if (DrawingToolsIconChanged != null)
        DrawingToolsIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
    }

    /*!
      Function called by DrawingToolsIcon's setter before changing its value while setting it.
      \param[in] refOldValue DrawingToolsIcon's value before set.
      \param[in] refRequestedValue DrawingToolsIcon's value that generates the set.
      \return True if the property DrawingToolsIcon can be set to the value refRequestedValue. If the result is false, the property value is left unchanged.
    */
    protected virtual bool ValidateDrawingToolsIconChange(Uri refOldValue, Uri refRequestedValue)
    {
      // System.Uri defines != through Equals, so a separately built Uri that Equals the current
      // icon is treated as no change. Null to null is rejected as well, while clearing a set icon
      // to null goes through.
      return refOldValue != refRequestedValue;
    }

    /*!
      Function called by DrawingToolsIcon's setter after changing its value.
      \param[in] refOldValue DrawingToolsIcon's value before set.
      \param[in] refNewValue DrawingToolsIcon's value after set.
    */
    protected virtual void HandleDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
    {
    }

    #endregion

		#endregion

		#endregion
  }
}
