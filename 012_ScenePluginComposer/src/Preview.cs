/*
 * Base for preview view models that build their presentation on the WPF dispatcher from a
 * PreviewServiceProvider. Run defers the work, first creating the provider's services and then
 * calling the overridable CreatePresentation. Dispose drops the provider, so deferred work that
 * has not yet started does nothing.
 */
using System.Windows;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;

namespace Scene.Plugin.Composer
{
    public abstract class Preview : IFWViewModel
    {
        #region Fields

        protected PreviewServiceProvider m_PreviewServiceProvider;

        #endregion

        #region Events

        public event System.EventHandler<IFWGenericEventArgs<object>> CancelEvent;

        protected void RaiseCancelEvent(object objUnused)
        {
            if (this.CancelEvent != null)
            {
                this.CancelEvent(this, new IFWGenericEventArgs<object>(objUnused));
            }
        }
        #endregion

        #region Contructor

        public Preview(PreviewServiceProvider provider)
        {
            m_PreviewServiceProvider = provider;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads from the provider, so it cannot be used after Dispose.
        /// </summary>
        public virtual string GetDisplayedScreenName()
        {
            return m_PreviewServiceProvider.GetCurrentScreenName();
        }

        public virtual void CreatePresentation()
        {
        }

        public void Run()
        {
            // Two nested Background-priority posts: the inner one is queued only when the outer
            // one runs, so setup waits twice behind pending higher-priority work such as layout
            // and rendering.
            Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                    {
                        // Skips the work if Dispose ran first; services are created before
                        // CreatePresentation uses them.
                        if (m_PreviewServiceProvider != null)
                        {
                            m_PreviewServiceProvider.CreateServices();
                            CreatePresentation();
                        }
                    }), System.Windows.Threading.DispatcherPriority.Background);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        #endregion

        #region Cleaning

        public override void Dispose()
        {
            m_PreviewServiceProvider = null;
        }

        #endregion
    }
}
