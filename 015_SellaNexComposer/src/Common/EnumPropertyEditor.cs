/*
 * Edits an enum-typed design property by showing its possible values as IconifiedEnumValue items
 * and keeping the chosen item in step with the inherited EditionValue. The constructor builds the
 * full value list once. It takes the list from an IEnumDesignLibrary entry for the enum type, or
 * else reflects over the enum's members, and then copies it into the bindable EnumValues list. Two
 * guard flags stop the two directions of sync from feeding back into each other: a selection
 * writes its EnumValue into EditionValue, and an outside EditionValue change selects the matching
 * item. UpdateAllowedValues narrows EnumValues to a subset while AllEnumValues keeps the full
 * list.
 */
using SellaNex.Attributes;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SellaNex.Composer.Common
{
    public class EnumPropertyEditor : DefaultPropertyEditor
    {

        #region Member variables

        /// <summary>
        /// Bindable list shown to the user; after UpdateAllowedValues it may hold only a filtered
        /// subset of m_listAllEnumValues.
        /// </summary>
        protected ObservableCollection<IconifiedEnumValue> m_listEnumValues;
        /// <summary>
        /// Complete list of values, built once in the constructor; it is the source for filtering
        /// and for matching EditionValue.
        /// </summary>
        protected List<IconifiedEnumValue> m_listAllEnumValues;
        protected IconifiedEnumValue m_refSelectedEnumValue;
        /// <summary>
        /// When true, a selection change is not written back to EditionValue; it is set while the
        /// constructor or HandleEditionValueChanged picks the selection itself.
        /// </summary>
        protected bool m_bIgnoreSelectedEnumValueChanged;
        /// <summary>
        /// When true, HandleEditionValueChanged does not re-select; it is set while
        /// OnSelectedValueChanged writes EditionValue, so that write does not loop back.
        /// </summary>
        protected bool m_bIgnoreEditionValueForEnumChanged;

        #endregion

        #region Properties

        public ObservableCollection<IconifiedEnumValue> EnumValues
        {
            get
            {
                return m_listEnumValues;
            }
            set
            {
                if (m_listEnumValues != value)
                {
                    m_listEnumValues = value;

                    NotifyPropertyChanged("EnumValues");
                }
            }
        }
        public List<IconifiedEnumValue> AllEnumValues
        {
            get
            {
                return m_listAllEnumValues;
            }
            set
            {
                if (m_listAllEnumValues != value)
                {
                    m_listAllEnumValues = value;

                    NotifyPropertyChanged("AllEnumValues");
                }
            }
        }

        /// <summary>
        /// Setting a different item raises the property notification and then calls
        /// OnSelectedValueChanged with the previous and new item; setting the same reference does
        /// nothing.
        /// </summary>
        public IconifiedEnumValue SelectedEnumValue
        {
            get
            {
                return m_refSelectedEnumValue;
            }
            set
            {
                IconifiedEnumValue refOldValue = m_refSelectedEnumValue;
                if (m_refSelectedEnumValue != value)
                {
                    m_refSelectedEnumValue = value;

                    NotifyPropertyChanged("SelectedEnumValue");

                    OnSelectedValueChanged(refOldValue, m_refSelectedEnumValue);
                }
            }
        }

        #endregion


        #region Constructor(s)
        /// <summary>
        /// Default constructor of <see cref="EnumPropertyEditor"/>
        /// </summary>
        public EnumPropertyEditor()
            : base()
        {
        }
        /// <summary>
        /// Constructor with an <see cref="ServicesLocator.Interfaces.IIFWServicesLocator"/> and a property
        /// </summary>
        /// <param name="refServicesLocator"> load the right definition </param>
        /// <param name="refProperty"> property holding the enum value </param>
        public EnumPropertyEditor(ServicesLocator.Interfaces.IIFWServicesLocator refServicesLocator, DesignPropertyVM refProperty)
            : base(refServicesLocator, refProperty)
        {
            #region Init from EnumDesignInfos

            // The lists are built only when the property has a definition with a value type and
            // the locator resolves an IEnumDesignLibrary; otherwise EnumValues, AllEnumValues and
            // SelectedEnumValue stay null.
            if (DesignNamedValue != null && DesignNamedValue.Definition != null && DesignNamedValue.Definition.ValueType != null)
            {
                Type enumType = DesignNamedValue.Definition.ValueType.SystemType;
                IEnumDesignLibrary designLibrary = this.ServicesLocator.Resolve<IEnumDesignLibrary>();

                if (enumType != null && designLibrary != null)
                {
                    EnumDesignInfos infos = designLibrary.GetInfos(enumType);

                    // Selections made while building the list only reflect the current
                    // EditionValue, so they must not be written back to it.
                    m_bIgnoreSelectedEnumValueChanged = true;

                    if (infos == null)
                    {
                        List<IconifiedEnumValue> values = new List<IconifiedEnumValue>();
                        foreach (Enum value in Enum.GetValues(enumType))
                        {

                            // Finds the enum field for this value by name and reads its
                            // IFWComposerAttribute; a value whose attribute has IsBrowsable false
                            // is left out, while a value with no attribute is always listed.
                            ArrayList attrs = new ArrayList(enumType.GetMember(value.ToString())[0].GetCustomAttributes(typeof(IFWComposerAttribute), false));

                            if (attrs != null && attrs.Count > 0)
                            {
                                IFWComposerAttribute attr = (IFWComposerAttribute)attrs[0];
                                if (attr.IsBrowsable)
                                {
                                    IconifiedEnumValue iev = new IconifiedEnumValue(value);
                                    values.Add(iev);
                                    // Equals on the boxed enum matches only a value of the same
                                    // enum type and number, so an EditionValue of another type
                                    // selects nothing.
                                    if (value.Equals(EditionValue))
                                    {
                                        SelectedEnumValue = iev;
                                    }
                                }
                            }
                            else
                            {
                                IconifiedEnumValue iev = new IconifiedEnumValue(value);
                                values.Add(iev);
                                if (value.Equals(EditionValue))
                                {
                                    SelectedEnumValue = iev;
                                }
                            }
                        }
                        AllEnumValues = values;
                    }
                    else
                    {
                        // When design infos are registered for the type, the library supplies both
                        // the list and the item for the current value, and reflection is not used.
                        AllEnumValues = infos.GetEnumValues();

                        if (EditionValue != null)
                        {
                            SelectedEnumValue = infos.GetIconifiedEnumValue(EditionValue as Enum);
                        }
                    }

                    //Copy the list from all
                    EnumValues = new ObservableCollection<IconifiedEnumValue>();
                    // EnumValues gets its own collection holding the same item references, so
                    // later filtering of EnumValues leaves AllEnumValues intact.
                    foreach (var item in AllEnumValues)
                    {
                        EnumValues.Add(item);
                    }

                    m_bIgnoreSelectedEnumValueChanged = false;
                }
            }

            #endregion
        }

        #endregion


        #region Virtual


        #endregion

        #region Protected

        /// <summary>
        /// Reacts to EditionValue changes from outside this editor by selecting the matching item
        /// in AllEnumValues; changes made by OnSelectedValueChanged are skipped through
        /// m_bIgnoreEditionValueForEnumChanged. If no item matches, the old selection stays.
        /// </summary>
        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreEditionValueForEnumChanged)
            {
                #region Update enum

                if (AllEnumValues != null)
                {
                    // The loop does not stop at the first match, so if several items equal
                    // EditionValue the last one ends up selected.
                    foreach (IconifiedEnumValue value in AllEnumValues)
                    {
                        if (value.EnumValue.Equals(EditionValue))
                        {
                            m_bIgnoreSelectedEnumValueChanged = true;
                            SelectedEnumValue = value;
                            m_bIgnoreSelectedEnumValueChanged = false;
                        }
                    }
                }
            #endregion
            }
        }


        /// <summary>
        /// Writes a user selection into EditionValue; a null selection leaves EditionValue
        /// unchanged.
        /// </summary>
        private void OnSelectedValueChanged(IconifiedEnumValue oldValue, IconifiedEnumValue newValue)
        {
            if (newValue != null && !m_bIgnoreSelectedEnumValueChanged)
            {
                #region  ///Send new value to the link
                m_bIgnoreEditionValueForEnumChanged = true;
                EditionValue = newValue.EnumValue;
                m_bIgnoreEditionValueForEnumChanged = false;
                #endregion
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Update the EnumValues collection regarding the list given in argument
        /// </summary>
        /// <param name="lstAllowedValues"></param>
        public void UpdateAllowedValues(List<Enum> lstAllowedValues)
        {
            // Rebuilds EnumValues from AllEnumValues in their original order, keeping only the
            // items whose EnumValue is in lstAllowedValues; SelectedEnumValue is not touched even
            // if its item is dropped. Both lists must already exist, which holds only when the
            // constructor built them. Example: with AllEnumValues A, B, C and allowed values {C,
            // A}, EnumValues becomes A, C.
            EnumValues.Clear();
            foreach (var value in AllEnumValues)
            {
                if (lstAllowedValues.Contains(value.EnumValue))
                    EnumValues.Add(value);
            }
        }


        /// <summary>
        /// Releases all resources
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        #endregion

    }
}
