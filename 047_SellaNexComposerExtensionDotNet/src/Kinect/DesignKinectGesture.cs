/*
 * Ties two Kinect posture external assets to impactors that keep the designer's property panel in
 * step with posture switches. Each definition returns a fresh impactor from GetEditionImpactor.
 * Initialize looks up each "Enable Posture ..." property in the Domain category, subscribes to its
 * ValueChanged, and applies the current value at once. Each later change shows or hides the
 * matching "Posture ... Time" editor, so a time is editable only while its posture is enabled.
 * Initialize must run before any change is handled, and Clear undoes its subscriptions.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility;
using SellaNex.Composer.Extensibility.Attributes;
using SellaNex.Composer.Common;
using SellaNex.Composer.PropertiesManagement;
using SellaNex.Composer.Common.Rational;
using SellaNex.Composer.Common.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Extension.DotNet.Kinect
{
    /// <summary>
    /// Binds this definition to the external asset named PosturesLettersFacade, whose impactor
    /// covers postures A, T, U and V.
    /// </summary>
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "PosturesLettersFacade")]
    public class DesignKinectPostureLetter : DesignPartExternalAssetDefinitionVM
    {

        #region Constructor

        public DesignKinectPostureLetter(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Impactor
        /// <summary>
        /// A new impactor per call, so each edited composite gets its own references and
        /// subscriptions.
        /// </summary>
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new KinectPostureLetterImpactor();
        }

        #endregion
    }

    /// <summary>
    /// Same pattern as the letter definition, for PosturesOrdersFacade and the postures Home, Stay
    /// and Wait.
    /// </summary>
    [DesignPartExternalAssetDefinitionAttribute(ExternalAsset = "PosturesOrdersFacade")]
    public class DesignKinectPostureOrder : DesignPartExternalAssetDefinitionVM
    {

        #region Constructor

        public DesignKinectPostureOrder(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
        }
        #endregion

        #region Impactor
        public override IPropertiesViewImpactor GetEditionImpactor()
        {
            return new KinectPostureOrderImpactor();
        }

        #endregion
    }

    #region Impactors

    /// <summary>
    /// Handles the four letter postures; each posture has an enable switch and a time editor whose
    /// visibility follows that switch.
    /// </summary>
    public class KinectPostureLetterImpactor : IPropertiesViewImpactor
    {
        #region Properties

        /// <summary>
        /// Set by Initialize and nulled by Clear; UpdateShowPostureDependencies reads
        /// PropertiesView, so it must run only between those two calls.
        /// </summary>
        public DesignLocalCompositeVM Composite { get; set; }
        public PropertiesViewVM PropertiesView { get; set; }

        /// <summary>
        /// Each stays null when the composite has no such property, and that posture is then never
        /// wired or updated.
        /// </summary>
        public DesignPropertyVM ShowPostureAProperty { get; set; }
        public DesignPropertyVM ShowPostureTProperty { get; set; }
        public DesignPropertyVM ShowPostureUProperty { get; set; }
        public DesignPropertyVM ShowPostureVProperty { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="refComposite"></param>
        /// <param name="refPropertiesView"></param>
        public void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            //Initialise navigation dependencies
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // The lookup uses the category "Domain" and the display label, while the update below
            // is keyed by the underlying property name, such as PostureAEnabled.
            this.ShowPostureAProperty = Composite.GetProperty("Domain", "Enable Posture A");
            if(ShowPostureAProperty != null)
            {
                ShowPostureAProperty.ValueChanged += OnShowPostureDependencies;
                // Applying the current value at once makes the Time editor's visibility match the
                // switch before any change occurs.
                UpdateShowPostureDependencies("PostureAEnabled");
            }
            this.ShowPostureTProperty = Composite.GetProperty("Domain", "Enable Posture T");
            if(ShowPostureTProperty != null)
            {
                ShowPostureTProperty.ValueChanged += OnShowPostureDependencies;
                // Each switch is wired and applied on its own, so a missing T property leaves A, U
                // and V unaffected.
                UpdateShowPostureDependencies("PostureTEnabled");
            }
            this.ShowPostureUProperty = Composite.GetProperty("Domain", "Enable Posture U");
            if(ShowPostureUProperty != null)
            {
                ShowPostureUProperty.ValueChanged += OnShowPostureDependencies;
                UpdateShowPostureDependencies("PostureUEnabled");
            }
            this.ShowPostureVProperty = Composite.GetProperty("Domain", "Enable Posture V");
            if(ShowPostureVProperty != null)
            {
                ShowPostureVProperty.ValueChanged += OnShowPostureDependencies;
                UpdateShowPostureDependencies("PostureVEnabled");
            }
        }

        /// <summary>
        /// Routes a change by the sender's PropertyName and ignores a sender that is not a
        /// DesignDotNetModelPropertyVM. Example: unticking Enable Posture T sends PostureTEnabled,
        /// which hides the Posture T Time editor.
        /// </summary>
        protected void OnShowPostureDependencies(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (sender is DesignDotNetModelPropertyVM)
            {
                UpdateShowPostureDependencies((sender as DesignDotNetModelPropertyVM).PropertyName);
            }
        }

        /// <summary>
        /// Only the four names below do anything; any other name is ignored. Each branch casts
        /// CurrentValue to bool, which throws if the value is null or of another type.
        /// </summary>
        protected void UpdateShowPostureDependencies(string nameProp)
        {
            if (nameProp == "PostureAEnabled")
            {
                var show = (bool)ShowPostureAProperty.CurrentValue;
                // A missing editor is skipped rather than treated as an error.
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture A Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
            else if (nameProp == "PostureTEnabled")
            {
                var show = (bool)ShowPostureTProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture T Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
            else if (nameProp == "PostureUEnabled")
            {
                var show = (bool)ShowPostureUProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture U Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
            else if (nameProp == "PostureVEnabled")
            {
                var show = (bool)ShowPostureVProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture V Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
        }

        /// <summary>
        /// Cleaning of the impactor
        /// </summary>
        public void Clear()
        {
            // Detaches every handler attached in Initialize, so the properties no longer call into
            // this impactor, and drops all references.
            this.Composite = null;
            this.PropertiesView = null;

            // Each unsubscribe is guarded because a property missing at Initialize was never
            // subscribed.
            if (ShowPostureAProperty!=null)
            {
                ShowPostureAProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureAProperty = null;
            }
            if (ShowPostureTProperty!=null)
            {
                ShowPostureTProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureTProperty = null;
            }
            if (ShowPostureUProperty!=null)
            {
                ShowPostureUProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureUProperty = null;
            }
            if (ShowPostureVProperty!=null)
            {
                ShowPostureVProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureVProperty = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// Handles the three order postures Home, Stay and Wait, following the same rule as the letter
    /// impactor: the enable switch drives the time editor's visibility.
    /// </summary>
    public class KinectPostureOrderImpactor : IPropertiesViewImpactor
    {
        #region Properties

        public DesignLocalCompositeVM Composite { get; set; }
        public PropertiesViewVM PropertiesView { get; set; }

        /// <summary>
        /// Null when the composite lacks the property; the matching posture is then left unwired.
        /// </summary>
        public DesignPropertyVM ShowPostureHomeProperty { get; set; }
        public DesignPropertyVM ShowPostureStayProperty { get; set; }
        public DesignPropertyVM ShowPostureWaitProperty { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="refComposite"></param>
        /// <param name="refPropertiesView"></param>
        public void Initialize(DesignLocalCompositeVM refComposite, PropertiesViewVM refPropertiesView)
        {
            //Initialise navigation dependencies
            this.Composite = refComposite;
            this.PropertiesView = refPropertiesView;

            // Same lookup as in the letter impactor: the display label finds the property, and the
            // model name, such as PostureHomeEnabled, is the update key.
            this.ShowPostureHomeProperty = Composite.GetProperty("Domain", "Enable Posture Home");
            if(ShowPostureHomeProperty != null)
            {
                ShowPostureHomeProperty.ValueChanged += OnShowPostureDependencies;
                UpdateShowPostureDependencies("PostureHomeEnabled");
            }
            this.ShowPostureStayProperty = Composite.GetProperty("Domain", "Enable Posture Stay");
            if(ShowPostureStayProperty != null)
            {
                ShowPostureStayProperty.ValueChanged += OnShowPostureDependencies;
                UpdateShowPostureDependencies("PostureStayEnabled");
            }
            this.ShowPostureWaitProperty = Composite.GetProperty("Domain", "Enable Posture Wait");
            if(ShowPostureWaitProperty != null)
            {
                ShowPostureWaitProperty.ValueChanged += OnShowPostureDependencies;
                UpdateShowPostureDependencies("PostureWaitEnabled");
            }
        }

        /// <summary>
        /// The sender's PropertyName picks the branch; for example, switching Enable Posture Wait
        /// on passes PostureWaitEnabled and makes Posture Wait Time visible.
        /// </summary>
        protected void OnShowPostureDependencies(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (sender is DesignDotNetModelPropertyVM)
            {
                UpdateShowPostureDependencies((sender as DesignDotNetModelPropertyVM).PropertyName);
            }
        }

        /// <summary>
        /// Unknown names do nothing; for any matched name, CurrentValue must hold a bool.
        /// </summary>
        protected void UpdateShowPostureDependencies(string nameProp)
        {
            if (nameProp == "PostureHomeEnabled")
            {
                var show = (bool)ShowPostureHomeProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture Home Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
            else if (nameProp == "PostureStayEnabled")
            {
                var show = (bool)ShowPostureStayProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture Stay Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
            else if (nameProp == "PostureWaitEnabled")
            {
                var show = (bool)ShowPostureWaitProperty.CurrentValue;
                var postureTimeView = PropertiesView.GetPropertyEditor("Posture Wait Time");
                if (postureTimeView != null)
                    postureTimeView.IsVisible = show;
            }
        }

        /// <summary>
        /// Cleaning of the impactor
        /// </summary>
        public void Clear()
        {
            // Nulling the view here means no update may run after Clear, which the unsubscribes
            // below ensure for change events.
            this.Composite = null;
            this.PropertiesView = null;

            if (ShowPostureHomeProperty!=null)
            {
                ShowPostureHomeProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureHomeProperty = null;
            }
            if (ShowPostureStayProperty!=null)
            {
                ShowPostureStayProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureStayProperty = null;
            }
            if (ShowPostureWaitProperty!=null)
            {
                ShowPostureWaitProperty.ValueChanged -= OnShowPostureDependencies;
                ShowPostureWaitProperty = null;
            }
        }

        #endregion
    }

    #endregion
}
