/*
 * Holds the state of a web browser domain component: its current URL, its home page and its
 * navigation whitelist. It also turns calls on its page contract into routed tree events. Each
 * property setter stores a value only when it differs, then raises PropertyChanged and a typed
 * event that carries the old and new values. HomePage and Source are kept in step: setting
 * HomePage writes Source, and a Source change handled by HandleSourceChanged writes HomePage back.
 * Each action method forwards to a protected Raise method, which raises a tree event keyed by one
 * of the static IFWTreeEvent fields; handlers attach through the matching custom event accessors.
 * The desired state is loading while IsLoading is true and nominal otherwise.
 */
using System;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Assets.Web.Common;
using SellaNex.Assets.States;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Assets.DomainComponents;

namespace SellaNex.Assets.Web.DomainComponents
{
    /// <summary>
    /// A "Web Page DC" is a way to resolve an URI for a IIFWWebPageContract.
    /// 
    /// Specific properties : 
    /// - "CurrentUrl" : 
    ///     Once initialized, the current URI is the URI
    ///     used to resolve the domain component. Then, when the web page navigates to
    ///     another document, the CurrentUrl will be updated according to the new
    ///     document (URI) loaded in the browser.
    /// </summary>
    /// 
    [IFWComposer(DisplayedName = "Web Browser", IsBrowsable = true)]
    [IFWDomainComponentDefinition(Name = "WebBrowser", DefaultContractType = typeof(IIFWWebPageContract))]
    public class IFWWebPageDCVM : IFWDataVM, IIFWWebPageContract
    {
        /// <summary>
        /// Always returns the web browser icon from the web assets icon set; the property is
        /// virtual, so a subclass can return a different icon.
        /// </summary>
        public virtual SellaNex.Common.IFWIcon Icon
        {
            get { return IFWWebAssetsIcons.WebBrowser; }
        }

        // ====================================================================

        protected System.Uri m_refCurrentUrl;

