/*
 * Holds one guide line's position in two linked coordinates: ValueOnRuler in ruler units and Value
 * in screen pixels, where Value = (ValueOnRuler - CountShift) * ZoomLevel. Setting either one
 * recomputes the other through HandleValueChanged, HandleValueOnRulerChanged and ComputeValue, and
 * two flags break the loop these setters would otherwise form. Pixel values set from outside are
 * checked against the visible ruler range, while changes driven by the ruler position or by
 * scrolling bypass that check through a third flag. The associated ruler's scroll and content-size
 * events keep the offsets and distances current until Dispose unhooks them.
 */
using SellaNex.Composer.Extensibility.Services;
using SellaNex.MVVM.ViewModel;
using System;

namespace Scene.Plugin.Composer
{
	public class GuideLineVM : IFWViewModel
	{
		private Scene.Plugin.Composer.Controls.RulerControl m_refAssociatedRulerControl;
		/// <summary>
		/// Set while ComputeValue writes Value, so HandleValueChanged does not write ValueOnRuler
		/// back.
		/// </summary>
		private bool bIgnoreValueOnRulerChanges;
		/// <summary>
		/// Set while HandleValueChanged writes ValueOnRuler, so ComputeValue skips recomputing
		/// Value.
		/// </summary>
		private bool bIgnoreValueChanges;
		/// <summary>
		/// While set, ValidateValueChange accepts any value.
		/// </summary>
		private bool bIgnoreViewportLimits;
		private GuideLineOrientation m_refOrientation;
		private double m_refValueOnRuler;
		private double m_refValue;
		private double m_refZoomLevel;
		private double m_refCountShift;
        private int m_refDistanceToPreviousGuide = int.MinValue;
        private int m_refDistanceToNextGuide = int.MinValue;
		private int m_refDistanceToBeginning;
		private int m_refDistanceToEnd;
		private bool m_refIsHidden;


		public GuideLineOrientation Orientation
		{
			get { return m_refOrientation; }
			set
			{
				if (value != m_refOrientation)
				{
					m_refOrientation = value;
					NotifyPropertyChanged("Orientation");
				}
			}
		}

		public double ValueOnRuler
		{
			get { return m_refValueOnRuler; }
			set
			{
				Double dOldValueOnRuler = m_refValueOnRuler;

				if (m_refValueOnRuler != value)
				{
					m_refValueOnRuler = value;

					// Runs before the notifications, so Value, the distances and IsHidden are
					// already updated when listeners react.
					HandleValueOnRulerChanged(dOldValueOnRuler, m_refValueOnRuler);

					NotifyPropertyChanged("ValueOnRuler");
					RaiseValueOnRulerChanged(dOldValueOnRuler, m_refValueOnRuler);
				}
			}
		}

		public event IFWPropertyChangedEventHandler<double> ValueOnRulerChanged;
		protected void RaiseValueOnRulerChanged(double dOldValue, double dNewValue)
		{
			if (ValueOnRulerChanged != null)
			{
				ValueOnRulerChanged(this, new IFWPropertyChangedEventArgs<double>(dOldValue, dNewValue));
			}
		}

		public double Value
		{
			get { return m_refValue; }
			set
			{
				Double dOldValue = m_refValue;

				// A rejected value leaves Value, ValueOnRuler and IsHidden untouched and raises no
				// notification.
				if (ValidateValueChange(dOldValue, value))
				{
					m_refValue = value;
					NotifyPropertyChanged("Value");

					HandleValueChanged(dOldValue, m_refValue);
				}
			}
		}


		protected Boolean ValidateValueChange(Double refOldValue, Double refRequestedValue)
		{
			if (!bIgnoreViewportLimits)
			{
				// Converts the requested pixels back to ruler units; for example, 40 pixels at
				// zoom 2 with shift 10 is unit 30.
				double dUnitValue = (refRequestedValue / ZoomLevel) + CountShift;

				//guide line is*inside* the visible ruler area so it is allowed
				Boolean bLimitValidation = true;

				if (m_refAssociatedRulerControl != null)
				{
					//guide line is *after* the ending point of the ruler slider
					double dRuleEndCount = m_refAssociatedRulerControl.Length + CountShift;
					// With a ruler Length of 100 and shift 10, any unit past 110 is rejected.
					if (dUnitValue > dRuleEndCount)
					{
						bLimitValidation = false;
					}
				}

				//guide line is *before* the starting point of the ruler slider
				if (refOldValue != refRequestedValue && dUnitValue >= CountShift)
				{
					return bLimitValidation;
				}
				else
				{
					return false;
				}
			}
			else
				return true;
		}

