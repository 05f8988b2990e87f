/*
 * Contract for a disposable analytics service held by the services locator: it carries a settable
 * session id, exposes a read-only Paused flag beside Pause and Resume, is set up against one
 * presentation, and accepts records as name-to-object dictionaries.
 */
using System;
using System.Collections.Generic;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Visuals.Common;
using SellaNex.Presentation.Visuals.Presentation;

using IxreLio;

namespace SellaNex.Presentation.Services
{
    public interface IEnterpriseAnalyticsServices : IIFWService, IDisposable
    {
        string SessionId { get; set; }
        bool Paused { get; }
        bool EnableSceneNavigationDataTracking { get; set; }

        void InitExperienceListening(PresentationVM refPresentation);
        void Pause();
        void Resume();
        void SendRecord(Dictionary<string, object> record, bool bIsAutoLog);        
    }
}
