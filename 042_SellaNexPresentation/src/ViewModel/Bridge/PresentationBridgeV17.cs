using SellaNex.Helpers;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Resources;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces.Logger;
using System;
using System.Collections.Generic;
using System.IO;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    /// <summary>
    /// Presentation version 17 viewmodel bridging.
    /// This bridge cleans up external asset dependencies that would cause load errors when the project is opened on another computer with a different libraries path.
    /// </summary>
    public class PresentationBridgeV17 : AbstractPresentationBridge
    {
        #region Ctor.

        /// <summary>
        /// Initializes a new instance of the <see cref="PresentationBridgeV17"/> class.
        /// </summary>
        public PresentationBridgeV17() : base(16, 17) { }

        #endregion

        #region Public methods.

        /// <summary>
        /// Converts the specified presentation model.
        /// </summary>
        /// <param name="presentationModel">The presentation model.</param>
        /// <exception cref="System.Exception">Invalid VM version to convert. ApiNumber should be  + FromApiNumber</exception>
        public override void Convert(PresentationModel presentationModel)
        {
            // The bridge only accepts a model at exactly version 16, so bridges must run in
            // sequence; a null model gets the same exception instead of a null reference error.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            // The version is raised before the cleanup runs, so if the cleanup throws, the model
            // already reports version 17.
            presentationModel.ApiNumber = ToApiNumber;

            CleanExternalAssetsDependencies(presentationModel.ExternalAssets);
        }

        /// <summary>
        /// Converts the specified models mashup model.
        /// </summary>
        /// <param name="refModelsMashupModel">The models mashup model.</param>
        /// <exception cref="System.Exception">Invalid Model version to convert. ApiNumber should be  + FromApiNumber</exception>
        public override void ConvertDesignAccelerator(ModelsMashupModel refModelsMashupModel)
        {
            if (refModelsMashupModel == null || refModelsMashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            refModelsMashupModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Clean all dependencies that include ~$ to avoid error when opening the exp file without the library path.
        /// </summary>
        /// <param name="externalAssets">The external assets.</param>
        private void CleanExternalAssetsDependencies(IEnumerable<ExternalAssetModel> externalAssets)
        {
            // Each asset's dependencies are scanned separately; an asset with no "~$" dependencies
            // is left unchanged.
            foreach (var externalAsset in externalAssets)
            {
                // Removal is deferred to a second loop because removing from Dependencies while
                // enumerating it would invalidate the enumerator.
                List<ResourceDependencyModel> dependenciesToRemove = new List<ResourceDependencyModel>();
                foreach (var dependency in externalAsset.Dependencies)
                {
                    try
                    {
                        // Only the file name part is tested, so "C:\lib\~$temp.dat" matches while
                        // a "~$" inside a folder name does not.
                        var uri = Path.GetFileName(dependency.URI.Data.ToString());
                        if (uri.StartsWith("~$"))
                        {
                            dependenciesToRemove.Add(dependency);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A dependency whose URI cannot be read is logged and kept, so one bad
                        // entry does not stop the rest of the asset from being cleaned.
                        IFWLoggerHelper.WriteWarningEntry(ServicesLocator, "Fail to get dependency info for "+ dependency.URI?.Data + ". " + ex, IFWLogPriority.High);
                    }
                }
                
                foreach (var dependency in dependenciesToRemove)
                {
                    externalAsset.Dependencies.Remove(dependency);
                }
            }
        }

        #endregion
    }
}