		public double ZoomLevel
		{
			get { return m_refZoomLevel; }
			set
			{
				if (m_refZoomLevel != value)
				{
					m_refZoomLevel = value;
					NotifyPropertyChanged("ZoomLevel");
				}
			}
		}

		public double CountShift
		{
			get { return m_refCountShift; }
			set
			{
				if (m_refCountShift != value)
				{
					m_refCountShift = value;
					NotifyPropertyChanged("CountShift");
				}
			}
		}

		public Int32 DistanceToBeginning
		{
			get { return m_refDistanceToBeginning; }
			set
			{
				if (m_refDistanceToBeginning != value)
				{
					m_refDistanceToBeginning = value;
					NotifyPropertyChanged("DistanceToBeginning");
				}
			}
		}


		public Int32 DistanceToEnd
		{
			get { return m_refDistanceToEnd; }
			set
			{
				if (m_refDistanceToEnd != value)
				{
					m_refDistanceToEnd = value;
					NotifyPropertyChanged("DistanceToEnd");
				}
			}
		}


		public Int32 DistanceToPreviousGuide
		{
			get { return m_refDistanceToPreviousGuide; }
			set
			{
				if (m_refDistanceToPreviousGuide != value)
				{
					m_refDistanceToPreviousGuide = value;
					NotifyPropertyChanged("DistanceToPreviousGuide");
				}
			}
		}

		public Int32 DistanceToNextGuide
		{
			get { return m_refDistanceToNextGuide; }
			set
			{
				if (m_refDistanceToNextGuide != value)
				{
					m_refDistanceToNextGuide = value;
					NotifyPropertyChanged("DistanceToNextGuide");
				}
			}
		}


		public bool IsHidden
		{
			get { return m_refIsHidden; }
			set
			{
				if (m_refIsHidden != value)
				{
					m_refIsHidden = value;
					NotifyPropertyChanged("IsHidden");
				}
			}
		}


		protected IFWDelegateCommand m_cmdNavigateNextCommand;
		protected IFWDelegateCommand m_cmdNavigatePreviousCommand;


		public virtual IFWDelegateCommand NavigateNextCommand
		{
			get { return m_cmdNavigateNextCommand; }
		}

		public virtual IFWDelegateCommand NavigatePreviousCommand
		{
			get { return m_cmdNavigatePreviousCommand; }
		}

		public GuideLineVM(GuideLineOrientation refOrientation, double dValueOnRuler, Scene.Plugin.Composer.Controls.RulerControl refRulerControl)
		{
			this.Orientation = refOrientation;

			if (refRulerControl != null)
			{
				m_refAssociatedRulerControl = refRulerControl;

                m_refAssociatedRulerControl.CountShiftChanged += OnCountShiftChanged;
                m_refAssociatedRulerControl.ContentSizeChanged += OnContentSizeChanged;

                // Zoom and shift are copied before ValueOnRuler is set, because that setter
                // computes Value from both.
                this.ZoomLevel = m_refAssociatedRulerControl.Zoom;
                this.CountShift = m_refAssociatedRulerControl.CountShift;

				ValueOnRuler = dValueOnRuler;

				// Needed when dValueOnRuler equals the default 0, because the setter then sees no
				// change; unlike the setter path, this call keeps viewport limits on, so the value
				// can be refused.
				ComputeValue();
			}

			// Commands are created even without a ruler; their can-execute checks always allow
			// running.
			m_cmdNavigateNextCommand = new IFWDelegateCommand(ExecuteNavigateNextCommand, CanExecuteNavigateNextCommand);
			m_cmdNavigatePreviousCommand = new IFWDelegateCommand(ExecuteNavigatePreviousCommand, CanExecutNavigatePreviousCommand);
		}

