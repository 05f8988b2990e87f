using System;

using SellaNex.Composer.Common;

namespace Scene.Plugin.Composer.Manipulation
{
    /// <summary>
    /// Base for the per-visual state of one manipulation. It links a VisualManipulator to its
    /// visual and reports when that visual's position properties change.
    /// </summary>
    public abstract class ManipulationInfos
    {
        #region Manipulator

        public VisualManipulator Manipulator { get; protected set; }

        #endregion

        #region Visual

        /// <summary>
        /// Null when the manipulator's DesignComposite is not a DesignLocalContainableVisualVM,
        /// because the constructor assigns it with "as".
        /// </summary>
        public DesignLocalContainableVisualVM Visual { get; protected set; }
        public System.Windows.Rect InitialBoundingBox { get; protected set; }
        #endregion

        #region Impacted Property

        public event EventHandler PositionPropertyModified;
        protected void RaisePositionPropertyModified()
        {
            if (PositionPropertyModified != null)
                PositionPropertyModified(this, new System.EventArgs());
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Manipulator and Visual are set before InitializeProperties runs, so overrides can use
        /// both. Pass false to delay initialization, for example until ForcePropertiesValues has
        /// run. A null manipulator throws here.
        /// </summary>
        public ManipulationInfos(VisualManipulator refVisualManipulator, bool bInitializeProperties)
        {
            Manipulator = refVisualManipulator;
            // Set from the manipulator only once. Later changes to DesignComposite are not picked
            // up.
            Visual = refVisualManipulator.DesignComposite as DesignLocalContainableVisualVM;
            if (bInitializeProperties)
                InitializeProperties();
        }
        protected abstract void InitializeProperties();
        #endregion

        #region Clean

        protected abstract void ReleaseProperties();
        #endregion

        #region Impacted properties - default implementations

        /// <summary>
        /// We assume that any properties value description has changed if one of the property value changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnAnyPropertyValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<DesignValueVM> args)
        {
            // Any change to a property description can change which manipulations are allowed, so
            // all three flags are recomputed.
            UpdateManipulatorForbiddenManipulations();
        }

        /// <summary>
        /// We assume that  properties current value has changed if one of the property value changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void OnAnyPropertyCurrentValueChanged(object sender, SellaNex.MVVM.ViewModel.IFWPropertyChangedEventArgs<object> args)
        {
            // Every current-value change is reported as a position change, whichever property
            // raised it.
            RaisePositionPropertyModified();
        }

        /// <summary>
        /// All three flags are written on every call, so overrides of the Compute methods must not
        /// depend on the previous flag values.
        /// </summary>
        protected void UpdateManipulatorForbiddenManipulations()
        {
            Manipulator.IsMoveForbidden = ComputeManipulatorIsMoveForbidden();

            Manipulator.IsResizeForbidden = ComputeManipulatorIsResizeForbidden();

            Manipulator.IsRotateForbidden = ComputeManipulatorIsRotateForbidden();
        }

        /// <summary>
        /// The default allows moving. Override to forbid it based on the visual's properties.
        /// </summary>
        protected virtual bool ComputeManipulatorIsMoveForbidden()
        {
            return false;
        }
        protected virtual bool ComputeManipulatorIsResizeForbidden()
        {
            return false;
        }
        protected virtual bool ComputeManipulatorIsRotateForbidden()
        {
            return false;
        }
        #endregion

        #region Position update

        /// <summary>
        /// Force properties values so that it is taken into account by the procedure InitializeProperties
        /// </summary>
        public virtual void ForcePropertiesValues()
        {
        }

        /// <summary>
        /// Ensure that the properties values is in the state for the procedures ForcePropertiesValues and InitializeProperties can be run
        /// </summary>
        public virtual void ResetPropertiesValues()
        {
        }

        #endregion

        #region Last values update

        abstract public void UpdateInitialPropertiesValues();

        abstract public void RecallPropertiesValues();
        #endregion

        /// <summary>
        /// Subclasses must unhook in ReleaseProperties whatever they hooked in
        /// InitializeProperties. This method is the only caller of ReleaseProperties.
        /// </summary>
        public virtual void Dispose()
        {
            ReleaseProperties();
        }
    }
}
