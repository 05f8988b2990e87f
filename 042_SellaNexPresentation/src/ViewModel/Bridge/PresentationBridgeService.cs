/*
 * Upgrades a presentation model or a design-accelerator mashup model to API number 17 by passing
 * it through a fixed chain of version bridges. The constructor builds one bridge per version step
 * and gives each the same services locator. Both Upgrade overloads walk that list in order and let
 * each bridge whose source API number equals the model's current number convert the model in
 * place. The model's number is read again on every iteration, so a bridge that raises it lets a
 * later bridge in the list match within the same pass.
 */
using System;
using System.Collections.Generic;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.MashUp;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;

namespace SellaNex.Presentation.ViewModel.Bridge
{
    public class PresentationBridgeService : IPresentationBridgeService, IIFWService
    {

        #region Properties
        /// <summary>
        /// Order matters: within one Upgrade pass, a later bridge can only pick up a model after an
        /// earlier one has raised its API number.
        /// </summary>
        private List<AbstractPresentationBridge> bridges { get; set; }

        public IIFWServicesLocator ServicesLocator { get; protected set; }

        #endregion

        #region Constructors
        public PresentationBridgeService(IIFWServicesLocator serviceLocator)
        {
            this.ServicesLocator = serviceLocator;
            bridges = new List<AbstractPresentationBridge>
            {
                new PresentationBridgeV5 { ServicesLocator = serviceLocator },
                new PresentationBridgeV6 { ServicesLocator = serviceLocator },
                new PresentationBridgeV7 { ServicesLocator = serviceLocator },
                new PresentationBridgeV8 { ServicesLocator = serviceLocator },
                new PresentationBridgeV9 { ServicesLocator = serviceLocator },
                new PresentationBridgeV10 { ServicesLocator = serviceLocator },
                new PresentationBridgeV11 { ServicesLocator = serviceLocator },
                new PresentationBridgeV12 { ServicesLocator = serviceLocator },
                new PresentationBridgeV13 { ServicesLocator = serviceLocator },
                new PresentationBridgeV14 { ServicesLocator = serviceLocator },
                new PresentationBridgeV15 { ServicesLocator = serviceLocator },
                new PresentationBridgeV16 { ServicesLocator = serviceLocator },
                new PresentationBridgeV17 { ServicesLocator = serviceLocator }
            };

        }

        public bool Upgrade(PresentationModel presentationModel)
        {
            // Null models and models already at 17 return false. Any other number returns true
            // after the loop, whether or not a bridge matched it, so true means an upgrade was
            // attempted, not that 17 was reached.
            if (presentationModel != null && presentationModel.ApiNumber != 17)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Upgrading TelveFen Experience from API number " + presentationModel.ApiNumber + " to " + 17, IFWLogPriority.Medium);
                foreach (var bridge in bridges)
                {
                    // Read again each time: once the V6 bridge has moved a model from 5 to 6, a
                    // following bridge whose source is 6 matches in this same loop.
                    if (bridge.FromApiNumber == presentationModel.ApiNumber)
                        bridge.Convert(presentationModel);
                }
                return true;
            }
            else
            {
                IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "TelveFen Experience is up to date : no need to upgrade", IFWLogPriority.Medium);
            }
            return false;
        }

        public bool Upgrade(ModelsMashupModel refModelsMashupModel)
        {
            if (refModelsMashupModel != null && refModelsMashupModel.ApiNumber != 17)
            {
                IFWLoggerHelper.WriteGeneralEntry(ServicesLocator, "Upgrading Design Accelerator from API number " + refModelsMashupModel.ApiNumber + " to " + 17, IFWLogPriority.Medium);
                foreach (var bridge in bridges)
                {
                    // Same chaining as the presentation overload, but through
                    // ConvertDesignAccelerator.
                    if (bridge.FromApiNumber == refModelsMashupModel.ApiNumber)
                        bridge.ConvertDesignAccelerator(refModelsMashupModel);
                }
                return true;
            }
            // The null check keeps Name from being read on a null model.
            IFWLoggerHelper.WriteDebugEntry(ServicesLocator, "Design Accelerator " + ((refModelsMashupModel == null) ? "[unknown]": refModelsMashupModel.Name) + " is up to date : no need to upgrade", IFWLogPriority.Medium);
            return false;
        }
        #endregion
    }
}
