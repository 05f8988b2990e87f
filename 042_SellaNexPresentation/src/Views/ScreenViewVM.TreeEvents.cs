using System;
using System.Windows;
using System.Windows.Input;
using SellaNex.Assets.Composites;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Inputs;
using SellaNex.Attributes;
using SellaNex.Common;
using SellaNex.Events;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Assets.Common;
using SellaNex.Presentation.Visuals.Screen;
using SellaNex.Presentation.ViewModel.Visuals.Collection;
using System.Windows.Ink;
using StrokeCollection = System.Windows.Ink.StrokeCollection;
using SellaNex.Assets.AssetViews;
using System.Windows.Controls;
using SellaNex.Assets.Features.AssetViews;
using SellaNex.Presentation.Infos;
using SellaNex.Presentation.Visuals;

namespace SellaNex.Presentation.Views
{
    public partial class ScreenViewVM :
        IFWAbstractViewVM,
        IIFWAnnotateConfigurableAssetView,
        IIFWToolAssetView,
        IIFWInputHost,
        IIFWServicesClient
    {

        #region ViewModel general

        public event IFWPropertyChangedEventHandler<bool> IsInputVisibleChanged;
        protected void RaiseIsInputVisibleChanged(bool refOldValue, bool refNewValue)
        {
            // The null check skips raising when nobody has subscribed.
            if (IsInputVisibleChanged != null)
            {
                IsInputVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateIsInputVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            // A change counts only when the requested value differs from the current one.
            // Subclasses may override this to reject values; returning false leaves the value and
            // all notifications untouched.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleIsInputVisibleChanged(bool refOldValue, bool refNewValue) { }

        /// <summary>
        /// Defaults to an empty size, 0 by 0, until the view reports its actual size.
        /// </summary>
        protected System.Windows.Size m_refActualSize = default(System.Windows.Size);

        #endregion

        #region ViewModel mapping properties

        #region Infos

        /// <summary>
        /// Infos attribute needs to be override because of strong typing of properties/methods/events
        /// </summary>
        public override IFWLibraryItemInfos Infos
        {
            // The infos are looked up from the runtime type, so a derived view model gets the
            // infos registered for its own type instead of those of ScreenViewVM.
            get { return ScreenViewInfos.GetInfosForType(this.GetType()); }
        }

        #endregion

        public override IFWCompositePartTypes PartType
        {
            // Scenes are always reported as visual parts of a composite.
            get { return IFWCompositePartTypes.Visual; }
        }
        #endregion

        #region ViewModel properties

        /// <summary>
        /// Indicates which content gets loaded the fist time the scene appears on screen.
        /// </summary>
        /// <remarks>
        /// If this property is set to <c>ScreenLoadingMode.Invisible</c>, content shown in this screen gets only loaded when the scene is idle (which is configurable using the relevant device property).
        /// If set to <c>ScreenLoadingMode.Visible</c>, only visible content in this screen gets loaded.
        /// If set to <c>ScreenLoadingMode.All</c> content belonging to this scene gets loaded.
        /// For example, if there is an image view with <c>ScreenLoadingMode.All</c> scene level while there is one with <c>ScreenLoadingMode.Invisible</c> at image view level, all content will be displayed.
        /// </remarks>
        public ScreenLoadingMode ScreenLoadingMode
        {
            get { return this.m_refScreenLoadingMode; }
            set
            {
                ScreenLoadingMode refOldValue = this.m_refScreenLoadingMode;
                // The change runs only when validation passes; by default that means the new mode
                // differs from the old one. Setting the same value again therefore raises no
                // property notification and no ScreenLoadingModeChanged event.
                if (this.ValidateScreenLoadingModeChange(refOldValue, value))
                {
                    this.m_refScreenLoadingMode = value;
                    // The order is handler, then property notification, then event. Subclass logic
                    // in the handler runs before any binding or subscriber sees the new value, and
                    // it already reads the stored field.
                    this.HandleScreenLoadingModeChanged(refOldValue, this.m_refScreenLoadingMode);
                    this.NotifyPropertyChanged("ScreenLoadingMode");
                    RaiseScreenLoadingModeChanged(refOldValue, this.m_refScreenLoadingMode);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ScreenLoadingMode> ScreenLoadingModeChanged;
        protected void RaiseScreenLoadingModeChanged(ScreenLoadingMode refOldValue, ScreenLoadingMode refNewValue)
        {
            if (ScreenLoadingModeChanged != null)
            {
                ScreenLoadingModeChanged(this, new IFWPropertyChangedEventArgs<ScreenLoadingMode>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateScreenLoadingModeChange(ScreenLoadingMode refOldValue, ScreenLoadingMode refRequestedValue)
        {
            // A repeated assignment of the current loading mode is rejected here, and the setter
            // then does nothing.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleScreenLoadingModeChanged(ScreenLoadingMode refOldValue, ScreenLoadingMode refNewValue) { }

        /// <summary>
        /// Event <c>Entering</c> is raised when the scene is being entered.
        /// </summary>      
        /// <remarks>
        /// Fonction <c>RaiseEntering()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <example>
        /// <code>
        /// using SellaNex.Presentation.Views;
        /// using SellaNex.MVVM.ViewModel;
        /// 
        /// public class MyScreenViewVM : ScreenViewVM
        /// {
        ///     /// <summary>
        ///     /// Handles Entering tree event
        ///     /// </summary>
        ///     /// <param name="source">Object source of the event</param>
        ///     /// <param name="args">Tree event data</param>
        ///     protected void OnEntering(IFWTreeViewModel source, IFWTreeEventArgs args)
        ///     {
        ///         MessageBox.Show("Scene is entering");
        ///     }
        /// }
        /// </code>
        /// </example>  
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description="Raised when navigation action is initiated.")]
        [IFWComposer(Category="Scene", SubCategory="On enter", Family=" ", DisplayedName="Is being entered", Description="Raised when navigation action is initiated.", IsBrowsable  = true)]
        public event IFWTreeEventHandler Entering
        {
            add { AddTreeEventHandler(EnteringTreeEvent, value); }
            remove { RemoveTreeEventHandler(EnteringTreeEvent, value); }
        }

        /// <summary>
        /// Raises <c>Entering</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>Entering</c> is raised when the scene is being entered.
        /// Every subscriber of Entering event is notified.
        /// </remarks>
        public void RaiseEntering()
        {
            // Entering and its counterparts are bubbling tree events. After this scene's handlers
            // run, ancestors in the tree can handle them too.
            RaiseEvent(new IFWTreeEventArgs(EnteringTreeEvent, this));
        }

        /// <summary>
        /// Event <c>Entered</c> is raised when the scene has been entered.
        /// </summary>      
        /// <remarks>
        /// Fonction <c>RaiseEntered()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <example>
        /// <code>
        /// using SellaNex.Presentation.Views;
        /// using SellaNex.MVVM.ViewModel;
        /// 
        /// public class MyScreenViewVM : ScreenViewVM
        /// {
        ///     /// <summary>
        ///     /// Handles Entered tree event
        ///     /// </summary>
        ///     /// <param name="source">Object source of the event</param>
        ///     /// <param name="args">Tree event data</param>
        ///     protected void OnEntered(IFWTreeViewModel source, IFWTreeEventArgs args)
        ///     {
        ///         MessageBox.Show("Scene has been entered");
        ///     }
        /// }
        /// </code>
        /// </example>  
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category="Scene", SubCategory="On enter", Family=" ", DisplayedName="Has been entered", Description="Raised when navigation action is completed.", IsBrowsable  = true)]
        [IFWViewModelInterfaceEvent(Description="Raised when navigation action is completed.")]
        public event IFWTreeEventHandler Entered
        {
            add { AddTreeEventHandler(EnteredTreeEvent, value); }
            remove { RemoveTreeEventHandler(EnteredTreeEvent, value); }
        }

        /// <summary>
        /// Raises <c>Entered</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>Entered</c> is raised when the scene is entered.
        /// Every subscriber of Entered event is notified.
        /// </remarks>
        public void RaiseEntered()
        {
            RaiseEvent(new IFWTreeEventArgs(EnteredTreeEvent, this));
        }

        /// <summary>
        /// Event <c>Leaving</c> is raised when the scene is being left.
        /// </summary>      
        /// <remarks>
        /// Fonction <c>RaiseLeaving()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <example>
        /// <code>
        /// using SellaNex.Presentation.Views;
        /// using SellaNex.MVVM.ViewModel;
        /// 
        /// public class MyScreenViewVM : ScreenViewVM
        /// {
        ///     /// <summary>
        ///     /// Handles Leaving tree event
        ///     /// </summary>
        ///     /// <param name="source">Object source of the event</param>
        ///     /// <param name="args">Tree event data</param>
        ///     protected void OnLeaving(IFWTreeViewModel source, IFWTreeEventArgs args)
        ///     {
        ///         MessageBox.Show("Scene is leaving");
        ///     }
        /// }
        /// </code>
        /// </example>  
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceEvent(Description="Raised when navigation action is initiated.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category="Scene", SubCategory="On leave", Family=" ", DisplayedName="Is being left", Description="Raised when navigation action is initiated.", IsBrowsable  = true)]
        public event IFWTreeEventHandler Leaving
        {
            add { AddTreeEventHandler(LeavingTreeEvent, value); }
            remove { RemoveTreeEventHandler(LeavingTreeEvent, value); }
        }

        /// <summary>
        /// Raises <c>Leaving</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>Leaving</c> is raised when the scene is being left.
        /// Every subscriber of Leaving event is notified.
        /// </remarks>
        public void RaiseLeaving()
        {
            RaiseEvent(new IFWTreeEventArgs(LeavingTreeEvent, this));
        }

        /// <summary>
        /// Event <c>Left</c> is raised when the scene has been left.
        /// </summary>      
        /// <remarks>
        /// Fonction <c>RaiseLeft()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <example>
        /// <code>
        /// using SellaNex.Presentation.Views;
        /// using SellaNex.MVVM.ViewModel;
        /// 
        /// public class MyScreenViewVM : ScreenViewVM
        /// {
        ///     /// <summary>
        ///     /// Handles Left tree event
        ///     /// </summary>
        ///     /// <param name="source">Object source of the event</param>
        ///     /// <param name="args">Tree event data</param>
        ///     protected void OnLeft(IFWTreeViewModel source, IFWTreeEventArgs args)
        ///     {
        ///         MessageBox.Show("Scene has been left");
        ///     }
        /// }
        /// </code>
        /// </example>  
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWComposer(Category="Scene", SubCategory="On leave", Family=" ", DisplayedName="Has been left", Description="Raised when navigation action is completed.", IsBrowsable  = true)]
        [IFWViewModelInterfaceEvent(Description="Raised when navigation action is completed.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public event IFWTreeEventHandler Left
        {
            add { AddTreeEventHandler(LeftTreeEvent, value); }
            remove { RemoveTreeEventHandler(LeftTreeEvent, value); }
        }

        /// <summary>
        /// Raises <c>Left</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>Left</c> is raised when the scene has been left.
        /// Every subscriber of Left event is notified.
        /// </remarks>
        public void RaiseLeft()
        {
            RaiseEvent(new IFWTreeEventArgs(LeftTreeEvent, this));
        }

        /// <summary>
        /// Event <c>VisualTagDown</c> is raised when a visual tag is set down.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseVisualTagDown()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description="Raised when a visual tag is set down.")]
        [IFWComposer(Category="Tags", SubCategory="Visual tag", Family=" ", DisplayedName="Detects a visual tag down", Description="Raised when a visual tag is set down.", IsBrowsable  = true)]
        public event VisualTagTreeEventHandler VisualTagDown
        {
            add { this.AddTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_DOWN, value); }
            remove { this.RemoveTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_DOWN, value); }
        }

        /// <summary>
        /// Raises <c>VisualTagDown</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>VisualTagDown</c> is raised when a visual tag is set down.
        /// Every subscriber of <c>VisualTagDown</c> event is notified.
        /// </remarks>
        public void RaiseVisualTagDown(long tagId, double x, double y, double orientation)
        {
            // The tag id, position and orientation are carried unchanged in the event arguments,
            // so subscribers receive exactly the values given by the caller.
            this.RaiseEvent(new VisualTagTreeEventArgs(VisualTagTreeEventArgs.VISUAL_TAG_DOWN, this, tagId, x, y, orientation));
        }

        /// <summary>
        /// Event <c>VisualTagMove</c> is raised when a visual tag is moved.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseVisualTagMove()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWComposer(Category="Tags", SubCategory="Visual tag", Family=" ", DisplayedName="Detects a visual tag move", Description="Raised when a visual tag is moved.", IsBrowsable  = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description="Raised when a visual tag is moved.")]
        public event VisualTagTreeEventHandler VisualTagMove
        {
            add { this.AddTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_MOVE, value); }
            remove { this.RemoveTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_MOVE, value); }
        }

        /// <summary>
        /// Raises <c>VisualTagMove</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>VisualTagMove</c> is raised when a visual tag is moved.
        /// Every subscriber of <c>VisualTagMove</c> event is notified.
        /// </remarks>
        public void RaiseVisualTagMove(long tagId, double x, double y, double orientation)
        {
            this.RaiseEvent(new VisualTagTreeEventArgs(VisualTagTreeEventArgs.VISUAL_TAG_MOVE, this, tagId, x, y, orientation));
        }

        /// <summary>
        /// Event <c>VisualTagUp</c> is raised when a visual tag is lifted.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseVisualTagUp()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceEvent(Description="Raised when a visual tag is lifted.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category="Tags", SubCategory="Visual tag", Family=" ", DisplayedName="Detects a visual tag up", Description="Raised when a visual tag is lifted.", IsBrowsable  = true)]
        public event VisualTagTreeEventHandler VisualTagUp
        {
            add { this.AddTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_UP, value); }
            remove { this.RemoveTreeEventHandler(VisualTagTreeEventArgs.VISUAL_TAG_UP, value); }
        }

        /// <summary>
        /// Raises <c>VisualTagUp</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>VisualTagUp</c> is raised when a visual tag is lifted.
        /// Every subscriber of <c>VisualTagUp</c> event is notified.
        /// </remarks>
        public void RaiseVisualTagUp(long tagId, double x, double y, double orientation)
        {
            this.RaiseEvent(new VisualTagTreeEventArgs(VisualTagTreeEventArgs.VISUAL_TAG_UP, this, tagId, x, y, orientation));
        }

        /// <summary>
        /// Event <c>KeyPressed</c> is raised when the specified key is pressed.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseKeyPressed()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWComposer(Category="Key presses", SubCategory=" ", Family=" ", DisplayedName="Keyboard key(s) pressed", Description="Raised when the specified key or keyboard shortcut is pressed. For additional info, click [url=http://support.example/kb/triggers-and-actions/keyboard-triggers]here[/url].", IsBrowsable = true)]
        [IFWViewModelInterfaceEvent(Description="Raised when the specified key or keyboard shortcut is pressed. For additional info, click [url=http://support.example/kb/triggers-and-actions/keyboard-triggers]here[/url].")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        public event KeyboardTreeEventHandler KeyPressed
        {
            add { this.AddTreeEventHandler(KeyboardTreeEventArgs.KeyPressedTreeEvent, value); }
            remove { this.RemoveTreeEventHandler(KeyboardTreeEventArgs.KeyPressedTreeEvent, value); }
        }

        /// <summary>
        /// Raises <c>KeyPressed</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>KeyPressed</c> is raised when the specified key is pressed.
        /// Every subscriber of <c>KeyPressed</c> event is notified.
        /// </remarks>
        public void RaiseKeyPressed(Key key, ModifierKeys modifiers)
        {
            // Key presses reach the scene only while it is on screen and, when it has a parent
            // visual, only while that parent is visible. Without this guard a hidden or off-screen
            // scene would still fire keyboard triggers, so shortcuts could act on content nobody
            // sees.
            if (!IsOnScreen || (ParentVisual != null && !ParentVisual.IsVisible)) return; // only raise this event when scene or asset is actually visible

            this.RaiseEvent(new KeyboardTreeEventArgs(KeyboardTreeEventArgs.KeyPressedTreeEvent, this, key, modifiers));
        }

        /// <summary>
        /// Event <c>RFIDTagDetected</c> is raised when a tag is detected.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseRFIDTagDetected()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWComposer(Category="Tags", SubCategory="Input tag", Family=" ", DisplayedName="Detects a tag", Description="Raised when an input tag is detected.", IsBrowsable  = true)]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWViewModelInterfaceEvent(Description="Raised when a tag is detected.")]
        public event RFIDTreeEventHandler RFIDTagDetected
        {
            add { this.AddTreeEventHandler(RFIDTreeEventArgs.RFID_TAG_DETECTED, value); }
            remove { this.RemoveTreeEventHandler(RFIDTreeEventArgs.RFID_TAG_DETECTED, value); }
        }

        /// <summary>
        /// Raises <c>RFIDTagDetected</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>RFIDTagDetected</c> is raised when a tag is detected.
        /// Every subscriber of <c>RFIDTagDetected</c> event is notified.
        /// </remarks>
        public void RaiseRFIDTagDetected(string tagId)
        {
            // RFID tag ids are strings, while visual tag ids are numeric (long).
            this.RaiseEvent(new RFIDTreeEventArgs(RFIDTreeEventArgs.RFID_TAG_DETECTED, this, tagId));
        }

        /// <summary>
        /// Event <c>RFIDTagLost</c> is raised when a tag is lost.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseRFIDTagLost()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        [IFWViewModelInterfaceEvent(Description="Raised when a tag is lost.")]
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Bubbling)]
        [IFWComposer(Category="Tags", SubCategory="Input tag", Family=" ", DisplayedName="Loses a tag", Description="Raised when an input tag is lost.", IsBrowsable  = true)]
        public event RFIDTreeEventHandler RFIDTagLost
        {
            add { this.AddTreeEventHandler(RFIDTreeEventArgs.RFID_TAG_LOST, value); }
            remove { this.RemoveTreeEventHandler(RFIDTreeEventArgs.RFID_TAG_LOST, value); }
        }

        /// <summary>
        /// Raises <c>RFIDTagLost</c> event.
        /// </summary>
        /// <remarks>
        /// Event <c>RFIDTagLost</c> is raised when a tag is lost.
        /// Every subscriber of <c>RFIDTagLost</c> event is notified.
        /// </remarks>
        public void RaiseRFIDTagLost(string tagId)
        {
            this.RaiseEvent(new RFIDTreeEventArgs(RFIDTreeEventArgs.RFID_TAG_LOST, this, tagId));
        }

        #endregion

        public ScreenViewVM()
        {
            // The annotation configuration is created before anything else, so annotation settings
            // can be read right after construction.
            this.AnnotationConfiguration = new IFWAssetAnnotationConfiguration(this);

            // Support for snapshots
            IsSnapshotEnabled = true;
            // The handler is attached in the constructor, so drawing mode ends after every
            // snapshot for the whole life of the instance.
            SnapshotTaken += OnSnapshotTaken;
        }

        #region Layers screen content management

        /// <summary>
        /// Any bottom, middle or top layer replacement reapplies the feedback setting, because a
        /// newly assigned layer view does not carry it yet.
        /// </summary>
        protected void OnLayerChanged(object sender, IFWPropertyChangedEventArgs<CollectionVM> args)
        {
            UpdateShowFeedbacks();
        }

        /// <summary>
        /// Pushes ResultingShowFeedback down to each layer view that exists. Missing layers or
        /// views are skipped, and nothing happens while no screen is set. A layer added later gets
        /// the setting through OnLayerChanged.
        /// </summary>
        protected virtual void UpdateShowFeedbacks()
        {
            if (Screen == null)
            {
                return;
            }

            if (Screen.BottomLayer != null && Screen.BottomLayer.View != null)
            {
                Screen.BottomLayer.View.InheritedShowFeedback = ResultingShowFeedback;
            }

            if (Screen.MiddleLayer != null && Screen.MiddleLayer.View != null)
            {
                Screen.MiddleLayer.View.InheritedShowFeedback = ResultingShowFeedback;
            }

            if (Screen.TopLayer != null && Screen.TopLayer.View != null)
            {
                Screen.TopLayer.View.InheritedShowFeedback = ResultingShowFeedback;
            }
        }

        /// <summary>
        /// Detaches the layer-change handlers from the old screen before attaching them to the new
        /// one. Skipping the detach would keep the old screen raising into this view model, so its
        /// layer swaps would keep triggering feedback updates. Skipping the attach would leave new
        /// layers without the inherited feedback setting.
        /// </summary>
        protected virtual void HandleScreenChanged(Presentation.Visuals.Screen.ScreenVM refOldValue, Presentation.Visuals.Screen.ScreenVM refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.BottomLayerChanged -= OnLayerChanged;
                refOldValue.MiddleLayerChanged -= OnLayerChanged;
                refOldValue.TopLayerChanged -= OnLayerChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.BottomLayerChanged += OnLayerChanged;
                refNewValue.MiddleLayerChanged += OnLayerChanged;
                refNewValue.TopLayerChanged += OnLayerChanged;
            }
        }

        #endregion

        #region Tool

        protected IFWColor m_refToolButtonsFillColor = new IFWColor("#7F000000");
        protected IFWColor m_refToolButtonsOutlineColor = new IFWColor("#7F000000");
        /// <summary>
        /// Corner radius of the tool buttons, in the same units as the other sizes in this view
        /// model.
        /// </summary>
        protected double m_refToolButtonsRadius = 5;
        protected IFWColor m_refToolButtonsActivatedColor = new IFWColor("#B2DEDEDE");
        protected IFWColor m_refToolButtonsPressedColor = new IFWColor("#7F000000");

        #endregion

        #region Annotation

        protected bool m_refShowDrawingLabel = true;
        protected string m_refDrawingLabel = IFWAnnotationConfiguration.DRAWING_LABEL;
        protected string m_refEraseAllLabel = IFWAnnotationConfiguration.ERASE_ALL_LABEL;
        /// <summary>
        /// By default a snapshot taken while annotating produces a new asset.
        /// </summary>
        protected bool m_refCreateAssetOnSnapshotTaken = true;

        protected IFWColor m_refStrokeColor = new IFWColor("#FF000000");
        /// <summary>
        /// Default ink width is 1, drawn with the Ink editing mode until this is changed.
        /// </summary>
        protected double m_refStrokeWidth = 1;
        protected IFWInkEditingMode m_refEditingMode = IFWInkEditingMode.Ink;

        protected IFWColor m_refAnnotationVeilColor = new IFWColor("#40FFFFFF");

        /// <summary>
        /// Default placement and icon size of the drawing tool: placed at (55, 540), with an 80 by
        /// 80 icon.
        /// </summary>
        protected double m_refDrawingToolLocationX = 55;
        protected double m_refDrawingToolLocationY = 540;
        protected double m_refDrawingToolIconWidth = 80d;
        protected double m_refDrawingToolIconHeight = 80d;

        public event EventHandler<IFWGenericEventArgs<Point>> LocationRequested;
        public void RaiseLocationRequested(Point ptLocation)
        {
            // When no listener is attached, the requested location is dropped silently.
            if (this.LocationRequested != null)
            {
                this.LocationRequested(this, new IFWGenericEventArgs<Point>(ptLocation));
            }
        }

        public event EventHandler<IFWGenericEventArgs<Point>> LocationByOffsetRequested;
        public void RaiseLocationByOffsetRequested(Point ptOffset)
        {
            // The offset is passed on as given, relative to the current location, and is dropped
            // when there is no subscriber.
            if (this.LocationByOffsetRequested != null)
            {
                this.LocationByOffsetRequested(this, new IFWGenericEventArgs<Point>(ptOffset));
            }
        }

        /// <summary>
        /// Event <c>DrawingModeActivated</c> is raised when the annotate mode is activated.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseDrawingModeActivated()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        public event IFWTreeEventHandler DrawingModeActivated
        {
            add { AddTreeEventHandler(DrawingModeActivatedTreeEvent, value); }
            remove { RemoveTreeEventHandler(DrawingModeActivatedTreeEvent, value); }
        }

        /// <summary>
        /// Protected, so only this class and its subclasses signal the start of annotate mode.
        /// </summary>
        protected void RaiseDrawingModeActivated()
        {
            RaiseEvent(new IFWTreeEventArgs(DrawingModeActivatedTreeEvent, this));
        }

        /// <summary>
        /// Event <c>DrawingModeDeactivated</c> is raised when the annotate mode is ended.
        /// </summary>      
        /// <remarks>
        /// Function <c>RaiseDrawingModeDeactivated()</c> raises the event.
        /// Every subscriber is notified of the event.
        /// Please see the Observer design pattern for more information.
        /// </remarks>
        /// <seealso cref="F:SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeViewModel.AddTreeEventHandler(System.String,SellaNex.MVVM.ViewModel.TreeViewModel.IFWTreeEventHandler)"/>
        public event IFWTreeEventHandler DrawingModeDeactivated
        {
            add { AddTreeEventHandler(DrawingModeDeactivatedTreeEvent, value); }
            remove { RemoveTreeEventHandler(DrawingModeDeactivatedTreeEvent, value); }
        }

        /// <summary>
        /// Protected like its activation counterpart; the two are raised in pairs around annotate
        /// mode.
        /// </summary>
        protected void RaiseDrawingModeDeactivated()
        {
            RaiseEvent(new IFWTreeEventArgs(DrawingModeDeactivatedTreeEvent, this));
        }

        /// <summary>
        /// Called at ended event to deactivate annotation
        /// </summary>
        /// <param name="refSource">Origin of the call</param>
        /// <param name="args">Event arguments</param>
        protected virtual void OnSnapshotTaken(IFWTreeViewModel refSource, IFWSnapshotTakenTreeEventArgs args)
        {
            // Snapshot events bubble up the tree, so snapshots taken by child assets also reach
            // this handler. Drawing mode is turned off only when this scene itself took the
            // snapshot.
            if (args.OriginalSource == this)
            {
                TurnDrawingModeOff();
            }
        }

        /// <see cref="IFWAbstractViewVM.ManageTapRecognition(double, double)"/>
        public override void ManageTapRecognition(double x, double y)
        {
            // To be avoid double tap mixing with multiple taps
            var bIsTapHandled = RaiseTapDetected(x, y);
            // A tap listener that reports the tap as handled suppresses the plain Tapped event, so
            // one touch does not fire both the detection trigger and the tap trigger.
            if (!bIsTapHandled)
            {
                RaiseTapped(x, y);
            }
        }

        /// <see cref="IFWAbstractViewVM.ManageDoubleTapRecognition(double, double)"/>
        public override void ManageDoubleTapRecognition(double x, double y)
        {
            // To be avoid double tap mixing with multiple taps
            var bIsDoubleTapHandled = RaiseDoubleTapDetected(x, y);
            // Works the same way as single taps: a handled double-tap detection suppresses
            // DoubleTapped.
            if (!bIsDoubleTapHandled)
            {
                RaiseDoubleTapped(x, y);
            }
        }

        #endregion

        #region Input

        /// <summary>
        /// NaN means no input location has been set yet. Code that reads these fields must test for
        /// NaN, since a NaN never compares equal, not even to itself.
        /// </summary>
        protected double m_refInputLocationX = Double.NaN;
        protected double m_refInputLocationY = Double.NaN;
        /// <summary>
        /// A factor of 1 leaves the input control at its natural size.
        /// </summary>
        protected double m_refScaleFactorInputControl = 1;

        protected IFWColor m_refInputBackgroundColor = new IFWColor("#33000000");

        protected IFWColor m_refDisplayButtonsFillColor = new IFWColor("#FFFAFAFA");
        protected IFWColor m_refDisplayButtonsOutlineColor = new IFWColor("#FFB2B2B2");
        /// <summary>
        /// The display buttons use a larger corner radius (20) than the tool buttons (5).
        /// </summary>
        protected double m_refDisplayButtonsRadius = 20;
        protected bool m_refDisplayButtonsFlat = true;
        protected IFWColor m_refDisplayButtonsPressedColor = new IFWColor("#33000000");
        protected IFWColor m_refDisplayButtonsCheckedColor = new IFWColor("#00000000");

        /// <summary>
        /// Input controls appear and disappear with an animation by default.
        /// </summary>
        protected bool m_refInputShowHideWithAnimation = true;

        #endregion
    }
}
