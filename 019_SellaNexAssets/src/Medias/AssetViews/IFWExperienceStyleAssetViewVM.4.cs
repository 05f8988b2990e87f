namespace SellaNex.Assets.Medias.AssetViews
{
	using System;
	using SellaNex.Assets.Contracts.Medias;
	using SellaNex.Assets.AssetViews;
	using SellaNex.Common;
	using SellaNex.Attributes;
	using SellaNex.Assets.Features.AssetViews;
	using SellaNex.MVVM.ViewModel;
	using SellaNex.MVVM.ViewModel.Attributes;
	using SellaNex.SystemCore.Reflection;

	public partial class IFWExperienceStyleAssetViewVM : IFWAssetViewVM<IIFWExperienceStyleAssetContract>, IIFWControlsBarAssetView, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView
	{
		/// <summary>
		/// The event is backed by a field with a short name. The Raise method below reads that same
		/// field, so both must change together.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWStrokeInfoCollection> AvailableStrokesChanged
		{
			add { cs += value; }
			remove { cs -= value; }
		}

		protected void RaiseAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
		{
			// The delegate is copied to a local first, so a subscriber that unsubscribes on
			// another thread between the null check and the call cannot cause a null invocation.
			var refHandler = cs;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<IFWStrokeInfoCollection>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// The default rule is a plain != on the collection. Unless the type overloads that
		/// operator, this is a reference test, so reassigning the same instance that has been
		/// changed in place counts as no change.
		/// </summary>
		protected virtual bool ValidateAvailableStrokesChange(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleAvailableStrokesChanged(IFWStrokeInfoCollection refOldValue, IFWStrokeInfoCollection refNewValue)
		{
		}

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
				// The old value is read before the field is written so that the handler and the
				// event both get the real previous state.
				bool refOldValue = m_refShowDrawingGrid;
				m_refShowDrawingGrid = value;
				// Unlike the other properties, this setter has no Validate step, so assigning the
				// current value still runs the handler, notifies bindings and raises
				// ShowDrawingGridChanged.
				HandleShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
				NotifyPropertyChanged(@"ShowDrawingGrid");
				RaiseShowDrawingGridChanged(refOldValue, m_refShowDrawingGrid);
			}
		}

		public event IFWPropertyChangedEventHandler<bool> ShowDrawingGridChanged
		{
			add { ct += value; }
			remove { ct -= value; }
		}

		protected void RaiseShowDrawingGridChanged(bool refOldValue, bool refNewValue)
		{
			var refHandler = ct;
			if (refHandler != null)
			{
				refHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// This is an empty hook for derived classes. It is called before bindings and subscribers
		/// are told about the change.
		/// </summary>
		protected virtual void HandleShowDrawingGridChanged(bool refOldValue, bool refNewValue)
		{
		}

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
					// Every setter keeps the same order. The handler runs first and sees the field
					// already updated, then bindings are notified, then typed event subscribers
					// get the old and new values.
					HandleShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
					NotifyPropertyChanged(@"ShowDrawingLabel");
					RaiseShowDrawingLabelChanged(refOldValue, m_refShowDrawingLabel);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<bool> ShowDrawingLabelChanged
		{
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

		/// <summary>
		/// The default rule only rejects assigning the current value. Overrides can add further
		/// conditions, and returning false skips the handler, the notification and the event
		/// together.
		/// </summary>
		protected virtual bool ValidateShowDrawingLabelChange(bool refOldValue, bool refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleShowDrawingLabelChanged(bool refOldValue, bool refNewValue)
		{
		}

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

		/// <summary>
		/// For strings, != compares content, so an equal string in a new instance is not a change.
		/// Null against an empty string is a change.
		/// </summary>
		protected virtual bool ValidateDrawingLabelChange(string refOldValue, string refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		protected virtual void HandleDrawingLabelChanged(string refOldValue, string refNewValue)
		{
		}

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

		[IFWComposer(Description = @"Indicates the icon of drawing tools", DisplayedName = @"Drawing tools", Role = IFWComposerResourceRole.ImageIcon, SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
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
					HandleDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
					NotifyPropertyChanged(@"DrawingToolsIcon");
					RaiseDrawingToolsIconChanged(refOldValue, m_refDrawingToolsIcon);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<Uri> DrawingToolsIconChanged
		{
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

		/// <summary>
		/// Uri overloads !=, so two Uri instances that point at the same resource count as equal
		/// and raise nothing.
		/// </summary>
		protected virtual bool ValidateDrawingToolsIconChange(Uri refOldValue, Uri refRequestedValue)
		{
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		/// Both the normal and the activated icon handlers rebuild through the same method, so
		/// changing either one refreshes the whole icon set.
		/// </summary>
		protected virtual void HandleDrawingToolsIconChanged(Uri refOldValue, Uri refNewValue)
		{
			UpdateDrawingToolsIcons();
		}

		[IFWComposer(Description = @"Indicates the icon of drawing tools when activated", DisplayedName = @"Selected drawing tools", Role = IFWComposerResourceRole.ImageIcon, SubCategory = @"Drawing tools", Category = @"Tools", IsBrowsable = true)]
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

		/// <summary>
		/// This mirrors HandleDrawingToolsIconChanged. Keep both in step if the icon refresh ever
		/// needs the specific values passed in.
		/// </summary>
		protected virtual void HandleDrawingToolsIconActivatedChanged(Uri refOldValue, Uri refNewValue)
		{
			UpdateDrawingToolsIcons();
		}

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
				// The check is written inline rather than through an overridable Validate method,
				// so derived classes cannot veto or force a colour change.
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

		protected virtual void HandleStrokeColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
		}

		/// <summary>
		/// The range constraint and precision only guide the composer editor. Enforcement in this
		/// class is limited to the equality check in the setter.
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
				// The setter does not clamp to the 1 to 40 range in the attribute, so code that
				// assigns directly can store any double.
				double refOldValue = m_refStrokeWidth;
				// The comparison goes through IFWMathHelper.Equal with 1 as the third argument,
				// which matches the composer Precision of 1. A value the helper counts as equal to
				// the stored width is dropped with no notification.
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
		/// A blank display name and category, together with IsBrowsable set to false, keep this
		/// property out of the composer. It is still exposed to the view model interface.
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
	}
}
