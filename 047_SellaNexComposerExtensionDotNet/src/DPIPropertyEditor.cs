/*
 * Offers a DPI picker built from five fixed values plus the property's current value, and keeps
 * the chosen item and the base class's EditionValue in step in both directions. The constructor
 * builds the list and the first selection. HandleEditionValueChanged moves the selection when
 * EditionValue changes. OnSelectedValueChanged writes the selected item's DPI back to
 * EditionValue. Two guard flags stop each direction from echoing back into the other.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Collections.ObjectModel;
using SellaNex.Composer.Common;
using System.Windows;
using System.Windows.Controls;
using SellaNex.ServicesLocator.Interfaces;


namespace SellaNex.Composer.Extension.DotNet
{
    public class DPIPropertyEditor : DefaultPropertyEditor
    {
        #region Properties

        protected ObservableCollection<DPIValue> m_listDPIValues;
        /// <summary>
        /// Raises a change notification only when a different collection instance is assigned;
        /// adding or inserting items does not go through this setter.
        /// </summary>
        public ObservableCollection<DPIValue> DPIValues
        {
            get { return m_listDPIValues; }
            set
            {
                if (m_listDPIValues != value)
                {
                    m_listDPIValues = value;
                    NotifyPropertyChanged("DPIValues");
                }
            }
        }

        protected List<DPIValue> m_listAllDPIValues;
        /// <summary>
        /// Holds a List copy of DPIValues taken once the constructor has inserted any extra value,
        /// so HandleEditionValueChanged searches the complete set.
        /// </summary>
        public List<DPIValue> AllDPIValues
        {
            get { return m_listAllDPIValues; }
            set
            {
                if (m_listAllDPIValues != value)
                {
                    m_listAllDPIValues = value;
                    NotifyPropertyChanged("AllDPIValues");
                }
            }
        }

        protected DPIValue m_refSelectedDPIValue;
        public DPIValue SelectedDPIValue
        {
            get { return m_refSelectedDPIValue; }
            set
            {
                // The old value is captured before it is overwritten so OnSelectedValueChanged
                // receives both the old and the new item.
                var refPreviousValue = m_refSelectedDPIValue;

                if (m_refSelectedDPIValue != value)
                {
                    m_refSelectedDPIValue = value;
                    this.NotifyPropertyChanged("SelectedDPIValue");

                    this.OnSelectedValueChanged(refPreviousValue, m_refSelectedDPIValue);
                }
            }
        }

        /// <summary>
        /// While the first flag is set, selection changes do not write EditionValue; while the
        /// second is set, EditionValue changes do not move the selection.
        /// </summary>
        protected bool m_bIgnoreSelectedDPIValueChanged = false;
        protected bool m_bIgnoreEditionValueForEnumChanged = false;

        #endregion Properties



        #region Constructors

        public DPIPropertyEditor()
            : base()
        {
        }

        public DPIPropertyEditor(IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
            if (this.DesignNamedValue != null)
            {
                // Falls back to 96 when the property's current value is not an int.
                int nCurrentValue = 96;
                if ((this.DesignNamedValue as DesignPropertyVM).CurrentValue is int)
                {
                    nCurrentValue = (int)(this.DesignNamedValue as DesignPropertyVM).CurrentValue;
                }

                // Stops the initial selection below from writing back to EditionValue during
                // construction.
                m_bIgnoreSelectedDPIValueChanged = true;

                // Add DPI values
                DPIValues = new ObservableCollection<DPIValue>();
                DPIValues.Add(new DPIValue(72, false));
                DPIValues.Add(new DPIValue(96, true));
                DPIValues.Add(new DPIValue(150, false));
                DPIValues.Add(new DPIValue(200, false));
                DPIValues.Add(new DPIValue(300, false));

                // When the current value is not one of the presets, it is inserted in ascending
                // order. For example, 120 passes 72 and 96, stops at 150 with index 2, and lands
                // between 96 and 150. A value above 300 is appended at the end.
                if ((from item in DPIValues
                     where item.DPI == nCurrentValue
                     select item).Count() == 0)
                {
                    int index = 0;
                    foreach (var itemDPIValue in DPIValues)
                    {
                        if (itemDPIValue.DPI > nCurrentValue)
                            break;
                        index++;
                    }

                    DPIValues.Insert(index, new DPIValue(nCurrentValue, false));
                }

                AllDPIValues = DPIValues.ToList();

                // First() finds a match here because the current value was inserted above if it
                // was missing.
                SelectedDPIValue = (from item in DPIValues
                                   where item.DPI == nCurrentValue
                                   select item).First();
                SelectedDPIValue.IsInitialValue = true;

                m_bIgnoreSelectedDPIValueChanged = false;
            }
        }

        #endregion Constructors




        #region Methods

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            // item.DPI.Equals(EditionValue) is true only when EditionValue is a boxed int of the
            // same value, so a value of another numeric type selects nothing.
            if (!m_bIgnoreEditionValueForEnumChanged && AllDPIValues != null)
            {
                foreach (var item in AllDPIValues)
                {
                    if (item.DPI.Equals(EditionValue))
                    {
                        // The selection changes without writing back to EditionValue, which
                        // already holds this value.
                        m_bIgnoreSelectedDPIValueChanged = true;
                        SelectedDPIValue = item;
                        m_bIgnoreSelectedDPIValueChanged = false;
                    }
                }
            }
        }

        private void OnSelectedValueChanged(DPIValue oldValue, DPIValue newValue)
        {
            // A null selection leaves EditionValue unchanged.
            if (newValue != null && !m_bIgnoreSelectedDPIValueChanged)
            {
                m_bIgnoreEditionValueForEnumChanged = true;
                EditionValue = newValue.DPI;
                m_bIgnoreEditionValueForEnumChanged = false;
            }
        }

        /// <summary>
        /// Adds no cleanup of its own and only runs the base class's disposal.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }
        #endregion Methods
    }
}
