using SellaNex.Presentation.Model.MashUp;
using SellaNex.Presentation.Model.Visuals;
using System;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    /// <summary>
    /// Presentation version 16 viewmodel bridging.
    /// </summary>
    public class PresentationBridgeV16 : AbstractPresentationBridge
    {
        #region Ctor.

        /// <summary>
        /// Initializes a new instance of the <see cref="PresentationBridgeV16"/> class.
        /// </summary>
        public PresentationBridgeV16() : base(15, 16) { }

        #endregion

        #region Public methods.

        /// <summary>
        /// Converts the specified presentation model.
        /// </summary>
        /// <param name="presentationModel">The presentation model.</param>
        /// <exception cref="System.Exception">Invalid VM version to convert. ApiNumber should be  + FromApiNumber</exception>
        public override void Convert(PresentationModel presentationModel)
        {
            // Same version guard as the other bridges: the model must be exactly at version 15.
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            // Only the version number changes; this step has no structural conversion.
            presentationModel.ApiNumber = ToApiNumber;

        }

        /// <summary>
        /// Converts the specified models mashup model.
        /// </summary>
        /// <param name="refModelsMashupModel">The models mashup model.</param>
        /// <exception cref="System.Exception">Invalid Model version to convert. ApiNumber should be  + FromApiNumber</exception>
        public override void ConvertDesignAccelerator(ModelsMashupModel refModelsMashupModel)
        {
            // Design accelerators go through the same version check and are only renumbered, with
            // no content changes.
            if (refModelsMashupModel == null || refModelsMashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            refModelsMashupModel.ApiNumber = ToApiNumber;
        }

        #endregion
    }
}
