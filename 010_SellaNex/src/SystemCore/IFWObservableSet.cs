namespace SellaNex.SystemCore
{
    /// <summary>
    /// Observable collection that holds each item at most once: adding or inserting an item that
    /// is already there does nothing, and replacing an item by one held at another index does
    /// nothing either.
    /// </summary>
    public class IFWObservableSet<T> : IFWObservableCollection<T>
    {
        public IFWObservableSet()
        {
        }

        protected override void InsertItem(int index, T item)
        {
            if (Contains(item))
                return;

            base.InsertItem(index, item);
        }

        protected override void SetItem(int index, T item)
        {
            int iCurrentIndex = IndexOf(item);
            if (iCurrentIndex >= 0 && iCurrentIndex != index)
                return;

            base.SetItem(index, item);
        }
    }
}
