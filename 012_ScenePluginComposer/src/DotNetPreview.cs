using SellaNex.Presentation.Visuals.Presentation;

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
        }
    }
}