        /// <summary>
        /// These keys are shared by all instances. Each event accessor below stores its handlers
        /// under one key, and each Raise method builds its arguments with that same key, so a
        /// handler hears only the event it was added for.
        /// </summary>
        public static IFWTreeEvent RefreshTreeEvent = new IFWTreeEvent("Refresh", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent StopLoadingTreeEvent = new IFWTreeEvent("StopLoading", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent BackwardTreeEvent = new IFWTreeEvent("Backward", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent ForwardTreeEvent = new IFWTreeEvent("Forward", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent GoHomeTreeEvent = new IFWTreeEvent("GoHome", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent NavigateTreeEvent = new IFWTreeEvent("Navigate", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent ClearCacheTreeEvent = new IFWTreeEvent("ClearCache", IFWRoutingMode.Unspecified);
        public static IFWTreeEvent MuteAllTreeEvent = new IFWTreeEvent("MuteAll", IFWRoutingMode.Unspecified);
        
        /// <summary>
        /// All fields start at their defaults, so CurrentUrl and HomePage begin as null until they
        /// are assigned.
        /// </summary>
        public IFWWebPageDCVM()
        { }

        /// <summary>
        /// Raised by the CurrentUrl setter after PropertyChanged, with the previous and the new
        /// Uri. It is not raised when the assigned value equals the current one.
        /// </summary>
        public event IFWPropertyChangedEventHandler<System.Uri> CurrentUrlChanged;
        /// <summary>
        /// Raises the <see cref="CurrentUrlChanged"/> events
        /// </summary>
        /// <param name="refOldValue">Old value</param>
        /// <param name="refNewValue">New value</param>
        protected void RaiseCurrentUrlChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (CurrentUrlChanged != null)
            {
                CurrentUrlChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual System.Uri CoerceCurrentUrl(System.Uri refCandidateValue)
        {
            System.Uri refReferenceUri = refCandidateValue;

            if (refCandidateValue != null && (!refCandidateValue.Scheme.Equals("http") && !refCandidateValue.Scheme.Equals("https")))
            {
                refReferenceUri = new System.Uri("", System.UriKind.Relative); ;
            }

            return refReferenceUri;
        }

        /// <summary>
        /// CurrentUrl Property
        /// </summary>
        [IFWViewModelInterfaceProperty]
        public System.Uri CurrentUrl
        {
            get
            {
                return m_refCurrentUrl;
            }
            set
            {
                // The old value is captured before the field is overwritten, so that the event
                // reports the address being replaced.
                System.Uri refOldValue = m_refCurrentUrl;
                // Uri's != operator compares the addresses rather than the references, so
                // assigning a different but equal Uri instance raises nothing.
                if (this.m_refCurrentUrl != value)
                {
                    this.m_refCurrentUrl = value;
                    this.NotifyPropertyChanged("CurrentUrl");
                    this.RaiseCurrentUrlChanged(refOldValue, this.m_refCurrentUrl);
                }
            }
        }
        // ====================================================================

        public event IFWPropertyChangedEventHandler<System.Uri> HomePageChanged;
        
        protected void RaiseHomePageChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            if (this.HomePageChanged != null)
            {
                this.HomePageChanged(this, new IFWPropertyChangedEventArgs<System.Uri>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Copies the new home page into Source. The setter calls this before PropertyChanged for
        /// HomePage, so Source has already changed when HomePage listeners are told. An override
        /// that skips this call breaks the link from HomePage to Source.
        /// </summary>
        protected virtual void HandleHomePageChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            this.Source = refNewValue;
        }

        protected System.Uri m_refHomePage;

        /// <summary>
        /// HomePage Property
        /// </summary>
        [IFWComposer(DisplayedName = "Home page", IsBrowsable = true, Category = "Container & content")]
        [IFWViewModelInterfaceProperty()]
        public System.Uri HomePage
        {
            get
            {
                return m_refHomePage;
            }
            set
            {
                System.Uri refOldValue = m_refHomePage;

                if (this.m_refHomePage != value)
                {
                    // The field is written before HandleHomePageChanged runs. If setting Source
                    // leads back into this setter with the same Uri through HandleSourceChanged,
                    // the guard above then sees equality and returns instead of recursing.
                    this.m_refHomePage = value;
                    // The order is HandleHomePageChanged, then PropertyChanged, then
                    // HomePageChanged. Changing this order changes what each listener sees at the
                    // moment it is called.
                    this.HandleHomePageChanged(refOldValue, this.m_refHomePage);
                    this.NotifyPropertyChanged("HomePage");
                    this.RaiseHomePageChanged(refOldValue, this.m_refHomePage);
                }
            }
        }

        // ====================================================================

        public event IFWPropertyChangedEventHandler<string> NavigationWhitelistChanged;

        protected void RaiseNavigationWhitelistChanged(string refOldValue, string refNewValue)
        {
            if (this.NavigationWhitelistChanged != null)
            {
                this.NavigationWhitelistChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }


        protected string m_refNavigationWhitelist = "";
        /// <summary>
        /// NavigationWhitelist Property
        /// </summary>
        [IFWComposer(DisplayedName = "Navigation Whitelist", IsBrowsable = true, SubCategory = "Web navigation control", Category = "Web Browser")]
        [IFWViewModelInterfaceProperty()]
        public string NavigationWhitelist
        {
            get
            {
                return m_refNavigationWhitelist;
            }
            set
            {
                string refOldValue = m_refNavigationWhitelist;
                // String != compares the contents, so assigning identical text raises no
                // notification.
                if (this.m_refNavigationWhitelist != value)
                {
                    this.m_refNavigationWhitelist = value;
                    this.NotifyPropertyChanged("NavigationWhitelist");
                    this.RaiseNavigationWhitelistChanged(refOldValue, this.m_refNavigationWhitelist);
                }
            }
        }

        // ====================================================================

        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Source", IsBrowsable = false)]
        public override Uri Source
        {
            // Overridden only to attach the view-model and composer attributes; IsBrowsable is
            // false here, while HomePage is the one marked browsable. Both reads and writes go
            // straight to the base implementation.
            get
            {
                return base.Source;
            }
            set
            {
                base.Source = value;
            }
        }

        // ====================================================================
        public event IFWTreeEventHandler Refresh
        {
            // The custom accessors keep handlers in the tree-event table under RefreshTreeEvent
            // rather than in a delegate field. Handlers are reached by raising a tree event with
            // that key, as RaiseRefresh does.
            add
            {
                this.AddTreeEventHandler(RefreshTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(RefreshTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Refresh" event
        /// </summary>
        protected void RaiseRefresh()
        {
            // The arguments carry the key and this view model as their source; no other data is
            // attached.
            this.RaiseEvent(new IFWTreeEventArgs(RefreshTreeEvent, this));
        }
        // ====================================================================

        public event IFWTreeEventHandler StopLoading
        {
            add
            {
                this.AddTreeEventHandler(StopLoadingTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(StopLoadingTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "StopLoading" event
        /// </summary>
        protected void RaiseStopLoading()
        {
            this.RaiseEvent(new IFWTreeEventArgs(StopLoadingTreeEvent, this));
        }
        // ====================================================================

        public event IFWTreeEventHandler Backward
        {
            add
            {
                this.AddTreeEventHandler(BackwardTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(BackwardTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Backward" event
        /// </summary>
        protected void RaiseBackward()
        {
            this.RaiseEvent(new IFWTreeEventArgs(BackwardTreeEvent, this));
        }
        // ====================================================================

        public event IFWTreeEventHandler Forward
        {
            add
            {
                this.AddTreeEventHandler(ForwardTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(ForwardTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Forward" event
        /// </summary>
        protected void RaiseForward()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ForwardTreeEvent, this));
        }

        // ====================================================================

        public event IFWTreeEventHandler GoHome
        {
            add
            {
                this.AddTreeEventHandler(GoHomeTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(GoHomeTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "GoHome" event
        /// </summary>
        protected void RaiseGoHome()
        {
            this.RaiseEvent(new IFWTreeEventArgs(GoHomeTreeEvent, this));
        }

        // ====================================================================

        public event IFWTreeEventHandler<IFWTreeEventArgs<System.Uri>> Navigate
        {
            // Uses the generic handler type, so handlers receive IFWTreeEventArgs<Uri> carrying
            // the address passed to NavigateAction.
            add
            {
                this.AddTreeEventHandler(NavigateTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(NavigateTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Navigate" event
        /// </summary>
        protected void RaiseNavigate(System.Uri refUri)
        {
            // The Uri is passed through as given, without CoerceCurrentUrl or a null check.
            this.RaiseEvent(new IFWTreeEventArgs<System.Uri>(NavigateTreeEvent, this,refUri));
        }

        // ====================================================================

        public event IFWTreeEventHandler ClearCache
        {
            add
            {
                this.AddTreeEventHandler(ClearCacheTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(ClearCacheTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Clear Cache" event
        /// </summary>
        protected void RaiseClearCache()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ClearCacheTreeEvent, this));
        }

        // ====================================================================

        public event IFWTreeEventHandler<IFWTreeEventArgs<bool>> MuteAll
        {
            // Handlers receive IFWTreeEventArgs<bool>, whose value is the flag passed to
            // MuteAllAction.
            add
            {
                this.AddTreeEventHandler(MuteAllTreeEvent, value);
            }

            remove
            {
                this.RemoveTreeEventHandler(MuteAllTreeEvent, value);
            }
        }

        /// <summary>
        /// Call this in order to raise "Mute All" event
        /// </summary>
        protected void RaiseMuteAll(bool mute)
        {
            // The flag goes through unchanged, so MuteAllAction(false) raises the same event key
            // with false.
            this.RaiseEvent(new IFWTreeEventArgs<bool>(MuteAllTreeEvent, this, mute));
        }

        protected override void HandleSourceChanged(System.Uri refOldValue, System.Uri refNewValue)
        {
            // Base handling runs first. The new Source is then copied into HomePage, and when
            // HomePage differed, its setter assigns the same Uri back to Source through
            // HandleHomePageChanged.
            base.HandleSourceChanged(refOldValue, refNewValue);
            this.HomePage = refNewValue;
        }

        protected override SellaNex.Assets.States.IFWAbstractStateVM ComputeDesiredState()
        {
            // Starts from a fresh nominal state and replaces it with a loading state built with
            // false while IsLoading is true. No other state is produced here.
            IFWAbstractStateVM r_refDesiredState = new IFWNominalStateVM();
            if (this.IsLoading && !(r_refDesiredState is IFWErrorStateVM))
            {
                r_refDesiredState = new IFWLoadingStateVM(false);
            }

            return r_refDesiredState;
        }      

        #region IIFWWebPageContract Members

        /// <summary>
        /// Each contract action only raises its tree event and changes no property on this object;
        /// what happens next is up to the handlers registered for that key.
        /// </summary>
        public void BackwardAction()
        {
            this.RaiseBackward();
        }

        public void ForwardAction()
        {
            this.RaiseForward();
        }

        public void RefreshAction()
        {
            this.RaiseRefresh();
        }

        public void StopLoadingAction()
        {
            this.RaiseStopLoading();
        }

        #endregion

        #region IIFWWebPageContract Members


        public void GoHomeAction()
        {
            this.RaiseGoHome();
        }

        /// <summary>
        /// Navigating does not set CurrentUrl or Source here; it only raises Navigate with the
        /// given Uri, and CurrentUrl changes only when something assigns it.
        /// </summary>
        public void NavigateAction(System.Uri uri)
        {
            this.RaiseNavigate(uri);
        }

        public void ClearCacheAction()
        {
            this.RaiseClearCache();
        }

        public void MuteAllAction(bool mute)
        {
            this.RaiseMuteAll(mute);
        }

        #endregion
    }
}
