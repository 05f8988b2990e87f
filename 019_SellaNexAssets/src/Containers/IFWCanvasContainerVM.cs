using System.Windows;
using System.ComponentModel;

namespace SellaNex.Assets.Containers
{
    using System.Windows.Controls;
    using SellaNex.Assets.Attributes;
    using SellaNex.Assets.Containers.Containers;
    using SellaNex.Assets.Containers.ContainerFamilies;
    using SellaNex.Assets.Containers.Families;
    using SellaNex.Assets.Containers.Variations;
    using SellaNex.Attributes;
    using SellaNex.Maths;
    using SellaNex.MVVM.ViewModel;
    using SellaNex.MVVM.ViewModel.Attributes;

    #region IFWCanvasContainerVM

    /// <summary>
    /// Class defining IFWCanvasItems as containers
    /// </summary>
    [IFWComposer(IsBrowsable = true, DisplayedName = "Default")]
    [IFWContainerDefinition(Name = "Canvas container", Family = typeof(IIFWCanvasContainerFamily), Variation = typeof(IIFWDefaultContainerVariation))]
    public class IFWCanvasContainerVM : IFWSizedContainerVM, IIFWCanvasContainerFamily
    {
        /// <summary>
        /// Position of the item on the canvas, changed only through Top so that validation and
        /// events always run.
        /// </summary>
        protected double m_refTop;

        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [Browsable(true)]
        [IFWShowHeader(true)]
        public virtual double Top
        {
            get
            {
                return m_refTop;
            }

            set
            {
                // The old value is captured before the write so both values reach the handler and
                // the event.
                var refOldValue = m_refTop;
                // By default, values that IFWMathHelper.Equal treats as equal are rejected, so
                // floating point noise does not raise change events.
                if (ValidateTopChange(refOldValue, value))
                {
                    m_refTop = value;
                    // The handler runs before the notification so subclasses can react before
                    // bindings see the new position.
                    HandleTopChanged(refOldValue, m_refTop);
                    NotifyPropertyChanged("Top");
                    RaiseTopChanged(refOldValue, m_refTop);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of <see cref="IFWCanvasContainerVM.Top"/> is changed
        /// </summary>           
        public event IFWPropertyChangedEventHandler<double> TopChanged;

        /// <summary>
        /// Raises the <see cref="IFWCanvasContainerVM.TopChanged"/> event
        /// </summary>        
        protected void RaiseTopChanged(double refOldValue, double refNewValue)
        {
            // A local copy guards against the last handler unsubscribing between the null check
            // and the call.
            var event_ = TopChanged;
            if (event_ != null)
            {
                event_(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Horizontal position on the canvas, changed only through Left so validation and events
        /// always run.
        /// </summary>
        protected double m_refLeft;

        [IFWViewModelInterfaceProperty]
        [Browsable(true)]
        [IFWShowHeader(true)]
        [IFWEditable(true)]
        public virtual double Left
        {
            get
            {
                return m_refLeft;
            }

            set
            {
                var refOldValue = m_refLeft;
                // Near equal doubles are rejected by the default validation, so no events fire for
                // rounding differences.
                if (ValidateLeftChange(refOldValue, value))
                {
                    m_refLeft = value;
                    // The handler runs before the notification, in the same order as Top.
                    HandleLeftChanged(refOldValue, m_refLeft);
                    NotifyPropertyChanged("Left");
                    RaiseLeftChanged(refOldValue, m_refLeft);
                }
            }
        }

        /// <summary>
        /// Occurs when the value of <see cref="IFWCanvasContainerVM.Left"/> is changed
        /// </summary>           
        public event IFWPropertyChangedEventHandler<double> LeftChanged;

        /// <summary>
        /// Raises the <see cref="IFWCanvasContainerVM.LeftChanged"/> event
        /// </summary>        
        protected void RaiseLeftChanged(double refOldValue, double refNewValue)
        {
            // A local copy of the delegate avoids a null invocation when handlers unsubscribe
            // concurrently.
            var event_ = LeftChanged;
            if (event_ != null)
            {
                event_(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }


        public IFWCanvasContainerVM()            
        {
            // Canvas items use Composition from the start, unlike focused containers, which start
            // in Aggregation.
            ContainerContentRelation = ContainerContentRelations.Composition;
        }

        /// <summary>
        /// Called to respond when the property <see cref="IFWCanvasContainerVM.Top"/> changes.
        /// </summary>
        protected virtual void HandleTopChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="IFWCanvasContainerVM.Top"/> may change.
        /// <para>The default implementation compares the <paramref name="refOldValue"/> and <paramref name="refRequestedValue"/> 
        /// to validate the change, override this functions in childs classes to add more business rules.</para>
        /// </summary>
        protected virtual bool ValidateTopChange(double refOldValue, double refRequestedValue)
        {
            // The comparison goes through IFWMathHelper.Equal rather than ==, so values differing
            // only by rounding count as unchanged.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }


        /// <summary>
        /// Called to respond when the property <see cref="IFWCanvasContainerVM.Left"/> changes.
        /// </summary>
        protected virtual void HandleLeftChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Gets a value indicating whether <see cref="IFWCanvasContainerVM.Left"/> may change.
        /// <para>The default implementation compares the <paramref name="refOldValue"/> and <paramref name="refRequestedValue"/> 
        /// to validate the change, override this functions in childs classes to add more business rules.</para>
        /// </summary>
        protected virtual bool ValidateLeftChange(double refOldValue, double refRequestedValue)
        {
            // The same tolerant comparison as Top, so both coordinates treat equality alike.
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }
    }
    #endregion // IFWCanvasContainerVM
}
