namespace SellaNex.Presentation.ViewModel.Bridge
{
    using System;
    using SellaNex.Presentation.Model.MashUp;
    using SellaNex.Presentation.Model.Visuals;

    public class PresentationBridgeV11 : AbstractPresentationBridge
    {
        /// <summary>
        /// Version 11 needs no model changes; only the version number is bumped.
        /// </summary>
        public PresentationBridgeV11() : base(10, 11) { }

        /// <summary>
        /// Convert current instance model to a model usable for newer version (Api11)
        /// </summary>
        /// <param name="presentationModel">VM to convert</param>
        public override void Convert(PresentationModel presentationModel)
        {
            if (presentationModel == null || presentationModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid VM version to convert. ApiNumber should be " + FromApiNumber);
            }

            // Only a model at exactly version 10 reaches this point.
            presentationModel.ApiNumber = ToApiNumber;
        }

        /// <summary>
        /// Convert current instance Design Accelerator model to a model usable for newer version (Api11)
        /// </summary>
        /// <param name="mashupModel">Model to convert</param>
        public override void ConvertDesignAccelerator(ModelsMashupModel mashupModel)
        {
            if (mashupModel == null || mashupModel.ApiNumber != FromApiNumber)
            {
                throw new Exception("Invalid Model version to convert. ApiNumber should be " + FromApiNumber);
            }

            // Design accelerator models likewise only get the version number updated.
            mashupModel.ApiNumber = ToApiNumber;
        }
    }
}
