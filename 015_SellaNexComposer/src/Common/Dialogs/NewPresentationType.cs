/*
 * Holds the editable settings of a presentation type, such as name, manufacturer, pixel size,
 * platform and custom flag, and derives a preview rectangle that keeps the presentation's aspect
 * ratio inside a square whose side is ItemSize. The width, height and ItemSize setters each
 * recompute the rectangle before notifying. The rectangle setters raise their own notifications,
 * so views bound to the preview follow any size change. PresentationSize has no backing field; the
 * width and height setters notify it by name. These setters notify even when the assigned value is
 * unchanged.
 */
using System.Windows.Threading;

using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Helpers;
using SellaNex.Presentation.Model.Properties;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Actions;

namespace SellaNex.Composer.Common.Dialogs
{
    public class NewPresentationType : IFWViewModel
    {
        #region Fields
        private int presentationWidth;
        private int presentationHeight;
        private string presentationTypeName;
        private string manufacturer;
        private bool isCustom;
        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned, and the rectangle is 0 by 0
        /// with TargetNameTextWidth at -5 until then.
        /// </summary>
        private double itemSize;
        private double rectangleWidth;
        private double rectangleHeight;
        private double targetNameTextWidth;
        private Platform presentationPlateform;
        #endregion

        #region Constructor
        /// <summary>
        /// Most fields are written directly, bypassing their setters; only IsCustom goes through
        /// its property and raises a notification.
        /// </summary>
        public NewPresentationType(string manufacturer, string nameInit, int width, int height, Platform platform = Platform.windows, bool isCustom = false)
        {
            this.presentationTypeName = nameInit;
            this.presentationWidth = width;
            this.presentationHeight = height;
            this.IsCustom = isCustom;
            this.presentationPlateform = platform;
            this.manufacturer = manufacturer;

            // Needed because writing the width and height fields directly skips the recompute
            // their setters would do.
            ComputeRectSize();
        }
        #endregion

        #region Properties
        public int PresentationWidth
        {
            get
            {
                return presentationWidth;
            }
            set
            {
                presentationWidth = value;
                ComputeRectSize();
                NotifyPropertyChanged("PresentationWidth");
                NotifyPropertyChanged("PresentationSize");
            }
        }

        public int PresentationHeight
        {
            get
            {
                return presentationHeight;
            }
            set
            {
                presentationHeight = value;
                ComputeRectSize();
                NotifyPropertyChanged("PresentationHeight");
                NotifyPropertyChanged("PresentationSize");
            }
        }

        /// <summary>
        /// With a width of 1920 and a height of 1080 this reads 1920 x 1080 px.
        /// </summary>
        public string PresentationSize
        {
            get
            {
                return string.Format("{0} x {1} px", PresentationWidth, PresentationHeight);
            }
        }

        public string PresentationTypeName
        {
            get
            {
                return presentationTypeName;
            }
            set
            {
                presentationTypeName = value;
                NotifyPropertyChanged("PresentationTypeName");
            }
        }

        public string Manufacturer
        {
            get
            {
                return manufacturer;
            }
            set
            {
                manufacturer = value;
                NotifyPropertyChanged("Manufacturer");
            }
        }

        public bool IsCustom
        {
            get
            {
                return isCustom;
            }
            set
            {
                isCustom = value;
                NotifyPropertyChanged("IsCustom");
            }
        }

        public double ItemSize
        {
            get
            {
                return itemSize;
            }
            set
            {
                itemSize = value;
                ComputeRectSize();
                NotifyPropertyChanged("ItemSize");
            }
        }

        public double RectangleWidth
        {
            get
            {
                return rectangleWidth;
            }
            set
            {
                rectangleWidth = value;
                NotifyPropertyChanged("RectangleWidth");
            }
        }

        public double TargetNameTextWidth
        {
            get
            {
                return targetNameTextWidth;
            }
            set
            {
                targetNameTextWidth = value;
                NotifyPropertyChanged("TargetNameTextWidth");
            }
        }

        public double RectangleHeight
        {
            get
            {
                return rectangleHeight;
            }
            set
            {
                rectangleHeight = value;
                NotifyPropertyChanged("RectangleHeight");
            }
        }

        public Platform Platform
        {
            get
            {
                return presentationPlateform;
            }
            set
            {
                presentationPlateform = value;
                NotifyPropertyChanged("Platform");
            }
        }
        #endregion

        /// <summary>
        /// The longer side of the presentation gets ItemSize and the other side is scaled by the
        /// ratio. For 1920 by 1080 with ItemSize 100, the ratio is about 1.78, so the width is 100
        /// and the height is 56.25. For 1080 by 1920 the height is 100 and the width is 56.25.
        /// Being virtual and called from the constructor, an override runs before a subclass
        /// constructor body.
        /// </summary>
        protected virtual void ComputeRectSize()
        {
            // The height is cast to double so the ratio is not truncated by integer division.
            var sizeRatio = PresentationWidth / (double)PresentationHeight;

            // A square ratio of exactly 1 takes the else branch, and both sides come out equal to
            // ItemSize.
            if (sizeRatio < 1)
            {
                RectangleHeight = ItemSize;
                RectangleWidth = ItemSize * sizeRatio;
            }
            else
            {
                RectangleWidth = ItemSize;
                RectangleHeight = ItemSize / sizeRatio;
            }

            // The text width is 5 less than the rectangle width, for example 95 when the width is
            // 100; it goes negative when the rectangle is under 5 wide.
            TargetNameTextWidth = RectangleWidth - 5;
        }
    }
}
