/*
 * Keeps a stroke index and a color index in two-way sync with the "Stroke index" and "Stroke color
 * index" arguments of an invoke-service design action, and offers the strokes that the target
 * visual's annotatable view supports. Initialize resolves that view from the action's composite
 * target or from the local composite. Each view swap re-subscribes to the view's stroke and color
 * list events and rebuilds AvailableStrokes, which resets StrokeIndex to 0. Setting either index
 * writes an explicit value into its argument inside an undo recording, and an argument's
 * ValueChanged event feeds explicit values back into the index. The equality check in each index
 * setter ends that round trip after one pass.
 */
using System.Linq;

using SellaNex.MVVM.ViewModel;
using SellaNex.Common;
using SellaNex.SystemCore;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Common;
using SellaNex.Assets.Visuals;
using SellaNex.Assets.Features.AssetViews;

using SellaNex.Composer.Common.ViewModel;
using SellaNex.Composer.Controls;
using SellaNex.Composer.Extensibility.Helpers;
using SellaNex.Composer.ViewModel;

using SellaNex.Presentation.ViewModel.Mapping;

namespace SellaNex.Composer.Common
{
    /// <summary>
    /// Editor class for an action which changes a stroke configuration (Color and thickness)
    /// </summary>
    public class ChangeStrokeActionEditorVM : ViewModel.ActionEditorVM<InvokeServiceModel>
    {
        #region Members

        /// <summary>
        /// Argument of the current design action whose definition is named "Stroke index"; while it
        /// is null, StrokeIndex changes are kept locally and not written anywhere.
        /// </summary>
        protected DesignActionArgumentVM m_refStrokeIndexArgument = null;
        protected DesignActionArgumentVM m_refColorIndexArgument = null;
        /// <summary>
        /// View of the target visual cast to the annotatable type; null when no visual was found or
        /// its view is not annotatable.
        /// </summary>
        protected IIFWAnnotateConfigurableAssetView m_refAnnotatableConfigurableView = null;
        protected int m_refStrokeIndex = 0;
        protected int m_refColorIndex = 0;
        /// <summary>
        /// Strokes offered for selection; in this class it is only ever replaced by a new
        /// collection, never edited in place.
        /// </summary>
        protected IFWObservableCollection<ComboStrokeDefinition> m_refAvailableStrokes = null;

        #endregion

        #region Properties

