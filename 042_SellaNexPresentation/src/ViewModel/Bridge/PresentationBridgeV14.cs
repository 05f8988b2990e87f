/*
 * Upgrades a presentation or a mashup model from API 13 to 14 with a recursive walk that rewrites
 * the color and stroke list properties of every visual. Where AvailableColors or AvailableStrokes
 * still holds a string, the registered type converter parses it into a collection. The property's
 * value is then replaced by that collection's XML serialization, flagged as XML. Each node is
 * handled before its children, and the new number is stamped only after the walk finishes.
 */
using System;
using System.Linq;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Visuals;
using System.Globalization;
using SellaNex.Common;
using SellaNex.Helpers;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    public class PresentationBridgeV14 : AbstractPresentationBridge
    {
        public PresentationBridgeV14() : base(13, 14) { }

        /// <summary>
        /// Convert current instance model to a model usable for newer version (Api14)
        /// </summary>
        /// <param name="presentationModel">VM to convert</param>
        public override void Convert(PresentationModel presentationModel)
        {
            // Null, or any model not at API 13, is rejected; after a successful run the number is
            // 14, so the step cannot run twice on one model.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            UpgradeModel(presentationModel);

            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Convert current instance Design Accelerator model to a model usable for newer version (Api14)
        /// </summary>
        /// <param name="mashupModel">Model to convert</param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            UpgradeModel(mashupModel);

            mashupModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Upgrade model for retro compatibility
        /// </summary>
        /// <param name="refModel"></param>
        private void UpgradeModel(IFWTreeViewModel refModel)
        {
            if (refModel is VisualModel)
            {
                VisualModel visual = (VisualModel)refModel;
                if (visual != null)
                {
                    // Only the first collection-part property with each name is examined. One
                    // whose runtime data is not a string, or whose converter cannot read a string,
                    // is left unchanged.
                    PropertyModel AvailableColorsProperty = visual.Properties.FirstOrDefault(model => model.Type == PartEnumType.CollectionPart && model.Name == "AvailableColors");
                    if (AvailableColorsProperty != null && AvailableColorsProperty.RuntimeData is string)
                    {
                        var converter = IFWTypeConverter.GetConverter(typeof(IFWColorCollection));
                        if (converter != null && converter.CanConvertFrom(AvailableColorsProperty.RuntimeData.GetType()))
                        {
                            // Parsing uses the invariant culture, so the result does not depend on
                            // the machine's culture. The parsed collection is serialized back, and
                            // its string becomes the explicit value.
                            IFWColorCollection colors = converter.ConvertFrom(null, CultureInfo.InvariantCulture, AvailableColorsProperty.RuntimeData) as IFWColorCollection;
                            AvailableColorsProperty.Value = new ValuePropertyValueModel { ExplicitValue = colors.Serialize().ToString(), ValueFormat = ValuePropertyValueFormats.eXml };
                        }
                    }
                    PropertyModel AvailableStrokesProperty = visual.Properties.FirstOrDefault(model => model.Type == PartEnumType.CollectionPart && model.Name == "AvailableStrokes");
                    if (AvailableStrokesProperty != null && AvailableStrokesProperty.RuntimeData is string)
                    {
                        // Same conversion as for the colors, using the stroke collection type.
                        var converter = IFWTypeConverter.GetConverter(typeof(IFWStrokeInfoCollection));
                        if (converter != null && converter.CanConvertFrom(AvailableStrokesProperty.RuntimeData.GetType()))
                        {
                            IFWStrokeInfoCollection strokes = converter.ConvertFrom(null, CultureInfo.InvariantCulture, AvailableStrokesProperty.RuntimeData) as IFWStrokeInfoCollection;
                            AvailableStrokesProperty.Value = new ValuePropertyValueModel { ExplicitValue = strokes.Serialize().ToString(), ValueFormat = ValuePropertyValueFormats.eXml };
                        }
                    }
                }
            }

            // Recurses into every child, so visuals nested at any depth are upgraded.
            foreach (IFWTreeViewModel child in refModel.Children)
            {
                UpgradeModel(child);
            }
        }
    }
}
