/*
 * Shows an image asset whose domain component supplies either a source URI or a raw pixel buffer,
 * and whose view model supplies the container relation, the annotation tool flags and a loading
 * state. Handlers on the domain component and on the view model are detached from the old value
 * before being attached to the new one. Source and buffer changes are deferred through the
 * dispatcher to ManageImageSource, which fills the image part and invalidates measure so that
 * MeasureOverride can size the control from the image's own dimensions. Loading changes on the
 * image part flow back to the view model as loading or nominal states.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using SellaNex.Helpers;
using SellaNex.Controls;
using SellaNex.Maths;
using SellaNex.Controls.Common;
using SellaNex.Assets.Common;
using SellaNex.Assets.Attributes;
using SellaNex.Assets.ViewControls;
using SellaNex.Controls.Common.Annotations;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.AssetViews;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.Medias.AssetViewControls
{
    /// <summary>
    /// Représente un contrôle affichant/exécutant un asset IFWAsset sur un écran tactile.
    /// </summary>
    [IFWViewControlDefinition(InterfaceType = typeof(IFWDefaultImageViewVM))]
    [TemplatePart(Name = _PART_Image_, Type = typeof(IFWImageControl))]
    [TemplatePart(Name = _PART_AnnotationControl_, Type = typeof(IFWAnnotationControl))]
    [TemplatePart(Name = _PART_ManipulationFeedback_, Type = typeof(SellaNex.Controls.Features.IIFWFeedbackProvider))]
    public class IFWDefaultImageViewControl : IFWAbstractAssetViewControl<IFWDefaultImageViewVM, IIFWImageContract>
    {
        #region Constants

        /// <summary>
        /// GetTemplateParts looks these names up with as-casts, so a missing or mistyped part
        /// leaves its field null, and each method that uses the field returns early.
        /// </summary>
        private const string _PART_Image_ = "PART_Image";
        private const string _PART_AnnotationControl_ = "PART_AnnotationControl";
        private const string _PART_ManipulationFeedback_ = "PART_ManipulationFeedback";

        #endregion Constants

        #region Fields

        protected IFWImageControl m_refPARTImage;
        protected IFWAnnotationControl m_refPARTAnnotationControl;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Read-only property defaulting to true; only this class and its subclasses can change it,
        /// through SetIsInteractivityEnabled, which UpdateManipulation drives from the view model's
        /// container relation.
        /// </summary>
        private static readonly DependencyPropertyKey IsInteractivityEnabledPropertyKey =
            DependencyProperty.RegisterReadOnly("IsInteractivityEnabled", typeof(bool), typeof(IFWDefaultImageViewControl),
                new FrameworkPropertyMetadata(true, OnIsInteractivityEnabledChanged));

        public static readonly DependencyProperty IsInteractivityEnabledProperty =
            IsInteractivityEnabledPropertyKey.DependencyProperty;

        public bool IsInteractivityEnabled
        {
            get { return (bool)GetValue(IsInteractivityEnabledProperty); }
        }

        protected void SetIsInteractivityEnabled(bool value)
        {
            SetValue(IsInteractivityEnabledPropertyKey, value);
        }

        /// <summary>
        /// Reads the new value from the property rather than from e.NewValue, and forwards both
        /// values to the virtual hook so subclasses can react without registering their own
        /// callback.
        /// </summary>
        private static void OnIsInteractivityEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            IFWDefaultImageViewControl refThis = (IFWDefaultImageViewControl)d;
            bool bOldIsInteractivityEnabled = (bool)e.OldValue;
            bool bNewIsInteractivityEnabled = refThis.IsInteractivityEnabled;

            refThis.OnIsInteractivityEnabledChanged(bOldIsInteractivityEnabled, bNewIsInteractivityEnabled);
        }

        /// <summary>
        /// Empty by default; override it to respond when interactivity changes.
        /// </summary>
        protected virtual void OnIsInteractivityEnabledChanged(bool bOldIsInteractivityEnabled, bool bNewIsInteractivityEnabled)
        {
        }
        #endregion Properties

        #region Constructor(s)

        /// <summary>
        /// Constructeur statique.
        /// </summary>
        static IFWDefaultImageViewControl()
        {
            // Points the default style key at this type, so the style keyed to it supplies the
            // template with the named parts.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(IFWDefaultImageViewControl), new FrameworkPropertyMetadata(typeof(IFWDefaultImageViewControl)));
        }

        #endregion Constructor(s)

        #region Methods

        #region IFWDefaultViewer Methods

        #region Event override

        /// <summary>
        /// Starts from the constraint and, when both image dimensions are positive, replaces it
        /// with the image size multiplied per axis by the ratio that ComputeUniformRatio returns
        /// for that image within the constraint. Any dimension that IsValidNumeric still rejects
        /// falls back to the image dimension, which stays 0.0 when there is no domain component.
        /// </summary>
        protected override Size MeasureOverride(Size refConstraintSize)
        {
            // Computes the control desired size with the uniform ratio given by the contract dimensions and
            // the desired assets dimensions.
            Size sizeDesired = new Size(refConstraintSize.Width, refConstraintSize.Height);

            // Gets the image size to calculate indimensioned the ratio.
            double dWidth = 0.0;
            double dHeight = 0.0;

            // Stores the image width and height only if the assets exists.
            if (DomainComponent != null)
            {
                dWidth = DomainComponent.ImageWidth;
                dHeight = DomainComponent.ImageHeight;
            }

            if (IFWMathHelper.IsPositiveNumeric(dWidth) && IFWMathHelper.IsPositiveNumeric(dHeight))
            {
                Size sizeRatio = IFWVisualHelper.ComputeUniformRatio(
                    new Size(dWidth, dHeight), sizeDesired);

                sizeDesired = new Size(dWidth * sizeRatio.Width, dHeight * sizeRatio.Height);
            }

            // The desired height must be set.
            if (!IFWMathHelper.IsValidNumeric(sizeDesired.Height))
                sizeDesired.Height = dHeight;

            // The desired width must be set.
            if (!IFWMathHelper.IsValidNumeric(sizeDesired.Width))
                sizeDesired.Width = dWidth;

            // Only the first visual child is measured, with the computed size as its constraint.
            // Its own desired size is reported only once the image part has a Source; otherwise
            // the computed size is reported.
            if (VisualChildrenCount > 0)
            {
                UIElement refUIChild = GetVisualChild(0) as UIElement;

                if (refUIChild != null)
                {
                    refUIChild.Measure(sizeDesired);

                    if (((m_refPARTImage != null) && (m_refPARTImage.Source != null)))
                    {
                        return refUIChild.DesiredSize;
                    }
                }
            }

            return sizeDesired;
        }

        /// <summary>
        /// Arranges the first visual child at the origin with its desired size and reports that
        /// size instead of the offered bounds.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (VisualChildrenCount > 0)
            {
                UIElement refUIChild = GetVisualChild(0) as UIElement;

                if (refUIChild != null)
                {
                    Size refDesiredSize =  refUIChild.DesiredSize;

                    Size sizeArrange = new Size(refDesiredSize.Width, refUIChild.DesiredSize.Height);

                    // Only a desired size of 0 by 0 falls back to the full arrangeBounds; a child
                    // desiring 0 by 300 is arranged with zero width.
                    if ((sizeArrange.Width == 0) && (sizeArrange.Height == 0))
                        sizeArrange = arrangeBounds;

                    refUIChild.Arrange(new Rect(0, 0, sizeArrange.Width, sizeArrange.Height));

                    return sizeArrange;
                }
            }

            return arrangeBounds;
        }

        #endregion Event override

        #region MVVM Binding

        /// <summary>
        /// Removing the handlers before the base call and attaching them after it means a replaced
        /// component can no longer trigger ManageImageSource on this control, and a null new value
        /// leaves no source subscriptions at all.
        /// </summary>
        protected override void OnDomainComponentChanged(IIFWImageContract refOldValue, IIFWImageContract refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.SourceChanged -= OnDomainComponentSourceChanged;
                refOldValue.ImageBufferChanged -= OnDomainComponentImageBufferChanged;
            }

            base.OnDomainComponentChanged(refOldValue, refNewValue);
            
            if (refNewValue != null)
            {
                refNewValue.SourceChanged += OnDomainComponentSourceChanged;
                refNewValue.ImageBufferChanged += OnDomainComponentImageBufferChanged;

                // Interactivity is re-evaluated from the current view model; when there is none,
                // UpdateManipulation leaves the flag unchanged.
                UpdateManipulation(TypedInterface);
            }
        }
        
        /// <summary>
        /// Unbinds the template parts before swapping the view-model handlers and rebinds them only
        /// for a non-null new view model. This keeps the image part's loading handler from being
        /// attached twice, and no loading changes are observed while the view model is null.
        /// </summary>
        protected override void OnTypedInterfaceChanged(IFWDefaultImageViewVM refOldValue, IFWDefaultImageViewVM refNewValue)
        {

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            UnbindFromTemplateParts();
            if (refOldValue != null)
            {
                refOldValue.ContainerContentRelationChanged -= OnContainerContentRelationChanged;
                refOldValue.IsToolActivatedChanged -= OnAssetViewVMIsToolActivatedChanged;
                refOldValue.ShowDrawingToolsChanged -= OnAssetViewVMShowDrawingToolsChanged;
            }

            if (refNewValue != null)
            {
                refNewValue.ContainerContentRelationChanged += OnContainerContentRelationChanged;
                refNewValue.IsToolActivatedChanged += OnAssetViewVMIsToolActivatedChanged;
                refNewValue.ShowDrawingToolsChanged += OnAssetViewVMShowDrawingToolsChanged;

                BindToTemplateParts();

                InitializeTemplatePartsFromAssetViewVM(refNewValue);
            }
        }

        protected void OnContainerContentRelationChanged(object refSender, IFWPropertyChangedEventArgs<Containers.ContainerContentRelations> refArgs)
        {
            UpdateManipulation(TypedInterface);
        }

        protected void OnAssetViewVMIsToolActivatedChanged(object refSender, IFWPropertyChangedEventArgs<bool> refArgs)
        {
            UpdateVisualStates();
        }

        protected void OnAssetViewVMShowDrawingToolsChanged(object refSender, IFWPropertyChangedEventArgs<bool> refArgs)
        {
            UpdateVisualStates();
        }

        /// <summary>
        /// Both source handlers queue ManageImageSource with BeginInvoke at Render priority, so it
        /// runs later on the control's dispatcher thread instead of inside the event.
        /// </summary>
        protected void OnDomainComponentImageBufferChanged(object sender, IFWPropertyChangedEventArgs<byte[]> args)
        {
            Dispatcher.BeginInvoke(new Action(ManageImageSource), System.Windows.Threading.DispatcherPriority.Render);
        }
        
        protected void OnDomainComponentSourceChanged(IFWTreeViewModel sender, IFWTreeEventArgs args)
        {
            Dispatcher.BeginInvoke(new Action(ManageImageSource), System.Windows.Threading.DispatcherPriority.Render);
        }

        #endregion MVVM Binding

        #region IFWAbstractViewControl methods

        /// <summary>
        /// The image source is set first, then interactivity, the annotation visual state and
        /// finally the asset state read from the image part's loading flag.
        /// </summary>
        protected override void InitializeTemplatePartsFromAssetViewVM(IFWDefaultImageViewVM refAssetViewVM)
        {

            if (refAssetViewVM == null)
                return;

            ManageImageSource();

            UpdateManipulation(refAssetViewVM);

            UpdateVisualStates();

            UpdateAssetState();
        }

        /// <summary>
        /// Binding and unbinding are paired, so repeated cycles do not stack the loading handler on
        /// the image part.
        /// </summary>
        protected override void BindToTemplateParts()
        {
            if (m_refPARTImage != null)
                m_refPARTImage.IsImageLoadingChanged += OnImageIsLoadingChanged;
        }

        protected override void UnbindFromTemplateParts()
        {
            if (m_refPARTImage != null)
                m_refPARTImage.IsImageLoadingChanged -= OnImageIsLoadingChanged;
        }

        protected override void GetTemplateParts()
        {
            m_refPARTImage = GetTemplateChild(_PART_Image_) as IFWImageControl;
            m_refPARTAnnotationControl = GetTemplateChild(_PART_AnnotationControl_) as IFWAnnotationControl;
        }

        /// <summary>
        /// The annotation control is disposed when the parts are cleared, while the image part is
        /// only dropped from the field; Dispose releases the image part only if the field is still
        /// set.
        /// </summary>
        protected override void ClearTemplateParts()
        {
            m_refPARTImage = null;
            if (m_refPARTAnnotationControl != null)
            {
                m_refPARTAnnotationControl.Dispose();
                m_refPARTAnnotationControl = null;
            }
        }

        #endregion IFWAbstractViewControl methods
        
        /// <summary>
        /// Interactivity is true only when the container relation is PublicationRoot or
        /// ContainerRoot, any other relation disables it, and a null view model leaves it
        /// unchanged.
        /// </summary>
        private void UpdateManipulation(IFWDefaultImageViewVM refAssetViewVM)
        {
            if (refAssetViewVM != null)
            {
                if (refAssetViewVM.ContainerContentRelation == SellaNex.Assets.Containers.ContainerContentRelations.PublicationRoot ||
                    refAssetViewVM.ContainerContentRelation == SellaNex.Assets.Containers.ContainerContentRelations.ContainerRoot)
                {
                    SetIsInteractivityEnabled(true);
                }
                else
                {
                    SetIsInteractivityEnabled(false);
                }
            }
        }

        /// <summary>
        /// Drawing tools shown with the tool activated give AnnotationsEditingState, shown without
        /// it give AnnotationsReadOnlyState, and hidden tools give AnnotationsDisabledState
        /// whatever IsToolActivated says.
        /// </summary>
        protected void UpdateVisualStates()
        {
            if (TypedInterface == null)
                return;

            if (TypedInterface.ShowDrawingTools)
            {
                VisualStateManager.GoToState(this, TypedInterface.IsToolActivated ? "AnnotationsEditingState" : "AnnotationsReadOnlyState", true);
                return;
            }

            VisualStateManager.GoToState(this, "AnnotationsDisabledState", true);
        }

        /// <summary>
        /// Without an image part or a domain component nothing changes and measure is not
        /// invalidated. A null buffer passes the component's Source URI to the image part;
        /// otherwise SourceUri is cleared and the buffer is decoded.
        /// </summary>
        protected void ManageImageSource()
        {
            if (m_refPARTImage == null)
                return;
            
            if (DomainComponent == null)
                return;
            
            // The image buffer is null.
            if (DomainComponent.ImageBuffer == null)
            {
                m_refPARTImage.SourceUri = DomainComponent.Source;
            }
            else
            {
                m_refPARTImage.SourceUri = null;
                try
                {
                    // The buffer is read as a 640 by 480 Pbgra32 image at 96 DPI with a stride of
                    // 2560 bytes, which is 640 pixels times 4 bytes, so it needs at least 480
                    // times 2560, or 1,228,800, bytes; a shorter buffer makes Create throw into
                    // the catch below.
                    System.Windows.Media.Imaging.BitmapSource newSource =
                        System.Windows.Media.Imaging.BitmapSource.Create(640, 480, 96, 96,
                        System.Windows.Media.PixelFormats.Pbgra32, null, DomainComponent.ImageBuffer, 2560);

                    // image to convert
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    // The bitmap is encoded as JPEG into ms and then decoded again as a
                    // BitmapImage.
                    MemoryStream ms = new MemoryStream();
                    BitmapImage img = new BitmapImage();
                    encoder.Frames.Add(BitmapFrame.Create(newSource));
                    encoder.Save(ms);

                    img.BeginInit();
                    // The BitmapImage reads a separate copy of the encoded bytes, so closing ms
                    // afterwards does not affect it, and Freeze makes it immutable before it is
                    // assigned.
                    img.StreamSource = new MemoryStream(ms.ToArray());
                    img.EndInit();
                    img.Freeze();
                    ms.Close();

                    // Refresh the image get new Buffer.
                    m_refPARTImage.Source = img;
                }
                catch (Exception ex)
                {
                    // Failures are logged without a services locator and leave the image part's
                    // Source as it was; InvalidateMeasure below still runs.
                    IFWLoggerHelper.WriteErrorEntry(null,
                        "Error creating bitmap", ex, SellaNex.ServicesLocator.Interfaces.Logger.IFWLogPriority.High);
                }
            }
            // Makes MeasureOverride run again so that the control is resized for the new image.
            InvalidateMeasure();
        }

        protected virtual void OnImageIsLoadingChanged(object sender, EventArgs eventArgs)
        {
            UpdateAssetState();
        }

        /// <summary>
        /// Mirrors the image part's IsImageLoading flag into the view model as a loading or nominal
        /// state; without a view model or an image part, nothing is reported.
        /// </summary>
        protected virtual void UpdateAssetState()
        {
            if (TypedInterface == null)
                return;
            
            if (m_refPARTImage == null)
                return;
            
            if (m_refPARTImage.IsImageLoading)
            {
                TypedInterface.SwitchStateToLoading();
            }
            else
            {
                TypedInterface.SwitchStateToNominal();
            }
        }

        /// <summary>
        /// The image part is disposed before the base Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (m_refPARTImage != null)
                m_refPARTImage.Dispose();
            base.Dispose();
        }

        #endregion IFWDefaultViewer Methods

        #endregion Methods
    }

}
