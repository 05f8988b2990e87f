using SellaNex.Assets.Containers.ContainerFamilies;
using SellaNex.Attributes;
using SellaNex.Assets.Attributes;
using SellaNex.Common;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore.Reflection;
using System;
using System.Windows;
using System.ComponentModel;
using SellaNex.Assets.Controller3D;

namespace SellaNex.Assets.Collections.CollectionViews
{
    /// <summary>
    ///   Class module corresponding to a view model of the 3D carousel type collection view.
    /// </summary>
    [IFWCollectionViewDefinition(Name = "Helix 3D", ContainerFamilyType = typeof(IIFWScrollable3DContainerFamily), Renderer = "WPF 3D", Priority = -100)]
	[IFWComposer(DisplayedName = "Helix", IsBrowsable = true)]
    public class IFWHelix3DCollectionViewVM : IFWScrollable3DCollectionViewVM, IIFWFocusableViewVM
    {
        #region Helix Orientation
        /// <summary>
        ///   Storage variable for the 'HelixOrientation'property.
        /// </summary>
        protected IFWAxis m_refHelixOrientation = IFWAxis.Vertical;
        #endregion Helix Orientation

        #region Angular Pace
        /// <summary>
        ///   Storage variable for the 'AngularPace' property.
        /// </summary>
        protected double m_refAngularPace = 20;
        #endregion Angular Pace

        #region Vertical Offset
        /// <summary>
        ///   Storage variable for the 'VerticalOffset' property.
        /// </summary>
        protected double m_refVerticalOffset = 0.05;
        #endregion Vertical Offset

        #region Diameter
        /// <summary>
        ///   Storage variable for the 'Diameter' property.
        /// </summary>
        protected double m_refDiameter = 1.0;
        #endregion Diameter

        #region Depth
        /// <summary>
        ///   Storage variable for the 'Depth' property.
        /// </summary>
        protected double m_refDepth = 1.0;
        #endregion Depth

        #region Item width
        /// <summary>
        ///   Storage variable for the 'ItemWidth' property.
        /// </summary>
        protected double m_refItemWidth = 300.0;
        #endregion Item width

        #region Item height
        /// <summary>
        ///   Storage variable for the 'ItemHeight' property.
        /// </summary>
        protected double m_refItemHeight = 300.0;
        #endregion Item height

        #region View angle
        /// <summary>
        ///   Storage variable for the 'ViewAngle' property.
        /// </summary>
        protected double m_refViewAngle;
        #endregion View angle

        #region Background Image
        /// <summary>
        ///   Storage variable for the 'BackgroundImage' property.
        /// </summary>
        protected Uri m_refBackgroundImage = null;
        #endregion Background Image

        #region Show Background Image
        /// <summary>
        ///   Storage variable for the 'ShowBackgroundImage' property.
        /// </summary>
        protected bool m_refShowBackgroundImage = true;
        #endregion Show Background Image

        #region Constructors
        /// <summary>
        ///   Collection view constructor.
        /// </summary>
        public IFWHelix3DCollectionViewVM()
        {
            // HAS TO BE set during the Initialization of the collection view
            RequiredGhostsCount = 30;
        }
        #endregion 

        #region Properties

        #region HelixOrientation
        /// <summary>
		///		Helixの方向
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Orientation", Description = "Indicates the orientation of the helix", IsBrowsable = true, Category = "Helix")]
		public IFWAxis HelixOrientation
        {
            get
            {
                return this.m_refHelixOrientation;
            }
            set
            {
                IFWAxis refRefOldValue = this.m_refHelixOrientation;
                // The virtual check runs first and decides everything. By default it refuses a
                // value equal to the current one, so assigning the same axis stores nothing and
                // raises no notification. An override that returns true for equal values would
                // make every assignment fire both notifications.
                if (this.ValidateHelixOrientationChange(refRefOldValue, value))
                {
                    // The field is written before the hook and both notifications. Handlers and
                    // overrides that read HelixOrientation therefore already see the new axis,
                    // while the old one reaches them only through the argument.
                    this.m_refHelixOrientation = value;
                    // The hook runs before NotifyPropertyChanged and the typed event. Work a
                    // subclass does here is finished before any listener reacts, and an exception
                    // thrown here stops both notifications while leaving the new value stored.
                    this.HandleHelixOrientationChanged(refRefOldValue, this.m_refHelixOrientation);
                    NotifyPropertyChanged("HelixOrientation");
                    // The typed event comes after the general property-changed notification.
                    // Subscribers to both see the string-named notification first, then the one
                    // carrying old and new values.
                    RaiseHelixOrientationChanged(refRefOldValue, this.m_refHelixOrientation); 
                }
            }
        }

