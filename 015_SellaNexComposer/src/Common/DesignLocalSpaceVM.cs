/*
 * Keeps the design-time view model of one space (scene) in step with its CompositeModel. The scene
 * viewport and translation offsets and the guide lines are stored as string entries in
 * Model.ComposerExtensions. Data flows both ways: property setters write the matching extension
 * entry, while HandleModelChanged and the ComposerExtensions CollectionChanged handler read the
 * entries back into the properties. Paired ignore flags stop each direction from echoing into the
 * other. The class also loads a thumbnail image from the snapshots folder, turns it into a display
 * brush, and handles selection, confirmation and deletion of the space.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SellaNex.Composer.Common.Interfaces.Services;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Extensibility.Services;
using SellaNex.Events;
using SellaNex.Helpers;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.ComposerExtensions;
using SellaNex.Presentation.Model.Sequences;
using SellaNex.Presentation.Model.Visuals;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.SystemCore;
using SellaNex.Common;
using SellaNex.Presentation.XmlModel.Interfaces;
#endregion

namespace SellaNex.Composer.Common
{
    #region DesignLocalSpaceVM 
    /// <summary>
    /// As an IDesignLocalSequenceItem this object can appear in a DesignLocalSequenceVM's
    /// SequenceItems, which is the tree that IsInside walks. Model-backed state only becomes
    /// meaningful once HandleModelChanged has run for a non-null model.
    /// </summary>
    public class DesignLocalSpaceVM : DesignLocalVisualVM, IDesignLocalSequenceItem
    {
        #region Constructor

        #region DesignLocalSpaceVM 
        /// <summary>
        /// The services locator is passed to the base class and later read through ServicesLocator
        /// to resolve selection, presentation, dialog and visual-configuration services. Only the
        /// Select command is built here; model-dependent state is loaded when the model is
        /// assigned.
        /// </summary>
        public DesignLocalSpaceVM(IIFWServicesLocator refServicesLocator)
            : base(refServicesLocator)
        {
            // The command stays enabled only while CanExecuteSelect reports that the space is not
            // already selected.
            Select = new IFWDelegateCommand(ExecuteSelect, CanExecuteSelect);
        }
        #endregion
        #endregion

        #region Embedded types

        #region (private static IFWColor) refGuideLinesColor
        /// <summary>
        /// Shared default guide line colour. It seeds m_refGuideLinesColor, is restored by
        /// UpdateGuidelines before the model is read, and is the fallback when a stored colour
        /// cannot be converted.
        /// </summary>
        private static IFWColor refGuideLinesColor =
            new IFWColor("#FFD74AE6");
        #endregion
        #endregion

        #region Interfaces implementations

        #region ISelectableObject
        /// <summary>
        /// Implémentation de l'interface <see cref="SellaNex.Composer.Contracts.Services.ISelectableObject"/>
        /// </summary>
        public IFWDelegateCommand Select { get; protected set; }
        #endregion
        #endregion

        #region Attributes

        #region Properties

        #region ViewPortXOnScene
        /// <summary>
        /// Horizontal viewport offset of the scene. double.MinValue is used as a sentinel meaning
        /// that the model has no "ViewPortXOnScene" entry, and the change handler never writes that
        /// sentinel back to the model.
        /// </summary>
        protected double m_refViewPortXOnScene;
        public double ViewPortXOnScene
        {
            get
            {
                return m_refViewPortXOnScene;
            }

            set
            {
                double refOldValue = m_refViewPortXOnScene;

                // The field, the model write in HandleViewPortXOnSceneChanged and the change
                // notification all happen only when validation accepts the new value. A value
                // equal to the current one is therefore a complete no-op.
                if (ValidateViewPortXOnSceneChange(refOldValue, value))
                {
                    m_refViewPortXOnScene = value;
                    HandleViewPortXOnSceneChanged(refOldValue, m_refViewPortXOnScene);
                    NotifyPropertyChanged("ViewPortXOnScene");
                }
            }
        }

        /// <summary>
        /// The first flag is raised while the value is being copied from the model, so the setter's
        /// handler does not write it back. The second is raised while the handler is writing to the
        /// model, so the CollectionChanged handler does not read this property back in the middle
        /// of its own remove and add.
        /// </summary>
        protected bool m_bIgnoreViewPortXOnSceneChanged = false;
        protected bool m_bIgnoreModelViewPortXOnSceneChanged = false;

        /// <summary>
        /// Equality goes through IFWMathHelper.Equal rather than ==, so any tolerance that helper
        /// applies decides what counts as a change. A subclass can override this hook to veto
        /// particular values.
        /// </summary>
        protected virtual bool ValidateViewPortXOnSceneChange(double refOldValue, double refRequestedValue)
        {
            return !(IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        #endregion
        #region ViewPortYOnScene
        protected double m_refViewPortYOnScene;
        public double ViewPortYOnScene
        {
            get
            {
                return m_refViewPortYOnScene;
            }

            set
            {
                double refOldValue = m_refViewPortYOnScene;

                if (ValidateViewPortYOnSceneChange(refOldValue, value))
                {
                    m_refViewPortYOnScene = value;
                    // The model is written before listeners are notified. Anything reacting to the
                    // notification already finds the new value serialised in ComposerExtensions.
                    HandleViewPortYOnSceneChanged(refOldValue, m_refViewPortYOnScene);
                    NotifyPropertyChanged("ViewPortYOnScene");
                }
            }
        }

        /// <summary>
        /// These flags play the same two roles as the X viewport pair, applied to the vertical
        /// offset.
        /// </summary>
        protected bool m_bIgnoreViewPortYOnSceneChanged = false;
        protected bool m_bIgnoreModelViewPortYOnSceneChanged = false;

        protected virtual bool ValidateViewPortYOnSceneChange(double refOldValue, double refRequestedValue)
        {
            return !(IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        #endregion
        #region TranslateXOnScene
        protected double m_refTranslateXOnScene;

        public double TranslateXOnScene
        {
            get
            {
                return m_refTranslateXOnScene;
            }

            set
            {
                double refOldValue = m_refTranslateXOnScene;
                if (ValidateTranslateXOnSceneChange(refOldValue, value))
                {
                    m_refTranslateXOnScene = value;
                    HandleTranslateXOnSceneChanged(refOldValue, m_refTranslateXOnScene);
                    NotifyPropertyChanged("TranslateXOnScene");
                    // Unlike the viewport offsets, the translation offsets also raise a typed
                    // event carrying the old and new values. It fires after the model write and
                    // after NotifyPropertyChanged.
                    RaiseTranslateXOnSceneChanged(refOldValue, m_refTranslateXOnScene);
                }
            }
        }

        /// <summary>
        /// Subscribers receive both the old and the new value. The event also fires when
        /// UpdateTranslateXOnScene loads a value from the model, including the double.MinValue
        /// sentinel.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TranslateXOnSceneChanged;

        protected void RaiseTranslateXOnSceneChanged(double refOldValue, double refNewValue)
        {
            if (TranslateXOnSceneChanged != null)
            {
                TranslateXOnSceneChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected bool m_bIgnoreTranslateXOnSceneChanged = false;
        protected bool m_bIgnoreModelTranslateXOnSceneChanged = false;

        protected virtual bool ValidateTranslateXOnSceneChange(double refOldValue, double refRequestedValue)
        {
            return !(IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        #endregion
        #region TranslateYOnScene
        protected double m_refTranslateYOnScene;

        public double TranslateYOnScene
        {
            get
            {
                return m_refTranslateYOnScene;
            }

            set
            {
                double refOldValue = m_refTranslateYOnScene;
                if (ValidateTranslateYOnSceneChange(refOldValue, value))
                {
                    m_refTranslateYOnScene = value;
                    HandleTranslateYOnSceneChanged(refOldValue, m_refTranslateYOnScene);
                    NotifyPropertyChanged("TranslateYOnScene");
                    RaiseTranslateYOnSceneChanged(refOldValue, m_refTranslateYOnScene);
                }
            }
        }

        /// <summary>
        /// This event is raised under the same conditions as TranslateXOnSceneChanged, but for the
        /// vertical translation.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> TranslateYOnSceneChanged;

        protected void RaiseTranslateYOnSceneChanged(double refOldValue, double refNewValue)
        {
            if (TranslateYOnSceneChanged != null)
            {
                TranslateYOnSceneChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected bool m_bIgnoreTranslateYOnSceneChanged = false;
        protected bool m_bIgnoreModelTranslateYOnSceneChanged = false;

        protected virtual bool ValidateTranslateYOnSceneChange(double refOldValue, double refRequestedValue)
        {
            return !(IFWMathHelper.Equal(refOldValue, refRequestedValue));
        }
        #endregion
        #region IsDisplayedSpace
        /// <summary>
        /// This flag is set when this space is the one currently shown in the designer. While it is
        /// true, UpdateSpaceThumbnailBrush uses the configured displayed-space brush instead of the
        /// thumbnail.
        /// </summary>
        protected bool m_refIsDisplayedSpace;

        public bool IsDisplayedSpace
        {
            get
            {
                return m_refIsDisplayedSpace;
            }

            set
            {
                bool refOldValue = m_refIsDisplayedSpace;

                // A plain inequality check with no virtual validation hook, so only a real
                // true/false flip reloads the thumbnail and brush and raises
                // IsDisplayedSpaceChanged.
                if (m_refIsDisplayedSpace != value)
                {
                    m_refIsDisplayedSpace = value;
                    HandleIsDisplayedSpaceChanged(refOldValue, m_refIsDisplayedSpace);
                    NotifyPropertyChanged("IsDisplayedSpace");
                    RaiseIsDisplayedSpaceChanged(refOldValue, m_refIsDisplayedSpace);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> IsDisplayedSpaceChanged;

        protected void RaiseIsDisplayedSpaceChanged(bool refOldValue, bool refNewValue)
        {
            if (IsDisplayedSpaceChanged != null)
            {
                IsDisplayedSpaceChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        #endregion
        #region SpaceThumbnail
        /// <summary>
        /// This field holds the bitmap loaded by UpdateSpaceThumbnail, or null when no snapshot
        /// file exists or loading failed. Every accepted change re-derives SpaceThumbnailBrush
        /// through HandleSpaceThumbnailChanged.
        /// </summary>
        protected BitmapImage m_refSpaceThumbnail;
        public BitmapImage SpaceThumbnail
        {
            get
            {
                return m_refSpaceThumbnail;
            }

            set
            {
                BitmapImage refOldValue = m_refSpaceThumbnail;

                if (ValidateSpaceThumbnailChange(refOldValue, value))
                {
                    m_refSpaceThumbnail = value;
                    HandleSpaceThumbnailChanged(refOldValue, m_refSpaceThumbnail);

                    NotifyPropertyChanged("SpaceThumbnail");
                    RaiseSpaceThumbnailChanged(refOldValue, m_refSpaceThumbnail);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BitmapImage> SpaceThumbnailChanged;

        protected void RaiseSpaceThumbnailChanged(BitmapImage refOldValue, BitmapImage refNewValue)
        {
            if (SpaceThumbnailChanged != null)
            {
                SpaceThumbnailChanged(this, new IFWPropertyChangedEventArgs<BitmapImage>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is reference inequality. A newly loaded BitmapImage counts as a change even when it
        /// comes from the same file, which is what lets a reloaded snapshot refresh the brush.
        /// </summary>
        protected virtual bool ValidateSpaceThumbnailChange(BitmapImage refOldValue, BitmapImage refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region SpaceThumbnailBrush
        /// <summary>
        /// This is the brush actually used to paint the space's thumbnail. It is derived by
        /// UpdateSpaceThumbnailBrush and is not meant to be set independently, because the next
        /// derivation overwrites it.
        /// </summary>
        protected Brush m_refSpaceThumbnailBrush;
        public Brush SpaceThumbnailBrush
        {
            get
            {
                return m_refSpaceThumbnailBrush;
            }

            set
            {
                Brush refOldValue = m_refSpaceThumbnailBrush;

                if (ValidateSpaceThumbnailBrushChange(refOldValue, value))
                {
                    m_refSpaceThumbnailBrush = value;
                    HandleSpaceThumbnailBrushChanged(refOldValue, m_refSpaceThumbnailBrush);

                    NotifyPropertyChanged("SpaceThumbnailBrush");
                    RaiseSpaceThumbnailBrushChanged(refOldValue, m_refSpaceThumbnailBrush);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Brush> SpaceThumbnailBrushChanged;

        protected void RaiseSpaceThumbnailBrushChanged(Brush refOldValue, Brush refNewValue)
        {
            if (SpaceThumbnailBrushChanged != null)
            {
                SpaceThumbnailBrushChanged(this, new IFWPropertyChangedEventArgs<Brush>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSpaceThumbnailBrushChange(Brush refOldValue, Brush refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region Guidelines

        #region AreGuideLinesVisible
        /// <summary>
        /// Visible by default. UpdateGuidelines resets to this default when the model has no
        /// "GuideLines" entry or no "AreVisible" attribute, or when the stored text does not parse
        /// as a bool.
        /// </summary>
        protected bool m_refAreGuideLinesVisible = true;
        public bool AreGuideLinesVisible
        {
            get { return m_refAreGuideLinesVisible; }
            set
            {
                bool refOldValue = m_refAreGuideLinesVisible;

                // On an accepted change, HandleAreGuideLinesVisibleChanged mirrors the value into
                // the model unless m_bIgnoreGuideLinePropertiesChanges is set.
                if (ValidateAreGuideLinesVisibleChange(refOldValue, value))
                {
                    m_refAreGuideLinesVisible = value;
                    HandleAreGuideLinesVisibleChanged(refOldValue, m_refAreGuideLinesVisible);

                    NotifyPropertyChanged("AreGuideLinesVisible");
                }
            }
        }

        protected virtual bool ValidateAreGuideLinesVisibleChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region GuideLinesColor
        /// <summary>
        /// Color is a value type, so each instance gets its own copy built from the static default.
        /// The inequality check in ValidateGuideLinesColorChange compares channel values rather
        /// than references.
        /// </summary>
        protected Color m_refGuideLinesColor = Color.FromArgb(refGuideLinesColor.A, refGuideLinesColor.R, refGuideLinesColor.G, refGuideLinesColor.B);
        public Color GuideLinesColor
        {
            get { return m_refGuideLinesColor; }
            set
            {
                Color refOldValue = m_refGuideLinesColor;

                if (ValidateGuideLinesColorChange(refOldValue, value))
                {
                    m_refGuideLinesColor = value;
                    HandleGuideLinesColorChanged(refOldValue, m_refGuideLinesColor);

                    NotifyPropertyChanged("GuideLinesColor");
                }
            }
        }

        protected virtual bool ValidateGuideLinesColorChange(Color refOldValue, Color refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }
        #endregion
        #region HorizontalLinePositions
        /// <summary>
        /// Positions of the horizontal guide lines. Adding or removing an item is mirrored into the
        /// "HorizontalLines" attribute of the "GuideLines" extension, through the handlers that
        /// HandleHorizontalLinePositionsChanged attaches.
        /// </summary>
        private IFWObservableCollection<double> m_refHorizontalLinePositions = new IFWObservableCollection<double>();
        public IFWObservableCollection<double> HorizontalLinePositions
        {
            get { return m_refHorizontalLinePositions; }
            set
            {
                IFWObservableCollection<double> refOldValue = m_refHorizontalLinePositions;

                // There is no equality check here. Assigning even the same instance runs the
                // handler rewiring and raises the notification, and assigning null leaves no
                // handlers attached.
                m_refHorizontalLinePositions = value;

                // Event handlers move from the old collection to the new one. Replacing the
                // collection itself does not touch the model, so only later ItemAdded and
                // ItemRemoved events are written back.
                HandleHorizontalLinePositionsChanged(refOldValue, m_refHorizontalLinePositions);

                NotifyPropertyChanged("HorizontalLinePositions");
            }
        }
        #endregion
        #region VerticalLinePositions
        /// <summary>
        /// Positions of the vertical guide lines, mirrored into the "VerticalLines" attribute
        /// exactly as the horizontal ones are mirrored into "HorizontalLines".
        /// </summary>
        private IFWObservableCollection<double> m_refVerticalLinePositions = new IFWObservableCollection<double>();
        public IFWObservableCollection<double> VerticalLinePositions
        {
            get { return m_refVerticalLinePositions; }
            set
            {
                IFWObservableCollection<double> refOldValue = m_refVerticalLinePositions;

                m_refVerticalLinePositions = value;

                HandleVerticalLinePositionsChanged(refOldValue, m_refVerticalLinePositions);

                NotifyPropertyChanged("VerticalLinePositions");
            }
        }
        #endregion
        #endregion
        #endregion
        #endregion

        #region Methods

        /// <summary>
        /// Any add or remove in the model's ComposerExtensions re-reads all four offsets from the
        /// model. The one whose model flag is raised is skipped, because its own handler is writing
        /// it at that moment. For example, while HandleViewPortXOnSceneChanged removes and re-adds
        /// its entry, this handler still re-reads Y and both translations but leaves X alone. Guide
        /// lines are not re-read here.
        /// </summary>
        protected virtual void OnModelComposerExtensionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!m_bIgnoreModelViewPortXOnSceneChanged)
            {
                UpdateViewPortXOnScene();
            }

            if (!m_bIgnoreModelViewPortYOnSceneChanged)
            {
                UpdateViewPortYOnScene();
            }

            if (!m_bIgnoreModelTranslateXOnSceneChanged)
            {
                UpdateTranslateXOnScene();
            }

            if (!m_bIgnoreModelTranslateYOnSceneChanged)
            {
                UpdateTranslateYOnScene();
            }
        }

        /// <summary>
        /// The base handling runs first. Then, if this space is selected, the runtime status helper
        /// is given the new name, and the thumbnail brush is re-derived.
        /// </summary>
        protected override void HandleNameChanged(string refOldValue, string refNewValue)
        {
            base.HandleNameChanged(refOldValue, refNewValue);
            if (IsSelected)
            {
                PlayerRuntimeStatusHelper.SetCurrentSpaceNameInDesignMode(ServicesLocator, this.Name);
            }
            UpdateSpaceThumbnailBrush();
        }

        /// <remarks>Nécessaire pour pouvoir surcharger le comportement sans toucher au champ.</remarks>
        protected override void HandleModelChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            // The base call runs before everything else here because the Update methods below read
            // the Model property, which the base handling maintains.
            base.HandleModelChanged(refOldValue, refNewValue);

            if (refOldValue != null)
            {
                // The handler is detached from the previous model so that changes to a model that
                // is no longer displayed do not overwrite this object's offsets.
                refOldValue.ComposerExtensions.CollectionChanged -= OnModelComposerExtensionsCollectionChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ComposerExtensions.CollectionChanged += OnModelComposerExtensionsCollectionChanged;
            }

            // All offsets and guide lines are loaded from the new model. When the model is null
            // these calls leave the offsets as they are, while UpdateGuidelines still resets the
            // guide lines to their defaults.
            UpdateViewPortXOnScene();
            UpdateViewPortYOnScene();
            UpdateTranslateXOnScene();
            UpdateTranslateYOnScene();
            UpdateGuidelines();

            // The thumbnail lookup needs the presentation's snapshots folder. If no presentation
            // is loaded yet, the load is deferred to OnPresentationChanged.
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>())
            {
                IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();
                if (refPresentationService.Presentation != null)
                {
                    UpdateSpaceThumbnail();
                }
                else
                {
                    // This subscription is one-shot, because OnPresentationChanged unsubscribes
                    // itself after loading the thumbnail.
                    refPresentationService.PresentationChanged += OnPresentationChanged;
                }
            }
        }

        /// <summary>
        /// Methode appelée lorsque la détermination de l'espace en cours de visualisation dans le designer a changée.
        /// </summary>
        protected virtual void HandleIsDisplayedSpaceChanged(bool refOldValue, bool refNewValue)
        {
            // The thumbnail is reloaded first, and its change already re-derives the brush. The
            // explicit brush update still matters when the bitmap reference did not change, for
            // example when it stays null, because the displayed-space brush depends only on
            // IsDisplayedSpace.
            UpdateSpaceThumbnail();
            UpdateSpaceThumbnailBrush();
        }

        /// <summary>
        /// This handler fires on the first presentation change after HandleModelChanged deferred
        /// the thumbnail load. It loads the thumbnail, then detaches from the service that raised
        /// the event.
        /// </summary>
        protected void OnPresentationChanged(object sender, IFWPropertyChangedEventArgs<DesignLocalPresentationVM> args)
        {
            UpdateSpaceThumbnail();
            (sender as IPresentationService).PresentationChanged -= OnPresentationChanged;
        }

        protected virtual void HandleViewPortXOnSceneChanged(double refOldValue, double refNewValue)
        {
            // Nothing is written while the value is being loaded from the model, or when the value
            // is the double.MinValue sentinel that stands for "no entry". This handler assumes
            // Model is not null.
            if (!m_bIgnoreViewPortXOnSceneChanged && (ViewPortXOnScene != double.MinValue))
            {
                // This flag must be raised before the remove and add below. Each of those calls
                // raises CollectionChanged, and without the flag the handler would read this
                // offset back from the model while its entry is missing.
                m_bIgnoreModelViewPortXOnSceneChanged = true;

                // get the already set value => null if still not set
                ComposerExtensionModel viewPortXOnScene = Model.ComposerExtensions.Where(item => item.Name == "ViewPortXOnScene").FirstOrDefault();
                if (viewPortXOnScene != null)
                {
                    // The entry is removed and a new one added, rather than edited in place, so
                    // the collection holds at most one "ViewPortXOnScene" entry.
                    Model.ComposerExtensions.Remove(viewPortXOnScene);
                }
                // The invariant culture keeps the stored text readable by UpdateViewPortXOnScene
                // whatever the user's locale. For example, 12.5 is stored as "12.5" and never as
                // "12,5".
                ComposerExtensionModel viewPortXOnSceneMgr = new ComposerExtensionModel() { Name = "ViewPortXOnScene", Value = ViewPortXOnScene.ToString(System.Globalization.CultureInfo.InvariantCulture) };
                Model.ComposerExtensions.Add(viewPortXOnSceneMgr);

                // The flag is lowered only after the new entry is in place, so later outside
                // changes to ComposerExtensions resume updating this offset.
                m_bIgnoreModelViewPortXOnSceneChanged = false;
            }
        }

        protected virtual void HandleViewPortYOnSceneChanged(double refOldValue, double refNewValue)
        {
            // This is the same write-back sequence as the X viewport, applied to the
            // "ViewPortYOnScene" entry under its own pair of flags.
            if (!m_bIgnoreViewPortYOnSceneChanged && (ViewPortYOnScene != double.MinValue))
            {
                m_bIgnoreModelViewPortYOnSceneChanged = true;

                // get the already set value => null if still not set
                ComposerExtensionModel viewPortYOnScene = Model.ComposerExtensions.Where(item => item.Name == "ViewPortYOnScene").FirstOrDefault();
                if (viewPortYOnScene != null)
                {
                    Model.ComposerExtensions.Remove(viewPortYOnScene);
                }
                ComposerExtensionModel viewPortYOnSceneMgr = new ComposerExtensionModel() { Name = "ViewPortYOnScene", Value = ViewPortYOnScene.ToString(System.Globalization.CultureInfo.InvariantCulture) };
                Model.ComposerExtensions.Add(viewPortYOnSceneMgr);

                m_bIgnoreModelViewPortYOnSceneChanged = false;
            }
        }

        protected virtual void HandleTranslateXOnSceneChanged(double refOldValue, double refNewValue)
        {
            // The translation offsets use the same protocol as the viewport offsets: no write
            // while loading from the model, and no write of the double.MinValue sentinel.
            if (!m_bIgnoreTranslateXOnSceneChanged && (TranslateXOnScene != double.MinValue))
            {
                m_bIgnoreModelTranslateXOnSceneChanged = true;

                // get the already set value => null if still not set
                ComposerExtensionModel refComposerExtension =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "TranslateXOnScene").FirstOrDefault();

                if (refComposerExtension != null)
                {
                    // Removing and re-adding keeps a single "TranslateXOnScene" entry. Under the
                    // raised model flag, the CollectionChanged handler then re-reads only the
                    // other three offsets.
                    Model.ComposerExtensions.Remove(refComposerExtension);
                }

                ComposerExtensionModel refTranslateXOnSceneMgr =
                    new ComposerExtensionModel
                    {
                        Name = "TranslateXOnScene",
                        Value = TranslateXOnScene.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    };
                Model.ComposerExtensions.Add(refTranslateXOnSceneMgr);

                m_bIgnoreModelTranslateXOnSceneChanged = false;
            }
        }

        protected virtual void HandleTranslateYOnSceneChanged(double refOldValue, double refNewValue)
        {
            // This is the same protocol for the vertical translation, stored under the
            // "TranslateYOnScene" entry with invariant-culture text.
            if (!m_bIgnoreTranslateYOnSceneChanged && (TranslateYOnScene != double.MinValue))
            {
                m_bIgnoreModelTranslateYOnSceneChanged = true;

                // get the already set value => null if still not set
                ComposerExtensionModel refComposerExtension =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "TranslateYOnScene").FirstOrDefault();

                if (refComposerExtension != null)
                {
                    Model.ComposerExtensions.Remove(refComposerExtension);
                }

                ComposerExtensionModel refTranslateYOnSceneMgr =
                    new ComposerExtensionModel
                    {
                        Name = "TranslateYOnScene",
                        Value = TranslateYOnScene.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    };
                Model.ComposerExtensions.Add(refTranslateYOnSceneMgr);

                m_bIgnoreModelTranslateYOnSceneChanged = false;
            }
        }

        /// <summary>
        /// This flag is raised while UpdateGuidelines copies guide line state from the model into
        /// the properties and collections. Every guide line handler checks it, so loading never
        /// writes back into the model.
        /// </summary>
        protected bool m_bIgnoreGuideLinePropertiesChanges = false;

        protected virtual void HandleAreGuideLinesVisibleChanged(bool refOldValue, bool refNewValue)
        {
            // With no model, or while UpdateGuidelines is loading, nothing is written.
            if (Model != null && !m_bIgnoreGuideLinePropertiesChanges)
            {
                ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "GuideLines").FirstOrDefault();

                // When the "GuideLines" entry exists, only an existing "AreVisible" attribute is
                // updated, and the code adds no attribute here. When the entry is missing,
                // InitializeGuideLinesComposerExtension creates it from the current property
                // values, which already include the new value.
                if (refComposerExtensionGuideLinesPositions != null)
                {
                    ComplexExtensionAttributeModel refAreVisible =
                        refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                            item => item.Key == "AreVisible").FirstOrDefault();

                    if (refAreVisible != null)
                    {
                        // bool.ToString writes "True" or "False". UpdateGuidelines reads this back
                        // with bool.TryParse, which accepts either case.
                        refAreVisible.Value = refNewValue.ToString();
                    }
                }
                else
                {
                    InitializeGuideLinesComposerExtension();
                }
            }
        }

        protected virtual void HandleGuideLinesColorChanged(Color refOldValue, Color refNewValue)
        {
            // This follows the same pattern as visibility: an existing "GuideLinesColor" attribute
            // is overwritten, or the whole entry is created when it does not exist.
            if (Model != null && !m_bIgnoreGuideLinePropertiesChanges)
            {
                ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "GuideLines").FirstOrDefault();

                if (refComposerExtensionGuideLinesPositions != null)
                {
                    ComplexExtensionAttributeModel refGuideLinesColor =
                        refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                            item => item.Key == "GuideLinesColor").
                            FirstOrDefault();

                    if (refGuideLinesColor != null)
                    {
                        // The WPF Color text written here is read back in UpdateGuidelines through
                        // ColorConverter.ConvertFromString.
                        refGuideLinesColor.Value = refNewValue.ToString();
                    }
                }
                else
                {
                    InitializeGuideLinesComposerExtension();
                }
            }
        }

        /// <summary>
        /// Only ItemAdded and ItemRemoved are tracked, so position changes reach the model one item
        /// at a time. Each handler writes or removes a single string key.
        /// </summary>
        private void HandleHorizontalLinePositionsChanged(IFWObservableCollection<double> refOldValue, IFWObservableCollection<double> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnHorizontalGuideLineAdded;
                refOldValue.ItemRemoved -= OnHorizontalGuideLineRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnHorizontalGuideLineAdded;
                refNewValue.ItemRemoved += OnHorizontalGuideLineRemoved;
            }
        }

        /// <summary>
        /// This does the same rewiring for the vertical collection, pointing at the vertical add
        /// and remove handlers.
        /// </summary>
        private void HandleVerticalLinePositionsChanged(IFWObservableCollection<double> refOldValue, IFWObservableCollection<double> refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.ItemAdded -= OnVerticalGuideLineAdded;
                refOldValue.ItemRemoved -= OnVerticalGuideLineRemoved;
            }

            if (refNewValue != null)
            {
                refNewValue.ItemAdded += OnVerticalGuideLineAdded;
                refNewValue.ItemRemoved += OnVerticalGuideLineRemoved;
            }
        }

        private void OnHorizontalGuideLineAdded(object sender, IFWGenericEventArgs<object> e)
        {
            // Additions are ignored while the model is loading, when there is no model, and when
            // the event carries no value.
            if (e.Param == null || m_bIgnoreGuideLinePropertiesChanges || Model == null)
                return;

            // The cast assumes the collection reports its double item boxed in Param. The
            // invariant format matches the first parsing attempt in UpdateGuidelines.
            string value = ((double)e.Param).ToString(System.Globalization.CultureInfo.InvariantCulture);

            ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                Model.ComposerExtensions.Where(
                    item => item.Name == "GuideLines").FirstOrDefault();

            if (refComposerExtensionGuideLinesPositions != null)
            {
                ComplexExtensionAttributeModel refHorizontalLines =
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                        item => item.Key == "HorizontalLines").FirstOrDefault();

                // Each position is stored as a child attribute whose Key is the position text, for
                // example 40 becomes "40". A duplicate position adds a second child with the same
                // key.
                if (refHorizontalLines != null)
                {
                    refHorizontalLines.Infos.Add(new ComplexExtensionAttributeModel() { Key = value });
                }
                else
                {
                    // When the entry exists but has no "HorizontalLines" attribute yet, the
                    // attribute is created with this position as its only child.
                    List<ComplexExtensionAttributeModel> lines = new List<ComplexExtensionAttributeModel>();
                    lines.Add(new ComplexExtensionAttributeModel() { Key = value });
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Add(new ComplexExtensionAttributeModel() { Key = "HorizontalLines", Infos = lines });
                }
            }
            else
            {
                // When the "GuideLines" entry is missing, the full entry is built from the current
                // state, including all positions present in the collection at that point.
                InitializeGuideLinesComposerExtension();
            }
        }

        private void OnVerticalGuideLineAdded(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param == null || m_bIgnoreGuideLinePropertiesChanges || Model == null)
                return;

            // Vertical positions are written the same way as horizontal ones, under the
            // "VerticalLines" attribute with invariant-culture keys.
            string value = ((double)e.Param).ToString(System.Globalization.CultureInfo.InvariantCulture);

            ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                Model.ComposerExtensions.Where(
                    item => item.Name == "GuideLines").FirstOrDefault();

            if (refComposerExtensionGuideLinesPositions != null)
            {
                ComplexExtensionAttributeModel refVerticalLines =
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                        item => item.Key == "VerticalLines").FirstOrDefault();

                if (refVerticalLines != null)
                {
                    refVerticalLines.Infos.Add(new ComplexExtensionAttributeModel() { Key = value });
                }
                else
                {
                    List<ComplexExtensionAttributeModel> lines = new List<ComplexExtensionAttributeModel>();
                    lines.Add(new ComplexExtensionAttributeModel() { Key = value });
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Add(new ComplexExtensionAttributeModel() { Key = "VerticalLines", Infos = lines });
                }
            }
            else
            {
                InitializeGuideLinesComposerExtension();
            }
        }

        /// <summary>
        /// Removing a guide line deletes the first child attribute whose key matches the removed
        /// position. Nothing is created when the "GuideLines" entry or the "HorizontalLines"
        /// attribute is absent.
        /// </summary>
        private void OnHorizontalGuideLineRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param == null || m_bIgnoreGuideLinePropertiesChanges || Model == null)
                return;

            string strOldPosition = ((double)e.Param).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Both spellings are matched because a stored key may have been written with either
            // culture. For example, 12.5 becomes "12.5" in the invariant culture and "12,5" under
            // a locale whose decimal separator is a comma.
            string strOldPositionLocal = ((double)e.Param).ToString(System.Globalization.CultureInfo.CurrentCulture);

            ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                Model.ComposerExtensions.Where(
                    item => item.Name == "GuideLines").FirstOrDefault();

            if (refComposerExtensionGuideLinesPositions != null)
            {
                ComplexExtensionAttributeModel refHorizontalLines =
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                        item => item.Key == "HorizontalLines").FirstOrDefault();

                if (refHorizontalLines != null)
                {
                    // Only the first match is removed, so if the same position was added twice,
                    // one copy remains in the model.
                    ComplexExtensionAttributeModel refLineToSOppresss = refHorizontalLines.Infos.Where(item => item.Key == strOldPosition || item.Key == strOldPositionLocal).FirstOrDefault();

                    if (refLineToSOppresss != null)
                    {
                        refHorizontalLines.Infos.Remove(refLineToSOppresss);
                    }
                }
            }
        }

        private void OnVerticalGuideLineRemoved(object sender, IFWGenericEventArgs<object> e)
        {
            if (e.Param == null || m_bIgnoreGuideLinePropertiesChanges || Model == null)
                return;

            string strOldPosition = ((double)e.Param).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Removal of vertical lines uses the same dual-culture matching as the horizontal
            // case.
            string strOldPositionLocal = ((double)e.Param).ToString(System.Globalization.CultureInfo.CurrentCulture);

            ComposerExtensionModel refComposerExtensionGuideLinesPositions =
                Model.ComposerExtensions.Where(
                    item => item.Name == "GuideLines").FirstOrDefault();

            if (refComposerExtensionGuideLinesPositions != null)
            {
                ComplexExtensionAttributeModel refVerticalLines =
                    refComposerExtensionGuideLinesPositions.ComplexAttributes.Where(
                        item => item.Key == "VerticalLines").FirstOrDefault();

                if (refVerticalLines != null)
                {
                    ComplexExtensionAttributeModel refLineToSOppresss = refVerticalLines.Infos.Where(item => item.Key == strOldPosition || item.Key == strOldPositionLocal).FirstOrDefault();

                    if (refLineToSOppresss != null)
                    {
                        refVerticalLines.Infos.Remove(refLineToSOppresss);
                    }
                }
            }
        }

        /// <summary>
        /// This copies the stored viewport X into the property, or sets double.MinValue when there
        /// is no entry. A null model leaves the property untouched.
        /// </summary>
        protected void UpdateViewPortXOnScene()
        {
            if (Model != null)
            {
                // Raising the flag makes HandleViewPortXOnSceneChanged skip its model write, so
                // loading a value does not remove and re-add the very entry it came from.
                m_bIgnoreViewPortXOnSceneChanged = true;
                ComposerExtensionModel viewPortXOnScene = Model.ComposerExtensions.Where(item => item.Name == "ViewPortXOnScene").FirstOrDefault();
                if (viewPortXOnScene != null)
                {
                    ViewPortXOnScene = Convert.ToDouble(viewPortXOnScene.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    // The sentinel gets through the setter's validation like any other value.
                    // HandleViewPortXOnSceneChanged then refuses to store it, so a missing entry
                    // stays missing.
                    ViewPortXOnScene = double.MinValue;
                }
                m_bIgnoreViewPortXOnSceneChanged = false;
            }
        }

        /// <summary>
        /// This loads ViewPortYOnScene the same way, including the double.MinValue fallback and the
        /// guard flag.
        /// </summary>
        protected void UpdateViewPortYOnScene()
        {
            if (Model != null)
            {
                m_bIgnoreViewPortYOnSceneChanged = true;
                ComposerExtensionModel viewPortYOnScene = Model.ComposerExtensions.Where(item => item.Name == "ViewPortYOnScene").FirstOrDefault();
                if (viewPortYOnScene != null)
                {
                    ViewPortYOnScene = Convert.ToDouble(viewPortYOnScene.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    ViewPortYOnScene = double.MinValue;
                }
                m_bIgnoreViewPortYOnSceneChanged = false;
            }
        }

        /// <summary>
        /// This loads TranslateXOnScene from the model. Because it goes through the setter,
        /// TranslateXOnSceneChanged subscribers also see the loaded value or the sentinel.
        /// </summary>
        protected void UpdateTranslateXOnScene()
        {
            if (Model != null)
            {
                m_bIgnoreTranslateXOnSceneChanged = true;
                ComposerExtensionModel refTranslateXOnSceneMgr =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "TranslateXOnScene").FirstOrDefault();

                if (refTranslateXOnSceneMgr != null)
                {
                    TranslateXOnScene =
                        Convert.ToDouble(refTranslateXOnSceneMgr.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    TranslateXOnScene = double.MinValue;
                }

                m_bIgnoreTranslateXOnSceneChanged = false;
            }
        }

        /// <summary>
        /// This loads TranslateYOnScene with the same guard, parsing and sentinel as the X
        /// translation.
        /// </summary>
        protected void UpdateTranslateYOnScene()
        {
            if (Model != null)
            {
                m_bIgnoreTranslateYOnSceneChanged = true;
                ComposerExtensionModel refTranslateYOnSceneMgr =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "TranslateYOnScene").FirstOrDefault();

                if (refTranslateYOnSceneMgr != null)
                {
                    TranslateYOnScene =
                        Convert.ToDouble(refTranslateYOnSceneMgr.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    TranslateYOnScene = double.MinValue;
                }

                m_bIgnoreTranslateYOnSceneChanged = false;
            }
        }

        protected void UpdateGuidelines()
        {
            // Everything is reset to defaults before reading the model, so a scene with no
            // "GuideLines" entry, or no model, shows visible lines in the default colour and no
            // positions. These resets run with the ignore flag set, so they write nothing to the
            // model.
            m_bIgnoreGuideLinePropertiesChanges = true;
            AreGuideLinesVisible = true;
            GuideLinesColor = Color.FromArgb(refGuideLinesColor.A, refGuideLinesColor.R, refGuideLinesColor.G, refGuideLinesColor.B);
            m_bIgnoreGuideLinePropertiesChanges = false;
            // Fresh collections are installed after the flag is lowered. This does not write to
            // the model, because the collection setters only rewire handlers. Listeners bound to
            // the old instances are released.
            HorizontalLinePositions = new IFWObservableCollection<double>();
            VerticalLinePositions = new IFWObservableCollection<double>();

            if (Model != null)
            {
                // The flag stays raised for the whole read, so each Add into the position
                // collections below reaches the ItemAdded handlers but returns early without
                // writing to the model.
                m_bIgnoreGuideLinePropertiesChanges = true;
                ComposerExtensionModel composerExtensionGuideLines =
                    Model.ComposerExtensions.Where(
                        item => item.Name == "GuideLines").FirstOrDefault();

                if (composerExtensionGuideLines != null)
                {
                    ComplexExtensionAttributeModel refAreVisible =
                        composerExtensionGuideLines.ComplexAttributes.Where(
                            item => item.Key == "AreVisible").FirstOrDefault();

                    bool areVisible = true;
                    // A missing or unparsable "AreVisible" keeps the default of true that was set
                    // above.
                    if (refAreVisible != null && bool.TryParse(refAreVisible.Value, out areVisible))
                    {
                        AreGuideLinesVisible = areVisible;
                    }

                    ComplexExtensionAttributeModel refGuideLinesColorAttribute =
                        composerExtensionGuideLines.ComplexAttributes.Where(
                            item => item.Key == "GuideLinesColor").FirstOrDefault();

                    if (refGuideLinesColorAttribute != null)
                    {
                        try
                        {
                            // Values that ColorConverter rejects throw an exception. The catch
                            // logs the failure and falls back to the default colour.
                            object convertedColor = ColorConverter.ConvertFromString(refGuideLinesColorAttribute.Value);

                            if (convertedColor != null && convertedColor is Color)
                            {
                                GuideLinesColor = (Color)convertedColor;
                            }
                            else
                            {
                                GuideLinesColor = Color.FromArgb(refGuideLinesColor.A, refGuideLinesColor.R, refGuideLinesColor.G, refGuideLinesColor.B);
                            }
                        }
                        catch (Exception exception)
                        {
                            IFWLoggerHelper.WriteErrorEntry(ServicesLocator, "Could not convert string to Color: " + refGuideLinesColorAttribute.Value + ". " + exception.StackTrace, IFWLogPriority.High);
                            GuideLinesColor = Color.FromArgb(refGuideLinesColor.A, refGuideLinesColor.R, refGuideLinesColor.G, refGuideLinesColor.B);
                        }
                    }

                    ComplexExtensionAttributeModel refHorizontalLines =
                        composerExtensionGuideLines.ComplexAttributes.Where(
                            item => item.Key == "HorizontalLines").FirstOrDefault();

                    // This variable is shared by both loops. It is written only by the conversion
                    // attempts and is added only when one of them succeeds.
                    double refValue;

                    if (refHorizontalLines != null)
                    {
                        foreach (ComplexExtensionAttributeModel horizontalLine in refHorizontalLines.Infos)
                        {
                            // J'inverse la valeur culture pour gérer l'égalité des chaînes stockées, et ainsi la suppression au fur et à mesure
                            // des changements de scènes.
                            if (IFWMathHelper.TryConvertToDouble(horizontalLine.Key, out refValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign) ||
                                IFWMathHelper.TryConvertToDouble(horizontalLine.Key, out refValue, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign))
                            {
                                // A key that parses with neither culture is skipped silently.
                                // AllowDecimalPoint and AllowLeadingSign are passed to both
                                // attempts, so a value such as "-3.5" is accepted.
                                HorizontalLinePositions.Add(refValue);
                            }
                        }
                    }

                    ComplexExtensionAttributeModel refVerticalLines =
                        composerExtensionGuideLines.ComplexAttributes.Where(
                            item => item.Key == "VerticalLines").FirstOrDefault();

                    if (refVerticalLines != null)
                    {
                        foreach (ComplexExtensionAttributeModel verticalLine in refVerticalLines.Infos)
                        {
                            // Vertical keys are parsed the same way: the invariant culture first,
                            // then the current culture.
                            if (IFWMathHelper.TryConvertToDouble(verticalLine.Key, out refValue, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign) ||
                                IFWMathHelper.TryConvertToDouble(verticalLine.Key, out refValue, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign))
                            {
                                VerticalLinePositions.Add(refValue);
                            }
                        }
                    }
                }

                // The flag is lowered only inside the model branch. When the model is null it was
                // already lowered before the collections were replaced.
                m_bIgnoreGuideLinePropertiesChanges = false;
            }
        }

        /// <summary>
        /// Returns the model's "GuideLines" entry, creating it first from the current visibility,
        /// colour and positions if it does not exist. It requires a non-null Model; every caller
        /// checks this first.
        /// </summary>
        private ComposerExtensionModel InitializeGuideLinesComposerExtension()
        {
            ComposerExtensionModel refComposerExtensionGuideLines =
                Model.ComposerExtensions.Where(
                    item => item.Name == "GuideLines").FirstOrDefault();

            if (refComposerExtensionGuideLines == null)
            {
                // Guidelines
                List<ComplexExtensionAttributeModel> refGuideLines = new List<ComplexExtensionAttributeModel>();
                // Visibility and colour attributes are always present in a newly built entry, so
                // the handlers that later update them in place find them.
                refGuideLines.Add(new ComplexExtensionAttributeModel() { Key = "AreVisible", Value = AreGuideLinesVisible.ToString() });
                refGuideLines.Add(new ComplexExtensionAttributeModel() { Key = "GuideLinesColor", Value = GuideLinesColor.ToString() });

                // Guide lines horizontales
                List<ComplexExtensionAttributeModel> refHorizontalLines1 = new List<ComplexExtensionAttributeModel>();
                // A positions attribute is only created when there is at least one line. An empty
                // collection leaves "HorizontalLines" out, and the add handler creates it later.
                if (HorizontalLinePositions != null && HorizontalLinePositions.Count > 0)
                {
                    foreach (double item in HorizontalLinePositions)
                    {
                        // Positions are serialised with the invariant culture, matching the format
                        // the add handlers write and the first format UpdateGuidelines tries.
                        refHorizontalLines1.Add(new ComplexExtensionAttributeModel() { Key = item.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                    }
                    refGuideLines.Add(new ComplexExtensionAttributeModel() { Key = "HorizontalLines", Infos = refHorizontalLines1 });
                }

                // Guide lines verticales
                List<ComplexExtensionAttributeModel> refVerticalLines1 = new List<ComplexExtensionAttributeModel>();
                if (VerticalLinePositions != null && VerticalLinePositions.Count > 0)
                {
                    foreach (double item in VerticalLinePositions)
                    {
                        refVerticalLines1.Add(new ComplexExtensionAttributeModel() { Key = item.ToString(System.Globalization.CultureInfo.InvariantCulture) });
                    }
                    refGuideLines.Add(new ComplexExtensionAttributeModel() { Key = "VerticalLines", Infos = refVerticalLines1 });
                }

                // Adding the entry raises CollectionChanged on ComposerExtensions, which re-reads
                // the four offsets from the model.
                refComposerExtensionGuideLines = new ComposerExtensionModel() { Name = "GuideLines", ComplexAttributes = refGuideLines };
                Model.ComposerExtensions.Add(refComposerExtensionGuideLines);
            }
            // The existing entry is returned unchanged when it was already present, and its
            // attributes are not touched.
            return refComposerExtensionGuideLines;
        }

        /// <summary>
        /// Methode appellée lorsque le bitmap représentant la miniature de l'espace a changé.
        /// </summary>
        protected virtual void HandleSpaceThumbnailChanged(BitmapImage refOldValue, BitmapImage refNewValue)
        {
            // The display brush is always re-derived from the new bitmap, which may be null.
            UpdateSpaceThumbnailBrush();
        }

        /// <summary>
        /// Methode appellée lorsque la brosse utilisée pour l'affichage de la miniature de l'espace a changé.
        /// </summary>
        protected virtual void HandleSpaceThumbnailBrushChanged(Brush refOldValue, Brush refNewValue)
        {

        }

        /// <summary>
        /// The order of precedence is: the displayed-space brush from IVisualConfigurationService,
        /// then the thumbnail stretched to fill, then null. While IsDisplayedSpace is true, the
        /// thumbnail is ignored even when it is loaded.
        /// </summary>
        protected void UpdateSpaceThumbnailBrush()
        {
            if (IsDisplayedSpace)
            {
                // This resolves the service on every call, so it requires ServicesLocator to be
                // set and to provide an IVisualConfigurationService.
                SpaceThumbnailBrush = ServicesLocator.Resolve<IVisualConfigurationService>().GetDisplayedSpaceBrush();
            }
            else if (SpaceThumbnail != null)
            {
                SpaceThumbnailBrush = new ImageBrush(SpaceThumbnail) { Stretch = Stretch.Fill };
            }
            else
            {
                SpaceThumbnailBrush = null;
            }
        }
        #region GetNamedModel
        /// <summary>
        /// The composite model is exposed as its INamedModel view, as IDesignLocalSequenceItem
        /// requires.
        /// </summary>
        public INamedModel GetNamedModel()
        {
            return Model;
        }
        #endregion
        #region IsInside
        /// <summary>
        /// This is a depth-first search through the sequence and every nested
        /// DesignLocalSequenceVM, using reference equality with this object. It returns true at the
        /// first match and false for a sequence with no items.
        /// </summary>
        public bool IsInside(DesignLocalSequenceVM refSequenceItem)
        {
            foreach (IDesignLocalSequenceItem refItem in refSequenceItem.SequenceItems)
            {
                if (this == refItem)
                {
                    return true;
                }

                if (refItem is DesignLocalSequenceVM)
                {
                    // The recursion stops early only when a nested sequence contains this space,
                    // so that the search continues through the remaining siblings otherwise.
                    bool refIsInsideSequence = IsInside(refItem as DesignLocalSequenceVM);

                    if (refIsInsideSequence)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
        #region Delete 
        /// <summary>
        /// Deletes the space and returns the object that should be selected next. If the user
        /// declines the deletion, it returns this object with a reference added under
        /// strNewSelectionReferenceTag. It returns null when there is no locator, the model is not
        /// a SpaceModel, or no suitable neighbour exists.
        /// </summary>
        public override ISelectableObject Delete(string strNewSelectionReferenceTag, bool isPopupAllowed = true)
        {
            ISelectableObject refNewSelectedObject = null;
            if (ServicesLocator != null)
            {
                if (isPopupAllowed)
                {
                    // The dialog's "No" action sets this flag, and "No" is also the default
                    // action, so dismissing the dialog the default way keeps the space.
                    bool bIsConfirmationDenied = false;
                    ServicesLocator.Resolve<IDialogService>().ShowMessageBox(
                           "Confirmation",
                           "Are you sure you want to remove this scene?",
                           "pack://application:,,,/SellaNex.Presentation.Common;Component/Resources/Images/question.png",
                           null,
                           new MessageBoxAction { Name = "Yes", DisplayName = "Yes", Action = () => true },
                           new MessageBoxAction { Name = "No", DisplayName = "No", Action = () => { bIsConfirmationDenied = true; return true; }, IsDefaultAction = true }
                    );

                    if (bIsConfirmationDenied)
                    {
                        // The caller receives this object as the new selection, so a reference is
                        // taken under the caller's tag, as it is for the neighbour objects
                        // returned below.
                        AddReference(strNewSelectionReferenceTag);
                        return this;
                    }
                }

                // On déselectionne en cas de suppression d'éléments non intéractifs
                // pour entretenir la sélection par défaut
                if (ServicesLocator.Resolve<ISelectionService>().GetSelectedSequenceOrSpace() == Model)
                {
                    // When this space is the current selected sequence or space, the selection is
                    // cleared before the space disappears.
                    ServicesLocator.Resolve<ISelectionService>().UnselectAll(true);
                }

                if ((Model != null) && (Model is SpaceModel))
                {
                    IPresentationService refPresentationService = ServicesLocator.Resolve<IPresentationService>();

                    // On fait pointer la sélection sur le composite précédent,
                    // si ce dernier existe. Sinon, on sélectionne le composite
                    // suivant.

                    // Celui juste avant
                    SpaceSequenceItemModel refSpaceSequenceItemModelToRemove = refPresentationService.PresentationModel.GetSpaceSequenceItemFromSpaceModel(Model as SpaceModel);
                    if (refSpaceSequenceItemModelToRemove != null)
                    {
                        SequenceModel parentSequence = refSpaceSequenceItemModelToRemove.Parent as SequenceModel;
                        if (parentSequence != null && parentSequence.Items != null)
                        {
                            // The new selection prefers the item just before this space in its
                            // parent sequence. For example, at index 2 the item at index 1 is
                            // chosen. At index 0 the parent sequence itself is chosen instead.
                            int nIndexOfItemInSequence = parentSequence.Items.IndexOf(refSpaceSequenceItemModelToRemove);

                            if (nIndexOfItemInSequence > 0)
                            {
                                SequenceItemModel previousModel = parentSequence.Items[nIndexOfItemInSequence - 1];
                                refNewSelectedObject = ServicesLocator.Resolve<ISelectionService>().GetSelectableForModel(previousModel, strNewSelectionReferenceTag);
                            }
                            else
                            {
                                refNewSelectedObject = refPresentationService.Presentation.GetDesignSequence(parentSequence, strNewSelectionReferenceTag);
                            }

                            // La sélection ne peut pas pointer sur la racine !!!
                            if ((refNewSelectedObject != null) && (refNewSelectedObject == refPresentationService.Presentation.RootSequence))
                            {
                                // The root sequence must never become the selection, so the
                                // reference taken for it under the caller's tag is released and
                                // null is returned instead.
                                refNewSelectedObject.RemoveReference(strNewSelectionReferenceTag);
                                refNewSelectedObject = null;
                            }
                        }
                    }

                    PresentationModel refParentPresentation = Model.ParentNode as PresentationModel;
                    // The design presentation is obtained under the "DLSp_Del" tag, and that same
                    // tag is released right after the deletion.
                    DesignLocalPresentationVM refDesignPresentation = ServicesLocator.Resolve<IDesignCompositeManager>().GetDesignComposite(refParentPresentation, "DLSp_Del") as DesignLocalPresentationVM;
                    refDesignPresentation.DeleteSpace(this);
                    refDesignPresentation.RemoveReference("DLSp_Del");
                }
            }
            return refNewSelectedObject;
        }
        #endregion
        #region Initialise
        // A utiliser avec les méthodes de type CreateDesignComposite que ce soit dans le Design ou dans le Player
        public override void Initialise(CompositeModel refCompositeModel)
        {
            // Only a SpaceModel is accepted. Any other composite model throws before the base
            // initialisation runs.
            if (refCompositeModel is SpaceModel)
            {

                base.Initialise(refCompositeModel);
            }
            else
            {
                throw new Exception("Not an space model !");
            }
        }
        #endregion
        #region GetAvailableVisualStyleDefinitions
        public override List<AbstractDesignVisualStyleDefinition> GetAvailableVisualStyleDefinitions(bool bIncludeNonBrowsable = false)
        {
            // Space styles come from the loaded presentation's definition. This requires a
            // presentation whose Definition is a DesignLocalPresentationDefinitionVM.
            DesignLocalPresentationDefinitionVM refPresentationDefinition = ServicesLocator.Resolve<IPresentationService>().Presentation.Definition as DesignLocalPresentationDefinitionVM;
            return refPresentationDefinition.GetAvailableVisualStylesForSpaces(bIncludeNonBrowsable);
        }
        #endregion
        #region NotifySpaceThumbnailUpdated
        /// <summary>
        /// Methode permettant d'affecter l'attribut SpaceThumbnail de la classe <see cref="DesignLocalSpaceVM" />
        /// avec la miniature de l'espace.
        /// <para>Si le paramètre <paramref name="strModifiedThumbnailName" /> égal null alors l'image est automatiquement mise à jour.</para>
        /// <para>Sinon la méthode recherchera si le paramètre <paramref name="strModifiedThumbnailName" /> correspond à la miniature de l'espace.</para>
        /// </summary>
        /// <param name="strModifiedThumbnailName">Limite la mise à jour de l'image de la miniature à l'espace en cours.
        /// Si ce paramètre est définie à null, la mise à jour s'effectue quel que soit l'espace en cours.</param>
        public void NotifySpaceThumbnailUpdated(string strModifiedThumbnailName)
        {
            bool bIsConcernedByThumbnailChanges = false;
            if (strModifiedThumbnailName == null)
            {
                bIsConcernedByThumbnailChanges = true;
            }
            else
            {
                // The incoming name is reduced to its file name without extension, so only the
                // final segment of a path such as "...\Temp\1a2b.jpg" is compared, here "1a2b".
                string refModifiedThumbnailModelName = System.IO.Path.GetFileNameWithoutExtension(strModifiedThumbnailName);
                // The expected name is the hash code of the model name in lowercase hex, the same
                // base name UpdateSpaceThumbnail uses to locate the file.
                string refThumbnailBaseName = Model.Name.GetHashCode().ToString("x2");
                bIsConcernedByThumbnailChanges = (refModifiedThumbnailModelName == refThumbnailBaseName);
            }

            if (bIsConcernedByThumbnailChanges)
            {
                UpdateSpaceThumbnail();
            }
        }

        /// <summary>
        /// Selection goes through ISelectionService, so anything that service does on selection
        /// also happens here.
        /// </summary>
        public void ExecuteSelect(object objParam)
        {
            ISelectionService refSelectionService = ServicesLocator.Resolve<ISelectionService>();
            refSelectionService.Select(this, true);
        }

        /// <summary>
        /// Once the space is selected the command is disabled. Whether it re-enables depends on
        /// CanExecute being re-queried after the selection changes.
        /// </summary>
        public bool CanExecuteSelect(object objParam)
        {
            return !IsSelected;
        }
        #endregion

        /// <summary>
        /// Clears the thumbnail, then reloads it when a model and a presentation are available. The
        /// snapshot file is named after the hash of the model name, and a copy in the "Temp"
        /// subfolder wins over the one in the snapshots folder itself.
        /// </summary>
        protected void UpdateSpaceThumbnail()
        {
            // Clearing first means the thumbnail ends up null whenever no file is found or loading
            // fails. The brush is re-derived for this interim null value as well.
            SpaceThumbnail = null;

            if (Model != null && ServicesLocator != null &&
                ServicesLocator.HasService<IPresentationService>() &&
                ServicesLocator.Resolve<IPresentationService>().Presentation != null)
            {
                DesignLocalPresentationDefinitionVM refPresentationDefinition = ServicesLocator.Resolve<IPresentationService>().PresentationDefinition;
                if (refPresentationDefinition.PresentationFolders != null)
                {
                    string refSnapshotsLocalFolder = refPresentationDefinition.PresentationFolders.GetAbsoluteSnapshotsFolder();
                    if (refSnapshotsLocalFolder != null)
                    {
                        // For a model name whose hash formats as "1a2b", the first path tried is
                        // the snapshots folder followed by "\Temp\1a2b.jpg".
                        string refThumbnailPath = refSnapshotsLocalFolder + @"\Temp\" + Model.Name.GetHashCode().ToString("x2") + ".jpg";

                        if (!System.IO.File.Exists(refThumbnailPath))
                        {
                            refThumbnailPath = refSnapshotsLocalFolder + @"\" + Model.Name.GetHashCode().ToString("x2") + ".jpg";
                        }

                        if (System.IO.File.Exists(refThumbnailPath))
                        {
                            try
                            {
                                BitmapImage refBitmapImage = new BitmapImage();
                                refBitmapImage.BeginInit();
                                // OnLoad decodes the whole file during EndInit and does not keep
                                // it open afterwards, so the snapshot file can be overwritten
                                // later.
                                refBitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                // IgnoreImageCache forces a fresh read even when the same URI was
                                // loaded before, so a rewritten snapshot with an unchanged name is
                                // shown.
                                refBitmapImage.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                                refBitmapImage.UriSource = new Uri(refThumbnailPath, UriKind.Absolute);
                                refBitmapImage.EndInit();
                                SpaceThumbnail = refBitmapImage;
                            }
                            catch (Exception)
                            {
                                // If the image cannot be loaded, the thumbnail stays null and the
                                // brush falls back to the displayed-space brush or to null.
                                SpaceThumbnail = null;
                            }
                        }
                    }
                }
            }
        }


        #endregion
    }
    #endregion
}
