/*
 * Keeps a minimum-bound property and its paired maximum consistent in the owner model. After the
 * base class stores the new value, SetValue reads the minimum back from the model. If the maximum
 * property named by the definition holds a lower explicit value, SetValue raises it to the
 * minimum. If no maximum property exists, SetValue creates one that holds the minimum.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using SellaNex;
using SellaNex.Assets.Visuals;

using SellaNex.Composer.Common;
using SellaNex.SystemCore;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model;


using SellaNex.Presentation.View;

using SellaNex.Helpers;

using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Services;
using SellaNex.Presentation.Model.Visuals;
using System.Globalization;
using SellaNex.Presentation.Model.Properties;


namespace SellaNex.Composer.Extension.DotNet
{
	public class DesignMinBoundPropertyVM : DesignDotNetModelPropertyVM
	{
		public DesignMinBoundPropertyVM(SellaNex.ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, SellaNex.Assets.Composites.IFWCompositeVM refOwner, SellaNex.Presentation.Model.Common.CompositeModel refOwnerModel, DesignDotNetModelPropertyDefinitionVM refDefinition)
			: base (refServicesLocator, refOwner, refOwnerModel, refDefinition)
		{
		}

		public override void SetValue(DesignValueVM refRequestedValue)
		{
			base.SetValue(refRequestedValue);

			// The stored property is matched on both name and type; if none matches, or its value
			// is not an explicit value, nothing more happens.
			PropertyModel model = OwnerModel.Properties.Where(item => item.Name == PropertyName && item.Type == PropertyType).FirstOrDefault();

			if(model != null && model.Value is ValuePropertyValueModel)
			{
				// Parsing uses the invariant culture, as the write-back below does, so a value
				// such as "2.5" keeps the same meaning in any locale.
				double myMin = System.Convert.ToDouble((model.Value as ValuePropertyValueModel).ExplicitValue, System.Globalization.CultureInfo.InvariantCulture);

				string strBoundMaxPropertyName = (Definition as DesignMinBoundPropertyDefinitionVM).MaxBoundPropertyName;

				PropertyModel boundmaxmodel = OwnerModel.Properties.Where(item => item.Name == strBoundMaxPropertyName && item.Type == PropertyType).FirstOrDefault();
			
				if(boundmaxmodel != null && boundmaxmodel.Value is ValuePropertyValueModel)
				{
					double maxBound = System.Convert.ToDouble((boundmaxmodel.Value  as ValuePropertyValueModel).ExplicitValue, System.Globalization.CultureInfo.InvariantCulture);
				
					// Example: a min of 10 with a max of 5 replaces the max with "10"; a max of 12
					// is left unchanged.
					if(maxBound < myMin)
					{
						boundmaxmodel.Value = new ValuePropertyValueModel(){ ExplicitValue = myMin.ToString(System.Globalization.CultureInfo.InvariantCulture) };
					}
				}
				else if(boundmaxmodel == null)
				{
					// A maximum that exists but holds a non-explicit value is left untouched; only
					// an absent one is created, with the same type as this property.
					boundmaxmodel = new PropertyModel(){ Name = strBoundMaxPropertyName, Type = PropertyType, Value = new ValuePropertyValueModel(){ ExplicitValue = myMin.ToString(System.Globalization.CultureInfo.InvariantCulture)}};

					OwnerModel.Properties.Add(boundmaxmodel);
				}
			}
		}
	}
}
