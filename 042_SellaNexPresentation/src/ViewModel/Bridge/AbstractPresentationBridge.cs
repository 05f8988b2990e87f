/*
 * Base for one-step version upgrades: each subclass accepts a presentation model or a mashup model
 * at FromApiNumber, rewrites it in place and stamps ToApiNumber. ServicesLocator is set from
 * outside before any conversion that needs services.
 */
namespace SellaNex.Presentation.ViewModel.Bridge
{
    using System;
    using SellaNex.Presentation.Model.MashUp;
    using SellaNex.Presentation.Model.Visuals;
    using SellaNex.ServicesLocator.Interfaces;

    public abstract class AbstractPresentationBridge
    {
        public int FromApiNumber { get; protected set; }

        public int ToApiNumber { get; protected set; }

        public IIFWServicesLocator ServicesLocator { get; set; }

        public AbstractPresentationBridge(int fromApiNumber, int toApiNumber)
        {
            FromApiNumber = fromApiNumber;
            ToApiNumber = toApiNumber;
        }

        public abstract void Convert(PresentationModel presentationModel);

        public abstract void ConvertDesignAccelerator(ModelsMashupModel refModelsMashupModel);
    }
}
