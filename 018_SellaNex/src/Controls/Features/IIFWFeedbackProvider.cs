/*
 * Sets a contract with a ShowFeedback flag and a DoFeedback method that receives a services
 * locator.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Controls.Features
{
    public interface IIFWFeedbackProvider
    {
        bool ShowFeedback { get; set; }

        void DoFeedback(IIFWServicesLocator refServicesLocator);
    }
}
