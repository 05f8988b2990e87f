/*
 * Builds a design-time action argument definition from a reflected method parameter. Assigning
 * ParameterInfo fills Name, Description, ValueType, DefaultValue and ArgumentRole from the
 * parameter and from its optional "Composer" and "Composer_Parameter" metadata. The setter ignores
 * a repeat of the same reference; on a real change it runs the handler, then the property-changed
 * notification, then the typed ParameterInfoChanged event. CreateDesignActionArgument turns the
 * definition into a DesignMethodActionArgumentVM that keeps the same editor type T and is bound to
 * a given action.
 */
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore.Reflection;
using System;
using System.ComponentModel;

namespace SellaNex.Composer.Common
{
    public class DesignMethodActionArgumentDefinitionVM<T> : DesignActionArgumentDefinitionVM, IDesignMethodActionArgumentDefinition
        where T : ActionArgumentEditor
    {
        #region Attributes

        protected IFWParameterInfo m_refParameterInfo = null;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the ParameterInfo property.
        /// </summary>
        /// <value>The ParameterInfo property.</value>
        public IFWParameterInfo ParameterInfo
        {
            get { return m_refParameterInfo; }
            set
            {
                // The old reference is saved before the field is overwritten, so the handler and
                // the event both get the old and new values.
                IFWParameterInfo refOldParameterInfo = m_refParameterInfo;
                if (m_refParameterInfo != value)
                {
                    m_refParameterInfo = value;
                    // The handler runs before the notifications, so listeners already see the
                    // refreshed Name, Description, ValueType and ArgumentRole.
                    HandleParameterInfoChanged(refOldParameterInfo, m_refParameterInfo);
                    NotifyPropertyChanged("ParameterInfo");
                    RaiseParameterInfoChanged(refOldParameterInfo, m_refParameterInfo);
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [ParameterInfo changed].
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWParameterInfo> ParameterInfoChanged;

        /// <summary>
        /// Raises the <see cref="E:ParameterInfoChanged" /> event.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected void RaiseParameterInfoChanged(IFWParameterInfo refOldValue, IFWParameterInfo refNewValue)
        {
            if (this.ParameterInfoChanged != null)
            {
                this.ParameterInfoChanged(this, new IFWPropertyChangedEventArgs<IFWParameterInfo>(refOldValue, refNewValue));
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Gets this instance can be fetched.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance can be fetched; otherwise, <c>false</c>.
        /// </value>
        public override bool CanBeFetched
        {
            get
            {
                // Method arguments can be fetched by default; the export-interface subclass
                // overrides this to return false.
                return true;
            }
        }

        public DesignMethodActionArgumentDefinitionVM(IIFWServicesLocator refServicesLocator, IFWParameterInfo refParameterInfos)
            : base(refServicesLocator)
        {
            // The value goes through the setter so that construction fills the display fields. A
            // null parameter leaves them untouched.
            this.ParameterInfo = refParameterInfos;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the parameter info changed.
        /// </summary>
        /// <param name="refOldValue">The ref old value.</param>
        /// <param name="refNewValue">The ref new value.</param>
        protected virtual void HandleParameterInfoChanged(IFWParameterInfo refOldValue, IFWParameterInfo refNewValue)
        {
            // Fields are cleared only when a previous parameter is being replaced. DefaultValue is
            // not cleared here, so setting ParameterInfo to null keeps the last default value.
            if (refOldValue != null)
            {
                this.Name = "";
                this.Description = "";
                this.ValueType = null;
                this.ArgumentRole = DesignActionArgumentRoles.eNone;
            }

            // The setter has already stored the new value, so this property equals refNewValue at
            // this point.
            if (this.ParameterInfo != null)
            {
                // The as cast gives null when there is no metadata or when it is of another type.
                // In that case the reflected parameter name is used, with an empty description.
                IFWComposerInfo metadata = refNewValue.GetMetadata("Composer") as IFWComposerInfo;

                if (metadata != null)
                {
                    this.Name = metadata.DisplayedName;
                    this.Description = metadata.Description;

                    // ValueType and DefaultValue are derived the same way on both branches; only
                    // the name and description sources differ.
                    this.ValueType = DesignTypeVM.ConvertType(this.ServicesLocator, refNewValue.Type);
                    this.DefaultValue = refNewValue.DefaultValue;
                }
                else
                {
                    this.Name = refNewValue.Name;
                    this.Description = "";

                    this.ValueType = DesignTypeVM.ConvertType(this.ServicesLocator, refNewValue.Type);
                    this.DefaultValue = refNewValue.DefaultValue;
                }

                // This is a direct cast, unlike the as cast above: null passes through, but
                // metadata of another type throws InvalidCastException.
                IFWComposerParameterInfo parameterMetatda = (IFWComposerParameterInfo)refNewValue.GetMetadata("Composer_Parameter");
                if (parameterMetatda != null)
                {
                    // Each parameter role maps to the argument role of the same name; for example,
                    // eTweening gives DesignActionArgumentRoles.eTweening. An unlisted role, or
                    // missing metadata, gives eNone.
                    if (parameterMetatda.Role == IFWComposerParameterRoles.eDuration)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eDuration;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eTweening)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eTweening;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eRunningCount)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eRunningCount;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eRepeatBehavior)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eRepeatBehavior;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eDelayBeforeRepeat)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eDelayBeforeRepeat;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eResetAtEnd)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eResetAtEnd;
                    }
                    else if (parameterMetatda.Role == IFWComposerParameterRoles.eAnimationArgument)
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eAnimationArgument;
                    }
                    else
                    {
                        this.ArgumentRole = DesignActionArgumentRoles.eNone;
                    }
                }
                else
                {
                    this.ArgumentRole = DesignActionArgumentRoles.eNone;
                }

            }
        }

        public override DesignActionArgumentVM CreateDesignActionArgument(DesignActionVM refAction)
        {
            // The services locator is taken from the action, not from this definition. Passing
            // this links the new argument back to its definition.
            return new DesignMethodActionArgumentVM<T>(refAction.ServicesLocator, refAction, this);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion
    }
}