        /// <summary>
		/// Helixの方向が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<IFWAxis> HelixOrientationChanged;

		/// <summary>
		///		Helixの方向の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseHelixOrientationChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        {
			// サブスクライバが存在する場合には、新値のセットを通知
            if (HelixOrientationChanged != null)
            {
                // The handler receives this instance as sender, with the previous and the stored
                // axis. When there are no subscribers the call is skipped.
                HelixOrientationChanged(this, new IFWPropertyChangedEventArgs<IFWAxis>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		Helix方向を変更可能かチェック(方向の値が異なっている場合True)
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refRequestedValue">新値</param>
		/// <returns>判定結果</returns>
		protected virtual bool ValidateHelixOrientationChange(IFWAxis refOldValue, IFWAxis refRequestedValue)
		{
			// The comparison uses the enum values only. Y to Y is refused, while Y to any other
			// axis is accepted.
			return refOldValue != refRequestedValue;
		}

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleHelixOrientationChanged(IFWAxis refOldValue, IFWAxis refNewValue)
        { }
        #endregion HelixOrientation

        #region AngularPace
        /// <summary>
		///		アイテム間の角度
        ///   This property represents the 'pace' between two successives items.
        ///   Units are degrees.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Max = 180, Min = -180, Precision = 0.1)]
        [IFWComposer(DisplayedName = "Item angle", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double AngularPace
        {
            get { return m_refAngularPace; }
            set
            {
                double oldValue = this.m_refAngularPace;
                // Doubles are compared exactly here, so 20 and 20.0000001 count as different and
                // fire the notifications. NaN is never equal to itself, so assigning NaN fires
                // them every time, even when the field already holds NaN.
                if (this.m_refAngularPace != value)
                {
                    // The setter stores any double. The range of -180 to 180 with 0.1 precision
                    // lives only in the composer attribute above and is not enforced here, so code
                    // can set values outside it.
                    this.m_refAngularPace = value;
                    // The same order holds as for HelixOrientation: store, hook, general
                    // notification, typed event. Keep that order when editing any of these setters
                    // so overrides and listeners see one consistent sequence.
                    HandleAngularPaceChanged(oldValue, this.m_refAngularPace);
                    NotifyPropertyChanged("AngularPace");

                    RaiseAngularPaceChanged(oldValue, this.m_refAngularPace); 
                }
            }
        }

        /// <summary>
		///		アイテム間の角度が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> AngularPaceChanged;

		/// <summary>
		///		アイテム間の角度の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseAngularPaceChanged(double refOldValue, double refNewValue)
        {
			// サブスクライバが存在する場合には、新値のセットを通知
            if (AngularPaceChanged != null)
            {
                // The arguments carry the previous and new pace in degrees. When there are no
                // subscribers the call is skipped.
                AngularPaceChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleAngularPaceChanged(double refOldValue, double refNewValue)
        { }
        #endregion AngularPace

        #region VerticalOffset
        /// <summary>
		///		垂直方向のオフセット
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Max = 1.0, Min = 0.0, Precision = 0.01)]
        [IFWComposer(DisplayedName = "Item offset", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double VerticalOffset
        {
            get { return m_refVerticalOffset; }
            set
            {
                double oldValue = this.m_refVerticalOffset;
                // The exact double comparison applies here too. 0.05 set again raises nothing,
                // while a value that differs only by rounding does raise the notifications.
                if (this.m_refVerticalOffset != value)
                {
                    // The setter does not clamp to the composer range of 0.0 to 1.0. Out-of-range
                    // values from code are stored as given.
                    this.m_refVerticalOffset = value;
                    HandleVerticalOffsetChanged(oldValue, this.m_refVerticalOffset);
                    NotifyPropertyChanged("VerticalOffset");

                    RaiseVerticalOffsetChanged(oldValue, this.m_refVerticalOffset); 
                }
            }
        }

        /// <summary>
		///		垂直方向のオフセットが変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> VerticalOffsetChanged;

		/// <summary>
		///		垂直方向のオフセットの変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseVerticalOffsetChanged(double refOldValue, double refNewValue)
        {
			// サブスクライバが存在する場合には、新値のセットを通知
            if (VerticalOffsetChanged != null)
            {
                // The arguments carry the previous and new offset. When there are no subscribers
                // the call is skipped.
                VerticalOffsetChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleVerticalOffsetChanged(double refOldValue, double refNewValue)
        { }
        #endregion VerticalOffset

        #region Diameter
        /// <summary>
		///		直径
        ///  This property represents the diameter coefficient relative to the
        ///  widget size along the axis perpendicular to the helix direction.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Max = 2.0, Min = 0.05, Precision = 0.05)]
        [IFWComposer(DisplayedName = "Diameter", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double Diameter
        {
            get { return m_refDiameter; }
            set
            {
                double oldValue = this.m_refDiameter;
                // The exact comparison applies, so a repeated value such as 1.0 is ignored.
                if (this.m_refDiameter != value)
                {
                    // The setter accepts values outside the composer range of 0.05 to 2.0,
                    // including zero and negatives. Only the attribute above carries the bound.
                    this.m_refDiameter = value;
                    HandleDiameterChanged(oldValue, this.m_refDiameter);
                    NotifyPropertyChanged("Diameter");

                    RaiseDiameterChanged(oldValue, this.m_refDiameter); 
                }
            }
        }

        /// <summary>
		///		直径が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DiameterChanged;

		/// <summary>
		///		直径の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseDiameterChanged(double refOldValue, double refNewValue)
        {
            if (DiameterChanged != null)
            {
                // The arguments carry the previous and new diameter coefficient. Nothing is raised
                // when there are no subscribers.
                DiameterChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleDiameterChanged(double refOldValue, double refNewValue)
        { }
        #endregion Diameter

        #region Depth
        /// <summary>
		///		奥行き
        ///  This property represents the depth coefficient relative to the
        ///  widget size along the axis of the helix.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Max = 1.0, Min = 0.05, Precision = 0.05)]
        [IFWComposer(DisplayedName = "Depth", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double Depth
        {
            get { return m_refDepth; }
            set
            {
                double oldValue = this.m_refDepth;
                // The exact comparison applies, so only a different double raises the
                // notifications.
                if (this.m_refDepth != value)
                {
                    // The setter does not clamp. The 0.05 to 1.0 range exists only in the composer
                    // attribute.
                    this.m_refDepth = value;
                    HandleDepthChanged(oldValue, this.m_refDepth);
                    NotifyPropertyChanged("Depth"); 

                    RaiseDepthChanged(oldValue, this.m_refDepth);
                }
            }
        }

        /// <summary>
		///		奥行きが変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> DepthChanged;

		/// <summary>
		///		奥行きの変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseDepthChanged(double refOldValue, double refNewValue)
        {
            if (DepthChanged != null)
            {
                // The arguments carry the previous and new depth coefficient. Nothing is raised
                // when there are no subscribers.
                DepthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleDepthChanged(double refOldValue, double refNewValue)
        { }
        #endregion Depth

        #region ItemWidth
        /// <summary>
		///		アイテムの幅
        ///  This property represents the width of individual items.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 2000, Precision = 1)]
        [IFWComposer(DisplayedName = "Item width", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double ItemWidth
        {
            get { return m_refItemWidth; }
            set
            {
                double oldValue = this.m_refItemWidth;
                // The exact comparison applies. Width starts at 300.0, so setting 300 raises
                // nothing.
                if (this.m_refItemWidth != value)
                {
                    // The setter does not clamp. The 0 to 2000 range lives only in the composer
                    // attribute, and a negative width is stored as given.
                    this.m_refItemWidth = value;
                    HandleItemWidthChanged(oldValue, this.m_refItemWidth);
                    NotifyPropertyChanged("ItemWidth");

                    RaiseItemWidthChanged(oldValue, this.m_refItemWidth); 
                }
            }
        }

        /// <summary>
		///		アイテムの幅が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ItemWidthChanged;

		/// <summary>
		///		アイテムの幅の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseItemWidthChanged(double refOldValue, double refNewValue)
        {
            if (ItemWidthChanged != null)
            {
                // The arguments carry the previous and new width. Nothing is raised when there are
                // no subscribers.
                ItemWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleItemWidthChanged(double refOldValue, double refNewValue)
        { }
        #endregion ItemWidth

        #region ItemHeight
        /// <summary>
		///		アイテムの高さ
        ///  This property represents the height of individual items.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Min = 0, Max = 2000, Precision = 1)]
        [IFWComposer(DisplayedName = "Item height", Category = "Helix", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double ItemHeight
        {
            get { return m_refItemHeight; }
            set
            {
                double oldValue = this.m_refItemHeight;
                // The exact comparison applies. Height starts at 300.0, so setting 300 raises
                // nothing.
                if (this.m_refItemHeight != value)
                {
                    // The setter does not clamp to the composer range of 0 to 2000.
                    this.m_refItemHeight = value;
                    HandleItemHeightChanged(oldValue, this.m_refItemHeight);
                    NotifyPropertyChanged("ItemHeight");

                    RaiseItemHeightChanged(oldValue, this.m_refItemHeight); 
                }
            }
        }

        /// <summary>
		///		アイテムの高さが変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ItemHeightChanged;

		/// <summary>
		///		アイテムの高さの変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseItemHeightChanged(double refOldValue, double refNewValue)
        {
            if (ItemHeightChanged != null)
            {
                // The arguments carry the previous and new height. Nothing is raised when there
                // are no subscribers.
                ItemHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleItemHeightChanged(double refOldValue, double refNewValue)
        { }
        #endregion ItemHeight

        #region ViewAngle
        /// <summary>
		///		視点の角度
        ///  This property represents the angle of view relatively to the helix axis.
        ///  Units are degrees.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposerRangeConstraint(Max = 180, Min = -180, Precision = 0.1)]
        [IFWComposer(DisplayedName = "View angle", Category = "Appearance", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public double ViewAngle
        {
            // The backing field has no initializer, so a new instance reports 0 degrees until it
            // is set.
            get { return m_refViewAngle; }
            set
            {
                double oldValue = this.m_refViewAngle;
                // The exact comparison applies, so setting 0 on a new instance raises nothing.
                if (this.m_refViewAngle != value)
                {
                    // The setter does not clamp or wrap to the composer range of -180 to 180. A
                    // value such as 270 is stored as given.
                    this.m_refViewAngle = value;
                    HandleViewAngleChanged(oldValue, this.m_refViewAngle);
                    NotifyPropertyChanged("ViewAngle");

                    RaiseViewAngleChanged(oldValue, this.m_refViewAngle); 
                }
            }
        }

        /// <summary>
		///		視点の角度が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> ViewAngleChanged;

		/// <summary>
		///		視点の角度の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseViewAngleChanged(double refOldValue, double refNewValue)
        {
			// サブスクライバが存在する場合には、新値のセットを通知
            if (ViewAngleChanged != null)
            {
                // The arguments carry the previous and new angle in degrees. Nothing is raised
                // when there are no subscribers.
                ViewAngleChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleViewAngleChanged(double refOldValue, double refNewValue)
        { }
        #endregion ViewAngle

        #region BackgroundImage
        /// <summary>
		///		中心軸画像
        ///  This property represents the Uri of the image that should be
        ///  displayed in the background along the helix of the central axis.
        /// </summary>
        [IFWComposer(DisplayedName = "Central axis image", Description = "Image inserted along central axis, repeated vertically to fit the helix", Category = "Appearance", IsBrowsable = true, Role = IFWComposerResourceRole.Image)]
        [IFWViewModelInterfaceProperty]
        public Uri BackgroundImage
        {
            get { return m_refBackgroundImage; }
            set
            {
                Uri refOldValue = this.m_refBackgroundImage;
                // Uri's inequality operator compares by value rather than by reference. A
                // separately built Uri equal to the current one raises nothing, and so does null
                // assigned over null. Going from null to an image or back does raise the
                // notifications.
                if (this.m_refBackgroundImage != value)
                {
                    // Unlike the other properties, this one has no change hook, so subclasses can
                    // react only through the notifications.
                    this.m_refBackgroundImage = value;
                    NotifyPropertyChanged("BackgroundImage");

                    // The general notification fires before the typed event, matching the other
                    // setters.
                    RaiseBackgroundImageChanged(refOldValue, this.m_refBackgroundImage);
                }
            }
        }

        /// <summary>
		///		中心軸画像が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<Uri> BackgroundImageChanged;

		/// <summary>
		///		中心軸画像の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseBackgroundImageChanged(Uri refOldValue, Uri refNewValue)
        {
			// イベントハンドラが設定されている場合
            if (BackgroundImageChanged != null)
            {
                // Either Uri in the arguments may be null, when the image is being set for the
                // first time or cleared.
                BackgroundImageChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }
        #endregion BackgroundImage

        #region ShowBackgroundImage
        /// <summary>
		///		中心軸画像の表示有無
        ///  This property represents the visibility state of the background image.
        /// </summary>
        [IFWViewModelInterfaceProperty]
        [IFWEditable(true)]
        [IFWComposer(DisplayedName = "Show central axis image", Description = "Show image behind item in focus", Category = "Appearance", IsBrowsable = true)]
        [IFWShowHeader(true)]
        [Browsable(true)]
        public bool ShowBackgroundImage
        {
            get { return m_refShowBackgroundImage; }
            set
            {
                bool oldValue=this.m_refShowBackgroundImage;
                // Only a real toggle raises the notifications, and the value starts true.
                if (this.m_refShowBackgroundImage != value)
                {
                    this.m_refShowBackgroundImage = value;
                    HandleShowBackgroundImageChanged(oldValue, this.m_refShowBackgroundImage);
                    NotifyPropertyChanged("ShowBackgroundImage");

                    RaiseShowBackgroundImageChanged(oldValue, this.m_refShowBackgroundImage); 
                }
            }
        }

        /// <summary>
		///		中心軸画像の表示が変更された時のイベント
        /// </summary>
        public event IFWPropertyChangedEventHandler<bool> ShowBackgroundImageChanged;

		/// <summary>
		///		中心軸画像の表示の変更を通知
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected void RaiseShowBackgroundImageChanged(bool refOldValue, bool refNewValue)
        {
			// サブスクライバが存在する場合
            if (ShowBackgroundImageChanged != null)
            {
                // The arguments carry the previous and new visibility flag.
                ShowBackgroundImageChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

		/// <summary>
		///		変更後の処理：NOP
		/// </summary>
		/// <param name="refOldValue">旧値</param>
		/// <param name="refNewValue">新値</param>
		protected virtual void HandleShowBackgroundImageChanged(bool refOldValue, bool refNewValue)
        { }

        #endregion ShowBackgroundImage

        #endregion Properties

        #region Methods

        #region Navigation

        /// <summary>
        ///   Scrolls the collection view one item to the left (negative offset).
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the previous item.")]
        [IFWComposer(DisplayedName = "Previous", Category = "Helix", Family = " ", SubCategory = " ", Description = "Go to the previous item.", IsBrowsable = true)]
        public override void Previous()
        {
            // This override adds no behaviour of its own. It exists so the method carries this
            // view's interface and composer attributes, and the movement itself is entirely the
            // base class's.
            base.Previous(); 
        }

        /// <summary>
        ///   Scrolls the collection view one item to the right (positive offset).
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Go to the next item.")]
        [IFWComposer(DisplayedName = "Next", Category = "Helix", Family = " ", SubCategory = " ", Description = "Go to the next item.", IsBrowsable = true)]
        public override void Next()
        {
            // As with Previous, this only forwards to the base class, so the attributes above are
            // the only reason for the override.
            base.Next(); 
        }

        /// <summary>
        ///   Idle animation method.
        /// </summary>
        /// <param name = "dIdleAnimationSpeed">Idle animation speed.</param>
        /// <param name="bReverseRotation">Reverse direction.</param>
        [IFWViewModelInterfaceMethod(Description = "Automate rotation of this collection.")]
        [IFWComposer(DisplayedName = "Start automated rotation ", Category = "Helix", Family = " ", SubCategory = " ", Description = "Automate rotation of this collection.", IsBrowsable = true)]
        public override void StartIdleAnimation([IFWViewModelInterfaceMethodArgument(Description = "Speed of rotation", DefaultValue = 10.0)][IFWComposer(DisplayedName = "Speed of rotation")][IFWComposerRangeConstraint(Max = 30.0, Min = 1.0, Precision = 0.5)] double dIdleAnimationSpeed, [IFWViewModelInterfaceMethodArgument(Description = "Reverse rotation", DefaultValue = false)][IFWComposer(DisplayedName = "Reverse rotation")] bool bReverseRotation)
        {
            // Both arguments pass through unchanged. The 1 to 30 speed range and the default of 10
            // come from the parameter attributes and are not checked here.
            base.StartIdleAnimation(dIdleAnimationSpeed, bReverseRotation); 
        }

        /// <summary>
        ///   Stops eventual idle animation which is currently running.
        /// </summary>
        [IFWViewModelInterfaceMethod(Description = "Stop the automated rotation.")]
        [IFWComposer(DisplayedName = "Stop automated rotation", Category = "Helix", Family = " ", SubCategory = " ", Description = "Stop the automated rotation.", IsBrowsable = true)]
        public override void StopIdleAnimation()
        {
            // This only forwards to the base class and exists to attach the attributes above.
            base.StopIdleAnimation(); 
        }
        #endregion Navigation

        #endregion
    }
}
