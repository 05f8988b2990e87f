/*
 * Upgrades a presentation from API 9 to 10 by walking its view-model tree. Every map collection
 * whose provider is unset, or holds one specific provider name, gains a DisplayMode property set
 * to "Map". The mashup model only has its version number changed. Convert checks the version,
 * updates, then stamps the new number, so an exception during the update leaves the old number.
 */
using System;
using System.Linq;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    using SellaNex.Presentation.Model.Properties;
    using SellaNex.Presentation.Model.Common;
    using SellaNex.Presentation.Model.Services;

    public class PresentationBridgeV10 : AbstractPresentationBridge
    {
        public PresentationBridgeV10()
            : base(9, 10)
        { }

        public override void Convert(PresentationModel presentationModel)
        {
            // Null, or a model not at API 9, is rejected; after one run the number is 10, so a
            // second run throws.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            UpdateModels(presentationModel);

            presentationModel.ApiNumber = ToApiNumber;
        }

        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            mashupModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Depth-first recursion: a collection at any depth is updated before its own children are
        /// visited.
        /// </summary>
        private void UpdateModels(IFWTreeViewModel viewModel)
        {
            CollectionModel collection;
            foreach (IFWTreeViewModel child in viewModel.Children)
            {
                collection = child as CollectionModel;
                if (collection != null)
                {
                    UpdateCollections(collection);
                }

                UpdateModels(child);
            }
        }

        private void UpdateCollections(CollectionModel collection)
        {
            if (collection.Visual == "Map")
            {
                UpdateMapCollection(collection);
            }
        }

        private void UpdateMapCollection(CollectionModel collection)
        {
            // Only collection-part properties named MapProvider count, and FirstOrDefault takes
            // the first one when there are duplicates.
            PropertyModel providerProperty = collection.Properties.FirstOrDefault(prop => (prop.Type == PartEnumType.CollectionPart) && prop.Name == "MapProvider");

            if (providerProperty == null || providerProperty.RuntimeData == null || providerProperty.RuntimeData.ToString() == "MapQuest")
            {
                collection.Properties.Add(new PropertyModel { Name = "DisplayMode", Type = PartEnumType.CollectionPart, Value = new ValuePropertyValueModel { ExplicitValue = "Map" } });
            }
        }
    }
}
