/*
 * Wraps presentation models so they can sit in a mashup. An abstract base carries a context alias
 * and exposes the wrapped object through an abstract Model property. Two branches fill it: one
 * holds a CompositeModel and one holds a SequenceModel. The shared contract and external
 * converters types only add constructors that pass a more specific composite to the composite
 * branch. Each settable property follows the same validate, handle, notify and raise sequence, and
 * each FillPropertiesFrom override deep-clones the wrapped object after the base copy.
 */
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.MVVM.ViewModel.TreeViewModel.Attributes;
using SellaNex.Presentation.Model.Common;
using SellaNex.SystemCore;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Model.Contracts;
using SellaNex.Presentation.Model.Sequences;

namespace SellaNex.Presentation.Model.MashUp
{
    #region Base class

    public abstract class MashupItemModel : AbstractModel
    {
        #region Public properties

        #region ContextAlias
        /// <summary>
        /// Backing field for ContextAlias; assigning it directly bypasses the change sequence.
        /// </summary>
        protected string m_refContextAlias;

        public event IFWPropertyChangedEventHandler<string> ContextAliasChanged;

        public string ContextAlias
        {
            get { return m_refContextAlias; }
            set
            {
                string refOldValue = m_refContextAlias;
                // The default validation compares strings by value, so only a different alias, or
                // a switch between null and a value, gets through.
                if (ValidateContextAliasChange(refOldValue, value))
                {
                    m_refContextAlias = value;
                    // The hook runs after the field is set and before both notifications.
                    HandleContextAliasChanged(refOldValue, m_refContextAlias);
                    NotifyPropertyChanged("ContextAlias");
                    RaiseContextAliasChanged(refOldValue, m_refContextAlias);
                }
            }
        }

