/*
 * Presents a running count, held in the base editor's EditionValue, as two inner properties.
 * SelectionIndex picks one of the fixed counts, a free count, or the INDEX_INDEFINITIVELY choice,
 * which is stored as long.MaxValue. FiniteValue is the free count used by INDEX_MORE_TIMES. A
 * change to EditionValue is spread to both properties, and a change to either property is folded
 * back into EditionValue. Two guard flags, each raised only around its own write, keep the two
 * directions from re-triggering each other.
 */
using System;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Composer.Common
{
    public class AnimationRunningCountArgumentEditor : DefaultActionArgumentEditor
    {
        #region Constants

        /// <summary>
        /// These are the selection indices for SelectionIndex. HandleSelectionIndexChanged maps
        /// them to counts 1 to 5, to FiniteValue for INDEX_MORE_TIMES, and to long.MaxValue for
        /// INDEX_INDEFINITIVELY; indices not listed match no branch.
        /// </summary>
        public const int INDEX_ONE_TIME = 0;
        public const int INDEX_2_TIMES = 2;
        public const int INDEX_3_TIMES = 3;
        public const int INDEX_4_TIMES = 4;
        public const int INDEX_5_TIMES = 5;
        public const int INDEX_MORE_TIMES = 6;
        public const int INDEX_INDEFINITIVELY = 8;

        #endregion // Constants

        #region Properties

        protected int m_refSelectionIndex;
        /// <summary>
        /// Index used to specify the running count type.
        /// </summary>
        public int SelectionIndex
        {
            get { return m_refSelectionIndex; }
            set
            {
                var lOldValue = m_refSelectionIndex;
                // ValidateSelectionIndexChange decides whether the assignment happens. By default
                // only a different index passes, and a subclass can override it to refuse values.
                if (ValidateSelectionIndexChange(lOldValue, value))
                {
                    m_refSelectionIndex = value;

                    HandleSelectionIndexChanged(lOldValue, m_refSelectionIndex);

                    NotifyPropertyChanged("SelectionIndex");
                    RaiseSelectionIndexChanged(lOldValue, m_refSelectionIndex);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<int> SelectionIndexChanged;
        protected void RaiseSelectionIndexChanged(int refOldValue, int refNewValue)
        {
            var lhEventHandler = SelectionIndexChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<int>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateSelectionIndexChange(int refOldValue, int refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// Running count when the editor is in the modes:
        ///   - <see cref="INDEX_MORE_TIMES"/>.
        /// </summary>
        protected long m_refFiniteValue = 1L;
        public long FiniteValue
        {
            get { return m_refFiniteValue; }
            set
            {
                var lOldValue = m_refFiniteValue;
                if (m_refFiniteValue != value)
                {
                    m_refFiniteValue = value;

                    // This is called before notification so that, in INDEX_MORE_TIMES mode,
                    // EditionValue already carries the new count when FiniteValue listeners run.
                    HandleFiniteValueChanged(lOldValue, m_refFiniteValue);

                    NotifyPropertyChanged("FiniteValue");
                    RaiseFiniteValueChanged(lOldValue, m_refFiniteValue);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<long> FiniteValueChanged;
        protected void RaiseFiniteValueChanged(long refOldValue, long refNewValue)
        {
            var lhEventHandler = FiniteValueChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<long>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// This is true only while SelectionIndex is INDEX_MORE_TIMES. HandleSelectionIndexChanged
        /// refreshes it after every accepted index change, including changes made while syncing
        /// from EditionValue.
        /// </summary>
        protected bool m_refIsMoreTimesValue;
        public bool IsMoreTimesValue
        {
            get { return m_refIsMoreTimesValue; }
            set
            {
                var lOldValue = m_refIsMoreTimesValue;
                if (ValidateIsMoreTimesValueChange(lOldValue, value))
                {
                    m_refIsMoreTimesValue = value;

                    HandleIsMoreTimesValueChanged(lOldValue, m_refIsMoreTimesValue);

                    NotifyPropertyChanged("IsMoreTimesValue");
                    RaiseIsMoreTimesValueChanged(lOldValue, m_refIsMoreTimesValue);
                }
            }
        }
        public event IFWPropertyChangedEventHandler<bool> IsMoreTimesValueChanged;
        protected void RaiseIsMoreTimesValueChanged(bool refOldValue, bool refNewValue)
        {
            var lhEventHandler = IsMoreTimesValueChanged;
            if (lhEventHandler != null)
            {
                lhEventHandler(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
            }
        }
        protected virtual bool ValidateIsMoreTimesValueChange(bool refOldValue, bool refRequestedValue)
        {
            return refRequestedValue != refOldValue;
        }

        #endregion // Properties

        public AnimationRunningCountArgumentEditor(IIFWServicesLocator refServicesLocator, DesignActionArgumentVM refDesignActionArgument) : base(refServicesLocator, refDesignActionArgument)
        {
        }

        /// <summary>
        /// Set while EditionValue is being mapped onto SelectionIndex and FiniteValue, so those
        /// setters do not write EditionValue back.
        /// </summary>
        protected bool m_bIgnoreInnerPropertiesChanges;
        /// <summary>
        /// Set while an inner property writes EditionValue, so HandleEditionValueChanged does not
        /// map that value back onto the inner properties.
        /// </summary>
        protected bool m_bIgnoreRunningCountEditionValueChanges;

        protected override object CoerceEditionValue(object refCandidate)
        {
            var lValue = refCandidate;
            try
            {
                // Counts below 1 become 1L; for example, 0 or -3 yields 1L. A count of 1 or more
                // returns the candidate object itself, not the converted long. Null, or a value
                // Convert.ToInt64 rejects, comes back unchanged because the catch is empty.
                if (refCandidate != null)
                {
                    var lCount = Convert.ToInt64(refCandidate);
                    if (lCount < 1L)
                    {
                        // This condition will happen when the user writes 0.
                        lValue = 1L;
                    }
                }
            }
            catch (Exception)
            {
            }
            return lValue;
        }

        protected override void HandleEditionValueChanged(object refOldValue, object refNewValue)
        {
            base.HandleEditionValueChanged(refOldValue, refNewValue);

            if (!m_bIgnoreRunningCountEditionValueChanges)
            {
                if (refNewValue != null)
                {
                    // While this flag is set, the inner setters below still run their handlers.
                    // HandleSelectionIndexChanged then only refreshes IsMoreTimesValue, and
                    // HandleFiniteValueChanged writes nothing.
                    m_bIgnoreInnerPropertiesChanges = true;
                    try
                    {
                        #region Update the inner properties
                        // Worked mapping: long.MaxValue selects INDEX_INDEFINITIVELY; 7 selects
                        // INDEX_MORE_TIMES with FiniteValue 7; 3 selects INDEX_3_TIMES. Counts of
                        // 0 or below match no branch and leave both properties as they were.
                        var lCount = Convert.ToInt64(refNewValue);
                        if (lCount == long.MaxValue)
                        {
                            SelectionIndex = INDEX_INDEFINITIVELY;
                            // Outside INDEX_MORE_TIMES, FiniteValue is reset to 6, the smallest
                            // count the next branch treats as more than five. Switching to
                            // INDEX_MORE_TIMES later therefore starts from 6.
                            FiniteValue = 6L;
                        }
                        else if (lCount > 5L)
                        {
                            SelectionIndex = INDEX_MORE_TIMES;
                            FiniteValue = lCount;
                        }
                        else if (lCount == 5L)
                        {
                            SelectionIndex = INDEX_5_TIMES;
                            FiniteValue = 6L;
                        }
                        else if (lCount == 4L)
                        {
                            SelectionIndex = INDEX_4_TIMES;
                            FiniteValue = 6L;
                        }
                        else if (lCount == 3L)
                        {
                            SelectionIndex = INDEX_3_TIMES;
                            FiniteValue = 6L;
                        }
                        else if (lCount == 2L)
                        {
                            SelectionIndex = INDEX_2_TIMES;
                            FiniteValue = 6L;
                        }
                        else if (lCount == 1L)
                        {
                            SelectionIndex = INDEX_ONE_TIME;
                            FiniteValue = 6L;
                        }
                        #endregion // Update the inner properties
                    }
                    catch (Exception)
                    {
                        // A value that cannot be converted falls back to the one-time selection.
                        SelectionIndex = INDEX_ONE_TIME;
                        FiniteValue = 6L;
                    }
                    m_bIgnoreInnerPropertiesChanges = false;
                }
            }
        }

        protected virtual void HandleSelectionIndexChanged(int refOldValue, int refNewValue)
        {
            if (!m_bIgnoreInnerPropertiesChanges)
            {
                // Maps the chosen index to a count and writes it under the guard. For example,
                // INDEX_4_TIMES writes 4 and INDEX_MORE_TIMES writes the current FiniteValue; any
                // other index leaves EditionValue untouched. Counts 1 to 5 are written as int, the
                // others as long.
                m_bIgnoreRunningCountEditionValueChanges = true;
                if (SelectionIndex == INDEX_ONE_TIME)
                {
                    EditionValue = 1;
                }
                else if (SelectionIndex == INDEX_2_TIMES)
                {
                    EditionValue = 2;
                }
                else if (SelectionIndex == INDEX_3_TIMES)
                {
                    EditionValue = 3;
                }
                else if (SelectionIndex == INDEX_4_TIMES)
                {
                    EditionValue = 4;
                }
                else if (SelectionIndex == INDEX_5_TIMES)
                {
                    EditionValue = 5;
                }
                else if (SelectionIndex == INDEX_MORE_TIMES)
                {
                    EditionValue = FiniteValue;
                }
                else if (SelectionIndex == INDEX_INDEFINITIVELY)
                {
                    EditionValue = long.MaxValue;
                }
                m_bIgnoreRunningCountEditionValueChanges = false;
            }
            // This runs even when the change came from EditionValue, so IsMoreTimesValue follows
            // SelectionIndex in both directions.
            IsMoreTimesValue = (SelectionIndex == INDEX_MORE_TIMES);
        }

        protected virtual void HandleFiniteValueChanged(long refOldValue, long refNewValue)
        {
            // Only in INDEX_MORE_TIMES mode does FiniteValue feed EditionValue, so the resets to 6
            // made for other modes never change the stored count.
            if (!m_bIgnoreInnerPropertiesChanges && SelectionIndex == INDEX_MORE_TIMES)
            {
                m_bIgnoreRunningCountEditionValueChanges = true;
                EditionValue = FiniteValue;
                m_bIgnoreRunningCountEditionValueChanges = false;
            }
        }

        /// <summary>
        /// An empty hook, called on each accepted IsMoreTimesValue change before notification;
        /// subclasses can override it.
        /// </summary>
        protected virtual void HandleIsMoreTimesValueChanged(bool refOldValue, bool refNewValue)
        {
        }
    }
}
