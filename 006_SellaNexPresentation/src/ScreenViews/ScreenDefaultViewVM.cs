using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Animations;
using SellaNex.Animations.Tweening;
using SellaNex.Assets.Assets;
using SellaNex.Assets.AssetViews;
using SellaNex.Attributes;
using SellaNex.Effects;
using SellaNex.Presentation.ViewModel.Visuals.Asset;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.Attributes;
using SellaNex.Assets.Common;
using SellaNex.Presentation.Views;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Presentation.ScreenViews
{
    /// <summary>
    /// A ScreenDefaultViewVM represents a Screen with default behaviors.
    /// </summary>
    [ScreenViewDefinition(Name = "Default")]
    [IFWComposer(Category = " ", SubCategory = " ", Family = " ", DisplayedName = "Space", Description = "", IsBrowsable = true)]
    public class ScreenDefaultViewVM : ScreenViewVM
    {
        /// <summary>
        /// Presentation that owns the screen model; set only while its Width and Height events are
        /// subscribed, and cleared when the screen is detached.
        /// </summary>
        protected PresentationModel m_refParentPresentation;

        /// <summary>
        /// Mirrors the screen's BackgroundAsset; the setter also moves the AssetViewChanged
        /// subscription from the old asset to the new one.
        /// </summary>
        protected AssetVM m_refBackgroundAsset;
        /// <summary>
        ///  Property of the BackgroundAsset class.
        /// </summary>
        public AssetVM BackgroundAsset
        {
            get { return m_refBackgroundAsset; }
            set
            {
                // Order matters: the field is stored before the handler runs, so
                // UpdateBackgroundAssetEffects sees the new asset, then bindings are notified,
                // then the typed event is raised.
                AssetVM oldVal = m_refBackgroundAsset;
                if (ValidateBackgroundAssetChange(oldVal, value))
                {
                    m_refBackgroundAsset = value;
                    HandleBackgroundAssetChanged(oldVal, m_refBackgroundAsset);
                    NotifyPropertyChanged("BackgroundAsset");
                    RaiseBackgroundAssetChanged(oldVal, m_refBackgroundAsset);
                }
            }
        }

        /// <summary>
        ///  An IFWPropertyChangeEvent that is launched each time the BackgroundAsset property of this object changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<AssetVM> BackgroundAssetChanged;

        /// <summary>
        /// Invokes the BackgroundAssetChanged event. This method is called whenever there
        /// are subscribers and the BackgroundAsset changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected void RaiseBackgroundAssetChanged(AssetVM refOldValue, AssetVM refNewValue)
        {
            if (BackgroundAssetChanged != null)
                this.BackgroundAssetChanged(this, new IFWPropertyChangedEventArgs<AssetVM>(
                    refOldValue, refNewValue));
        }

        /// <summary>
        /// Validate a Requested change for the BackgroundAsset property.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refRequestedValue">Value requested for the change.</param>
        /// <returns>True if new value is valid, false otherwise.</returns>
        protected virtual bool ValidateBackgroundAssetChange(AssetVM refOldValue, AssetVM refRequestedValue)
        {
            // Only a different reference is accepted, so assigning the same asset again raises
            // nothing and does not subscribe the handler twice.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Starts as an empty collection rather than null, so the asset view gets a collection even
        /// before any effects are applied.
        /// </summary>
        protected IFWEffectsCollection m_refBackgroundEffects = new IFWEffectsCollection();
        /// <summary>
        ///  Property of the Background effects class.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(Category = "", DisplayedName = "Effects", Description = "Indicates the Effects being associated with the background of the entity", IsBrowsable = true)]
        public IFWEffectsCollection BackgroundEffects
        {
            get { return m_refBackgroundEffects; }
            set
            {
                IFWEffectsCollection oldVal = m_refBackgroundEffects;
                if (ValidateBackgroundEffectsChange(oldVal, value))
                {
                    // Replacing the collection pushes it straight to the background asset view
                    // through HandleBackgroundEffectsChanged.
                    m_refBackgroundEffects = value;
                    HandleBackgroundEffectsChanged(oldVal, m_refBackgroundEffects);
                    NotifyPropertyChanged("BackgroundEffects");
                    RaiseBackgroundEffectsChanged(oldVal, m_refBackgroundEffects);
                }
            }
        }

        /// <summary>
        ///  An IFWPropertyChangeEvent that is launched each time the Background effects property of this object changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWEffectsCollection> BackgroundEffectsChanged;
 
        /// <summary>
        /// Invokes the BackgroundEffectsChanged event. This method is called whenever there
        /// are subscribers and the Background effects changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected void RaiseBackgroundEffectsChanged(IFWEffectsCollection refOldValue, IFWEffectsCollection refNewValue)
        {
            if (BackgroundEffectsChanged != null)
                this.BackgroundEffectsChanged(this, new IFWPropertyChangedEventArgs<IFWEffectsCollection>(
                    refOldValue, refNewValue));
        }

        /// <summary>
        /// Validate a Requested change for the Background effects property.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refRequestedValue">Value requested for the change.</param>
        /// <returns>True if new value is valid, false otherwise.</returns>
        protected virtual bool ValidateBackgroundEffectsChange(IFWEffectsCollection refOldValue, IFWEffectsCollection refRequestedValue)
        {
            // Reference comparison: changing items inside the same collection is not a change here
            // and does not re-apply the effects.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Default of 1920 until a parent presentation provides its width; the value is then kept
        /// in step with the presentation.
        /// </summary>
        protected int m_refScreenWidth = 1920;
        /// <summary>
        ///  Property of the Width class.
        /// </summary>
        [IFWComposer(DisplayedName = "Width", Category = "Appearance", SubCategory = "Size", Description = "Current width of the project", IsBrowsable = true, IsReadOnly = true)]
        [IFWViewModelInterfaceProperty]
        public int ScreenWidth
        {
            get { return m_refScreenWidth; }
            set
            {
                int oldVal = m_refScreenWidth;
                if (ValidateScreenWidthChange(oldVal, value))
                {
                    m_refScreenWidth = value;
                    HandleScreenWidthChanged(oldVal, m_refScreenWidth);
                    NotifyPropertyChanged("ScreenWidth");
                    RaiseScreenWidthChanged(oldVal, m_refScreenWidth);
                }
            }
        }

        /// <summary>
        ///  An IFWPropertyChangeEvent that is launched each time the Width property of this object changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ScreenWidthChanged;

        /// <summary>
        /// Invokes the WidthChanged event. This method is called whenever there
        /// are subscribers and the Width changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected void RaiseScreenWidthChanged(int refOldValue, int refNewValue)
        {
            if (ScreenWidthChanged != null)
                this.ScreenWidthChanged(this, new IFWPropertyChangedEventArgs<int>(
                    refOldValue, refNewValue));
        }

        /// <summary>
        /// Validate a Requested change for the Width property.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refRequestedValue">Value requested for the change.</param>
        /// <returns>True if new value is valid, false otherwise.</returns>
        protected virtual bool ValidateScreenWidthChange(int refOldValue, int refRequestedValue)
        {
            // Equal widths are rejected, so copying the presentation width when it is unchanged
            // raises no events.
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Default of 1080 until a parent presentation provides its height.
        /// </summary>
        protected int m_refScreenHeight = 1080;
        /// <summary>
        ///  Property of the Height class.
        /// </summary>
        [IFWComposer(DisplayedName = "Height", Category = "Appearance", SubCategory = "Size", Description = "Current height of the project", IsBrowsable = true, IsReadOnly = true)]
        [IFWViewModelInterfaceProperty]
        public int ScreenHeight
        {
            get { return m_refScreenHeight; }
            set
            {
                int oldVal = m_refScreenHeight;
                if (ValidateScreenHeightChange(oldVal, value))
                {
                    m_refScreenHeight = value;
                    HandleScreenHeightChanged(oldVal, m_refScreenHeight);
                    NotifyPropertyChanged("ScreenHeight");
                    RaiseScreenHeightChanged(oldVal, m_refScreenHeight);
                }
            }
        }

        /// <summary>
        ///  An IFWPropertyChangeEvent that is launched each time the Height property of this object changes.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> ScreenHeightChanged;

        /// <summary>
        /// Invokes the HeightChanged event. This method is called whenever there
        /// are subscribers and the Height changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected void RaiseScreenHeightChanged(int refOldValue, int refNewValue)
        {
            if (ScreenHeightChanged != null)
                this.ScreenHeightChanged(this, new IFWPropertyChangedEventArgs<int>(
                    refOldValue, refNewValue));
        }

        /// <summary>
        /// Validate a Requested change for the Height property.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refRequestedValue">Value requested for the change.</param>
        /// <returns>True if new value is valid, false otherwise.</returns>
        protected virtual bool ValidateScreenHeightChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

    #region Child access
        /// <summary>
        /// SellaNex.Presentation.ScreenViews.ScreenDefaultViewVM default constructor
        /// </summary>
        public ScreenDefaultViewVM()
        {
            
        }
    #endregion Child access
        #region Behavior events

        /// <summary>
        /// Keeps BackgroundAsset in step when the attached screen switches its own background
        /// asset.
        /// </summary>
        protected void OnScreenBackgroundAssetChanged(object sender, IFWPropertyChangedEventArgs<AssetVM> args)
        {
            BackgroundAsset = args.NewValue;
        }

        /// <summary>
        /// A new asset view has no effects applied yet, so the current BackgroundEffects are
        /// applied to it again.
        /// </summary>
        protected void OnBackgroundAssetAssetViewChanged(object sender, IFWPropertyChangedEventArgs<IFWAssetViewVM> args)
        {
            UpdateBackgroundAssetEffects();
        }

        private void OnPresentationWidthChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            ScreenWidth = args.NewValue;
        }

        private void OnPresentationHeightChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            ScreenHeight = args.NewValue;
        }
       
        #endregion Behavior events

        #region Handle methods

        protected override void HandleScreenChanged(ScreenVM refOldValue, ScreenVM refNewValue)
        {
            // The base handler runs first, so Screen already refers to the new value in the steps
            // below.
            base.HandleScreenChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // Cleared before unsubscribing so the old asset's AssetViewChanged handler is
                // removed by HandleBackgroundAssetChanged.
                BackgroundAsset = null;
                refOldValue.BackgroundAssetChanged -= OnScreenBackgroundAssetChanged;

                // Detaching the presentation here keeps a detached screen view from following size
                // changes of a presentation it no longer shows.
                if (m_refParentPresentation != null)
                {
                    m_refParentPresentation.WidthChanged -= OnPresentationWidthChanged;
                    m_refParentPresentation.HeightChanged -= OnPresentationHeightChanged;
                    m_refParentPresentation = null;
                }
            }

            if (refNewValue != null)
            {
                // Subscribe before reading the current asset, so a change made between the two
                // steps is not missed.
                refNewValue.BackgroundAssetChanged += OnScreenBackgroundAssetChanged;
                BackgroundAsset = refNewValue.BackgroundAsset;
                
                // Size tracking happens only when the screen model sits directly under a
                // PresentationModel; otherwise width and height keep their previous values.
                if (refNewValue.Model != null && refNewValue.Model.Parent is PresentationModel)
                {
                    m_refParentPresentation = refNewValue.Model.Parent as PresentationModel;
                    // Copy the current size before subscribing; later changes arrive through the
                    // WidthChanged and HeightChanged handlers.
                    ScreenWidth = m_refParentPresentation.Width;
                    ScreenHeight = m_refParentPresentation.Height;
                    m_refParentPresentation.WidthChanged += OnPresentationWidthChanged;
                    m_refParentPresentation.HeightChanged += OnPresentationHeightChanged;
                }
            }
        }

        /// <summary>
        /// Handles the required activities when the <see cref="BackgroundAsset"/> property changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected virtual void HandleBackgroundAssetChanged(AssetVM refOldValue, AssetVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.AssetViewChanged -= OnBackgroundAssetAssetViewChanged;
            if (refNewValue != null)
                refNewValue.AssetViewChanged += OnBackgroundAssetAssetViewChanged;

            // Re-applies effects even when the new asset is null; UpdateBackgroundAssetEffects
            // then does nothing.
            UpdateBackgroundAssetEffects();
        }

        /// <summary>
        /// Handles the required activities when the Background effects property changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected virtual void HandleBackgroundEffectsChanged(IFWEffectsCollection refOldValue, IFWEffectsCollection refNewValue)
        {
            UpdateBackgroundAssetEffects();
        }

        /// <summary>
        /// Handles the required activities when the <see cref="ScreenWidth"/> property changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected virtual void HandleScreenWidthChanged(int refOldValue, int refNewValue)
        {
            
        }

        /// <summary>
        /// Handles the required activities when the <see cref="ScreenHeight"/> property changes.
        /// </summary>
        /// <param name="refOldValue">Value before the change request.</param>
        /// <param name="refNewValue">Value after the change request.</param>
        protected virtual void HandleScreenHeightChanged(int refOldValue, int refNewValue)
        {
            
        }
        #endregion Handle methods

        #region Tasks methods

        /// <summary>
        /// Change the scene background effect.
        /// </summary>
        /// <param name="refBackgroundEffects">New Effects.</param>
        /// <param name="dDuration">Indicates the duration in seconds.</param>
        /// <param name="eTweeningTypes">Indicates the tweening type.</param>
        /// <param name="eRepeatBehavior">The repeat behavior of the animation.</param>
        /// <param name="nRunningCount">The number of times that the animation is played. Not used if eRepeatBehavior is RepeatForever.</param>
        /// <param name="dDelayBeforeRepeat">The delay, in seconds, before the animation repeats.</param>
        /// <param name="bResetAtEnd">True, if changing the effect back in the end of the animation, false otherwise.</param>
        [IFWComposerAnimatedAction(ImpactedProperties = new[] { "BackgroundEffects" })]
        [IFWViewModelInterfaceMethod(Description = "Change the effects on the scene background.")]
        [IFWComposer(Category = "Visibility & Effects", SubCategory = "Effects", Family = " ", DisplayedName = "Apply background effects", Description = "Apply visual effects on this scene's background.", IsBrowsable = true)]
        public virtual void ChangeBackgroundEffect([IFWComposer(DisplayedName = "Effects")][IFWViewModelInterfaceMethodArgument(Description = "Effects")]IFWEffectsCollection refBackgroundEffects,
                                        [IFWComposer(DisplayedName = "Duration (in seconds)")][IFWViewModelInterfaceMethodArgument(Description = "Duration", DefaultValue = 0.5d)][IFWComposerParameter(Role = IFWComposerParameterRoles.eDuration)] double dDuration,
                                        [IFWComposer(DisplayedName = "Tweening type")][IFWViewModelInterfaceMethodArgument(Description = "Tweening type", DefaultValue = IFWTweeningTypes.eLinear)][IFWComposerParameter(Role = IFWComposerParameterRoles.eTweening)] IFWTweeningTypes eTweeningTypes,
                                        [IFWComposer(DisplayedName = "Running count")][IFWComposerParameter(Role = IFWComposerParameterRoles.eRunningCount)][IFWViewModelInterfaceMethodArgument(Description = "Running count", DefaultValue = 1)] long nRunningCount,
                                        [IFWViewModelInterfaceMethodArgument(Description = "Repeat behavior", DefaultValue = IFWAnimationRepeatBehaviors.eSetStartValue)][IFWComposerParameter(Role = IFWComposerParameterRoles.eRepeatBehavior)][IFWComposer(DisplayedName = "Repeat behavior")] IFWAnimationRepeatBehaviors eRepeatBehavior,
                                        [IFWComposer(DisplayedName = "Delay before repeat")][IFWComposerParameter(Role = IFWComposerParameterRoles.eDelayBeforeRepeat)][IFWViewModelInterfaceMethodArgument(Description = "Delay before repeat", DefaultValue = 0)]double dDelayBeforeRepeat,
                                        [IFWComposer(DisplayedName = "Reset at end")][IFWComposerParameter(Role = IFWComposerParameterRoles.eResetAtEnd)][IFWViewModelInterfaceMethodArgument(Description = "Reset at end", DefaultValue = false)]bool bResetAtEnd)
        {
            // Demand a transaction so to properly manage the animation relative tasks
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StartBatchTasksRegistrations();

            // Durations become ticks: 0.5 s gives 5,000,000 ticks at 10,000,000 ticks per second.
            // The task animates the BackgroundEffects property towards refBackgroundEffects.
            IFWEffectsAnimationTask oChangeViewScrollAnimationValueTask = new IFWEffectsAnimationTask(0L, this, "BackgroundEffects", refBackgroundEffects, TimeSpan.FromSeconds(dDuration).Ticks, eTweeningTypes, nRunningCount, eRepeatBehavior, null, TimeSpan.FromSeconds(dDelayBeforeRepeat).Ticks,
                            bResetAtEnd);
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().AddTask(oChangeViewScrollAnimationValueTask);
            
            // Release transaction
            ServicesLocator.Resolve<IIFWTasksSchedulerService>().StopBatchTasksRegistrations();
        }

        #endregion Tasks methods

        #region Other Methods

        protected void UpdateBackgroundAssetEffects()
        {
            // The effects are written to the attached screen's background asset view, not to this
            // view model's BackgroundAsset; the two are the same only while the screen is
            // attached.
            if (Screen != null && Screen.BackgroundAsset != null && Screen.BackgroundAsset.AssetView != null)
                Screen.BackgroundAsset.AssetView.Effects = BackgroundEffects;
        }

        #endregion Other Methods
    }
}