        protected void RaiseContextAliasChanged(string refOldValue, string refNewValue)
        {
            if (ContextAliasChanged != null)
            {
                ContextAliasChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateContextAliasChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleContextAliasChanged(string refOldValue, string refNewValue)
        {
        }
        #endregion

        #region Composite
        /// <summary>
        /// Lets callers reach the wrapped object without knowing which branch they hold; each
        /// derived class returns its own child property here, so the value is null until that
        /// property is set.
        /// </summary>
        public abstract AbstractModel Model { get; }
        #endregion
        #endregion
    }

    #endregion

    #region Mashup composite

    public class MashupCompositeModel : MashupItemModel
    {
        #region Protected members

        #region Composite
        protected CompositeModel m_refComposite;
        #endregion
        #endregion

        #region Public properties

        #region Composite
        [IFWRegisterChild]
        public SellaNex.Presentation.Model.Common.CompositeModel Composite
        {
            get { return m_refComposite; }
            set
            {
                CompositeModel refOldValue = m_refComposite;
                // Passing the value already held, or null when none is held, is rejected by the
                // default check and raises nothing.
                if (ValidateCompositeChange(refOldValue, value))
                {
                    m_refComposite = value;
                    HandleCompositeChanged(refOldValue, m_refComposite);
                    NotifyPropertyChanged("Composite");
                    RaiseCompositeChanged(refOldValue, m_refComposite);
                }
            }
        }

        /// <summary>
        /// Raised last, after the generic notification, with the old and new composite.
        /// </summary>
        public event IFWPropertyChangedEventHandler<CompositeModel> CompositeChanged;

        protected void RaiseCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
            if (CompositeChanged != null)
            {
                CompositeChanged(this, new IFWPropertyChangedEventArgs<CompositeModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Model
        public override AbstractModel Model
        {
            // Returns the same object as Composite, typed as AbstractModel.
            get { return Composite; }
        }
        #endregion
        #endregion

        #region Public methods

        #region Construction
        public MashupCompositeModel()
        {
        }

        /// <summary>
        /// Assigns through the setter, so HandleCompositeChanged runs during construction: an
        /// override in a derived class executes before that class's own constructor body, and no
        /// handler can have subscribed to CompositeChanged yet. A null argument leaves Composite
        /// null without notifying.
        /// </summary>
        public MashupCompositeModel(CompositeModel refCompositeModel)
        {
            Composite = refCompositeModel;
        }
        #endregion
        #endregion

        #region Protected methods

        #region Validate changes
        /// <summary>
        /// Returning false from an override blocks the assignment together with the hook, the
        /// notification and the event.
        /// </summary>
        protected virtual bool ValidateCompositeChange(CompositeModel refOldValue, CompositeModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleCompositeChanged(CompositeModel refOldValue, CompositeModel refNewValue)
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Acts for MashupCompositeModel sources and their subclasses; a null source Composite
        /// leaves the current one in place, otherwise the clone is assigned through the setter.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is MashupCompositeModel)
            {
                MashupCompositeModel refDPModel = refObj as MashupCompositeModel;
                if (refDPModel.Composite != null) Composite = refDPModel.Composite.Clone(refServicesLocator) as CompositeModel;
            }
        }
    }

    public class MashupSharedContractModel : MashupCompositeModel 
    {
        public MashupSharedContractModel()
        {
        }

        /// <summary>
        /// The ContractModel is stored as the Composite, so Model returns it.
        /// </summary>
        public MashupSharedContractModel(ContractModel refSharedContractModel)
            : base(refSharedContractModel)
        {
        }
    }

    public class MashupExternalConvertersModel : MashupCompositeModel
    {
        public MashupExternalConvertersModel()
        {
        }

        /// <summary>
        /// The converters model is stored as the Composite; ExternalConvertersModel.GetFullPath
        /// gives a mashup address when its Parent is of this type.
        /// </summary>
        public MashupExternalConvertersModel(ExternalConvertersModel refExternalConvertersModel)
            : base(refExternalConvertersModel)
        {
        }
    }

    #endregion

    #region Mashup sequence

    public class MashupSequenceModel : MashupItemModel
    {
        #region Protected members

        #region Sequence
        /// <summary>
        /// Backing field for Sequence; direct writes skip the change sequence.
        /// </summary>
        protected SequenceModel m_refSequence;
        #endregion
        #endregion

        #region Public properties

        #region Sequence
        [IFWRegisterChild]
        public SequenceModel Sequence
        {
            get { return m_refSequence; }
            set
            {
                SequenceModel refOldValue = m_refSequence;
                // Same default != check as Composite: the current value, or a repeated null, is
                // ignored.
                if (ValidateSequenceChange(refOldValue, value))
                {
                    m_refSequence = value;
                    HandleSequenceChanged(refOldValue, m_refSequence);
                    NotifyPropertyChanged("Sequence");
                    RaiseSequenceChanged(refOldValue, m_refSequence);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<SequenceModel> SequenceChanged;

        protected void RaiseSequenceChanged(SequenceModel refOldValue, SequenceModel refNewValue)
        {
            if (SequenceChanged != null)
            {
                SequenceChanged(this, new IFWPropertyChangedEventArgs<SequenceModel>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region Model
        public override AbstractModel Model
        {
            // Exposes the wrapped sequence as the generic Model; it is null until Sequence is set.
            get { return Sequence; }
        }
        #endregion
        #endregion

        #region Public methods

        #region Construction
        public MashupSequenceModel()
        {
        }

        /// <summary>
        /// Assigns through the setter, so the hook and notifications run during construction,
        /// before any handler can have subscribed.
        /// </summary>
        public MashupSequenceModel(SequenceModel refSequenceModel)
        {
            Sequence = refSequenceModel;
        }
        #endregion
        #endregion

        #region Protected methods

        #region Validate changes
        protected virtual bool ValidateSequenceChange(SequenceModel refOldValue, SequenceModel refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Empty by default; runs after the field changes and before notification.
        /// </summary>
        protected virtual void HandleSequenceChanged(SequenceModel refOldValue, SequenceModel refNewValue)
        {
        }
        #endregion

        #endregion

        /// <summary>
        /// Acts only for MashupSequenceModel sources; the sequence is cloned through the services
        /// locator, and a null source sequence keeps the current one.
        /// </summary>
        protected override void FillPropertiesFrom(object refObj, IIFWServicesLocator refServicesLocator)
        {
            base.FillPropertiesFrom(refObj, refServicesLocator);

            if (refObj is MashupSequenceModel)
            {
                MashupSequenceModel refDPModel = refObj as MashupSequenceModel;
                if (refDPModel.Sequence != null) Sequence = refDPModel.Sequence.Clone(refServicesLocator) as SequenceModel;
            }
        }
    }

    #endregion
}
