namespace SellaNex.Assets.Controller3D
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Surface.Presentation.Input;
    using SellaNex.Assets.Collections;
    using SellaNex.Assets.Collections.CollectionViews;
    using SellaNex.Assets.Controls;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.SystemCore;

    /// <summary>
    /// Base of the 3D carousels of an IFWScrollable3DCollectionViewVM. The scroll position is a
    /// progress in items (0 shows the first item in front) that moves toward Index - 1 by the
    /// shorter way round, follows a horizontal or vertical drag, runs on with the idle animation
    /// and settles on the nearest whole item. Deriving classes place the containers for the
    /// current progress, record the virtual index each container got, and place the camera, which
    /// the root control tracks while this view has the camera focus.
    /// </summary>
    public abstract class IFWScrollable3DCollectionViewControl<T> : IFWCollectionViewControl3D<T>, IIFWFocusableViewControl3D
        where T : IFWScrollable3DCollectionViewVM
    {
        protected double m_dCurrentProgress;
        protected double m_dTargetProgress;
        protected Dictionary<IIFWContainerControl, int> m_mapContainerToVirtualIndex = new Dictionary<IIFWContainerControl, int>();
        protected Camera3D m_refCamera3D;

        private InputDevice m_refDragDevice;
        private Point m_ptLastDragPosition;

        protected IFWScrollable3DCollectionViewControl()
        {
            m_refCamera3D = new Camera3D(this, 0, 0, 0, 0, 0, 0);
        }

        #region Abstractions

        /// <summary>
        /// Places every container for m_dCurrentProgress and fills m_mapContainerToVirtualIndex.
        /// </summary>
        protected abstract void UpdateContainersPositions();

        /// <summary>
        /// Sets m_refCamera3D for the current view model and sizes.
        /// </summary>
        protected abstract void UpdateCamera();

        /// <summary>
        /// The progress change for a drag of (dStepX, dStepY) pixels.
        /// </summary>
        protected abstract double GetManipulationProgressDelta(double dStepX, double dStepY);

        #endregion

        #region IIFWFocusableViewControl3D

        public IIFWFocusableViewVM FocusableViewVM
        {
            get { return TypedInterface; }
        }

        /// <summary>
        /// Left and right gestures scroll to the previous and next item.
        /// </summary>
        public Dictionary<string, bool> SupportedGestures
        {
            get { return new Dictionary<string, bool> { { "Left", true }, { "Right", true } }; }
        }

        /// <summary>
        /// Never raised: the supported gestures never change.
        /// </summary>
        public event IFWPropertyChangedEventHandler<Dictionary<string, bool>> SupportedGesturesChanged;

        private IIFWFocusContext3D m_refFocusContext;

        public void StartCameraFocus(IIFWFocusContext3D refContext)
        {
            m_refFocusContext = refContext;
            UpdateCamera();
            refContext.TrackCamera(m_refCamera3D, true);
        }

        public void StopCameraFocus()
        {
            m_refFocusContext = null;
        }

        protected override void HandleGesture(IFWControl3D refSource, string strGestureName)
        {
            if (TypedInterface != null && strGestureName == "Left")
                TypedInterface.Previous();
            else if (TypedInterface != null && strGestureName == "Right")
                TypedInterface.Next();
        }

        #endregion

        #region Progress

        /// <summary>
        /// The position of the item of order nIndex nearest to the current progress: with 5 items
        /// and progress 9, item 1 is at 11 (one lap on), item 4 at 9.
        /// </summary>
        protected int GetNearestContainerPosition(IIFWContainerControl refContainer, int nIndex)
        {
            int nCount = CollectionContainers != null ? CollectionContainers.Count : 0;
            return nCount == 0 ? nIndex : nIndex + nCount * (int)Math.Round((m_dCurrentProgress - nIndex) / nCount);
        }

        protected void OnIndexChanged(object sender, IFWPropertyChangedEventArgs<int> args)
        {
            m_dTargetProgress = GetNearestContainerPosition(null, args.NewValue - 1);
        }

        protected void OnCameraPropertyChanged(object sender, IFWPropertyChangedEventArgs<double> args)
        {
            UpdateCamera();
        }

        protected void OnTypedInterfaceCollectionChanged(object sender, IFWPropertyChangedEventArgs<IFWCollectionVM> args)
        {
            Collection = args.NewValue;
        }

        /// <summary>
        /// Moves the progress toward its target (most of the way in RecenterTime seconds), runs
        /// the idle animation and, once nothing moves it, settles on the nearest whole item.
        /// </summary>
        public override void Animate(DateTime timAnimationTime, TimeSpan timTimeSpan)
        {
            base.Animate(timAnimationTime, timTimeSpan);
            if (TypedInterface == null || m_refDragDevice != null)
                return;

            bool bIdle = TypedInterface.IsIdleAnimationRunning;
            if (bIdle)
            {
                m_dTargetProgress += TypedInterface.IdleAnimationSpeed * timTimeSpan.TotalSeconds;
            }
            else if (m_dTargetProgress != Math.Round(m_dTargetProgress))
            {
                m_dTargetProgress = Math.Round(m_dTargetProgress);
                int nCount = CollectionContainers != null ? CollectionContainers.Count : 0;
                if (nCount > 0)
                    TypedInterface.Index = (((int)m_dTargetProgress % nCount) + nCount) % nCount + 1;
            }

            if (m_dCurrentProgress == m_dTargetProgress)
                return;
            double dRatio = bIdle ? 1 : 1 - Math.Exp(-5 * timTimeSpan.TotalSeconds / Math.Max(TypedInterface.RecenterTime, 0.01));
            m_dCurrentProgress += (m_dTargetProgress - m_dCurrentProgress) * dRatio;
            if (Math.Abs(m_dTargetProgress - m_dCurrentProgress) < 0.001)
                m_dCurrentProgress = m_dTargetProgress;
            UpdateContainersPositions();

            if (!bIdle && m_dCurrentProgress == m_dTargetProgress)
            {
                TypedInterface.RaiseScrolled();
                TypedInterface.RaiseReachedIndex(TypedInterface.Index);
            }
        }

        #endregion

        #region Drag to scroll

        protected override void OnPreviewInputDown(InputEventArgs e)
        {
            base.OnPreviewInputDown(e);
            if (m_refDragDevice == null && TypedInterface != null && TypedInterface.CanRotateWithGestures && ViewportDescription != null)
            {
                m_refDragDevice = e.Device;
                m_ptLastDragPosition = e.Device.GetPosition(ViewportDescription.Viewport);
                TypedInterface.StopIdleAnimation();
            }
        }

        protected override void OnPreviewInputMove(InputEventArgs e)
        {
            base.OnPreviewInputMove(e);
            if (e.Device == m_refDragDevice && ViewportDescription != null)
            {
                Point ptPosition = e.Device.GetPosition(ViewportDescription.Viewport);
                m_dCurrentProgress += GetManipulationProgressDelta(ptPosition.X - m_ptLastDragPosition.X, ptPosition.Y - m_ptLastDragPosition.Y);
                m_dTargetProgress = m_dCurrentProgress;
                m_ptLastDragPosition = ptPosition;
                UpdateContainersPositions();
            }
        }

        /// <summary>
        /// Releasing the drag lets Animate settle on the nearest item.
        /// </summary>
        protected override void OnPreviewInputUp(InputEventArgs e)
        {
            base.OnPreviewInputUp(e);
            if (e.Device == m_refDragDevice)
                m_refDragDevice = null;
        }

        #endregion

        #region Overridden Methods

        /// <summary>
        /// The view model's collection is shown and its index followed; the view model gets this
        /// control as the one its camera focus goes to.
        /// </summary>
        protected override void HandleTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            base.HandleTypedInterfaceChanged(refOldValue, refNewValue);
            if (refOldValue != null)
            {
                refOldValue.IndexChanged -= OnIndexChanged;
                refOldValue.CollectionChanged -= OnTypedInterfaceCollectionChanged;
                refOldValue.ViewControl = null;
            }
            if (refNewValue != null)
            {
                refNewValue.IndexChanged += OnIndexChanged;
                refNewValue.CollectionChanged += OnTypedInterfaceCollectionChanged;
                refNewValue.ViewControl = this;
                m_dCurrentProgress = m_dTargetProgress = refNewValue.Index - 1;
            }
            m_refDragDevice = null;
            Collection = refNewValue != null ? refNewValue.Collection : null;
            UpdateCamera();
        }

        protected override void HandleCollectionContainersChanged(IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refOldValue, IFWSynchronizedCollection<IFWCollectionRealizedItemVM, IIFWContainerControl> refNewValue)
        {
            base.HandleCollectionContainersChanged(refOldValue, refNewValue);
            m_mapContainerToVirtualIndex.Clear();
            UpdateContainersPositions();
        }

        protected override void RegisterContainer(IIFWContainerControl refContainer, bool bUpdateDisplayedVisuals = true)
        {
            base.RegisterContainer(refContainer, bUpdateDisplayedVisuals);
            if (bUpdateDisplayedVisuals)
                UpdateContainersPositions();
        }

        protected override void UnregisterContainer(IIFWContainerControl refContainer, bool bUpdateDisplayedVisuals = true)
        {
            base.UnregisterContainer(refContainer, bUpdateDisplayedVisuals);
            m_mapContainerToVirtualIndex.Remove(refContainer);
            if (bUpdateDisplayedVisuals)
                UpdateContainersPositions();
        }

        protected override void HandleSizeXChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
                HandleSizesChanged();
        }

        protected override void HandleSizeYChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
                HandleSizesChanged();
        }

        protected override void HandleSizeZChanged(double refOldValue, double refNewValue)
        {
            if (!m_bBatchSizesChange)
                HandleSizesChanged();
        }

        protected override void HandleSizesChanged()
        {
            UpdateContainersPositions();
            UpdateCamera();
        }

        #endregion
    }
}
