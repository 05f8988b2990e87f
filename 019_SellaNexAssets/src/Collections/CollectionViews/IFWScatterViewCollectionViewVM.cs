using SellaNex.Assets.Attributes;
using SellaNex.Assets.Collections;
using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Assets.Enums;
using SellaNex.Attributes;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    /// Pinboard: the items lie freely on the surface, in scatter view containers that the visitor
    /// moves, turns and resizes. Released items may keep moving for a while (soft move); while one
    /// item is maximized the others can be filtered.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "Pinboard", ContainerFamilyType = typeof(IIFWScatterViewContainerFamily))]
    [IFWComposer(DisplayedName = "Pinboard", IsBrowsable = true)]
    public class IFWScatterViewCollectionViewVM : IFWCollectionViewVM
    {

        #region AllowSoftMove

        protected bool m_refAllowSoftMove = true;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the items keep moving for a while once released", DisplayedName = "Allow soft move", Category = " ", IsBrowsable = true)]
        public bool AllowSoftMove
        {
            get
            {
                return m_refAllowSoftMove;
            }
            set
            {
                bool refOldValue = m_refAllowSoftMove;

                if (ValidateAllowSoftMoveChange(refOldValue, value))
                {
                    m_refAllowSoftMove = value;
                    HandleAllowSoftMoveChanged(refOldValue, m_refAllowSoftMove);
                    NotifyPropertyChanged("AllowSoftMove");
                    RaiseAllowSoftMoveChanged(refOldValue, m_refAllowSoftMove);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> AllowSoftMoveChanged;

        protected void RaiseAllowSoftMoveChanged(bool refOldValue, bool refNewValue)
        {
            if (AllowSoftMoveChanged != null)
            {
                AllowSoftMoveChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateAllowSoftMoveChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleAllowSoftMoveChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region SoftMoveLinearSpeed

        protected double m_refSoftMoveLinearSpeed = 0.95;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates how much of their speed the released items keep at each step, from 0 to 1", DisplayedName = "Soft move linear speed", Category = " ", IsBrowsable = true)]
        public double SoftMoveLinearSpeed
        {
            get
            {
                return m_refSoftMoveLinearSpeed;
            }
            set
            {
                double refOldValue = m_refSoftMoveLinearSpeed;

                if (ValidateSoftMoveLinearSpeedChange(refOldValue, value))
                {
                    m_refSoftMoveLinearSpeed = value;
                    HandleSoftMoveLinearSpeedChanged(refOldValue, m_refSoftMoveLinearSpeed);
                    NotifyPropertyChanged("SoftMoveLinearSpeed");
                    RaiseSoftMoveLinearSpeedChanged(refOldValue, m_refSoftMoveLinearSpeed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> SoftMoveLinearSpeedChanged;

        protected void RaiseSoftMoveLinearSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SoftMoveLinearSpeedChanged != null)
            {
                SoftMoveLinearSpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSoftMoveLinearSpeedChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleSoftMoveLinearSpeedChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region SoftMoveAngularSpeed

        protected double m_refSoftMoveAngularSpeed = 0.8;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates how much of their turning speed the released items keep at each step, from 0 to 1", DisplayedName = "Soft move angular speed", Category = " ", IsBrowsable = true)]
        public double SoftMoveAngularSpeed
        {
            get
            {
                return m_refSoftMoveAngularSpeed;
            }
            set
            {
                double refOldValue = m_refSoftMoveAngularSpeed;

                if (ValidateSoftMoveAngularSpeedChange(refOldValue, value))
                {
                    m_refSoftMoveAngularSpeed = value;
                    HandleSoftMoveAngularSpeedChanged(refOldValue, m_refSoftMoveAngularSpeed);
                    NotifyPropertyChanged("SoftMoveAngularSpeed");
                    RaiseSoftMoveAngularSpeedChanged(refOldValue, m_refSoftMoveAngularSpeed);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> SoftMoveAngularSpeedChanged;

        protected void RaiseSoftMoveAngularSpeedChanged(double refOldValue, double refNewValue)
        {
            if (SoftMoveAngularSpeedChanged != null)
            {
                SoftMoveAngularSpeedChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSoftMoveAngularSpeedChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleSoftMoveAngularSpeedChanged(double refOldValue, double refNewValue)
        {
        }

        #endregion

        #region BackgroundFilterOnMaximize

        protected BackgroundItemsAppareances m_refBackgroundFilterOnMaximize = BackgroundItemsAppareances.None;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates how the other items look while an item is maximized", DisplayedName = "Background filter on maximize", Category = " ", IsBrowsable = true)]
        public BackgroundItemsAppareances BackgroundFilterOnMaximize
        {
            get
            {
                return m_refBackgroundFilterOnMaximize;
            }
            set
            {
                BackgroundItemsAppareances refOldValue = m_refBackgroundFilterOnMaximize;

                if (ValidateBackgroundFilterOnMaximizeChange(refOldValue, value))
                {
                    m_refBackgroundFilterOnMaximize = value;
                    HandleBackgroundFilterOnMaximizeChanged(refOldValue, m_refBackgroundFilterOnMaximize);
                    NotifyPropertyChanged("BackgroundFilterOnMaximize");
                    RaiseBackgroundFilterOnMaximizeChanged(refOldValue, m_refBackgroundFilterOnMaximize);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<BackgroundItemsAppareances> BackgroundFilterOnMaximizeChanged;

        protected void RaiseBackgroundFilterOnMaximizeChanged(BackgroundItemsAppareances refOldValue, BackgroundItemsAppareances refNewValue)
        {
            if (BackgroundFilterOnMaximizeChanged != null)
            {
                BackgroundFilterOnMaximizeChanged(this, new IFWPropertyChangedEventArgs<BackgroundItemsAppareances>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateBackgroundFilterOnMaximizeChange(BackgroundItemsAppareances refOldValue, BackgroundItemsAppareances refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleBackgroundFilterOnMaximizeChanged(BackgroundItemsAppareances refOldValue, BackgroundItemsAppareances refNewValue)
        {
        }

        #endregion

        #region ItemShadow

        protected IFWItemsShadow m_refItemShadow = IFWItemsShadow.NoShadow;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates the shadow drawn under the items", DisplayedName = "Item shadow effect", Category = " ", IsBrowsable = true)]
        public IFWItemsShadow ItemShadow
        {
            get
            {
                return m_refItemShadow;
            }
            set
            {
                IFWItemsShadow refOldValue = m_refItemShadow;

                if (ValidateItemShadowChange(refOldValue, value))
                {
                    m_refItemShadow = value;
                    HandleItemShadowChanged(refOldValue, m_refItemShadow);
                    NotifyPropertyChanged("ItemShadow");
                    RaiseItemShadowChanged(refOldValue, m_refItemShadow);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<IFWItemsShadow> ItemShadowChanged;

        protected void RaiseItemShadowChanged(IFWItemsShadow refOldValue, IFWItemsShadow refNewValue)
        {
            if (ItemShadowChanged != null)
            {
                ItemShadowChanged(this, new IFWPropertyChangedEventArgs<IFWItemsShadow>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateItemShadowChange(IFWItemsShadow refOldValue, IFWItemsShadow refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleItemShadowChanged(IFWItemsShadow refOldValue, IFWItemsShadow refNewValue)
        {
        }

        #endregion

        #region ClipItems

        protected bool m_refClipItems = true;

        [IFWViewModelInterfaceProperty]
        [IFWComposer(Description = "Indicates if the items are clipped to the bounds or not", DisplayedName = "Clip items", Category = " ", IsBrowsable = true)]
        public bool ClipItems
        {
            get
            {
                return m_refClipItems;
            }
            set
            {
                bool refOldValue = m_refClipItems;

                if (ValidateClipItemsChange(refOldValue, value))
                {
                    m_refClipItems = value;
                    HandleClipItemsChanged(refOldValue, m_refClipItems);
                    NotifyPropertyChanged("ClipItems");
                    RaiseClipItemsChanged(refOldValue, m_refClipItems);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ClipItemsChanged;

        protected void RaiseClipItemsChanged(bool refOldValue, bool refNewValue)
        {
            if (ClipItemsChanged != null)
            {
                ClipItemsChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateClipItemsChange(bool refOldValue, bool refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleClipItemsChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion
    }
}