        /// <summary>
        /// The field is stored before HandleStrokeIndexArgumentChanged runs, so when the new
        /// argument already holds an explicit value, the write-back triggered inside that handler
        /// goes to the new argument, not the old one.
        /// </summary>
        public DesignActionArgumentVM StrokeIndexArgument
        {
            get { return m_refStrokeIndexArgument; }
            protected set
            {
                var refOldValue = StrokeIndexArgument;
                // - Validate & set new value
                if (m_refStrokeIndexArgument != value)
                {
                    m_refStrokeIndexArgument = value;
                    HandleStrokeIndexArgumentChanged(refOldValue, value);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("StrokeIndexArgument");
                }
            }
        }
        /// <summary>
        /// Same pattern as StrokeIndexArgument; neither argument property raises a typed changed
        /// event, only NotifyPropertyChanged.
        /// </summary>
        public DesignActionArgumentVM ColorIndexArgument
        {
            get { return m_refColorIndexArgument; }
            protected set
            {
                var refOldValue = ColorIndexArgument;
                // - Validate & set new value
                if (m_refColorIndexArgument != value)
                {
                    m_refColorIndexArgument = value;
                    HandleColorIndexArgumentChanged(refOldValue, value);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("ColorIndexArgument");
                }
            }
        }
        /// <summary>
        /// Swapping the view moves the stroke and color event subscriptions and rebuilds
        /// AvailableStrokes before listeners hear of the change.
        /// </summary>
        public IIFWAnnotateConfigurableAssetView AnnotatableConfigurableView
        {
            get { return m_refAnnotatableConfigurableView; }
            set
            {
                var refOldValue = m_refAnnotatableConfigurableView;
                // - Validate & set new value
                if (m_refAnnotatableConfigurableView != value)
                {
                    m_refAnnotatableConfigurableView = value;
                    HandleAnnotatableConfigurableViewChanged(refOldValue, m_refAnnotatableConfigurableView);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("AnnotatableConfigurableView");
                    // - Raise events
                    RaiseAnnotatableConfigurableViewChanged(refOldValue, m_refAnnotatableConfigurableView);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IIFWAnnotateConfigurableAssetView> AnnotatableConfigurableViewChanged;
        protected void RaiseAnnotatableConfigurableViewChanged(IIFWAnnotateConfigurableAssetView refOldValue,
                                                               IIFWAnnotateConfigurableAssetView refNewValue)
        {
            if (AnnotatableConfigurableViewChanged != null)
                AnnotatableConfigurableViewChanged.Invoke(this,
                        new IFWPropertyChangedEventArgs<IIFWAnnotateConfigurableAssetView>(refOldValue, refNewValue));
        }
        /// <summary>
        /// The field is assigned before HandleStrokeIndexChanged, so when SetValue on the argument
        /// raises ValueChanged and OnStrokeIndexArgumentValueChanged assigns the same number back,
        /// the inequality check stops the loop. Example: setting 2 writes an explicit 2, the
        /// handler sets 2 again, and nothing further happens.
        /// </summary>
        public int StrokeIndex
        {
            get { return m_refStrokeIndex; }
            set
            {
                var refOldValue = m_refStrokeIndex;
                if (m_refStrokeIndex != value)
                {
                    m_refStrokeIndex = value;
                    HandleStrokeIndexChanged(refOldValue, m_refStrokeIndex);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("StrokeIndex");
                    // - Raise events
                    RaiseStrokeIndexChanged(refOldValue, m_refStrokeIndex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> StrokeIndexChanged;
        protected void RaiseStrokeIndexChanged(int refOldValue, int refNewValue)
        {
            if (StrokeIndexChanged != null)
                StrokeIndexChanged.Invoke(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }
        /// <summary>
        /// Mirrors StrokeIndex against ColorIndexArgument, with the same re-entrancy guard.
        /// </summary>
        public int ColorIndex
        {
            get { return m_refColorIndex; }
            set
            {
                var refOldValue = m_refColorIndex;
                if (m_refColorIndex != value)
                {
                    m_refColorIndex = value;
                    HandleColorIndexChanged(refOldValue, m_refColorIndex);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("ColorIndex");
                    // - Raise events
                    RaiseColorIndexChanged(refOldValue, m_refColorIndex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> ColorIndexChanged;
        protected void RaiseColorIndexChanged(int refOldValue, int refNewValue)
        {
            if (ColorIndexChanged != null)
                ColorIndexChanged.Invoke(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
        }
        public IFWObservableCollection<ComboStrokeDefinition> AvailableStrokes
        {
            get { return m_refAvailableStrokes; }
            set
            {
                var refOldValue = AvailableStrokes;
                // - Validate & set new value
                if (m_refAvailableStrokes != value)
                {
                    m_refAvailableStrokes = value;
                    HandleAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                    // - Notify property changed (before events)
                    NotifyPropertyChanged("AvailableStrokes");
                    // - Raise events
                    RaiseAvailableStrokesChanged(refOldValue, m_refAvailableStrokes);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<IFWObservableCollection<ComboStrokeDefinition>> AvailableStrokesChanged;
        protected void RaiseAvailableStrokesChanged(IFWObservableCollection<ComboStrokeDefinition> refOldValue,
                                                    IFWObservableCollection<ComboStrokeDefinition> refNewValue)
        {
            if (AvailableStrokesChanged != null)
                AvailableStrokesChanged.Invoke(this,
                        new IFWPropertyChangedEventArgs<IFWObservableCollection<ComboStrokeDefinition>>(refOldValue, refNewValue));
        }
        
        #endregion

        #region Ctor

        /// <summary>
        /// ChangeStrokeActionEditorVM Ctor
        /// </summary>
        /// <param name="refServicesLocator">Services locator reference</param>
        /// <param name="strActionName">Action's name</param>
        public ChangeStrokeActionEditorVM(IIFWServicesLocator refServicesLocator, string strActionName, string strDescription)
            : base(refServicesLocator)
        {
            // Only the description is stored; the base receives the services locator.
            Description = strDescription;
        }

        #endregion

        #region Events Handlers

        /// <summary>
        /// The view's stroke list changed, so the offered strokes are rebuilt and the selection
        /// returns to 0; when an argument is attached, that reset is also written into it.
        /// </summary>
        protected void OnAnnotatableAvailableStrokesChanged(object sender,
                                                            IFWPropertyChangedEventArgs<IFWStrokeInfoCollection> args)
        {
            UpdateAvailableStrokes();
            StrokeIndex = 0;
        }
        /// <summary>
        /// Colors are not cached here, so a change to the color list only resets the color
        /// selection to 0.
        /// </summary>
        protected void OnAnnotatableAvailableColorsChanged(object sender,
                                                            IFWPropertyChangedEventArgs<IFWColorCollection> args)
        {
            ColorIndex = 0;
        }
        /// <summary>
        /// Explicit values go into StrokeIndex through the setter. Any other value, or none, zeroes
        /// the field directly and notifies, bypassing HandleStrokeIndexChanged so the argument's
        /// non-explicit value is not overwritten with an explicit 0.
        /// </summary>
        protected void OnStrokeIndexArgumentValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (args.NewValue != null && args.NewValue is DesignExplicityValueVM)
            {
                StrokeIndex = (int)((DesignExplicityValueVM)args.NewValue).ExplicitValue;
            }
            else if (m_refStrokeIndex != 0)
            {
                int iOldStrokeIndex = m_refStrokeIndex;
                m_refStrokeIndex = 0;
                NotifyPropertyChanged("StrokeIndex");
                RaiseStrokeIndexChanged(iOldStrokeIndex, m_refStrokeIndex);
            }
        }
        /// <summary>
        /// Same rule as OnStrokeIndexArgumentValueChanged, applied to the color argument.
        /// </summary>
        protected void OnColorIndexArgumentValueChanged(object sender, IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            if (args.NewValue != null && args.NewValue is DesignExplicityValueVM)
            {
                ColorIndex = (int)((DesignExplicityValueVM)args.NewValue).ExplicitValue;
            }
            else if (m_refColorIndex != 0)
            {
                int iOldColorIndex = m_refColorIndex;
                m_refColorIndex = 0;
                NotifyPropertyChanged("ColorIndex");
                RaiseColorIndexChanged(iOldColorIndex, m_refColorIndex);
            }
        }

        #endregion

        #region Handle members update

        /// <summary>
        /// Old arguments are released before the base handler runs, which ends their ValueChanged
        /// subscriptions; the new ones are then looked up by definition name. FirstOrDefault yields
        /// null when a name is missing, which leaves that index unsynced but keeps its last value.
        /// </summary>
        protected override void HandleDesignActionChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            if (refOldValue != null)
            {
                StrokeIndexArgument = null;
                ColorIndexArgument = null;
            }
            // - Base method
            base.HandleDesignActionChanged(refOldValue, refNewValue);
            // - Children
            if (refNewValue != null)
            {
                StrokeIndexArgument = refNewValue.Arguments.Where(i => i.Definition.Name == "Stroke index").
                                                            FirstOrDefault();
                ColorIndexArgument = refNewValue.Arguments.Where(i => i.Definition.Name == "Stroke color index").
                                                            FirstOrDefault();
            }
        }
        /// <summary>
        /// Moves the ValueChanged subscription to the new argument and adopts its explicit value,
        /// if any; a non-explicit value leaves StrokeIndex unchanged. Adopting a different value
        /// also writes it straight back to the argument as a new explicit value.
        /// </summary>
        protected void HandleStrokeIndexArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.ValueChanged -= OnStrokeIndexArgumentValueChanged;
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnStrokeIndexArgumentValueChanged;
                if(refNewValue.Value != null && refNewValue.Value is DesignExplicityValueVM)
                    StrokeIndex = (int)((DesignExplicityValueVM)refNewValue.Value).ExplicitValue;
            }
        }
        /// <summary>
        /// Same subscription move and adoption as HandleStrokeIndexArgumentChanged, for the color
        /// argument.
        /// </summary>
        protected void HandleColorIndexArgumentChanged(DesignActionArgumentVM refOldValue, DesignActionArgumentVM refNewValue)
        {
            if (refOldValue != null)
                refOldValue.ValueChanged -= OnColorIndexArgumentValueChanged;
            if (refNewValue != null)
            {
                refNewValue.ValueChanged += OnColorIndexArgumentValueChanged;
                if(refNewValue.Value != null && refNewValue.Value is DesignExplicityValueVM)
                    ColorIndex = (int)((DesignExplicityValueVM)refNewValue.Value).ExplicitValue;
            }
        }
        /// <summary>
        /// Events are unhooked from the old view before the new one is hooked, so a discarded view
        /// can no longer reset the indices. UpdateAvailableStrokes always assigns a fresh
        /// collection, so StrokeIndex returns to 0 on every swap, including a swap to null.
        /// </summary>
        protected virtual void HandleAnnotatableConfigurableViewChanged(IIFWAnnotateConfigurableAssetView refOldValue,
                                                                        IIFWAnnotateConfigurableAssetView refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.AvailableStrokesChanged -= OnAnnotatableAvailableStrokesChanged;
                refOldValue.AvailableColorsChanged -= OnAnnotatableAvailableColorsChanged;
            }
            if (refNewValue != null)
            {
                refNewValue.AvailableStrokesChanged += OnAnnotatableAvailableStrokesChanged;
                refNewValue.AvailableColorsChanged += OnAnnotatableAvailableColorsChanged;
            }
            UpdateAvailableStrokes();
        }
        /// <summary>
        /// Writes happen only while an argument is attached. Recording starts only when none is
        /// running and stops only if this call started it, so an edit made inside an outer
        /// recording joins that entry instead of closing it. If starting fails, the value is still
        /// set and nothing is stopped.
        /// </summary>
        protected virtual void HandleStrokeIndexChanged(int refOldValue, int refNewValue)
        {
            if (StrokeIndexArgument != null)
            {
                bool bActionStarted = false;

                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    bActionStarted = UndoHelper.TryStartActionRecording(ServicesLocator, "Modify action stroke");
                }

                StrokeIndexArgument.SetValue(new DesignExplicityValueVM(refNewValue));

                if (bActionStarted)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }
        /// <summary>
        /// Same flow as HandleStrokeIndexChanged, under the same undo label.
        /// </summary>
        protected virtual void HandleColorIndexChanged(int refOldValue, int refNewValue)
        {
            if (ColorIndexArgument != null)
            {
                bool bActionStarted = false;

                if (!UndoHelper.IsRecordingAction(ServicesLocator))
                {
                    bActionStarted = UndoHelper.TryStartActionRecording(ServicesLocator, "Modify action stroke");
                }

                ColorIndexArgument.SetValue(new DesignExplicityValueVM(refNewValue));

                if (bActionStarted)
                {
                    UndoHelper.TryStopActionRecording(ServicesLocator);
                }
            }
        }
        /// <summary>
        /// Any new list, even one with the same entries, puts the selection back to index 0.
        /// </summary>
        protected virtual void HandleAvailableStrokesChanged(IFWObservableCollection<ComboStrokeDefinition> refOldValue,
                                                             IFWObservableCollection<ComboStrokeDefinition> refNewValue)
        {
            StrokeIndex = 0;
        }

        #endregion

        #region Update members

        /// <summary>
        /// Matches each stroke the view supports against the static ComboStrokeDefinition list,
        /// keeping the view's order. A view stroke equal to several definitions adds each of them,
        /// one with no match adds nothing, and with no view the list is empty. Example: view
        /// strokes A and B, with only B defined, yield a single entry, B.
        /// </summary>
        protected void UpdateAvailableStrokes()
        {
            if (AnnotatableConfigurableView != null)
            {
                IFWObservableCollection<ComboStrokeDefinition> results = new IFWObservableCollection<ComboStrokeDefinition>();

                foreach (IFWStrokeInfo strokeInfo in AnnotatableConfigurableView.AvailableStrokes)
                {
                    foreach (ComboStrokeDefinition comboStroke in ComboStrokeDefinition.AvailableStrokes)
                    {
                        if (comboStroke.StrokeInfo.AreEquals(strokeInfo))
                        {
                            results.Add(comboStroke);
                        }
                    }
                }

                AvailableStrokes = results;
            }
            else
            {
                AvailableStrokes = new IFWObservableCollection<ComboStrokeDefinition>();
            }
        }

        #endregion

        /// <summary>
        /// Only invoke-service actions update the view; for other models it keeps its previous
        /// value. A composite target overrides the local composite's runtime instance, and when
        /// neither yields a visual the view is cleared. The base call runs last, after the view and
        /// its stroke reset are settled.
        /// </summary>
        public override void Initialize(AbstractDesignCompositeVM refDesignComposite, DesignActionVM refAction)
        {
            // Another action's arguments are detached first, so the index resets caused by a new
            // view are not written into them.
            if (StrokeIndexArgument != null && !refAction.Arguments.Contains(StrokeIndexArgument))
                StrokeIndexArgument = null;
            if (ColorIndexArgument != null && !refAction.Arguments.Contains(ColorIndexArgument))
                ColorIndexArgument = null;
            if (refAction.Model is InvokeServiceModel)
            {
                IFWVisualVM visual = null;
                if (refDesignComposite is DesignLocalCompositeVM)
                {
                    visual = ((refDesignComposite as DesignLocalCompositeVM).Definition as DesignLocalCompositeDefinitionVM).RuntimeInstanceId as IFWVisualVM;
                }
                if (refAction.Target != null && refAction.Target is CompositeModel)
                {
                    visual = ModelVMCompositeMappingServiceHelper.GetCompositeVM(ServicesLocator, refAction.Target as CompositeModel) as IFWVisualVM;
                }
                if (visual != null)
                {
                    AnnotatableConfigurableView = visual.View as IIFWAnnotateConfigurableAssetView;
                }
                else
                {
                    AnnotatableConfigurableView = null;
                }
            }

            base.Initialize(refDesignComposite, refAction);
        }

        /// <summary>
        /// Arguments are released before the view, so the stroke reset caused by clearing the view
        /// finds no argument to write into; all three setters drop their event subscriptions.
        /// </summary>
        public override void Dispose()
        {
            StrokeIndexArgument = null;
            ColorIndexArgument = null;
            AnnotatableConfigurableView = null;
            base.Dispose();
        }

    }
}