        /// <summary>
        /// Scrolling keeps the ruler position and recomputes only the pixel position, with limits
        /// off so the guide follows even when it is out of view; IsHidden turns on once its unit
        /// reaches the leading edge.
        /// </summary>
        private void OnCountShiftChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
            this.CountShift = args.NewValue;
			bIgnoreViewportLimits = true;
			ComputeValue();
			bIgnoreViewportLimits = false;
		}

        private void OnContentSizeChanged(object sender, IFWPropertyChangedEventArgs<double> args)
		{
			// Convert.ToInt32 rounds to the nearest integer with ties to even, so 2.5 becomes 2,
			// and it throws for values outside the Int32 range.
			this.DistanceToBeginning = Convert.ToInt32(this.ValueOnRuler);

			if (m_refAssociatedRulerControl != null)
				this.DistanceToEnd = Convert.ToInt32(args.NewValue - this.ValueOnRuler);
		}

		private void ComputeValue()
		{
			// Skipped for a zero, infinite or NaN zoom, which leaves Value as it was.
			if (!bIgnoreValueChanges &&	!(ZoomLevel == 0 || Double.IsInfinity(ZoomLevel) || Double.IsNaN(ZoomLevel)))
			{
				bIgnoreValueOnRulerChanges = true;
				// For example, ruler unit 30 with shift 10 and zoom 2 gives 40 pixels.
				this.Value = (ValueOnRuler - CountShift) * ZoomLevel;
				bIgnoreValueOnRulerChanges = false;
			}
		}


		private void HandleValueChanged(double dOldValue, double dNewValue)
		{
			if (!(ZoomLevel == 0 || Double.IsInfinity(ZoomLevel) || Double.IsNaN(ZoomLevel)))
			{
				Double dComputedRulerValue = (dNewValue / ZoomLevel) + CountShift;
				if (!bIgnoreValueOnRulerChanges)
				{
					bIgnoreValueChanges = true;
					ValueOnRuler = dComputedRulerValue;
					bIgnoreValueChanges = false;
				}

				// Hidden at or before the leading edge: unit 10 with shift 10 is hidden, while
				// 10.5 is shown.
				if (dComputedRulerValue <= CountShift)
					IsHidden = true;
				else
					IsHidden = false;
			}
		}


		private void HandleValueOnRulerChanged(double dOldValueOnRuler, double dNewValueOnRuler)
		{
			DistanceToBeginning = Convert.ToInt32(dNewValueOnRuler);

			if (m_refAssociatedRulerControl != null)
				DistanceToEnd = Convert.ToInt32(m_refAssociatedRulerControl.ContentSize - dNewValueOnRuler);

			// The ruler position is authoritative here, so the screen value follows it even
			// outside the visible area.
			bIgnoreViewportLimits = true;
			ComputeValue();
			bIgnoreViewportLimits = false;
		}


        #region Command implementation

		protected void ExecuteNavigateNextCommand(object objArguments)
		{
			// One ruler unit is ZoomLevel pixels, so this moves the guide by one unit; validation
			// can refuse the step at either end of the ruler.
			Value = Value + ZoomLevel;
		}

		protected void ExecuteNavigatePreviousCommand(object objArguments)
		{
			Value = Value - ZoomLevel;
		}

		protected virtual bool CanExecuteNavigateNextCommand(object objArguments)
		{
		    return true;
		}


		protected virtual bool CanExecutNavigatePreviousCommand(object objArguments)
		{
		    return true;
		}

		#endregion

		public override void Dispose()
		{
			// Unhooks both ruler events so the ruler no longer calls into this view model, then
			// drops the reference.
			if (m_refAssociatedRulerControl != null)
			{
                m_refAssociatedRulerControl.CountShiftChanged -= OnCountShiftChanged;
                m_refAssociatedRulerControl.ContentSizeChanged -= OnContentSizeChanged;

				m_refAssociatedRulerControl = null;
			}

			base.Dispose();
		}
	}
}
