using SellaNex.Presentation.Visuals.Presentation;
using SellaNex.Presentation.Common.Services;
using SellaNex.ServicesLocator.Interfaces;

namespace Scene.Plugin.Composer
{
    /// <summary>
    /// Preview in the Windows (.NET) player: the presentation is played in a PlayerPreviewWindow.
    /// </summary>
    public class DotNetPreview : Preview
    {
        protected PlayerPreviewWindow m_refPlayerPreviewWindow;

        public DotNetPreview(PreviewServiceProvider provider)
            : base(provider)
        {
            m_refPlayerPreviewWindow = new PlayerPreviewWindow(provider);
        }

        public PlayerPreviewWindow GetPlayerPreviewWindow()
        {
            return m_refPlayerPreviewWindow;
        }

        /// <summary>
        /// Builds the presentation from the previewed model and shows it in the window.
        /// </summary>
        public override void CreatePresentation()
        {
            PresentationVM refPresentation = new PresentationVM(m_PreviewServiceProvider.ServicesLocator, m_PreviewServiceProvider.PresentationModel);
            refPresentation.AddReference();
            m_PreviewServiceProvider.Presentation = refPresentation;
            m_refPlayerPreviewWindow.Presentation = refPresentation;
            // The preview opens on the space selected in the composer: the presentation follows
            // the runtime service's design-mode space.
            if (!string.IsNullOrEmpty(m_PreviewServiceProvider.StartSpaceName))
                ((IPlayerRuntimeStatusService)m_PreviewServiceProvider.ServicesLocator.Resolve<IIFWRuntimeService>()).CurrentSpaceNameInDesignMode = m_PreviewServiceProvider.StartSpaceName;
        }

        /// <summary>
        /// Releases the window, which disposes the provider and lets the presentation go.
        /// </summary>
        public override void Dispose()
        {
            m_refPlayerPreviewWindow.Dispose();
            base.Dispose();
        }
    }
}
