/*
 * Holds the settings of a collection view that scrolls. Its attribute registers it as
 * "ScrollCollectionView" together with the default container family. It adds two bindable item
 * sizes, ItemsWidth and ItemsHeight. Each setter stores a differing value, calls a protected
 * virtual hook, sends NotifyPropertyChanged and then raises a typed event with the old and new
 * values, in that order. The collection change handling is passed straight to the base class.
 */
using SellaNex.Assets.Attributes;
using IFW = SellaNex;
using IFW_IF_ViewModel_Property = SellaNex.MVVM.ViewModel.Attributes.IFWViewModelInterfacePropertyAttribute;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Represents a collection view based on scrolling.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "ScrollCollectionView", ContainerFamilyType = typeof(SellaNex.Assets.Containers.Families.IIFWDefaultContainerFamily))]
    public class IFWScrollCollectionViewVM : IFWCollectionViewVM
    {
        #region ItemsWidth
        /// <summary>
        /// Items start 100 wide, and ItemsHeight also starts at 100, so a new view lays items out
        /// as 100 by 100 squares.
        /// </summary>
        protected double m_refItemsWidth = 100;

        /// <summary>
        /// The range constraint, 5 to 2000 in steps of 1, is attribute metadata for the composer.
        /// The setter itself stores any value that differs from the current one, so code that
        /// assigns 3 or 5000 has that value kept.
        /// </summary>
        [IFW_IF_ViewModel_Property]
        [IFW.Attributes.IFWComposerAttribute(DisplayedName = "Items width", IsBrowsable = true, Category = "Appearance")]
        [IFW.Attributes.IFWComposerRangeConstraint(Min = 5.0, Max = 2000.0, Precision = 1.0)]
        public double ItemsWidth
        {
            get { return this.m_refItemsWidth; }
            set
            {
                double refOldValue = this.m_refItemsWidth;
                // Doubles are compared exactly: going from 100 to 100.0000001 counts as a change
                // and fires the hook, the notification and the event.
                if (this.m_refItemsWidth != value)
                {
                    this.m_refItemsWidth = value;
                    this.HandleItemsWidthChanged(refOldValue, this.m_refItemsWidth);
                    this.NotifyPropertyChanged("ItemsWidth");
                    this.RaiseItemsWidthChanged(refOldValue, this.m_refItemsWidth);
                }
            }
        }

        /// <summary>
        /// Handlers run after the field and the property change notification are already updated,
        /// so reading ItemsWidth inside a handler gives the new value.
        /// </summary>
        public event IFW.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> ItemsWidthChanged;
        protected void RaiseItemsWidthChanged(double refOldValue, double refNewValue)
        {
            if (this.ItemsWidthChanged != null)
            {
                this.ItemsWidthChanged(this, new IFW.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion

        #region ItemsHeight
        /// <summary>
        /// Works the same way as ItemsWidth, with the same default of 100 and the same declared
        /// range.
        /// </summary>
        protected double m_refItemsHeight = 100;

        [IFW_IF_ViewModel_Property]
        [IFW.Attributes.IFWComposerAttribute(DisplayedName = "Items height", IsBrowsable = true, Category = "Appearance")]
        [IFW.Attributes.IFWComposerRangeConstraint(Min = 5.0, Max = 2000.0, Precision = 1.0)]
        public double ItemsHeight
        {
            get { return this.m_refItemsHeight; }
            set
            {
                double refOldValue = this.m_refItemsHeight;
                if (this.m_refItemsHeight != value)
                {
                    this.m_refItemsHeight = value;
                    this.HandleItemsHeightChanged(refOldValue, this.m_refItemsHeight);
                    this.NotifyPropertyChanged("ItemsHeight");
                    this.RaiseItemsHeightChanged(refOldValue, this.m_refItemsHeight);
                }
            }
        }

        public event IFW.MVVM.ViewModel.IFWPropertyChangedEventHandler<double> ItemsHeightChanged;
        protected void RaiseItemsHeightChanged(double refOldValue, double refNewValue)
        {
            if (this.ItemsHeightChanged != null)
            {
                this.ItemsHeightChanged(this, new IFW.MVVM.ViewModel.IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }
        #endregion


        #region Constructors
        public IFWScrollCollectionViewVM()
            : base()
        {
        }
        #endregion
        #region Protected methods
        /// <summary>
        /// Adds nothing to the base behaviour yet. It gives subclasses of this class a place in the
        /// override chain to extend collection change handling.
        /// </summary>
        protected override void HandleCollectionChanged(IFWCollectionVM refOldValue, IFWCollectionVM refNewValue)
        {
            base.HandleCollectionChanged(refOldValue, refNewValue);
        }
        /// <summary>
        /// These hooks run after the field is stored and before any notification goes out. An
        /// override can react to the new size before bindings and subscribers see it.
        /// </summary>
        protected virtual void HandleItemsWidthChanged(double refOldValue, double refNewValue)
        {
        }
        protected virtual void HandleItemsHeightChanged(double refOldValue, double refNewValue)
        {
        }
        #endregion
    }
}
