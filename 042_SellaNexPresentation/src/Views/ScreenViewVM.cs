using System;
using System.ComponentModel;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Common;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Assets.Inputs;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Views
{
	public partial class ScreenViewVM : IFWAbstractViewVM, IIFWAnnotateConfigurableAssetView, IIFWToolAssetView, IIFWInputHost, IIFWServicesClient
	{
		#region Attributes and Properties

		#region Screen

		/// <summary>
		/// Indicates whether an input request is being handled.
		/// </summary>
		protected bool m_bIsHandlingInputRequest;

		/// <summary>
		/// Underlying field for the Screen property.
		/// </summary>
		protected ScreenVM m_refScreen;

		/// <summary>
		/// Occurs when <see cref="Screen"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<ScreenVM> ScreenChanged;

		/// <summary>
		/// Hidden from the property browser but still editable, so the screen is set from the
		/// editor and not listed among plain properties.
		/// </summary>
		[IFWShowHeader(true)]
		[Browsable(false)]
		[IFWEditable(true)]
		public virtual ScreenVM Screen
		{
			get { return this.m_refScreen; }
			set
			{
				ScreenVM refOldValue = this.m_refScreen;
				// Reference comparison: assigning the same instance again does nothing, so no
				// handler, notification or event runs.
				if (refOldValue != value)
				{
					this.m_refScreen = value;
					// The old value is kept before assignment so the handler and the event both
					// receive the previous screen; the handler runs before listeners are notified,
					// so it can finish its own setup first.
					this.HandleScreenChanged(refOldValue, this.m_refScreen);
					this.NotifyPropertyChanged("Screen");
					this.RaiseScreenChanged(refOldValue, this.m_refScreen);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ScreenChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old Screen value.</param>
		/// <param name="refNewValue">The new Screen value.</param>
		protected void RaiseScreenChanged(ScreenVM refOldValue, ScreenVM refNewValue)
		{
			// With no subscribers the event is null, so invoking it without this check would
			// throw.
			if (this.ScreenChanged != null)
			{
				this.ScreenChanged(this, new IFWPropertyChangedEventArgs<ScreenVM>(refOldValue, refNewValue));
			}
		}

		#endregion

		#region ShowFeedback

		/// <summary>
		/// The override only adds editor attributes; storage and change handling stay in the base
		/// class.
		/// </summary>
		[IFWComposer(Description = "Show usage animation.", DisplayedName = "Show usage animation", Category = "Appearance", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public override bool ShowFeedback
		{
			get
			{
				return base.ShowFeedback;
			}
			set
			{
				base.ShowFeedback = value;
			}
		}

		/// <summary>
		/// Tasks executed just after the <see cref="ShowFeedback"/> value has changed.
		/// </summary>
		/// <param name="refOldValue">The old ShowFeedback value.</param>
		/// <param name="refNewValue">The new ShowFeedback value.</param>
		protected override void HandleResultingShowFeedbackChanged(bool refOldValue, bool refNewValue)
		{
			base.HandleResultingShowFeedbackChanged(refOldValue, refNewValue);
			// The feedback settings of dependent parts are refreshed only after the base class has
			// finished handling the change.
			this.UpdateShowFeedbacks();
		}

		#endregion

		#region CreateAssetOnSnapshotTaken

		/// <summary>
		/// Occurs when <see cref="CreateAssetOnSnapshotTaken"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> CreateAssetOnSnapshotTakenChanged;

		[IFWComposer(Category = "Behavior", DisplayedName = "Create asset when a snapshot is taken", SubCategory = "Snapshot", IsBrowsable = true, Description = "Indicates if the scene will create an asset when a snapshot is taken")]
		[IFWViewModelInterfaceProperty]
		public bool CreateAssetOnSnapshotTaken
		{
			get
			{
				return this.m_refCreateAssetOnSnapshotTaken;
			}
			set
			{
				bool refOldValue = this.m_refCreateAssetOnSnapshotTaken;
				// Unlike the other setters, the equality check sits in an overridable validation
				// method, so a derived class can also veto a change that differs from the current
				// value.
				if (this.ValidateCreateAssetOnSnapshotTakenChange(refOldValue, value))
				{
					this.m_refCreateAssetOnSnapshotTaken = value;
					// The handler runs first, then the binding notification, then the typed event,
					// so listeners see the state the handler leaves.
					this.HandleCreateAssetOnSnapshotTakenChanged(refOldValue, this.m_refCreateAssetOnSnapshotTaken);
					this.NotifyPropertyChanged("CreateAssetOnSnapshotTaken");
					this.RaiseCreateAssetOnSnapshotTakenChanged(refOldValue, this.m_refCreateAssetOnSnapshotTaken);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="CreateAssetOnSnapshotTakenChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old CreateAssetOnSnapshotTaken value.</param>
		/// <param name="refNewValue">The new CreateAssetOnSnapshotTaken value.</param>
		protected void RaiseCreateAssetOnSnapshotTakenChanged(bool refOldValue, bool refNewValue)
		{
			if (this.CreateAssetOnSnapshotTakenChanged != null)
			{
				this.CreateAssetOnSnapshotTakenChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Tasks executed just before the <see cref="CreateAssetOnSnapshotTaken"/> value is to be changed.
		/// </summary>
		/// <param name="refOldValue">The old CreateAssetOnSnapshotTaken value.</param>
		/// <param name="refRequestedValue">The new CreateAssetOnSnapshotTaken value.</param>
		/// <returns>True if the modification is to be performed; false otherwise.</returns>
		protected virtual bool ValidateCreateAssetOnSnapshotTakenChange(bool refOldValue, bool refRequestedValue)
		{
			// The default only rejects a change to the value already held, so setting the same
			// value raises nothing.
			return ((refOldValue != refRequestedValue));
		}

		/// <summary>
		/// Tasks executed just after the <see cref="CreateAssetOnSnapshotTaken"/> value has changed.
		/// </summary>
		/// <param name="refOldValue">The old CreateAssetOnSnapshotTaken value.</param>
		/// <param name="refNewValue">The new CreateAssetOnSnapshotTaken value.</param>
		protected virtual void HandleCreateAssetOnSnapshotTakenChanged(bool refOldValue, bool refNewValue)
		{
		}

		#endregion

		#region ToolButtons

		/// <summary>
		/// Underlying field for the ToolButtonsFlat property.
		/// </summary>
		protected bool m_refToolButtonsFlat;

		/// <summary>
		/// Occurs when <see cref="ToolButtonsFlat"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ToolButtonsFlatChanged;

		[IFWComposer(Category = "Tool buttons style", DisplayedName = "Flat", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public bool ToolButtonsFlat
		{
			get
			{
				return m_refToolButtonsFlat;
			}
			set
			{
				bool refOldValue = this.m_refToolButtonsFlat;
				// Only a real change notifies bindings and raises the event; setting the same
				// value is silent.
				if (m_refToolButtonsFlat != value)
				{
					m_refToolButtonsFlat = value;
					this.NotifyPropertyChanged("ToolButtonsFlat");
					this.RaiseToolButtonsFlatChanged(refOldValue, this.m_refToolButtonsFlat);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ToolButtonsFlatChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old ToolButtonsFlat value.</param>
		/// <param name="refNewValue">The new ToolButtonsFlat value.</param>
		protected void RaiseToolButtonsFlatChanged(bool refOldValue, bool refNewValue)
		{
			if (this.ToolButtonsFlatChanged != null)
			{
				this.ToolButtonsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Underlying field for the ToolButtonsShadow property.
		/// </summary>
		protected bool m_refToolButtonsShadow;

		/// <summary>
		/// Occurs when <see cref="ToolButtonsShadow"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<bool> ToolButtonsShadowChanged;

		[IFWComposer(Category = "Tool buttons style", DisplayedName = "Shadow", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public bool ToolButtonsShadow
		{
			get
			{
				return m_refToolButtonsShadow;
			}
			set
			{
				bool refOldValue = this.m_refToolButtonsShadow;
				if (m_refToolButtonsShadow != value)
				{
					m_refToolButtonsShadow = value;
					this.NotifyPropertyChanged("ToolButtonsShadow");
					this.RaiseToolButtonsShadowChanged(refOldValue, this.m_refToolButtonsShadow);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ToolButtonsShadowChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old ToolButtonsShadow value.</param>
		/// <param name="refNewValue">The new ToolButtonsShadow value.</param>
		protected void RaiseToolButtonsShadowChanged(bool refOldValue, bool refNewValue)
		{
			if (this.ToolButtonsShadowChanged != null)
			{
				this.ToolButtonsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Occurs when <see cref="ToolButtonsRadius"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<double> ToolButtonsRadiusChanged;

		[IFWComposer(Category = "Tool buttons style", DisplayedName = "Radius", IsBrowsable = true)]
		[IFWComposerRangeConstraint(Min = 0, Max = 20, Precision = 1)]
		[IFWViewModelInterfaceProperty]
		public double ToolButtonsRadius
		{
			get
			{
				return m_refToolButtonsRadius;
			}
			set
			{
				double refOldValue = this.m_refToolButtonsRadius;
				// Doubles are compared through the helper rather than with the equality operator,
				// so a value differing only by rounding noise does not count as a change.
				if (!IFWMathHelper.Equal(m_refToolButtonsRadius, value))
				{
					m_refToolButtonsRadius = value;
					this.NotifyPropertyChanged("ToolButtonsRadius");
					this.RaiseToolButtonsRadiusChanged(refOldValue, this.m_refToolButtonsRadius);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ToolButtonsRadiusChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old ToolButtonsRadius value.</param>
		/// <param name="refNewValue">The new ToolButtonsRadius value.</param>
		protected void RaiseToolButtonsRadiusChanged(double refOldValue, double refNewValue)
		{
			if (this.ToolButtonsRadiusChanged != null)
			{
				this.ToolButtonsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Occurs when <see cref="ToolButtonsFillColor"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsFillColorChanged;

		[IFWComposer(Category = "Tool buttons style", DisplayedName = "Fill color", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public IFWColor ToolButtonsFillColor
		{
			get
			{
				return this.m_refToolButtonsFillColor;
			}
			set
			{
				IFWColor refOldValue = this.m_refToolButtonsFillColor;
				// Uses the inequality operator of the colour type, which compares references
				// unless that type overloads it.
				if (refOldValue != value)
				{
					this.m_refToolButtonsFillColor = value;
					this.NotifyPropertyChanged("ToolButtonsFillColor");
					this.RaiseToolButtonsFillColorChanged(refOldValue, this.m_refToolButtonsFillColor);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ToolButtonsFillColorChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old ToolButtonsFillColor value.</param>
		/// <param name="refNewValue">The new ToolButtonsFillColor value.</param>
		protected void RaiseToolButtonsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (this.ToolButtonsFillColorChanged != null)
			{
				this.ToolButtonsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Occurs when <see cref="ToolButtonsOutlineColor"/> has changed.
		/// </summary>
		public event IFWPropertyChangedEventHandler<IFWColor> ToolButtonsOutlineColorChanged;

		[IFWComposer(Category = "Tool buttons style", DisplayedName = "Outline color", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public IFWColor ToolButtonsOutlineColor
		{
			get
			{
				return this.m_refToolButtonsOutlineColor;
			}
			set
			{
				IFWColor refOldValue = this.m_refToolButtonsOutlineColor;
				if (refOldValue != value)
				{
					this.m_refToolButtonsOutlineColor = value;
					this.NotifyPropertyChanged("ToolButtonsOutlineColor");
					this.RaiseToolButtonsOutlineColorChanged(refOldValue, this.m_refToolButtonsOutlineColor);
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ToolButtonsOutlineColorChanged"/> event.
		/// </summary>
		/// <param name="refOldValue">The old ToolButtonsOutlineColor value.</param>
		/// <param name="refNewValue">The new ToolButtonsOutlineColor value.</param>
		protected void RaiseToolButtonsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
		{
			if (this.ToolButtonsOutlineColorChanged != null)
			{
				this.ToolButtonsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
			}
		}

		/// <summary>
		/// Unlike the other tool button style settings, this one sits under the Tools category with
		/// a Tool buttons style subcategory, so it shows in a different editor group.
		/// </summary>
		[IFWComposer(Category = "Tools", SubCategory = "Tool buttons style", DisplayedName = "Checked color", IsBrowsable = true)]
		[IFWViewModelInterfaceProperty]
		public IFWColor ToolButtonsActivatedColor
		{
			get
			{
				return this.m_refToolButtonsActivatedColor;
			}
			set
			{
				IFWColor refOldValue = this.m_refToolButtonsActivatedColor;
				// As for the other colours, only a change of value notifies bindings and raises
				// the change event.
				if (refOldValue != value)
				{
					this.m_refToolButtonsActivatedColor = value;
					this.NotifyPropertyChanged("ToolButtonsActivatedColor");
					this.RaiseToolButtonsActivatedColorChanged(refOldValue, this.m_refToolButtonsActivatedColor);
				}
			}
		}

		#endregion

		#region Underlying fields

		/// <summary>
		/// Underlying field for the ShowDrawingTools property.
		/// </summary>
		protected bool m_refShowDrawingTools;

		/// <summary>
		/// Underlying field for the AvailableColors property.
		/// </summary>
		protected IFWColorCollection m_refAvailableColors;

		/// <summary>
		/// Underlying field for the AvailableStrokes property.
		/// </summary>
		protected IFWStrokeInfoCollection m_refAvailableStrokes;

		/// <summary>
		/// Underlying field for the ShowDrawingGrid property.
		/// </summary>
		protected bool m_refShowDrawingGrid;

		/// <summary>
		/// Underlying field for the DrawingToolsIcon property.
		/// </summary>
		protected Uri m_refDrawingToolsIcon;

		/// <summary>
		/// Underlying field for the DrawingToolsIconActivated property.
		/// </summary>
		protected Uri m_refDrawingToolsIconActivated;

		/// <summary>
		/// Underlying field for the IsToolActivated property.
		/// </summary>
		protected bool m_refIsToolActivated;

		/// <summary>
		/// Underlying field for the AnnotationConfiguration property.
		/// </summary>
		protected IFWAssetAnnotationConfiguration m_refAnnotationConfiguration;

		/// <summary>
		/// Underlying field for the AllowRotateInputControl property.
		/// </summary>
		protected bool m_refAllowRotateInputControl;

		/// <summary>
		/// Underlying field for the AllowMoveInputControl property.
		/// </summary>
		protected bool m_refAllowMoveInputControl;

		/// <summary>
		/// Underlying field for the AllowCloseInputControl property.
		/// </summary>
		protected bool m_refAllowCloseInputControl;

		/// <summary>
		/// Underlying field for the DisplayButtonsShadow property.
		/// </summary>
		protected bool m_refDisplayButtonsShadow;

		/// <summary>
		/// Underlying field for the CloseButtonIcon property.
		/// </summary>
		protected Uri m_refCloseButtonIcon;

		/// <summary>
		/// Underlying field for the ManuallyChangeInputVisibility property.
		/// </summary>
		protected bool m_refManuallyChangeInputVisibility;

		/// <summary>
		/// Underlying field for the IsInputVisible property.
		/// </summary>
		protected bool m_refIsInputVisible;

		/// <summary>
		/// Underlying field for the ScreenLoadingMode property.
		/// </summary>
		protected ScreenLoadingMode m_refScreenLoadingMode;

		/// <summary>
		/// Underlying field for the CurrentRequestContext property.
		/// </summary>
		protected IFWInputRequestContext m_refRequestContext;

		/// <summary>
		/// Underlying field for the CurrentInputVisual property.
		/// </summary>
		protected IFWInputVisualVM m_refCurrentInputVisual;

		#endregion

		#endregion
	}
}
