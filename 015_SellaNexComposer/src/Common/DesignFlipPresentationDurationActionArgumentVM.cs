/*
 * Keeps a flip presentation action's Duration and this argument's design value in step, with the
 * value held as seconds in a DesignExplicityValueVM. HandleActionModelChanged moves a
 * DurationChanged subscription from the old FlipPresentationModel to the new one. Each model
 * change then flows into UpdateValueFromModel with m_bIgnoreDesignValueChanged raised. Edits to
 * Value flow through HandleValueChanged into UpdateModelFromValue only while that flag is down, so
 * a value copied from the model is not written straight back.
 */
using System;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Presentation.Model.Actions;
using SellaNex.Presentation.Model.Transitions;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Composer.Common
{
    public class DesignFlipPresentationDurationActionArgumentVM : DesignActionArgumentVM
    {

        #region Members

        /// <summary>
        /// Raised while this class assigns Value from the model; HandleValueChanged skips the
        /// write-back while it is true.
        /// </summary>
        protected bool m_bIgnoreDesignValueChanged;
        protected bool m_bIgnoreModelValueChanged;

        #endregion

        public DesignFlipPresentationDurationActionArgumentVM(IIFWServicesLocator refServicesLocator, DesignActionVM refOwner, DesignActionArgumentDefinitionVM refDefinition)
            : base(refServicesLocator, refOwner, refDefinition)
        {
        }

        #region Handle

        /// <summary>
        /// Runs when the subscribed FlipPresentationModel's Duration changes and copies the new
        /// duration into Value.
        /// </summary>
        protected void OnModelFlipPresentationDurationChanged(object sender, IFWPropertyChangedEventArgs<TimeSpan> args)
        {
            m_bIgnoreDesignValueChanged = true;
            UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        protected override void HandleActionModelChanged(ActionModel refOldValue, ActionModel refNewValue)
        {
            base.HandleActionModelChanged(refOldValue, refNewValue);
            // Detaches from the previous model before attaching to the new one, so only the
            // current FlipPresentationModel drives this argument; models of other types are not
            // subscribed.
            if(refOldValue != null && refOldValue is FlipPresentationModel)
                (refOldValue as FlipPresentationModel).DurationChanged-=OnModelFlipPresentationDurationChanged;

            if (refNewValue != null && refNewValue is FlipPresentationModel)
                (refNewValue as FlipPresentationModel).DurationChanged += OnModelFlipPresentationDurationChanged;
            
            // Refreshes Value at once so it reflects the duration of the newly assigned model.
            m_bIgnoreDesignValueChanged = true;
            UpdateValueFromModel();
            m_bIgnoreDesignValueChanged = false;
        }

        protected override void HandleOwnerChanged(DesignActionVM refOldValue, DesignActionVM refNewValue)
        {
            base.HandleOwnerChanged(refOldValue, refNewValue);   
        }

        protected override void HandleValueChanged(DesignValueVM refOldValue, DesignValueVM refNewValue)
        {
            base.HandleValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreDesignValueChanged)
            {
                UpdateModelFromValue();
            }
        }

        #endregion

        #region Methods

        protected void UpdateValueFromModel()
        {
            m_bIgnoreDesignValueChanged = true;
            // Duration is exposed as a count of seconds, e.g. a TimeSpan of 2.5 seconds becomes an
            // explicit value of 2.5. With no action model, Value is left as it was.
            if (ActionModel != null)
            {
                Value = new DesignExplicityValueVM((ActionModel as FlipPresentationModel).Duration.TotalSeconds);
            }
            m_bIgnoreDesignValueChanged = false;
        }

        protected void UpdateModelFromValue()
        {
            m_bIgnoreModelValueChanged = true;
            // An explicit value is read as seconds, e.g. 1.5 becomes TimeSpan.FromSeconds(1.5);
            // any other kind of value sets the duration to zero, but only while an owner is set.
            if (Value is DesignExplicityValueVM)
            {
                if (ActionModel != null && ActionModel is FlipPresentationModel)
                {
                    (ActionModel as FlipPresentationModel).Duration = TimeSpan.FromSeconds((Double)(Value as DesignExplicityValueVM).ExplicitValue);
                }
            }
            else
            {
                if (Owner != null)
                {
                    if (ActionModel != null && ActionModel is FlipPresentationModel)
                    {
                        (ActionModel as FlipPresentationModel).Duration = TimeSpan.FromSeconds(0);
                    }
                }
            }

            m_bIgnoreModelValueChanged = false;
        }

        public override void SetValue(DesignValueVM refValue)
        {
            m_bIgnoreModelValueChanged = true;

            // Only explicit values are accepted; anything else, including null, is replaced by the
            // default of one second.
            if (refValue is DesignExplicityValueVM)
            {
                Value = refValue;
            }
            else
            {
                Value = GetDefaultValue();
            }

            m_bIgnoreModelValueChanged = false;
        }

        #endregion

        #region ActionArgumentEditor Members

        public override ActionArgumentEditor CreateActionArgumentEditor()
        {
            return new DefaultActionArgumentEditor(ServicesLocator, this);
        }

        /// <summary>
        /// One second, in the same TotalSeconds form that UpdateValueFromModel produces.
        /// </summary>
        public override DesignValueVM GetDefaultValue()
        {
            return new DesignExplicityValueVM(1d);
        }

        #endregion

        #region Disposable Members

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
