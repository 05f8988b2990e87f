/*
 * Holds the stroke settings for one drawn item: width, height, opacity, an icon URI with an
 * optional selected-state icon, and a scale-on-resize flag. Each setter follows the same order: a
 * virtual Validate check, the field write, a virtual Handle hook, NotifyPropertyChanged, then a
 * typed event carrying the old and new values. The settings round-trip through a pipe-separated
 * string, since ToString writes five fields and the string constructor reads them back. XML
 * serialization reaches the icons through their string-typed properties. Clone builds a fresh
 * instance by assigning every property through those same setters.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml.Serialization;
using SellaNex.Maths;
using SellaNex.MVVM.ViewModel;

namespace SellaNex.Common
{
    [TypeConverter(typeof(IFWStrokeInfoTypeConverter))]
    public class IFWStrokeInfo : SellaNex.MVVM.ViewModel.IFWViewModel, System.ICloneable
    {
    
        #region Constants

        public const double DEFAULT_STROKE_WIDTH = 2.0;
    
        public const double DEFAULT_STROKE_HEIGHT = 2.0;
    
        /// <summary>
        /// Token that ToString writes in place of the icon field when no icon is set, and that the
        /// string constructor reads back as "no icon".
        /// </summary>
        public const string NO_ICON_URI = "none";

        #endregion

        #region Variables

        protected double m_refStrokeWidth = DEFAULT_STROKE_WIDTH;

        protected double m_refStrokeHeight = DEFAULT_STROKE_HEIGHT;
    
        protected double m_refStrokeOpacity = 1.0;

        /// <summary>
        /// The URIs reach XML only through the string properties StrokeIcon and SelectedStrokeIcon,
        /// under the element names given on those properties.
        /// </summary>
        [XmlIgnore]
        protected Uri m_refStrokeIcon;

        [XmlIgnore]
        protected Uri m_refSelectedStrokeIcon;
    
        /// <summary>
        /// Defaults to true for the parameterless and string constructors, whereas the value
        /// constructor's optional argument defaults to false.
        /// </summary>
        protected bool m_refScaleStrokeWhenResize = true;

        #endregion

        #region Properties

        public double StrokeWidth
        {
            get
            {
                return m_refStrokeWidth;
            }
            set
            {
                double oldValue = m_refStrokeWidth;
                // A change is applied only when the virtual check allows it. The base check treats
                // values that IFWMathHelper.Equal reports as equal as no change, so reassigning
                // the same width writes nothing and notifies no one.
                if (ValidateStrokeWidthChange(oldValue, value))
                {
                    m_refStrokeWidth = value;
                    // The hook runs after the field holds the new value but before any listener
                    // hears of it, so overrides can update dependent state first.
                    HandleStrokeWidthChanged(oldValue, m_refStrokeWidth);
                    // Name-based notification goes out first for general bindings, then the typed
                    // event hands subscribers both the old and the new value.
                    NotifyPropertyChanged("StrokeWidth");
                    RaiseStrokeWidthChanged(oldValue, m_refStrokeWidth);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> StrokeWidthChanged;

        /// <summary>
        /// Sends nothing when there are no subscribers, which is always the case while a
        /// constructor is still running.
        /// </summary>
        protected void RaiseStrokeWidthChanged(double refOldValue, double refNewValue)
        {
            if (StrokeWidthChanged != null)
            {
                StrokeWidthChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// An override that returns false leaves the field unchanged and suppresses both the
        /// name-based and the typed notification.
        /// </summary>
        protected virtual bool ValidateStrokeWidthChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        /// <summary>
        /// Empty hook for subclasses; the field already holds refNewValue when it is called.
        /// </summary>
        protected virtual void HandleStrokeWidthChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// Uses the same validate, write, hook, notify, raise order as StrokeWidth.
        /// </summary>
        public double StrokeHeight
        {
            get
            {
                return m_refStrokeHeight;
            }
            set
            {
                double oldValue = m_refStrokeHeight;
                if (ValidateStrokeHeightChange(oldValue, value))
                {
                    m_refStrokeHeight = value;
                    HandleStrokeHeightChanged(oldValue, m_refStrokeHeight);
                    NotifyPropertyChanged("StrokeHeight");
                    RaiseStrokeHeightChanged(oldValue, m_refStrokeHeight);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> StrokeHeightChanged;

        protected void RaiseStrokeHeightChanged(double refOldValue, double refNewValue)
        {
            if (StrokeHeightChanged != null)
            {
                StrokeHeightChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStrokeHeightChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleStrokeHeightChanged(double refOldValue, double refNewValue)
        {
        }

        /// <summary>
        /// No range is enforced here: any double, including values outside 0 to 1, is stored unless
        /// an override of the validation rejects it.
        /// </summary>
        public double StrokeOpacity
        {
            get
            {
                return m_refStrokeOpacity;
            }
            set
            {
                double oldValue = m_refStrokeOpacity;
                if (ValidateStrokeOpacityChange(oldValue, value))
                {
                    m_refStrokeOpacity = value;
                    HandleStrokeOpacityChanged(oldValue, m_refStrokeOpacity);
                    NotifyPropertyChanged("StrokeOpacity");
                    RaiseStrokeOpacityChanged(oldValue, m_refStrokeOpacity);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<double> StrokeOpacityChanged;

        protected void RaiseStrokeOpacityChanged(double refOldValue, double refNewValue)
        {
            if (StrokeOpacityChanged != null)
            {
                StrokeOpacityChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStrokeOpacityChange(double refOldValue, double refRequestedValue)
        {
            return !IFWMathHelper.Equal(refOldValue, refRequestedValue);
        }

        protected virtual void HandleStrokeOpacityChanged(double refOldValue, double refNewValue)
        {
        }

        [XmlElement("URI_StrokeIcon")]
        public string StrokeIcon
        {
            get
            {
                // Gives the URI's string form, or null when no icon is set.
                return m_refStrokeIcon == null ? null : m_refStrokeIcon.ToString();
            }
            set
            {
                Uri oldValue = m_refStrokeIcon;
                // A null string clears the icon. Any other string must form a relative or absolute
                // URI, because the Uri constructor throws on unparsable text before validation is
                // reached.
                Uri newValue = value == null ? null : new Uri(value, UriKind.RelativeOrAbsolute);
                if (ValidateStrokeIconChange(oldValue, newValue))
                {
                    m_refStrokeIcon = newValue;
                    HandleStrokeIconChanged(oldValue, m_refStrokeIcon);
                    NotifyPropertyChanged("StrokeIcon");
                    RaiseStrokeIconChanged(oldValue, m_refStrokeIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> StrokeIconChanged;

        protected void RaiseStrokeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (StrokeIconChanged != null)
            {
                StrokeIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateStrokeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            // Uri's equality operator compares values, so assigning the same path text again, or
            // null over null, counts as no change.
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleStrokeIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        [XmlElement("URI_SelectedStrokeIcon")]
        public string SelectedStrokeIcon
        {
            get
            {
                // Without a selected-state icon of its own, this reports the normal icon, so
                // readers get an icon whenever either one is set.
                if (m_refSelectedStrokeIcon == null)
                {
                    return StrokeIcon;
                }
                return m_refSelectedStrokeIcon.ToString();
            }
            set
            {
                Uri oldValue = m_refSelectedStrokeIcon;
                Uri newValue = value == null ? null : new Uri(value, UriKind.RelativeOrAbsolute);
                if (ValidateSelectedStrokeIconChange(oldValue, newValue))
                {
                    m_refSelectedStrokeIcon = newValue;
                    HandleSelectedStrokeIconChanged(oldValue, m_refSelectedStrokeIcon);
                    NotifyPropertyChanged("SelectedStrokeIcon");
                    RaiseSelectedStrokeIconChanged(oldValue, m_refSelectedStrokeIcon);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Uri> SelectedStrokeIconChanged;

        protected void RaiseSelectedStrokeIconChanged(Uri refOldValue, Uri refNewValue)
        {
            if (SelectedStrokeIconChanged != null)
            {
                SelectedStrokeIconChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateSelectedStrokeIconChange(Uri refOldValue, Uri refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleSelectedStrokeIconChanged(Uri refOldValue, Uri refNewValue)
        {
        }

        public bool ScaleStrokeWhenResize
        {
            get
            {
                return m_refScaleStrokeWhenResize;
            }
            set
            {
                bool oldValue = m_refScaleStrokeWhenResize;
                if (ValidateScaleStrokeWhenResizeChange(oldValue, value))
                {
                    m_refScaleStrokeWhenResize = value;
                    HandleScaleStrokeWhenResizeChanged(oldValue, m_refScaleStrokeWhenResize);
                    NotifyPropertyChanged("ScaleStrokeWhenResize");
                    RaiseScaleStrokeWhenResizeChanged(oldValue, m_refScaleStrokeWhenResize);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<bool> ScaleStrokeWhenResizeChanged;

        protected void RaiseScaleStrokeWhenResizeChanged(bool refOldValue, bool refNewValue)
        {
            if (ScaleStrokeWhenResizeChanged != null)
            {
                ScaleStrokeWhenResizeChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }

        protected virtual bool ValidateScaleStrokeWhenResizeChange(bool refOldValue, bool refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleScaleStrokeWhenResizeChanged(bool refOldValue, bool refNewValue)
        {
        }

        #endregion

        #region Class Lifecycle
    
        /// <summary>
        /// Parameterless constructor used by XmlSerializer and by Clone; every field keeps its
        /// declared default.
        /// </summary>
        public IFWStrokeInfo() : base()
        {
        }

        /// <summary>
        /// Each argument goes through its property setter, so a value equal to the default (such as
        /// width 2.0) leaves that property unchanged and raises nothing.
        /// </summary>
        public IFWStrokeInfo(double dStrokeWidth, double dStrokeHeight, double dStrokeOpacity, string strStrokeIconPath, bool bScaleStrokeWhenResize = false) : this()
        {
            StrokeWidth = dStrokeWidth;
            StrokeHeight = dStrokeHeight;
            StrokeOpacity = dStrokeOpacity;

            Uri refUri;
            // A path that cannot form a URI is skipped and the icon stays null, instead of
            // throwing as the StrokeIcon setter would.
            if (Uri.TryCreate(strStrokeIconPath, UriKind.RelativeOrAbsolute, out refUri))
            {
                StrokeIcon = refUri.ToString();
            }
            
            ScaleStrokeWhenResize = bScaleStrokeWhenResize;
        }

        /// <summary>
        /// Parses the form written by ToString, which is width|height|opacity|icon|scale. Missing
        /// or unparsable fields keep their defaults. For example, "3.5|1|0.8" sets the three
        /// numbers and leaves the icon null and scaling on.
        /// </summary>
        public IFWStrokeInfo(string strStrokeInfo)
        {
            // Null or empty input yields an instance with all defaults.
            if (string.IsNullOrEmpty(strStrokeInfo))
            {
                return;
            }

            string[] elements = strStrokeInfo.Split('|');

            double strokeWidth;
            // The invariant culture matches ToString, so "3.5" reads as three and a half whatever
            // the machine's locale.
            if (elements.Length > 0 && double.TryParse(elements[0], NumberStyles.Any, CultureInfo.InvariantCulture, out strokeWidth))
            {
                StrokeWidth = strokeWidth;
            }

            double strokeHeight;
            if (elements.Length > 1 && double.TryParse(elements[1], NumberStyles.Any, CultureInfo.InvariantCulture, out strokeHeight))
            {
                StrokeHeight = strokeHeight;
            }

            double strokeOpacity;
            if (elements.Length > 2 && double.TryParse(elements[2], NumberStyles.Any, CultureInfo.InvariantCulture, out strokeOpacity))
            {
                StrokeOpacity = strokeOpacity;
            }

            Uri refUri;
            if (elements.Length > 3)
            {
                // The NO_ICON_URI token clears the icon. Any other text that fails to form a URI
                // is ignored and leaves the icon as it was.
                if (elements[3] != NO_ICON_URI)
                {
                    if (Uri.TryCreate(elements[3], UriKind.RelativeOrAbsolute, out refUri))
                    {
                        StrokeIcon = refUri.ToString();
                    }
                }
                else
                {
                    StrokeIcon = null;
                }
            }

            bool scaleStroke;
            // Boolean.TryParse ignores case, so the "True" or "False" text written by ToString
            // reads back.
            if (elements.Length > 4 && Boolean.TryParse(elements[4], out scaleStroke))
            {
                ScaleStrokeWhenResize = scaleStroke;
            }
        }

        #endregion

        #region Public operations

        /// <summary>
        /// Compares the three doubles with exact == and compares the scaling flag. Neither icon
        /// takes part, so two infos that differ only in their icons count as equal.
        /// </summary>
        public bool AreEquals(IFWStrokeInfo refReference)
        {
            return (refReference != null &&
                StrokeWidth == refReference.StrokeWidth &&
                StrokeHeight == refReference.StrokeHeight &&
                StrokeOpacity == refReference.StrokeOpacity &&
                ScaleStrokeWhenResize == refReference.ScaleStrokeWhenResize);
        }
    
        /// <summary>
        /// Numbers are written in the invariant culture so the string constructor can read them
        /// back anywhere. The defaults give "2|2|1|none|True". The selected-state icon is not
        /// written.
        /// </summary>
        public override string ToString()
        {
            string ret;
            ret = StrokeWidth.ToString(CultureInfo.InvariantCulture);
            ret += "|";
            ret += StrokeHeight.ToString(CultureInfo.InvariantCulture);
            ret += "|";
            ret += StrokeOpacity.ToString(CultureInfo.InvariantCulture);
            ret += "|";
            if (StrokeIcon != null)
            {
                ret += StrokeIcon.ToString();
            }
            else
            {
                ret += NO_ICON_URI;
            }
            ret += "|";
            ret += ScaleStrokeWhenResize.ToString();
            return ret;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Properties are assigned through their setters on a fresh default instance, so the clone
        /// starts with no event subscribers.
        /// </summary>
        public object Clone()
        {                                                                                                                                                
            IFWStrokeInfo clone = new IFWStrokeInfo()
            {
                StrokeWidth = this.StrokeWidth,
                StrokeHeight = this.StrokeHeight,
                StrokeOpacity = this.StrokeOpacity,
                StrokeIcon = this.StrokeIcon,
                SelectedStrokeIcon = this.SelectedStrokeIcon,
                ScaleStrokeWhenResize = this.ScaleStrokeWhenResize,
            };
            return clone;
        }

        #endregion
    }
}
