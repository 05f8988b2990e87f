using System;
using System.Linq;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.Common;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.AssetViews;
using SellaNex.Assets.Web.Contracts;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Attributes;
using SellaNex.SystemCore;
using SellaNex.SystemCore.Reflection;
using SellaNex.Assets.Inputs.InputViews;
using SellaNex.Assets.Inputs;
using SellaNex.Assets.Inputs.EventArgs;
using SellaNex.Assets.Inputs.Commands;


namespace SellaNex.Assets.Web.AssetViews
{
    /// <summary>
    /// Registered as the default view for the Flash document contract and shown in the composer as
    /// Legacy.
    /// </summary>
    [IFWAssetViewDefinitionAttribute(Name = "DefaultFlash", ContractType = typeof(IIFWFlashDocumentContract))]
    [IFWComposerAttribute(DisplayedName = "Legacy", IsBrowsable = true)]
    public class IFWDefaultFlashDocumentViewVM
        : IFWAssetViewVM<IIFWFlashDocumentContract>,
        IIFWTitleConfigurableAssetView,
        IIFWColorConfigurableAssetView,
        IIFWControlsBarAssetView,
        IIFWInputRequestor, IIFWInputHost
    {

        #region Variables

        /// <summary>
        /// Default render size of 1024 by 768, replaced when the domain component reports a Flash
        /// size change.
        /// </summary>
        protected int m_refRenderWidth = 1024;

        protected int m_refRenderHeight = 768;

        /// <summary>
        /// Default engine name; not shown in the composer because the attribute sets IsBrowsable to
        /// false.
        /// </summary>
        protected string m_refWebEngine = "Awesomium";

        protected IFWColor m_refBackgroundColorColor = new IFWColor("#FF000000");


        // controls' attributes
        protected double m_refControlsRadius = 10;

        protected IFWColor m_refControlsFillColor = new IFWColor("#99000000");

        protected IFWColor m_refControlsOutlineColor = new IFWColor("#FF000000");

        //Keyboard & Input

        protected bool m_refInputHostIsEnabled = true;

        // commands handled by the rendering view
        public EventHandler ReloadCommand;

        public EventHandler PlayCommand;

        public EventHandler PauseCommand;

        public EventHandler StopCommand;

        public EventHandler<StringEventArgs> InjectStringCommand;

        public EventHandler<StringEventArgs> InjectKeyCommand;

        #endregion

        #region Events

        #region PausedTreeEvent TreeEvent

        /// <summary>
        /// Represents an <see cref="IFWTreeEvent"/> raised when the animation was paused
        /// </summary>
        public static IFWTreeEvent PausedTreeEvent = new IFWTreeEvent("Paused", IFWRoutingMode.Bubbling);

        /// <summary>
        /// Raises or subscribes to the <see cref="PausedTreeEvent"/> event
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the Flash media is paused.")]
        [IFWComposerAttribute(Category = "Flash", DisplayedName = "Is paused", Description = "Raised when the flash media has been paused.", IsBrowsable = true)]
        public event IFWTreeEventHandler Paused
        {
            // Handlers are kept in the tree event store, so they follow bubbling rules instead of
            // a plain delegate list.
            add { this.AddTreeEventHandler(PausedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(PausedTreeEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="PausedTreeEvent"/> event
        /// </summary>
        public void RaisePaused()
        {
            // The event bubbles from this view to its ancestors.
            this.RaiseEvent(new IFWTreeEventArgs(PausedTreeEvent, this));
        }

        #endregion

        #region PlayingTreeEvent TreeEvent

        /// <summary>
        /// Represents an <see cref="IFWTreeEvent"/> raised when the animation begins to play
        /// </summary>
        public static IFWTreeEvent PlayingTreeEvent = new IFWTreeEvent("Playing", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Raises or subscribes to the <see cref="PlayingTreeEvent"/> event
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the Flash media begins to play.")]
        [IFWComposerAttribute(Category = "Flash", DisplayedName = "Starts to play", Description = "Raised when the Flash media begins to play.", IsBrowsable = true)]
        public event IFWTreeEventHandler Playing
        {
            add { this.AddTreeEventHandler(PlayingTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(PlayingTreeEvent, value); }
        }


        /// <summary>
        /// Raises the <see cref="PlayingTreeEvent"/> event
        /// </summary>
        public void RaisePlaying()
        {
            this.RaiseEvent(new IFWTreeEventArgs(PlayingTreeEvent, this));
        }

        #endregion

        #region StoppedTreeEvent TreeEvent

        /// <summary>
        /// Represents an <see cref="IFWTreeEvent"/> raised when the animation was stopped
        /// </summary>
        public static IFWTreeEvent StoppedTreeEvent = new IFWTreeEvent("Stopped", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Raises or subscribes to the <see cref="StoppedTreeEvent"/> event
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the Flash media is stopped.")]
        [IFWComposerAttribute(Category = "Flash", DisplayedName = "Is stopped", Description = "Raised when the Flash media is stopped.", IsBrowsable = true)]
        public event IFWTreeEventHandler Stopped
        {
            add { this.AddTreeEventHandler(StoppedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(StoppedTreeEvent, value); }
        }


        /// <summary>
        /// Raises the <see cref="StoppedTreeEvent"/> event
        /// </summary>
        public void RaiseStopped()
        {
            this.RaiseEvent(new IFWTreeEventArgs(StoppedTreeEvent, this));
        }

        #endregion

        #region ReloadedTreeEvent

        /// <summary>
        /// Represents an <see cref="IFWTreeEvent"/> raised when the animation has been reloaded
        /// </summary>
        public static IFWTreeEvent ReloadedTreeEvent = new IFWTreeEvent("Reloaded", IFWRoutingMode.Bubbling);


        /// <summary>
        /// Raises or subscribes to the <see cref="ReloadedTreeEvent"/> event
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Raised when the Flash media is reloaded.")]
        [IFWComposerAttribute(Category = "Flash", DisplayedName = "Is reloaded", Description = "Raised when the Flash media is reloaded.", IsBrowsable = true)]
        public event IFWTreeEventHandler Reloaded
        {
            add { this.AddTreeEventHandler(ReloadedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(ReloadedTreeEvent, value); }
        }


        /// <summary>
        /// Raises the <see cref="ReloadedTreeEvent"/> event
        /// </summary>
        public void RaiseReloaded()
        {
            this.RaiseEvent(new IFWTreeEventArgs(ReloadedTreeEvent, this));
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Reload the Flash media.
        /// </summary>
        [IFWComposerAttribute(Category = "Flash", SubCategory = " ", Family = " ", DisplayedName = "Reload", Description = "Reload the Flash media.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Reload the Flash media.")]
        public void Reload()
        {
            // With no rendering view attached, the command is silently dropped.
            if (this.ReloadCommand != null)
                this.ReloadCommand(this, EventArgs.Empty);
        }

        /// <summary>
        /// Play the Flash media.
        /// </summary>
        [IFWComposerAttribute(Category = "Flash", SubCategory = " ", Family = " ", DisplayedName = "Play", Description = "Play the Flash media.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Play the Flash media.")]
        public void Play()
        {
            // Play does nothing without a subscriber; the Playing event is raised separately by
            // whoever calls RaisePlaying.
            if (this.PlayCommand != null)
                this.PlayCommand(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pause the Flash media.
        /// </summary>
        [IFWComposerAttribute(Category = "Flash", SubCategory = " ", Family = " ", DisplayedName = "Pause", Description = "Pause the Flash media.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Pause the Flash media.")]
        public void Pause()
        {
            // As with Play, raising Paused is left to callers of RaisePaused.
            if (this.PauseCommand != null)
                this.PauseCommand(this, EventArgs.Empty);
        }

        /// <summary>
        /// Stop the Flash media.
        /// </summary>
        [IFWComposerAttribute(Category = "Flash", SubCategory = " ", Family = " ", DisplayedName = "Stop", Description = "Stop the Flash media.", IsBrowsable = true)]
        [IFWViewModelInterfaceMethod(Description = "Stop the Flash media.")]
        public void Stop()
        {
            // Stopped is likewise raised through RaiseStopped, not here.
            if (this.StopCommand != null)
                this.StopCommand(this, EventArgs.Empty);
        }

        /// <summary>
        /// Injects a string into the flash content
        /// </summary>
        /// <param name="key">The string to inject</param>
        [IFWComposerAttribute(IsBrowsable = false)]
        public void InjectString([IFWViewModelInterfaceMethodArgument(Description = "The string to inject", DefaultValue = "")] String key)
        {
            // The string is passed through unchanged, including null or empty values.
            if (this.InjectStringCommand != null)
                this.InjectStringCommand(this, new StringEventArgs(key));
        }

        /// <summary>
        /// Injects a keyboard event into the flash content
        /// </summary>
        /// <param name="key">The key string to inject</param>
        [IFWComposerAttribute(IsBrowsable = false)]
        public void InjectKey([IFWViewModelInterfaceMethodArgument(Description = "The key string to inject", DefaultValue = "")] String key)
        {
            // The key string is forwarded as is; interpretation is up to the subscriber.
            if (this.InjectKeyCommand != null)
                this.InjectKeyCommand(this, new StringEventArgs(key));
        }


        #region ITakeSnapshot

        /// <summary>
        /// Takes a snapshot of the flash animation for export.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Take a snapshot")]
        [IFWComposerAttribute(Category = "Snapshot", SubCategory = " ", Family = " ", DisplayedName = "Take Snapshot", Description = "Save a snapshot of the flash animation for export.", IsBrowsable = true)]
        public override void TakeSnapshot()
        {
            // The override only exists to attach the composer and interface attributes; behavior
            // is the base snapshot.
            base.TakeSnapshot();
        }
        #endregion

        #endregion

        #region Properties

        #region Autoplay Property

        /// <summary>
        /// Indicates if the animation should start automatically.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Autoplay", IsBrowsable = true, Category = "Flash")]
        public bool Autoplay
        {
            get
            {
                return this.m_refAutoplay;
            }
            set
            {
                // The virtual handler runs before PropertyChanged and the typed event, so an
                // override sees the new field value before any listener is told.
                bool refOldValue = this.m_refAutoplay;
                if (this.m_refAutoplay != value)
                {
                    this.m_refAutoplay = value;
                    this.HandleAutoplayChanged(refOldValue, this.m_refAutoplay);
                    this.NotifyPropertyChanged("Autoplay");
                    this.RaiseAutoplayChanged(refOldValue, this.m_refAutoplay);
                }
            }
        }
        protected bool m_refAutoplay;

        /// <summary>
        /// Represents method that will handle the <see cref="AutoplayChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AutoplayChanged;
        /// <summary>
        /// Raises the <see cref="AutoplayChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="Autoplay"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="Autoplay"/> value</param>
        protected void RaiseAutoplayChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (this.AutoplayChanged != null)
            {
                this.AutoplayChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the <see cref="Autoplay"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleAutoplayChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }
        #endregion

        #region PlayLoop Property

        /// <summary>
        ///  Indicates if the animation should play in loop automatically.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Play loop", IsBrowsable = true, Category = "Flash")]
        public bool PlayLoop
        {
            get
            {
                return this.m_refPlayLoop;
            }
            set
            {
                bool refOldValue = this.m_refPlayLoop;
                if (this.m_refPlayLoop != value)
                {
                    this.m_refPlayLoop = value;
                    this.HandlePlayLoopChanged(refOldValue, this.m_refPlayLoop);
                    this.NotifyPropertyChanged("PlayLoop");
                    this.RaisePlayLoopChanged(refOldValue, this.m_refPlayLoop);
                }
            }
        }
        protected bool m_refPlayLoop;

        /// <summary>
        /// Represents method that will handle the <see cref="PlayLoopChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> PlayLoopChanged;
        /// <summary>
        /// Raises the <see cref="PlayLoopChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="PlayLoop"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="PlayLoop"/> value</param>
        protected void RaisePlayLoopChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (this.PlayLoopChanged != null)
            {
                this.PlayLoopChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the <see cref="PlayLoop"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandlePlayLoopChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }
        #endregion

        #region RenderMode Property

        [IFWComposerAttribute(DisplayedName = "Render mode", IsBrowsable = false, Category = "Web browser - Advanced")]
        [IFWViewModelInterfaceProperty()]
        public RenderMode RenderMode
        {
            get { return this.m_refRenderMode; }
            set
            {
                RenderMode refOldValue = this.m_refRenderMode;
                if (this.m_refRenderMode != value)
                {
                    this.m_refRenderMode = value;
                    this.NotifyPropertyChanged("RenderMode");
                    this.RaiseRenderModeChanged(refOldValue, this.m_refRenderMode);
                }
            }
        }
        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler"/>
        /// method that will handle the <see cref="RenderModeChanged"/> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<RenderMode> RenderModeChanged;
        /// <summary>
        /// Raises the <see cref="RenderModeChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="RenderMode"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="RenderMode"/> value
        /// </param>
        protected void RaiseRenderModeChanged(RenderMode refOldValue, RenderMode refNewValue)
        {
            if (this.RenderModeChanged != null)
            {
                this.RenderModeChanged(this, new IFWPropertyChangedEventArgs<RenderMode>(refOldValue, refNewValue));
            }
        }
        protected RenderMode m_refRenderMode;

        #endregion

        #region UseCustomRenderSize Property

        /// <summary>
        /// Indicates if renders a specific size.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Use custom render size", IsBrowsable = true, Category = "Flash")]
        public bool UseCustomRenderSize
        {
            get
            {
                return this.m_bUseCustomRenderSize;
            }
            set
            {
                bool refOldValue = this.m_bUseCustomRenderSize;
                if (this.m_bUseCustomRenderSize != value)
                {
                    this.m_bUseCustomRenderSize = value;
                    this.NotifyPropertyChanged("UseCustomRenderSize");
                    this.RaiseUseCustomRenderSizeChanged(refOldValue, this.m_bUseCustomRenderSize);
                }
            }
        }
        protected bool m_bUseCustomRenderSize;

        /// <summary>
        /// Represents method that will handle the <see cref="UseCustomRenderSizeChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> UseCustomRenderSizeChanged;
        /// <summary>
        /// Raises the <see cref="UseCustomRenderSizeChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="UseCustomRenderSize"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="UseCustomRenderSize"/> value</param>
        protected void RaiseUseCustomRenderSizeChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (this.UseCustomRenderSizeChanged != null)
            {
                this.UseCustomRenderSizeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region RenderWidth Property

        /// <summary>
        /// Indicates the FLash render width.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Content Width", IsBrowsable = true, Category = "Flash")]
        public int RenderWidth
        {
            get
            {
                return this.m_refRenderWidth;
            }
            set
            {
                int refOldValue = this.m_refRenderWidth;
                // Any int is accepted, including zero and negatives; the default is 1024 by 768.
                if (this.m_refRenderWidth != value)
                {
                    this.m_refRenderWidth = value;
                    this.NotifyPropertyChanged("RenderWidth");
                    this.RaiseRenderWidthChanged(refOldValue, this.m_refRenderWidth);
                }
            }
        }

        /// <summary>
        /// Represents delegate that will handle the <see cref="RenderWidthChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> RenderWidthChanged;
        /// <summary>
        /// Raises the <see cref="RenderWidthChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="RenderWidth"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="RenderWidth"/> value</param>
        protected void RaiseRenderWidthChanged(
            int refOldValue,
            int refNewValue)
        {
            if (this.RenderWidthChanged != null)
            {
                this.RenderWidthChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region RenderHeight Property

        /// <summary>
        /// Indicates the FLash render height.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Content Height", IsBrowsable = true, Category = "Flash")]
        public int RenderHeight
        {
            get
            {
                return this.m_refRenderHeight;
            }
            set
            {
                int refOldValue = this.m_refRenderHeight;
                if (this.m_refRenderHeight != value)
                {
                    this.m_refRenderHeight = value;
                    this.NotifyPropertyChanged("RenderHeight");
                    this.RaiseRenderHeightChanged(refOldValue, this.m_refRenderHeight);
                }
            }
        }

        /// <summary>
        /// Represents delegate that will handle the <see cref="RenderHeightChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<int> RenderHeightChanged;
        /// <summary>
        /// Raises the <see cref="RenderHeightChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="RenderHeight"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="RenderHeight"/> value</param>
        protected void RaiseRenderHeightChanged(
            int refOldValue,
            int refNewValue)
        {
            if (this.RenderHeightChanged != null)
            {
                this.RenderHeightChanged(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region WebEngine Property

        /// <summary>
        /// Indiquates the web engine to use for rendering.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Web Engine", IsBrowsable = false, Category = "Web Browser")]
        public String WebEngine
        {
            get
            {
                return this.m_refWebEngine;
            }
            set
            {
                String refOldValue = this.m_refWebEngine;
                // String comparison is by value, so assigning an equal engine name raises nothing;
                // null is accepted.
                if (this.m_refWebEngine != value)
                {
                    this.m_refWebEngine = value;
                    this.NotifyPropertyChanged("WebEngine");
                    this.RaiseWebEngineChangedChanged(refOldValue, this.m_refWebEngine);
                }
            }
        }

        /// <summary>
        /// Represents delegate that will handle the <see cref="WebEngineChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<String> WebEngineChanged;
        /// <summary>
        /// Raises the <see cref="WebEngineChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="WebEngine"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="WebEngine"/> value</param>
        protected void RaiseWebEngineChangedChanged(
            String refOldValue,
            String refNewValue)
        {
            if (this.WebEngineChanged != null)
            {
                this.WebEngineChanged(this, new IFWPropertyChangedEventArgs<String>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region BackgroundColor Property

        /// <summary>
        /// Indicates the Web browser background color.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Background color", IsBrowsable = false, Category = "Web Browser")]
        public IFWColor BackgroundColor
        {
            get
            {
                return this.m_refBackgroundColorColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refBackgroundColorColor;
                // This compares IFWColor references or that type's equality operator; nothing here
                // parses the color.
                if (this.m_refBackgroundColorColor != value)
                {
                    this.m_refBackgroundColorColor = value;
                    this.NotifyPropertyChanged("BackgroundColor");
                    this.RaiseBackgroundColorChanged(refOldValue, this.m_refBackgroundColorColor);
                }
            }
        }

        /// <summary>
        /// Represents method that will handle the <see cref="BackgroundColorChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> BackgroundColorChanged;
        /// <summary>
        /// Raises the <see cref="BackgroundColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="BackgroundColor"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="BackgroundColor"/> value</param>
        protected void RaiseBackgroundColorChanged(
            IFWColor refOldValue,
            IFWColor refNewValue)
        {
            if (this.BackgroundColorChanged != null)
            {
                this.BackgroundColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region AllowKeyboard Property

        /// <summary>
        /// Indicates if keyboard is allowed or not.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Allow keyboard", IsBrowsable = false, Category = "Flash")]
        public bool AllowKeyboard
        {
            get
            {
                return this.m_refAllowKeyboard;
            }
            set
            {
                bool refOldValue = this.m_refAllowKeyboard;
                if (this.m_refAllowKeyboard != value)
                {
                    this.m_refAllowKeyboard = value;
                    // Same order as Autoplay: handler, then PropertyChanged, then
                    // AllowKeyboardChanged.
                    this.HandleAllowKeyboardChanged(refOldValue, this.m_refAllowKeyboard);
                    this.NotifyPropertyChanged("AllowKeyboard");
                    this.RaiseAllowKeyboardChanged(refOldValue, this.m_refAllowKeyboard);
                }
            }
        }
        protected bool m_refAllowKeyboard;

        /// <summary>
        /// Represents method that will handle the <see cref="AllowKeyboardChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> AllowKeyboardChanged;
        /// <summary>
        /// Raises the <see cref="AllowKeyboardChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="AllowKeyboard"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="AllowKeyboard"/> value</param>
        protected void RaiseAllowKeyboardChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (this.AllowKeyboardChanged != null)
            {
                this.AllowKeyboardChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the <see cref="AllowKeyboard"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleAllowKeyboardChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }
        #endregion

        #region IsTransparent Property

        /// <summary>
        /// Indicates if background is transparent or not.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Allow transparency", IsBrowsable = true, Category = "Flash")]
        public bool IsTransparent
        {
            get
            {
                return this.m_refIsTransparent;
            }
            set
            {
                bool refOldValue = this.m_refIsTransparent;
                if (this.m_refIsTransparent != value)
                {
                    this.m_refIsTransparent = value;
                    // Same order: the virtual handler runs first, then both notifications.
                    this.HandleIsTransparentChanged(refOldValue, this.m_refIsTransparent);
                    this.NotifyPropertyChanged("IsTransparent");
                    this.RaiseIsTransparentChanged(refOldValue, this.m_refIsTransparent);
                }
            }
        }
        protected bool m_refIsTransparent;

        /// <summary>
        /// Represents method that will handle the <see cref="IsTransparentChanged"/> event.
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> IsTransparentChanged;
        /// <summary>
        /// Raises the <see cref="IsTransparentChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old <see cref="IsTransparent"/> value</param>
        /// <param name="refNewValue">Indicates the new <see cref="IsTransparent"/> value</param>
        protected void RaiseIsTransparentChanged(
            bool refOldValue,
            bool refNewValue)
        {
            if (this.IsTransparentChanged != null)
            {
                this.IsTransparentChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Handles the <see cref="IsTransparent"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleIsTransparentChanged(
            bool refOldValue,
            bool refNewValue)
        {
        }

        #endregion

        #region ShowTitle Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates if the title is visible or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show title", IsBrowsable = false, Category = "Title")]
        public virtual bool ShowTitle
        {
            get
            {
                return this.m_refShowTitle;
            }
            set
            {
                bool refOldValue = this.m_refShowTitle;
                // Unlike the other setters there is no equality check, so every assignment raises
                // PropertyChanged and ShowTitleChanged even when the value is the same.
                this.m_refShowTitle = value;
                this.NotifyPropertyChanged("ShowTitle");
                this.RaiseShowTitleChanged(refOldValue, this.m_refShowTitle);
            }
        }
        protected bool m_refShowTitle;

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ShowTitleChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowTitleChanged;

        /// <summary>
        /// Raises the <see cref="ShowTitleChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseShowTitleChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowTitleChanged != null)
            {
                this.ShowTitleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region TitleFlat Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates if the title background appears as a 3D bar
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public bool TitleFlat
        {
            get
            {
                return this.m_refTitleFlat;
            }
            set
            {
                bool refOldValue = this.m_refTitleFlat;
                if (this.m_refTitleFlat != value)
                {
                    this.m_refTitleFlat = value;
                    this.NotifyPropertyChanged("TitleFlat");
                    this.RaiseTitleFlatChanged(refOldValue, this.m_refTitleFlat);
                }
            }
        }
        protected bool m_refTitleFlat;

        #endregion

        #region Events


        /// <summary>
        /// Represents the<see cref="TitleFlatChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> TitleFlatChanged;

        /// <summary>
        /// Raises the <see cref="TitleFlatChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseTitleFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (this.TitleFlatChanged != null)
            {
                this.TitleFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region TitleRadius Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates the radius of the title surrounding borders
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 50, Precision = 1)]
        public double TitleRadius
        {
            get
            {
                return this.m_refTitleRadius;
            }
            set
            {
                double refOldValue = this.m_refTitleRadius;
                // Radius equality goes through IFWMathHelper.Equal rather than ==, so values that
                // differ only by that helper's tolerance raise no change.
                if (!IFWMathHelper.Equal(this.m_refTitleRadius, value))
                {
                    this.m_refTitleRadius = value;
                    this.NotifyPropertyChanged("TitleRadius");
                    this.RaiseTitleRadiusChanged(refOldValue, this.m_refTitleRadius);
                }
            }
        }
        protected double m_refTitleRadius = 10;

        #endregion

        #region Events


        /// <summary>
        /// Represents the<see cref="TitleRadiusChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TitleRadiusChanged;

        /// <summary>
        /// Raises the <see cref="TitleRadiusChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseTitleRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.TitleRadiusChanged != null)
            {
                this.TitleRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region TextColor Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates the color of the title text
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Text color", IsBrowsable = false, Category = "Title")]
        public virtual IFWColor TextColor
        {
            get
            {
                return this.m_refTextColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTextColor;
                // Validation here does not compare old and new, so assigning an equal valid color
                // still raises the change notifications.
                if (this.ValidateTextColorChange(refOldValue, value))
                {
                    this.m_refTextColor = value;
                    this.NotifyPropertyChanged("TextColor");
                    this.RaiseTextColorChanged(refOldValue, this.m_refTextColor);
                }
            }
        }
        private bool ValidateTextColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // The requested color is checked by matching its string form against
            // IFWColor.ColorRegex; a rejected value is logged and the old color is kept with no
            // change event.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }

            return true;
        }
        protected IFWColor m_refTextColor = new IFWColor("#FFFFFFFF");

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="TextColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TextColorChanged;

        /// <summary>
        /// Raises the <see cref="TextColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseTextColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TextColorChanged != null)
            {
                this.TextColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region TitleFillColor Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates the color of the title background fill
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleFillColor
        {
            get
            {
                return this.m_refTitleFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTitleFillColor;
                if (this.m_refTitleFillColor != value)
                {
                    this.m_refTitleFillColor = value;
                    this.NotifyPropertyChanged("TitleFillColor");
                    this.RaiseTitleFillColorChanged(refOldValue, this.m_refTitleFillColor);
                }
            }
        }
        protected IFWColor m_refTitleFillColor = new IFWColor("#CC000000");

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="TitleFillColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleFillColorChanged;

        /// <summary>
        /// Raises the <see cref="TitleFillColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseTitleFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TitleFillColorChanged != null)
            {
                this.TitleFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region TitleOutlineColor Property

        #region IIFWTitleConfigurableView Members

        /// <summary>
        /// Indicates the color of the title background bottom border
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = false, Category = "Title", SubCategory = "Title style")]
        public IFWColor TitleOutlineColor
        {
            get
            {
                return this.m_refTitleOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refTitleOutlineColor;
                if (this.m_refTitleOutlineColor != value)
                {
                    this.m_refTitleOutlineColor = value;
                    this.NotifyPropertyChanged("TitleOutlineColor");
                    this.RaiseTitleOutlineColorChanged(refOldValue, this.m_refTitleOutlineColor);
                }
            }
        }
        protected IFWColor m_refTitleOutlineColor = new IFWColor("#C0AAAAAA");

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="TitleOutlineColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> TitleOutlineColorChanged;

        /// <summary>
        /// Raises the <see cref="TitleOutlineColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseTitleOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.TitleOutlineColorChanged != null)
            {
                this.TitleOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ShowControls Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates if the view controls common to all documents appear or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Show controls", IsBrowsable = true, Category = "Controls")]
        public bool ShowControls
        {
            get
            {
                return this.m_refShowControls;
            }
            set
            {
                bool refOldValue = this.m_refShowControls;
                if (this.m_refShowControls != value)
                {
                    this.m_refShowControls = value;
                    this.NotifyPropertyChanged("ShowControls");
                    this.RaiseShowControlsChanged(refOldValue, this.m_refShowControls);
                }
            }
        }
        /// <summary>
        /// The control bar is shown by default.
        /// </summary>
        protected bool m_refShowControls = true;

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ShowControlsChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowControlsChanged;

        /// <summary>
        /// Raises the <see cref="ShowControlsChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseShowControlsChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ShowControlsChanged != null)
            {
                this.ShowControlsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ControlsFlat Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates if the view controls common to all documents background appears as a 3D bar
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Flat", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public bool ControlsFlat
        {
            get
            {
                return this.m_refControlsFlat;
            }
            set
            {
                bool refOldValue = this.m_refControlsFlat;
                if (this.m_refControlsFlat != value)
                {
                    this.m_refControlsFlat = value;
                    this.NotifyPropertyChanged("ControlsFlat");
                    this.RaiseControlsFlatChanged(refOldValue, this.m_refControlsFlat);
                }
            }
        }
        protected bool m_refControlsFlat;

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ControlsFlatChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsFlatChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFlatChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseControlsFlatChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ControlsFlatChanged != null)
            {
                this.ControlsFlatChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ControlsShadow Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates if the controls background has or not a drop shadow
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Shadow", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public bool ControlsShadow
        {
            get
            {
                return this.m_refControlsShadow;
            }
            set
            {
                bool refOldValue = this.m_refControlsShadow;
                if (this.m_refControlsShadow != value)
                {
                    this.m_refControlsShadow = value;
                    this.NotifyPropertyChanged("ControlsShadow");
                    this.RaiseControlsShadowChanged(refOldValue, this.m_refControlsShadow);
                }
            }
        }
        protected bool m_refControlsShadow;

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ControlsShadowChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ControlsShadowChanged;

        /// <summary>
        /// Raises the <see cref="ControlsShadowChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseControlsShadowChanged(bool refOldValue, bool refNewValue)
        {
            if (this.ControlsShadowChanged != null)
            {
                this.ControlsShadowChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ControlsRadius Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates the radius of the controls surrounding borders
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Radius", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        [IFWComposerRangeConstraint(Min = 0, Max = 60, Precision = 1)]
        public double ControlsRadius
        {
            get
            {
                return this.m_refControlsRadius;
            }
            set
            {
                double refOldValue = this.m_refControlsRadius;
                // Same tolerant comparison as TitleRadius; the 0 to 60 range is a composer
                // constraint and is not enforced by this setter.
                if (!IFWMathHelper.Equal(this.m_refControlsRadius, value))
                {
                    this.m_refControlsRadius = value;
                    this.NotifyPropertyChanged("ControlsRadius");
                    this.RaiseControlsRadiusChanged(refOldValue, this.m_refControlsRadius);
                }
            }
        }

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ControlsRadiusChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ControlsRadiusChanged;

        /// <summary>
        /// Raises the <see cref="ControlsRadiusChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseControlsRadiusChanged(double refOldValue, double refNewValue)
        {
            if (this.ControlsRadiusChanged != null)
            {
                this.ControlsRadiusChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ControlsFillColor Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates the color of the controls background fill
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Fill color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsFillColor
        {
            get
            {
                return this.m_refControlsFillColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refControlsFillColor;
                if (this.m_refControlsFillColor != value)
                {
                    this.m_refControlsFillColor = value;
                    this.NotifyPropertyChanged("ControlsFillColor");
                    this.RaiseControlsFillColorChanged(refOldValue, this.m_refControlsFillColor);
                }
            }
        }

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ControlsFillColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsFillColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsFillColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseControlsFillColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ControlsFillColorChanged != null)
            {
                this.ControlsFillColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region ControlsOutlineColor Property

        #region IIFWControlsBarAssetView Members

        /// <summary>
        /// Indicates the color of the controls background bottom border
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Outline color", IsBrowsable = true, Category = "Controls", SubCategory = "Controls style")]
        public IFWColor ControlsOutlineColor
        {
            get
            {
                return this.m_refControlsOutlineColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refControlsOutlineColor;
                if (this.m_refControlsOutlineColor != value)
                {
                    this.m_refControlsOutlineColor = value;
                    this.NotifyPropertyChanged("ControlsOutlineColor");
                    this.RaiseControlsOutlineColorChanged(refOldValue, this.m_refControlsOutlineColor);
                }
            }
        }

        #endregion

        #region Events


        /// <summary>
        /// Represents the <see cref="ControlsOutlineColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ControlsOutlineColorChanged;

        /// <summary>
        /// Raises the <see cref="ControlsOutlineColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseControlsOutlineColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ControlsOutlineColorChanged != null)
            {
                this.ControlsOutlineColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }

        #endregion

        #endregion

        #region Color Property

        /// <summary>
        /// Indicates the color
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Color", IsBrowsable = false, Category = "Appearance")]
        public virtual IFWColor Color
        {
            get
            {
                return this.m_refColor;
            }
            set
            {
                IFWColor refOldValue = this.m_refColor;
                // As with TextColor, any color that passes the pattern is applied and announced,
                // even if equal to the current one.
                if (this.ValidateColorChange(refOldValue, value))
                {
                    this.m_refColor = value;
                    this.NotifyPropertyChanged("Color");
                    this.RaiseColorChanged(refOldValue, this.m_refColor);
                }
            }
        }
        /// <summary>
        /// Derived views may override this to narrow or widen the accepted colors; the base check
        /// is only the string pattern.
        /// </summary>
        protected virtual bool ValidateColorChange(IFWColor refOldValue, IFWColor refRequestedValue)
        {
            // A null requested color would throw NullReferenceException here.
            if (!IFWColor.ColorRegex.IsMatch(refRequestedValue.ToString()))
            {
                IFWLoggerHelper.WriteDebugEntry(this.ServicesLocator, "Font color is not within the interval [#00000000, #FFFFFFFF]", IFWLogPriority.High);
                return false;
            }

            return true;
        }
        protected IFWColor m_refColor;

        /// <summary>
        /// Represents the <see cref="IIFWColorConfigurableAssetView.ColorChanged"/> event handler
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWColor> ColorChanged;

        /// <summary>
        /// Raises the <see cref="IIFWColorConfigurableAssetView.ColorChanged"/> event
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected void RaiseColorChanged(IFWColor refOldValue, IFWColor refNewValue)
        {
            if (this.ColorChanged != null)
            {
                this.ColorChanged(this, new IFWPropertyChangedEventArgs<IFWColor>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region PlayButtonIcon Property

        [IFWComposerAttribute(DisplayedName = "Play", Description = "Indicates play button icon", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        [IFWViewModelInterfaceProperty()]
        public Uri PlayButtonIcon
        {
            get { return this.m_refPlayButtonIcon; }
            set
            {
                Uri refOldValue = this.m_refPlayButtonIcon;
                // Icon changes pass through an overridable validator; the base one only rejects an
                // unchanged Uri.
                if (this.ValidatePlayButtonIconChange(refOldValue, value))
                {
                    this.m_refPlayButtonIcon = value;
                    this.HandlePlayButtonIconChanged(refOldValue, this.m_refPlayButtonIcon);
                    this.NotifyPropertyChanged("PlayButtonIcon");
                    this.RaisePlayButtonIconChanged(refOldValue, this.m_refPlayButtonIcon);
                }
            }
        }
        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler"/>
        /// method that will handle the <see cref="PlayButtonIconChanged"/> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PlayButtonIconChanged;
        /// <summary>
        /// Raises the <see cref="PlayButtonIconChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="PlayButtonIcon"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="PlayButtonIcon"/> value
        /// </param>
        protected void RaisePlayButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.PlayButtonIconChanged != null)
            {
                this.PlayButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="PlayButtonIcon"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidatePlayButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri inequality compares by value, so an equal Uri in a new instance is rejected;
            // null to null is rejected too.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="PlayButtonIcon"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandlePlayButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        protected Uri m_refPlayButtonIcon;
        #endregion

        #region PauseButtonIcon Property

        [IFWViewModelInterfaceProperty()]
        [IFWComposerAttribute(DisplayedName = "Pause", Description = "Indicates pause button icon", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri PauseButtonIcon
        {
            get { return this.m_refPauseButtonIcon; }
            set
            {
                Uri refOldValue = this.m_refPauseButtonIcon;
                if (this.ValidatePauseButtonIconChange(refOldValue, value))
                {
                    this.m_refPauseButtonIcon = value;
                    this.HandlePauseButtonIconChanged(refOldValue, this.m_refPauseButtonIcon);
                    this.NotifyPropertyChanged("PauseButtonIcon");
                    this.RaisePauseButtonIconChanged(refOldValue, this.m_refPauseButtonIcon);
                }
            }
        }
        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler"/>
        /// method that will handle the <see cref="PauseButtonIconChanged"/> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> PauseButtonIconChanged;
        /// <summary>
        /// Raises the <see cref="PauseButtonIconChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="PauseButtonIcon"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="PauseButtonIcon"/> value
        /// </param>
        protected void RaisePauseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.PauseButtonIconChanged != null)
            {
                this.PauseButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="PauseButtonIcon"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidatePauseButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="PauseButtonIcon"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandlePauseButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        protected Uri m_refPauseButtonIcon;
        #endregion

        #region RewindButtonIcon Property

        [IFWViewModelInterfaceProperty()]
        [IFWComposerAttribute(DisplayedName = "Rewind", Description = "Indicates rewind button icon", Category = "Controls", Role = IFWComposerResourceRole.Image, IsBrowsable = true)]
        public Uri RewindButtonIcon
        {
            get { return this.m_refRewindButtonIcon; }
            set
            {
                Uri refOldValue = this.m_refRewindButtonIcon;
                if (this.ValidateRewindButtonIconChange(refOldValue, value))
                {
                    this.m_refRewindButtonIcon = value;
                    this.HandleRewindButtonIconChanged(refOldValue, this.m_refRewindButtonIcon);
                    this.NotifyPropertyChanged("RewindButtonIcon");
                    this.RaiseRewindButtonIconChanged(refOldValue, this.m_refRewindButtonIcon);
                }
            }
        }
        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler"/>
        /// method that will handle the <see cref="RewindButtonIconChanged"/> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> RewindButtonIconChanged;
        /// <summary>
        /// Raises the <see cref="RewindButtonIconChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="RewindButtonIcon"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="RewindButtonIcon"/> value
        /// </param>
        protected void RaiseRewindButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.RewindButtonIconChanged != null)
            {
                this.RewindButtonIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="RewindButtonIcon"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateRewindButtonIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="RewindButtonIcon"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleRewindButtonIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }
        protected Uri m_refRewindButtonIcon;
        #endregion

        #endregion

        /// <summary>
        /// Handles the domain component change and follows the size of its Flash content
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected override void HandleDomainComponentChanged(
            IIFWFlashDocumentContract refOldValue,
            IIFWFlashDocumentContract refNewValue)
        {
            // The base handler runs first; the Flash size subscriptions below are only moved from
            // the old component to the new one.
            base.HandleDomainComponentChanged(refOldValue, refNewValue);

            // Unsubscribing the old component keeps a replaced domain component from still driving
            // RenderWidth and RenderHeight.
            if (refOldValue != null)
            {
                refOldValue.FlashHeightChanged -= OnDomainComponentFlashHeightChanged;
                refOldValue.FlashWidthChanged -= OnDomainComponentFlashWidthChanged;
            }

            // A null new component leaves the render size at its last value rather than resetting
            // it.
            if (refNewValue != null)
            {
                refNewValue.FlashHeightChanged += OnDomainComponentFlashHeightChanged;
                refNewValue.FlashWidthChanged += OnDomainComponentFlashWidthChanged;
            }
        }

        /// <summary>
        /// Represents the delegate which will be executed when the <see cref="IIFWFlashDocumentContract.FlashWidthChanged"/> event raised.
        /// </summary>
        /// <param name="sender">The domain component</param>
        /// <param name="args">The property change arguments</param>
        protected void OnDomainComponentFlashWidthChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // The cast truncates toward zero, so a width of 800.9 becomes 800; values outside the
            // int range give an unspecified result in an unchecked context.
            RenderWidth = (int)args.NewValue;
        }

        /// <summary>
        /// Represents the delegate which will be executed when the <see cref="IIFWFlashDocumentContract.FlashHeightChanged"/> event raised.
        /// </summary>
        /// <param name="sender">The domain component</param>
        /// <param name="args">The property change arguments</param>
        protected void OnDomainComponentFlashHeightChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            // Same truncation as the width: 600.7 becomes 600.
            RenderHeight = (int)args.NewValue;
        }

        #region Input

        #region Properties

        #region IsInEdition Property

        /// <summary>
        /// Indicates if the view is in edition or not
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = " ", IsBrowsable = false, Category = " ", Description = "Indicates ...")]
        public bool IsInEdition
        {
            get
            {
                return this.m_refIsInEdition;
            }
            set
            {
                Boolean refOldValue = this.m_refIsInEdition;
                // Subclasses can veto edition changes here; StartEdition and StopEdition rely on
                // the setter accepting them.
                if (this.ValidateIsInEditionChange(refOldValue, value))
                {
                    this.m_refIsInEdition = value;
                    this.HandleIsInEditionChanged(refOldValue, this.m_refIsInEdition);
                    this.NotifyPropertyChanged("IsInEdition");
                    this.RaiseIsInEditionChanged(refOldValue, this.m_refIsInEdition);
                }
            }
        }
        protected Boolean m_refIsInEdition;

        /// <summary>
        /// Represents the method that will handle the <see cref="IIFWInputRequestor.IsInEditionChanged"/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<Boolean> IsInEditionChanged;
        /// <summary>
        /// Raises the <see cref="IIFWInputRequestor.IsInEditionChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="IsInEdition"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="IsInEdition"/> value
        /// </param>
        protected void RaiseIsInEditionChanged(
            Boolean refOldValue,
            Boolean refNewValue)
        {
            if (this.IsInEditionChanged != null)
            {
                this.IsInEditionChanged(this, new IFWPropertyChangedEventArgs<Boolean>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="IsInEdition"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateIsInEditionChange(
            Boolean refOldValue,
            Boolean refRequestedValue)
        {
            // Only an actual toggle is accepted, so setting the same value raises no events.
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="IsInEdition"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleIsInEditionChanged(
            Boolean refOldValue,
            Boolean refNewValue)
        {
        }
        #endregion

        #region Keyboard Property

        /// <summary>
        /// Indicates the keyboard type of the input
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = "Keyboard", IsBrowsable = false, Category = "Flash", Description = "Type of keyboard")]
        public IFWKeyboardType Keyboard
        {
            get
            {
                return this.m_refKeyboard;
            }
            set
            {
                IFWKeyboardType refOldValue = this.m_refKeyboard;
                // Keyboard type is stored for the input contract but StartEdition does not read
                // it.
                if (this.ValidateKeyboardChange(refOldValue, value))
                {
                    this.m_refKeyboard = value;
                    this.HandleKeyboardChanged(refOldValue, this.m_refKeyboard);
                    this.NotifyPropertyChanged("Keyboard");
                    this.RaiseKeyboardChanged(refOldValue, this.m_refKeyboard);
                }
            }
        }

        /// <summary>
        /// Represents the method that will handle the <see cref="IIFWInputRequestor.KeyboardChanged"/>
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWKeyboardType> KeyboardChanged;

        /// <summary>
        /// Raises the <see cref="IIFWInputRequestor.KeyboardChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="Keyboard"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="Keyboard"/> value
        /// </param>
        protected void RaiseKeyboardChanged(
            IFWKeyboardType refOldValue,
            IFWKeyboardType refNewValue)
        {
            if (this.KeyboardChanged != null)
            {
                this.KeyboardChanged(this, new IFWPropertyChangedEventArgs<IFWKeyboardType>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="Keyboard"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateKeyboardChange(
            IFWKeyboardType refOldValue,
            IFWKeyboardType refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="Keyboard"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleKeyboardChanged(
            IFWKeyboardType refOldValue,
            IFWKeyboardType refNewValue)
        {
        }
        /// <summary>
        /// Defaults to an alphanumeric keyboard.
        /// </summary>
        protected IFWKeyboardType m_refKeyboard = IFWKeyboardType.ALPHANUMERIC;

        #endregion

        #region FlowDirection Property

        /// <summary>
        /// Indicates the flow direction of the input flash
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposerAttribute(DisplayedName = " ", IsBrowsable = false, Category = " ", Description = "Indicates the flow direction for input text")]
        public IFWFlowDirection FlowDirection
        {
            get
            {
                return this.m_refFlowDirection;
            }
            set
            {
                IFWFlowDirection refOldValue = this.m_refFlowDirection;
                if (this.ValidateFlowDirectionChange(refOldValue, value))
                {
                    this.m_refFlowDirection = value;
                    this.HandleFlowDirectionChanged(refOldValue, this.m_refFlowDirection);
                    this.NotifyPropertyChanged("FlowDirection");
                    this.RaiseFlowDirectionChanged(refOldValue, this.m_refFlowDirection);
                }
            }
        }
        protected IFWFlowDirection m_refFlowDirection;

        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler"/>
        /// method that will handle the <see cref="IIFWInputRequestor.FlowDirectionChanged"/> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWFlowDirection> FlowDirectionChanged;
        /// <summary>
        /// Raises the <see cref="IIFWInputRequestor.FlowDirectionChanged"/> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="FlowDirection"/> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="FlowDirection"/> value
        /// </param>
        protected void RaiseFlowDirectionChanged(
            IFWFlowDirection refOldValue,
            IFWFlowDirection refNewValue)
        {
            if (this.FlowDirectionChanged != null)
            {
                this.FlowDirectionChanged(this, new IFWPropertyChangedEventArgs<IFWFlowDirection>(refOldValue, refNewValue));
            }
        }
        /// <summary>
        /// Validates the <see cref="FlowDirection"/> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateFlowDirectionChange(
            IFWFlowDirection refOldValue,
            IFWFlowDirection refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }
        /// <summary>
        /// Handles the <see cref="FlowDirection"/> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleFlowDirectionChanged(
            IFWFlowDirection refOldValue,
            IFWFlowDirection refNewValue)
        {
        }

        #endregion

        #region InputHostIsEnabled Property

        /// <summary>
        /// Indicates if keyboard is inside flash asset or not
        /// </summary>
        [IFWComposerAttribute(DisplayedName = "Display keyboard inside flash", IsBrowsable = true, Category = "Flash", Description = "Indicates if keyboard is inside flash asset or not")]
        public bool InputHostIsEnabled
        {
            get { return m_refInputHostIsEnabled; }
            set
            {
                bool refOldValue = this.m_refInputHostIsEnabled;
                // Turning this off stops future requests from being hosted but does not clear a
                // context already set.
                if (this.ValidateInputHostIsEnabledChange(refOldValue, value))
                {
                    this.m_refInputHostIsEnabled = value;
                    this.HandleInputHostIsEnabledChanged(refOldValue, this.m_refInputHostIsEnabled);
                    this.NotifyPropertyChanged("InputHostIsEnabled");
                    this.RaiseInputHostIsEnabledChanged(refOldValue, this.m_refInputHostIsEnabled);
                }
            }
        }

        /// <summary>
        /// Represents the <see cref="IFWPropertyChangedEventHandler" /> method that will handle the <see cref="InputHostIsEnabledChanged" /> event
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> InputHostIsEnabledChanged;

        /// <summary>
        /// Raises the <see cref="InputHostIsEnabledChanged" /> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="InputHostIsEnabled" /> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="InputHostIsEnabled" /> value
        /// </param>
        protected void RaiseInputHostIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
            if (this.InputHostIsEnabledChanged != null)
            {
                this.InputHostIsEnabledChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Validates the <see cref="InputHostIsEnabled" /> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>
        /// Returns
        /// <see langword="true" />
        /// if the new value is accepted,
        /// <see langword="false" />
        /// otherwise
        /// </returns>
        protected virtual bool ValidateInputHostIsEnabledChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        /// <summary>
        /// Handles the <see cref="InputHostIsEnabled" /> property change
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleInputHostIsEnabledChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region RequestContext Property

        /// <summary>
        ///  Indicates input request context
        /// </summary>
        public IFWInputRequestContext RequestContext
        {
            get { return m_refRequestContext; }
            set
            {
                IFWInputRequestContext refOldValue = this.m_refRequestContext;
                // Reassigning the same context is rejected, so the visual is not rebuilt.
                if (this.ValidateRequestContextChange(refOldValue, value))
                {
                    this.m_refRequestContext = value;
                    this.HandleRequestContextChanged(refOldValue, this.m_refRequestContext);
                    this.NotifyPropertyChanged("RequestContext");
                    this.RaiseRequestContextChanged(refOldValue, this.m_refRequestContext);
                }
            }
        }
        protected IFWInputRequestContext m_refRequestContext;

        /// <summary>
        /// Validates the <see cref="RequestContext" /> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateRequestContextChange(
            IFWInputRequestContext refOldValue,
            IFWInputRequestContext refRequestedValue)
        {
            // Reference comparison unless IFWInputRequestContext overloads the operator.
            return (refOldValue != refRequestedValue);
        }

        #region PropertyChanged event

        /// <summary>
        /// Raises the <see cref="RequestContextChanged" /> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="RequestContext" /> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="RequestContext" /> value
        /// </param>
        protected void RaiseRequestContextChanged(
            IFWInputRequestContext refOldValue,
            IFWInputRequestContext refNewValue)
        {
            if (this.RequestContextChanged != null)
            {
                this.RequestContextChanged(this, new IFWPropertyChangedEventArgs<IFWInputRequestContext>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///  Represents the method that will handle the
        ///  <see cref="RequestContextChanged" />
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInputRequestContext> RequestContextChanged;

        #endregion

        #endregion

        #region CurrentInputVisual Property

        /// <summary>
        ///  Indicates the current input visual displayed above the asset
        /// </summary>
        public IFWInputVisualVM CurrentInputVisual
        {
            get { return m_refCurrentInputVisual; }
            // The setter is protected; the visual is driven only by RequestContext changes.
            protected set
            {
                IFWInputVisualVM refOldValue = this.m_refCurrentInputVisual;
                // Rejecting an equal visual keeps reference counts balanced: a repeat assignment
                // would otherwise add a second reference.
                if (this.ValidateCurrentInputVisualChange(refOldValue, value))
                {
                    this.m_refCurrentInputVisual = value;
                    this.HandleCurrentInputVisualChanged(refOldValue, this.m_refCurrentInputVisual);
                    this.NotifyPropertyChanged("CurrentInputVisual");
                    this.RaiseCurrentInputVisualChanged(refOldValue, this.m_refCurrentInputVisual);
                }
            }
        }
        protected IFWInputVisualVM m_refCurrentInputVisual;

        /// <summary>
        /// Validates the <see cref="CurrentInputVisual" /> property value
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refRequestedValue">Indicates the requested property value</param>
        /// <returns>Returns <see langword="true"/> if the new value is accepted, <see langword="false"/> otherwise</returns>
        protected virtual bool ValidateCurrentInputVisualChange(
            IFWInputVisualVM refOldValue,
            IFWInputVisualVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        #region PropertyChanged event

        /// <summary>
        /// Raises the <see cref="CurrentInputVisualChanged" /> event
        /// </summary>
        /// <param name="refOldValue">
        /// Indicates the old <see cref="CurrentInputVisual" /> value
        /// </param>
        /// <param name="refNewValue">
        /// Indicates the new <see cref="CurrentInputVisual" /> value
        /// </param>
        protected void RaiseCurrentInputVisualChanged(
            IFWInputVisualVM refOldValue,
            IFWInputVisualVM refNewValue)
        {
            if (this.CurrentInputVisualChanged != null)
            {
                this.CurrentInputVisualChanged(this, new IFWPropertyChangedEventArgs<IFWInputVisualVM>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        ///  Represents the method that will handle the
        ///  <see cref="CurrentInputVisualChanged" />
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWInputVisualVM> CurrentInputVisualChanged;

        #endregion

        #endregion

        #endregion

        #region Methods

        #region Events

        /// <summary>
        /// Represents the IFWInputRequested RoutedEvent
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Event raised when an input is requested")]
        public event IFWTreeEventHandler InputRequested
        {
            // The event is stored in the tree under the shared InputRequestedEvent key, not per
            // instance.
            add { AddTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value); }
            remove { RemoveTreeEventHandler(IFWInputRequestedEventArgs.InputRequestedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="InputRequested"/> event
        /// </summary>
        protected void RaiseInputRequested(IFWInputRequestContext refRequestContext)
        {
            // The event bubbles to parent nodes, where an input host may accept the request.
            RaiseEvent(new IFWInputRequestedEventArgs(this, refRequestContext));
        }

        #endregion

        /// <summary>
        /// Call an input request to make the input visual stay above the asset view
        /// </summary>
        public void StartEdition()
        {
            // IsInEdition is set before the request is raised, so handlers of InputRequested
            // already see the view in edition.
            this.IsInEdition = true;
            // The request always asks for wide text with English as the desired language, whatever
            // Keyboard or FlowDirection hold.
            IFWInputRequestContext requestContext = new IFWInputRequestContext(this, IFWInputDataType.String)
            {
                DesiredLanguage = "en"
            };

            this.RaiseInputRequested(requestContext);
        }

        #region Events


        /// <summary>
        /// Represents the IFWInputReleased RoutedEvent
        /// </summary>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description = "Event raised when an input is Released")]
        public event IFWTreeEventHandler InputReleased
        {
            add { AddTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value); }
            remove { RemoveTreeEventHandler(IFWInputReleasedEventArgs.InputReleasedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="InputReleased"/> event
        /// </summary>
        protected void RaiseInputReleased()
        {
            // The view is passed as both source and requestor, which
            // OnRequestorSourceInputReleased compares against RequestSource.
            RaiseEvent(new IFWInputReleasedEventArgs(this, this));
        }

        #endregion

        /// <summary>
        /// Call an input request to make the input visual disappear above the asset view
        /// </summary>
        public void StopEdition()
        {
            // The guard makes StopEdition idempotent: InputReleased is raised only on a true to
            // false transition, so calling it twice or from Dispose is harmless.
            if (IsInEdition)
            {
                // The flag is cleared before the release is raised, so listeners already see the
                // view out of edition.
                this.IsInEdition = false;
                RaiseInputReleased();
            }
        }

        /// <summary>
        /// Handles the input command received from the input visual when keyboard is declared
        /// as inside input host in current context
        /// </summary>
        /// <param name="refCommand">The command sent by the input visual</param>
        /// <returns>Return true if the content is changed</returns>
        public bool HandleInputCommand(IIFWInputCommand refCommand)
        {
            //IFWInputInsertStringCommand visual returns a string
            if (refCommand is IFWInputInsertStringCommand)
            {
                String value = ((IFWInputInsertStringCommand)refCommand).Value;
                this.InjectString(value);
                return true;
            }
            else if (refCommand is IFWKeyboardInputCommand)
            {
                String value = ((IFWKeyboardInputCommand)refCommand).Key;
                this.InjectKey(value);
                return true;
            }

            // Unknown command types are ignored and return false.
            return false;
        }

        /// <summary>
        /// Handles the input request from other nodes if an input visual has to appear above the asset view
        /// </summary>
        /// <param name="refContext">The input request context</param>
        /// <returns>Return true if the input value of the asset can be modify</returns>
        public bool HandleInputRequest(IFWInputRequestContext refContext)
        {
            // Input is hosted only when the keyboard is set to display inside the Flash content
            // and a services locator is present, since the new input visual is built from it.
            if (this.InputHostIsEnabled && this.ServicesLocator != null)
            {
                // Setting the context creates and shows the input visual as a side effect, through
                // HandleRequestContextChanged.
                this.RequestContext = refContext;
                return true;
            }
            // Returning false tells the requestor that this view will not host the keyboard.
            return false;
        }

        /// <summary>
        /// Handles an <see cref="IFWInputReleasedEventArgs"/> from <see cref="IIFWInputRequestor.RequestContext"/> RequestSource
        /// </summary>
        /// <param name="refSource">The source of the event</param>
        /// <param name="refArgs">The event arguments</param>
        protected void OnRequestorSourceInputReleased(IFWTreeViewModel refSource, IFWTreeEventArgs refArgs)
        {
            // The cast assumes only InputReleased routes here, since this handler is attached only
            // to a request source's InputReleased event; any other argument type would throw
            // InvalidCastException.
            IFWInputReleasedEventArgs releasedEventArgs = (IFWInputReleasedEventArgs)refArgs;
            // Only a release from the requestor that owns the current context clears it; a release
            // from some other source leaves the input visual in place.
            if (this.RequestContext != null && releasedEventArgs.Requestor == this.RequestContext.RequestSource)
                this.RequestContext = null;
        }

        /// <summary>
        /// Handles modifications on RequestContext
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleRequestContextChanged(IFWInputRequestContext refOldValue, IFWInputRequestContext refNewValue)
        {
            // Detaching from the old source first keeps a stale requestor from clearing a newer
            // context through OnRequestorSourceInputReleased.
            if (refOldValue != null)
            {
                // This assumes every context carries a non-null RequestSource; a null source here
                // would throw NullReferenceException.
                refOldValue.RequestSource.InputReleased -= OnRequestorSourceInputReleased;
                // Clearing the visual here drops its reference through
                // HandleCurrentInputVisualChanged before a replacement is built below.
                CurrentInputVisual = null;

            }
            if (refNewValue != null)
            {
                // A new input visual is created for every new context; visuals are never reused
                // across requests.
                IFWInputVisualVM inputView = new IFWInputVisualVM(this.ServicesLocator);
                inputView.Context = refNewValue;

                // Subscribing to the source's release lets the context clear itself when that
                // requestor ends its edition.
                refNewValue.RequestSource.InputReleased += OnRequestorSourceInputReleased;
                // Assigning through the property, not the field, makes
                // HandleCurrentInputVisualChanged take a reference on the new visual.
                CurrentInputVisual = inputView;
            }
        }

        /// <summary>
        /// Handles modifications on CurrentInputVisual
        /// </summary>
        /// <param name="refOldValue">Indicates the old property value</param>
        /// <param name="refNewValue">Indicates the new property value</param>
        protected virtual void HandleCurrentInputVisualChanged(IFWInputVisualVM refOldValue, IFWInputVisualVM refNewValue)
        {
            // Old and new visuals are reference counted in pairs: every visual that was set gets
            // one RemoveReference when it is replaced or cleared.
            if (refOldValue != null)
            {
                refOldValue.RemoveReference();
            }

            // The reference is added after the old one is released, so a swap from A to B always
            // ends with A released and B held once.
            if (refNewValue != null)
            {
                refNewValue.AddReference();
            }

        }

        #endregion

        #region Dispose

        /// <summary>
        /// Stops the edition, then releases the resources used by the view
        /// </summary>
        public override void Dispose()
        {
            // Edition is stopped before the base dispose so InputReleased can still route through
            // the tree while the view is intact.
            this.StopEdition();
            base.Dispose();
        }

        #endregion

        #endregion

    }
}
