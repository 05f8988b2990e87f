using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SellaNex.Assets.Controls;
using System.Windows.Interop;
using SellaNex.Assets.Visuals;
using SellaNex.Assets;
using SellaNex.Helpers;
using SellaNex.Input;
using SellaNex.Events;
using SellaNex.Presentation.View;
using SellaNex.Presentation.Model;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common;
using SellaNex.Interfaces;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Presentation.Model.Services;
using SellaNex.Composer.Services;
using SellaNex.Composer.ViewModel;

namespace Scene.Plugin.Composer.Controls
{
    /// <summary>
    /// Shows the presentation currently loaded by the IPresentationService in PART_VisualHost, and
    /// follows load and clear events.
    /// </summary>
    [TemplatePart(Name = "PART_VisualHost", Type = typeof(IFWVisualHostControl))]
    public class TelveFenPlayerContainerControl : ContentControl
    {
        private IFWVisualHostControl m_refPART_VisualHost;
        private IPresentationService m_refPresentationService;
        
        #region Event handler

        /// <summary>
        /// Update the presentation visual when a presentation is loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_refPresentationService_DeserializedEvent(object sender, EventArgs e)
        {
            if (m_refPART_VisualHost != null)
            {
                // The service's ViewModel itself is used as the hosted visual, which replaces
                // whatever was shown before.
                m_refPART_VisualHost.Visual = (m_refPresentationService as DotNetPresentationService).ViewModel;
            }
        }

        /// <summary>
        /// Remove the current presentation visual
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_refPresentationService_ClearedEvent(object sender, EventArgs e)
        {
            if (m_refPART_VisualHost != null)
            {
                m_refPART_VisualHost.Visual = null;
            }

            // Both cleared events end up here, so the design-mode space name is reset for either
            // one.
            var pvm = this.DataContext as TelveFenPlayerVM;

            // this is an event received when empty presentation is loaded
            // => do not remind the current space name after Clear()
            if (pvm != null)
                PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(pvm.ServicesLocator, null);
        }

        #endregion

        static TelveFenPlayerContainerControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TelveFenPlayerContainerControl), new FrameworkPropertyMetadata(typeof(TelveFenPlayerContainerControl)));
        }

        public TelveFenPlayerContainerControl()
        {
        }

        #region ContentControl Implementation
        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_refPART_VisualHost = GetTemplateChild("PART_VisualHost") as IFWVisualHostControl;

            var pvm = this.DataContext as TelveFenPlayerVM;
            if (pvm != null)
            {
                if (m_refPART_VisualHost != null)
                {
                    // Gives the host the player's services locator before any visual is assigned
                    // to it.
                    m_refPART_VisualHost.ServicesLocator = pvm.ServicesLocator;
                }

                m_refPresentationService = pvm.ServicesLocator.Resolve<IPresentationService>();
                m_refPresentationService.DeserializedEvent += m_refPresentationService_DeserializedEvent;
                m_refPresentationService.ClearedEvent += m_refPresentationService_ClearedEvent;
                // A cleared runtime instance is handled the same way as a cleared presentation, by
                // removing the visual.
                m_refPresentationService.PresentationRuntimeInstanceClearedEvent += m_refPresentationService_ClearedEvent;
                // Shows a presentation that may already have been loaded before this control
                // subscribed, since DeserializedEvent would not fire again for it.
                if (m_refPART_VisualHost != null)
                    m_refPART_VisualHost.Visual = (m_refPresentationService as DotNetPresentationService).ViewModel;
            }
        }
        #endregion

    }
}
