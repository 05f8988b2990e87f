/*
 * Abstract WPF 3D visual that holds a services locator, a viewport description, a pixel scale, a
 * container model and three sizes. Each of these is a property whose setter does nothing when the
 * new value equals the old one; otherwise it stores the value, calls a protected virtual Handle
 * hook, and then raises a public event carrying the old and new values. The default constructor
 * creates the container model and adds it as a child. SetSizes changes all three sizes under a
 * batch flag and then calls one combined hook. Dispose runs the derived cleanup first, then clears
 * the model, the children and the locator.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;
using System.Windows.Media.Media3D;

using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Assets.Controller3D
{
    /// <summary>
    /// Base class for implementing 3D IFW control
    /// </summary>
    public abstract class IFWControl3D : ModelVisual3D
    {
        #region properties

        /// <summary>
        /// Derived classes that write this field directly bypass both HandleServicesLocatorChanged
        /// and the ServicesLocatorChanged event.
        /// </summary>
        protected IIFWServicesLocator m_refServicesLocator;
        public IIFWServicesLocator ServicesLocator
        {
            get { return this.m_refServicesLocator; }
            set
            {
                IIFWServicesLocator refOldValue = this.m_refServicesLocator;

                // Assigning the value the property already holds causes neither the hook nor the
                // event to run.
                if (this.m_refServicesLocator != value)
                {
                    this.m_refServicesLocator = value;
                    // The hook runs before the event, so subscribers see the state after the
                    // derived class has already reacted.
                    this.HandleServicesLocatorChanged(refOldValue, this.m_refServicesLocator);
                    this.RaiseServicesLocatorChanged(refOldValue, this.m_refServicesLocator);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IIFWServicesLocator> ServicesLocatorChanged;

        protected void RaiseServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue)
        {
            // The event fires only when there is at least one subscriber; the args carry the old
            // value first and the new value second.
            if (this.ServicesLocatorChanged != null)
                this.ServicesLocatorChanged(this, new IFWPropertyChangedEventArgs<IIFWServicesLocator>(refOldValue, refNewValue));
        }

        protected ViewportDescription m_refViewportDescription;
        public ViewportDescription ViewportDescription
        {
            get { return this.m_refViewportDescription; }
            set
            {
                ViewportDescription refOldValue = this.m_refViewportDescription;

                if (this.m_refViewportDescription != value)
                {
                    this.m_refViewportDescription = value;
                    this.HandleViewportDescriptionChanged(refOldValue, this.m_refViewportDescription);
                    this.RaiseViewportDescriptionChanged(refOldValue, this.m_refViewportDescription);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ViewportDescription> ViewportDescriptionChanged;

        protected void RaiseViewportDescriptionChanged(ViewportDescription refOldValue, ViewportDescription refNewValue)
        {
            if (this.ViewportDescriptionChanged != null)
                this.ViewportDescriptionChanged(this, new IFWPropertyChangedEventArgs<ViewportDescription>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Defaults to 100 pixels per 3D unit. Doubles are compared with !=, so setting 100.0 again
        /// changes nothing.
        /// </summary>
        protected double m_refPixelsPer3dUnit = 100.0;
        public double PixelsPer3dUnit
        {
            get { return this.m_refPixelsPer3dUnit; }
            set
            {
                double refOldValue = this.m_refPixelsPer3dUnit;

                if (this.m_refPixelsPer3dUnit != value)
                {
                    this.m_refPixelsPer3dUnit = value;
                    this.HandlePixelsPer3dUnitChanged(refOldValue, this.m_refPixelsPer3dUnit);
                    this.RaisePixelsPer3dUnitChanged(refOldValue, this.m_refPixelsPer3dUnit);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> PixelsPer3dUnitChanged;

        protected void RaisePixelsPer3dUnitChanged(double refOldValue, double refNewValue)
        {
            if (this.PixelsPer3dUnitChanged != null)
                this.PixelsPer3dUnitChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        /// <summary>
        /// Changes to this property are announced through ModelsChanged. Each instance constructed
        /// with the default constructor also holds this container as a child visual.
        /// </summary>
        protected ContainerUIElement3D m_refModel;
        public ContainerUIElement3D Model
        {
            get { return this.m_refModel; }
            set
            {
                ContainerUIElement3D refOldValue = this.m_refModel;

                if (this.m_refModel != value)
                {
                    this.m_refModel = value;
                    this.HandleModelChanged(refOldValue, this.m_refModel);
                    this.RaiseModelsChanged(refOldValue, this.m_refModel);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<ContainerUIElement3D> ModelsChanged;

        protected void RaiseModelsChanged(ContainerUIElement3D refOldValue, ContainerUIElement3D refNewValue)
        {
            if (this.ModelsChanged != null)
                this.ModelsChanged(this, new IFWPropertyChangedEventArgs<ContainerUIElement3D>(refOldValue, refNewValue));
        }

        /// <summary>
        /// All three sizes default to 1. Every individual change runs its own hook and event,
        /// including changes made from SetSizes.
        /// </summary>
        protected double m_refSizeX = 1;
        public double SizeX
        {
            get { return this.m_refSizeX; }
            set
            {
                double refOldValue = this.m_refSizeX;

                if (this.m_refSizeX != value)
                {
                    this.m_refSizeX = value;
                    this.HandleSizeXChanged(refOldValue, this.m_refSizeX);
                    this.RaiseSizeXChanged(refOldValue, this.m_refSizeX);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> SizeXChanged;

        protected void RaiseSizeXChanged(double refOldValue, double refNewValue)
        {
            if (this.SizeXChanged != null)
                this.SizeXChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        protected double m_refSizeY = 1;
        public double SizeY
        {
            get { return this.m_refSizeY; }
            set
            {
                double refOldValue = this.m_refSizeY;

                if (this.m_refSizeY != value)
                {
                    this.m_refSizeY = value;
                    this.HandleSizeYChanged(refOldValue, this.m_refSizeY);
                    this.RaiseSizeYChanged(refOldValue, this.m_refSizeY);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> SizeYChanged;

        protected void RaiseSizeYChanged(double refOldValue, double refNewValue)
        {
            if (this.SizeYChanged != null)
                this.SizeYChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        protected double m_refSizeZ = 1;
        public double SizeZ
        {
            get { return this.m_refSizeZ; }
            set
            {
                double refOldValue = this.m_refSizeZ;

                if (this.m_refSizeZ != value)
                {
                    this.m_refSizeZ = value;
                    this.HandleSizeZChanged(refOldValue, this.m_refSizeZ);
                    this.RaiseSizeZChanged(refOldValue, this.m_refSizeZ);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> SizeZChanged;

        protected void RaiseSizeZChanged(double refOldValue, double refNewValue)
        {
            if (this.SizeZChanged != null)
                this.SizeZChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
        }

        #endregion properties

        #region constructors

        /// <summary>
        /// Assigning through the Model setter calls HandleModelChanged (old null, new container)
        /// from this base constructor, so a derived override runs before the derived constructor
        /// body.
        /// </summary>
        public IFWControl3D()
        {
            this.Model = new ContainerUIElement3D();
            this.Children.Add(this.Model);
        }

        /// <summary>
        /// This overload does not chain to the default constructor, so Model stays null and no
        /// child is added. When the argument is non-null, HandleServicesLocatorChanged runs with a
        /// null old value.
        /// </summary>
        public IFWControl3D(IIFWServicesLocator refServicesLocator)
        {
            this.ServicesLocator = refServicesLocator;
        }

        #endregion constructors

        #region protected virtual methods

        protected virtual void HandleServicesLocatorChanged(IIFWServicesLocator refOldValue, IIFWServicesLocator refNewValue) { }
        protected virtual void HandleViewportDescriptionChanged(ViewportDescription refOldValue, ViewportDescription refNewValue) { }
        protected virtual void HandlePixelsPer3dUnitChanged(double refOldValue, double refNewValue) { }
        protected virtual void HandleInteractionContainerChanged(ContainerUIElement3D refOldValue, ContainerUIElement3D refNewValue) { }
        protected virtual void HandleModelChanged(ContainerUIElement3D refOldValue, ContainerUIElement3D refNewValue) { }
        protected virtual void HandleSizeXChanged(double refOldValue, double refNewValue) { }
        protected virtual void HandleSizeYChanged(double refOldValue, double refNewValue) { }
        protected virtual void HandleSizeZChanged(double refOldValue, double refNewValue) { }

        /// <summary>
        /// Called once after SetSizes has applied a change to at least one size. It is not called
        /// when a size is set on its own.
        /// </summary>
        protected virtual void HandleSizesChanged() { }

        /// <summary>
        /// True only while SetSizes assigns the three sizes. Per-axis hooks can check it to leave
        /// the combined work to HandleSizesChanged.
        /// </summary>
        protected bool m_bBatchSizesChange;

        public void SetSizes(double dSizeX, double dSizeY, double dSizeZ)
        {
            // For example, with sizes 1,1,1, SetSizes(2,1,1) counts as a change: only the SizeX
            // setter then fires its hook and event, and HandleSizesChanged runs once.
            // SetSizes(1,1,1) does nothing at all.
            bool bHasChanged = (SizeX != dSizeX || SizeY != dSizeY || SizeZ != dSizeZ);

            if (bHasChanged)
            {
                m_bBatchSizesChange = true;
                    
                    // The axes are assigned in X, Y, Z order. A per-axis hook therefore sees later
                    // axes still holding their old values.
                    SizeX = dSizeX;
                    SizeY = dSizeY;
                    SizeZ = dSizeZ;
                
                // The flag is reset before HandleSizesChanged, so that hook, and any setter it
                // calls, runs outside batch mode.
                m_bBatchSizesChange = false;

                HandleSizesChanged();
            }
        }

        protected virtual void HandleSupportedGesturesChanged(Dictionary<string, bool> refOldValue, Dictionary<string, bool> refNewValue) { }

        /// <summary>
        /// The default does nothing. It receives an animation time and a time span for derived
        /// classes to use.
        /// </summary>
        public virtual void Animate(DateTime timAnimationTime, TimeSpan timTimeSpan) { }

        protected virtual void HandleGesture(IFWControl3D refSource, string strGestureName) { }

        /// <summary>
        /// No event subscribers are involved here. The call goes straight to HandleGesture with
        /// this instance as the source.
        /// </summary>
        public void RaiseGestureEvent(string strGestureName)
        {
            this.HandleGesture(this, strGestureName);
        }

        #endregion protected virtual methods

        #region protected methods

        /// <summary>
        /// This class never calls InitializeModelVisual3D, so derived classes decide when to build
        /// their content. CleanModelVisual3D is called by Dispose.
        /// </summary>
        protected abstract void InitializeModelVisual3D();
        protected abstract void CleanModelVisual3D();

        #endregion protected methods

        #region disposal

        public virtual void Dispose()
        {
            // Cleanup runs first, while Model and ServicesLocator are still set, so derived code
            // can still reach them.
            this.CleanModelVisual3D();
            // Setting Model to null fires HandleModelChanged and ModelsChanged with the old
            // container. Children.Clear then removes it from the visual tree.
            this.Model = null;
            this.Children.Clear();
            // The locator is cleared last, which raises ServicesLocatorChanged with a null new
            // value when a locator was set.
            this.ServicesLocator = null;
        }

        #endregion disposal
    }
}
