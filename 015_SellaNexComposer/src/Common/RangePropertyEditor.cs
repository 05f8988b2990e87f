/*
 * Numeric editor bounded by Min and Max, with a Precision value. The constructor either takes
 * these values directly or reads them from the range constraint in the property's "Composer"
 * metadata. Value mirrors EditionValue as a double, and any change to Value is clamped into [Min,
 * Max] and written back to EditionValue.
 */
using System;

using System.Linq;
using SellaNex.Composer.Common;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using SellaNex.MVVM.ViewModel;
using SellaNex.Composer.Extensibility.Librairies;
using SellaNex.Helpers;

using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model;

using SellaNex.Composer.Common.Interfaces.Services;

namespace SellaNex.Composer.Common
{
	public class RangePropertyEditor : DefaultPropertyEditor
	{
		private double m_refMax;

		public double Max
		{
			get
			{
				return this.m_refMax;
			}
			set 
			{
				this.m_refMax = value;
				this.NotifyPropertyChanged("Max");
			}

		}

		private double m_refMin;

		public double Min
		{
			get
			{
				return this.m_refMin;
			}
			set 
			{

				this.m_refMin = value;
				this.NotifyPropertyChanged("Min");
			}
		}

		private double m_refPrecision;

		public double Precision
		{
			get
			{
				return this.m_refPrecision;
			}
			set 
			{
				this.m_refPrecision = value;
				this.NotifyPropertyChanged("Precision");
			}
		}

		protected double m_refValue;
		public double Value 
		{
			get
			{
				return this.m_refValue;
			}
			set 
			{
				double dOldValue = this.m_refValue;
				// Exact comparison: re-assigning the same double neither notifies nor clamps.
				if(this.m_refValue != value)
				{
					this.m_refValue = value;
					this.NotifyPropertyChanged("Value");
					this.HandleValueChanged(dOldValue, this.m_refValue);
				}

			}
		}

		//---------------------------------------------
		/// <summary>
		/// Initializes a new instance of the <see cref="RangePropertyEditor" />class.
		/// </summary>
		public RangePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty, double dMin, double dMax, double dPrecision) : base(refServicesLocator, refProperty)
		{
			// The bounds are set before the value is read, so the clamp that runs when Value
			// changes uses the final Min and Max.
			this.Min = dMin;
			this.Max = dMax;
			this.Precision = dPrecision;

			this.m_bIgnoreEditionValueChanges = true;
			this.UpdateEditionValue();
			this.m_bIgnoreEditionValueChanges = false;
		}

		public RangePropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty) : base(refServicesLocator, refProperty)
		{
			// Without a range constraint in the "Composer" metadata, Min, Max and Precision keep
			// their default of 0, and this constructor does not load the value itself.
			if(refProperty != null && refProperty.Definition is DesignModelPropertyDefinitionVM)
			{
				IFWPropertyInfo refPropertyInfo = (refProperty.Definition as DesignModelPropertyDefinitionVM).PropertyInfos;

				if(refPropertyInfo != null)
				{
					IFWComposerInfo refComposerInfo = refPropertyInfo.GetMetadata("Composer") as IFWComposerInfo;

					if(refComposerInfo != null && refComposerInfo.Constraint is IFWComposerRangeConstraintInfo)
					{
						this.Min = (refComposerInfo.Constraint as IFWComposerRangeConstraintInfo).Min;
						this.Max = (refComposerInfo.Constraint as IFWComposerRangeConstraintInfo).Max;
						this.Precision = (refComposerInfo.Constraint as IFWComposerRangeConstraintInfo).Precision;

						this.m_bIgnoreEditionValueChanges = true;
						this.UpdateEditionValue();
						this.m_bIgnoreEditionValueChanges = false;
					}

				}

			}
		
		}

		protected override void UpdateEditionValue()
		{
			base.UpdateEditionValue();
			this.Value = Convert.ToDouble(this.EditionValue);
		}

		private void HandleValueChanged(double refOldValue, double refNewValue)
		{
			// Clamps into [Min, Max]. With Min 0 and Max 10, 12 becomes 10, -3 becomes 0 and 4.5
			// stays 4.5. If Min is greater than Max, the result is always Max. Precision plays no
			// part here.
			double refAcceptedValue = Math.Max(refNewValue, this.Min);
			refAcceptedValue = Math.Min(refAcceptedValue, this.Max);
			this.EditionValue = refAcceptedValue;
		}
	}
}
