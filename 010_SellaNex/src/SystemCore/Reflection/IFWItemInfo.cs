/*
 * Base item description with a name and a metadata dictionary, each raising a property
 * notification and a typed old/new event when replaced. It also holds the constraint descriptions
 * built on it, including a numeric range with minimum, maximum and precision. The range setters
 * use the math helper's equality check rather than == to decide whether a value changed.
 */
using System.Collections.Generic;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.Events;

namespace SellaNex.SystemCore.Reflection
{
    public class IFWItemInfo : IFWViewModel
    {
        protected string m_strName = "";
        /// <summary>
        /// Only this class and subclasses may rename, since the setter is protected; the
        /// constructor sets it once.
        /// </summary>
        public string Name
        {
            get { return m_strName; }
            protected set 
            {
                string strOldValue = m_strName;

                if(m_strName != value)
                {
                    m_strName = value;

                    NotifyPropertyChanged("Name");
                    // NameChanged passes the previous and new strings, after the property
                    // notification.
                    RaiseNameChanged(strOldValue, m_strName);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> NameChanged;
        protected void RaiseNameChanged(string refOldValue, string refNewValue)
        {
            if (NameChanged != null)
            {
                NameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Replacing the dictionary raises MetadatasChanged; entries added through RegisterMetadata
        /// change it in place and raise nothing.
        /// </summary>
        protected Dictionary<string, object> m_refMetadatas;
        [IstarSync(skip = true)]
        public Dictionary<string, object> Metadatas
        {
            get { return m_refMetadatas; }
            set
            {
                Dictionary<string, object> refOldValue = m_refMetadatas;

                if (m_refMetadatas != value)
                {
                    m_refMetadatas = value;

                    // The hook runs before both notifications, with the field already holding the
                    // new dictionary.
                    HandleMetadatasChanged(refOldValue, m_refMetadatas);
                    NotifyPropertyChanged("Metadatas");
                    RaiseMetadatasChanged(refOldValue, m_refMetadatas);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<Dictionary<string, object>> MetadatasChanged;
        protected void RaiseMetadatasChanged(Dictionary<string, object> refOldValue, Dictionary<string, object> refNewValue)
        {
            if (MetadatasChanged != null)
            {
                MetadatasChanged(this, new IFWPropertyChangedEventArgs<Dictionary<string, object>>(refOldValue, refNewValue));
            }
        }

        protected virtual void HandleMetadatasChanged(Dictionary<string,object> refOldValue, Dictionary<string,object> refNewValue)
        {
        }


        /// <summary>
        /// The dictionary is assigned through the setter, so the old value is null and the virtual
        /// hook runs during construction, before any derived constructor body.
        /// </summary>
        public IFWItemInfo()
        {
            Metadatas = new Dictionary<string, object>();
        }

        public IFWItemInfo(string strName)
            : this()
        {
            // Goes through the protected setter, so a name that differs from the initial one
            // raises the Name notification.
            Name = strName;
        }

        public void RegisterMetadata(string strName, object refValue)
        {
            // The indexer adds or overwrites, so registering the same name twice keeps only the
            // last value.
            Metadatas[strName] = refValue;
        }

        public object GetMetadata(string strName)
        {
            // Returns null both for a missing name and for a name stored with a null value;
            // callers cannot tell the two apart.
            if (Metadatas.ContainsKey(strName))
            {
                return Metadatas[strName];
            }

            return null;
        }
    }

    /// <summary>
    /// Common base for composer constraints; it adds nothing to IFWItemInfo.
    /// </summary>
    public class IFWAbstractComposerConstraintInfo : IFWItemInfo
    {
    }

    /// <summary>
    /// Numeric range constraint whose field defaults are minimum 0, maximum 100 and precision 1
    /// until the constructor overwrites them.
    /// </summary>
    public class IFWComposerRangeConstraintInfo : IFWAbstractComposerConstraintInfo
    {

        #region Properties/Fields

        /// <summary>
        /// Value which represents minimum range.
        /// </summary>
        protected double m_refMin;

        /// <summary>
        /// Determine the value of minimum value.
        /// </summary>
        public double Min
        {
            get { return m_refMin; }
            set
            {
                double refOldValue = m_refMin;

                // Uses the math helper's equality rather than == on doubles to decide whether Min
                // changed.
                if (!Maths.IFWMathHelper.Equal(m_refMin, value))
                {
                    m_refMin = value;
                    NotifyPropertyChanged("Min");

                    RaiseMinChanged(refOldValue, m_refMin);
                }
            }
        }

        /// <summary>
        /// Event raised when minimum range is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MinChanged;
        protected void RaiseMinChanged(double refOldValue, double refNewValue)
        {
            if (MinChanged != null)
            {
                MinChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Value which represents maximum range.
        /// </summary>
        protected double m_refMax = 100;

        /// <summary>
        /// Determine the value of maximum value.
        /// </summary>
        public double Max
        {
            get { return m_refMax; }
            set
            {
                double refOldValue = m_refMax;

                // Same helper comparison as Min; only a value the helper reports as different
                // stores and notifies.
                if (!Maths.IFWMathHelper.Equal(m_refMax, value))
                {
                    m_refMax = value;
                    NotifyPropertyChanged("Max");

                    RaiseMaxChanged(refOldValue, m_refMax);
                }
            }
        }

        /// <summary>
        /// Event raised when maximum range is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> MaxChanged;
        protected void RaiseMaxChanged(double refOldValue, double refNewValue)
        {
            if (MaxChanged != null)
            {
                MaxChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Value which represents range's precision.
        /// </summary>
        protected double m_refPrecision = 1;

        /// <summary>
        /// Determine the value of precision value.
        /// </summary>
        public double Precision
        {
            get { return m_refPrecision; }
            set
            {
                double refOldValue = m_refPrecision;

                // Precision follows the same pattern as Min and Max, notifying before raising
                // PrecisionChanged.
                if (!Maths.IFWMathHelper.Equal(m_refPrecision, value))
                {
                    m_refPrecision = value;
                    NotifyPropertyChanged("Precision");

                    RaisePrecisionChanged(refOldValue, m_refPrecision);
                }
            }
        }

        /// <summary>
        /// Event raised when precision range is modified.
        /// </summary>
        public event IFWPropertyChangedEventHandler<double> PrecisionChanged;
        protected void RaisePrecisionChanged(double refOldValue, double refNewValue)
        {
            if (PrecisionChanged != null)
            {
                PrecisionChanged(this, new IFWPropertyChangedEventArgs<double>(refOldValue, refNewValue));
            }
        }

        #endregion /Properties/Fields

        /// <summary>
        /// Builds new IFWComposerRangeConstraintInfo.
        /// </summary>
        public IFWComposerRangeConstraintInfo(double dMinimum, double dMaximum, double dPrecision)
        {
            // Each value passes through its setter in the order Min, Max, Precision and is stored
            // as given. No subscribers can be attached yet, so only the property notifications
            // fire, and only for values the helper reports as different from the defaults.
            Min = dMinimum;
            Max = dMaximum;
            Precision = dPrecision;
        }
    }
}
