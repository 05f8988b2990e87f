using System;
using System.Windows;
using SellaNex.Assets.Collections.CollectionViews;
using SellaNex.Events;

namespace SellaNex.Assets.Collections.CollectionViewControls
{
    /// <summary>
    /// Abstract class for all collection views, that can focus on an item.
    /// It requested a listbox named 'PART_List', that contains graphical elements which represent the collection items.
    /// The focus item is defined by the SelectedIndex property of the listbox.
    /// The element can move when the user does some manipulation around.
    /// The scroll is defined by the ScrollBy property of the collection views.
    /// </summary>
    /// <typeparam name="T">The type of the collection views, expected to inherit from IFWAbstractFocusCollectionViewVM.</typeparam>
    public abstract class IFWAbstractFocusCollectionViewControl<T> : IFWAbstractIndexCollectionViewControl<T> where T : IFWAbstractFocusCollectionViewVM
    {
        /// <summary>
        /// Subscribed here for the control's lifetime and removed in Dispose.
        /// </summary>
        protected IFWAbstractFocusCollectionViewControl()
        {
            IsSynchronizedChanged += OnIsSynchronizedChanged;
        }

        protected virtual void OnIsSynchronizedChanged(object sender, IFWGenericRoutedEventArgs<bool, bool> args)
        {
            if (Collection != null)
            {
                // SecondParam carries the new synchronisation state, which is passed on to the
                // collection.
                Collection.IsCollectionViewControlSynchronized = args.SecondParam;
            }
        }

        protected override void OnTypedInterfaceChanged(T refOldValue, T refNewValue)
        {
            if (refOldValue != null)
            {
                refOldValue.GoToPreviousRequested -= OnAssetViewVMGoToPreviousRequested;
                refOldValue.GoToNextRequested -= OnAssetViewVMGoToNextRequested;
            }

            base.OnTypedInterfaceChanged(refOldValue, refNewValue);

            if (refNewValue != null)
            {
                refNewValue.GoToPreviousRequested += OnAssetViewVMGoToPreviousRequested;
                refNewValue.GoToNextRequested += OnAssetViewVMGoToNextRequested;
            }
        }

        protected virtual void OnAssetViewVMGoToPreviousRequested(object sender, EventArgs e)
        {
            Previous();
        }

        protected virtual void OnAssetViewVMGoToNextRequested(object sender, EventArgs e)
        {
            Next();
        }
        protected override void OnPARTPreviousBtnClick(object sender, RoutedEventArgs e)
        {
            Previous();
        }
        protected override void OnPARTNextBtnClick(object sender, RoutedEventArgs e)
        {
            Next();
        }

		/// <summary>
		/// With IsLoop, the move wraps. Example: with 5 items, index 1 and ScrollBy 3 give 1 - 3 =
		/// -2, which becomes 5 - 2 = 3. Without IsLoop, or with an empty list, the index stops at
		/// 0.
		/// </summary>
		public virtual void Previous()
        {
            if (TypedInterface != null && m_refPARTList != null)
            {
                int nNewIndex;

                if (IsLoop && m_refPARTList.Items.Count > 0)
                {
                    // % binds tighter than -, so only ScrollBy is reduced modulo Count. Because
                    // ScrollBy % Count is less than Count, one addition of Count brings a negative
                    // index back into range.
                    nNewIndex = m_refPARTList.SelectedIndex - TypedInterface.ScrollBy % m_refPARTList.Items.Count;
                    if (nNewIndex < 0)
                    {
                        nNewIndex = m_refPARTList.Items.Count + nNewIndex;
                    }
                }
                else
                {
                    nNewIndex = Math.Max(m_refPARTList.SelectedIndex - TypedInterface.ScrollBy, 0);
                }

                m_refPARTList.SelectedIndex = nNewIndex;
            }
        }
        /// <summary>
        /// With IsLoop, the move wraps. Example: with 5 items, index 3 and ScrollBy 3 give 6 % 5 =
        /// 1. Without IsLoop, the index stops at the last item, Count - 1.
        /// </summary>
        public virtual void Next()
        {
            if (TypedInterface != null && m_refPARTList != null)
            {
                int nNewIndex;

                if (IsLoop && m_refPARTList.Items.Count > 0)
                {
                    nNewIndex = (m_refPARTList.SelectedIndex + TypedInterface.ScrollBy) % m_refPARTList.Items.Count;
                }
                else
                {
                    nNewIndex =  Math.Min(m_refPARTList.SelectedIndex + TypedInterface.ScrollBy, m_refPARTList.Items.Count - 1);
                }

                m_refPARTList.SelectedIndex = nNewIndex;
            }
        }

        public override void Dispose()
        {
            IsSynchronizedChanged -= OnIsSynchronizedChanged;
            base.Dispose();
        }
    }
}
