/*
 * Locatable service with three update calls, one taking a presentation string, and a
 * string-returning query.
 */
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Presentation.Common.Services
{
    public interface IPlayerAgentManager : IIFWService
    {
        void UpdatePresentation(string presentation);

        void UpdateLicense();

        void Update();

        string GetLastRunExperience();
    }
}
