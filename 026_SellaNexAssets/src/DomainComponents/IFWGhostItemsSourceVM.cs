/*
 * Keeps a resizable list of placeholder "Ghost" view models and exposes it as a paged data source.
 * Setting Count adds or removes ghosts, then raises PropertyChanged, CountChanged, and DataAdded
 * or DataRemoved. New ghosts are created through the domain components library found via
 * ServicesLocator, and each one gets a "GHOST" reference. Shrinking takes ghosts off the end and
 * drops that reference. Both GetData overloads and GetItemAt read index ranges of the list under a
 * lock on it. Dispose sets Count to zero, which releases the ghosts before base disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaNex.SystemCore;
using SellaNex.Interfaces;
using SellaNex.Assets.Contracts.EventArgs;
using SellaNex.Assets.Contracts;
using SellaNex.Assets.Infos;
using SellaNex.Assets.Services;
using SellaNex.MVVM.ViewModel.TreeViewModel;

namespace SellaNex.Assets.DomainComponents
{
  public class IFWGhostItemsSourceVM : IFWDomainComponentVM, 
    IIFWDataSourceContract, IIFWItemsCollection
  {
    #region Count

    public long Count
    {
      get { return m_refCount; }
      set
      {
        long __oldValue = m_refCount;
        // The default hook rejects an unchanged value, so setting 3 when Count is already 3
        // changes nothing and raises no events.
        if (ValidateCountChange(__oldValue, value))
        {
          m_refCount = value;
          // The list is resized before any notification, so a handler that calls GetData already
          // sees the new ghosts.
          HandleCountChanged(__oldValue, m_refCount);

          NotifyPropertyChanged("Count");

          RaiseCountChanged(__oldValue, m_refCount);
        }
      }
    }

    private IFWTreeEventHandler<IFWCountChangedEventArgs> m_dlgCountChanged;
    public event IFWTreeEventHandler<IFWCountChangedEventArgs> CountChanged
    {
      // Lock-free subscription: combine onto a snapshot, and retry whenever CompareExchange finds
      // that another thread replaced the delegate in between.
      add
      {
        IFWTreeEventHandler<IFWCountChangedEventArgs> handler_old = m_dlgCountChanged;
        IFWTreeEventHandler<IFWCountChangedEventArgs> handler_assumed;
        do
        {
          handler_assumed = handler_old;
          IFWTreeEventHandler<IFWCountChangedEventArgs> handler_new = (IFWTreeEventHandler<IFWCountChangedEventArgs>)Delegate.Combine(handler_assumed, value);
          handler_old = System.Threading.Interlocked.CompareExchange(ref m_dlgCountChanged, handler_new, handler_assumed);
        }
        while (handler_old != handler_assumed);
      }
      remove
      {
        IFWTreeEventHandler<IFWCountChangedEventArgs> handler_old = m_dlgCountChanged;
        IFWTreeEventHandler<IFWCountChangedEventArgs> handler_assumed;
        do
        {
          handler_assumed = handler_old;
          IFWTreeEventHandler<IFWCountChangedEventArgs> handler_new = (IFWTreeEventHandler<IFWCountChangedEventArgs>)Delegate.Remove(handler_assumed, value);
          handler_old = System.Threading.Interlocked.CompareExchange(ref m_dlgCountChanged, handler_new, handler_assumed);
        }
        while (handler_old != handler_assumed);
      }
    }

    /// <summary>
    /// CountChanged fires first, then one range event for the difference. Going from 2 to 5 raises
    /// DataAdded(2, 3), and going from 5 to 2 raises DataRemoved(2, 3).
    /// </summary>
    protected void RaiseCountChanged(long refOldValue, long refNewValue)
    {
      if (m_dlgCountChanged != null)
        m_dlgCountChanged.Invoke(this, new IFWCountChangedEventArgs(this, refNewValue));

      // An equal old and new value would fall into the else branch with a count of 0, but the
      // default validation never lets that reach here.
      if (refNewValue > refOldValue)
        RaiseDataAdded(refOldValue, refNewValue - refOldValue);
      else
        RaiseDataRemoved(refNewValue, refOldValue - refNewValue);
    }

    #region Hook

    protected virtual bool ValidateCountChange(long refOldValue, long refRequestedValue)
    {
      return refOldValue != refRequestedValue;
    }

    protected virtual void HandleCountChanged(long refOldValue, long refNewValue)
    {
      lock (m_lstGhosts)
      {
        if (refNewValue > refOldValue)
        {
         // The "Ghost" infos are resolved once per increase and reused for every ghost that is
         // created.
         IFWDomainComponentInfos __args = 
            this.ServicesLocator.
            Resolve < IIFWDomainComponentsLibrary>().
            GetInfos("Ghost");

          for (int i = 0; i < (refNewValue - refOldValue); i++)
          {
            IFWDomainComponentVM __ghostItemVM = this.ServicesLocator.Resolve < IIFWDomainComponentsLibrary>().Create(__args);

            m_lstGhosts.Add(__ghostItemVM);

            __ghostItemVM.AddReference("GHOST");
          }
        }
        else
        {
          for (int i = 0; i < (refOldValue - refNewValue); i++)
          {
              // Ghosts are removed from the end, so the indices of the remaining ghosts stay
              // valid. Last() needs a non-empty list, so the list must hold at least as many
              // ghosts as the decrease.
              IIFWContract __ghostItemVM = m_lstGhosts.Last();
              m_lstGhosts.Remove(__ghostItemVM);

              __ghostItemVM.RemoveReference("GHOST");//Releasing the ghost 
          }
        }
      }
    }

    #endregion

    protected long m_refCount;

    #endregion

    #region IIFWDataSourceContract Members

    /// <summary>
    /// Ghost items are always indexed from zero.
    /// </summary>
    public long StartIndex
    {
      get { return 0; }
    }

    #region Data Received

    public event IFWTreeEventHandler<IFWDataAddedEventArgs> DataAdded 
    {
      // Unlike CountChanged, these events go through the tree event handlers and are raised with
      // RaiseEvent.
      add { AddTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
      remove { RemoveTreeEventHandler(IFWDataAddedEventArgs.Event, value); }
    }

    protected void RaiseDataAdded(long nStartIndex, long nItemsCount)
    {
      RaiseEvent(new IFWDataAddedEventArgs(this, nStartIndex, nItemsCount));
    }

    public event IFWTreeEventHandler<IFWDataRemovedEventArgs> DataRemoved
    {
      add { AddTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
      remove { RemoveTreeEventHandler(IFWDataRemovedEventArgs.Event, value); }
    }

    protected void RaiseDataRemoved(long nStartIndex, long nItemsCount)
    {
      RaiseEvent(new IFWDataRemovedEventArgs(this, nStartIndex, nItemsCount));
    }

    public event IFWTreeEventHandler<IFWDataResetEventArgs> DataReset
    {
      add { AddTreeEventHandler(IFWDataResetEventArgs.Event, value); }
      remove { RemoveTreeEventHandler(IFWDataResetEventArgs.Event, value); }
    }

    protected void RaiseDataReset()
    {
      RaiseEvent(new IFWDataResetEventArgs(this));
    }

    #endregion

    #endregion

    #region IIFWDataProviderContract Members 


    protected List<IIFWContract> m_lstGhosts = new List<IIFWContract>();
    /// <summary>
    /// Returns null only when nStartIndex is greater than Count; a start equal to Count gives an
    /// empty list. Ranges past the end are cut short: with 4 ghosts, GetData(3, 5) returns one
    /// item.
    /// </summary>
    public List<IIFWContract> GetData(long nStartIndex, long nItemsCount)
    {
      if (nStartIndex > Count)
        return null;

      List<IIFWContract> __lst = new List<IIFWContract>();

      lock (m_lstGhosts)
      {
        for (int i = 0; i < nItemsCount; i++)
        {
          int nCurrentIndex = (int)(nStartIndex + i);
          if (nCurrentIndex >= m_lstGhosts.Count)
            break;

          __lst.Add(m_lstGhosts[nCurrentIndex]);
        }
      }

      return __lst;
    }

    #endregion

    #region IFWItemsCollection

    public object GetItemAt(long nIndex)
    {
      List<IIFWContract> __lst = GetData(nIndex, 1);
      // An out-of-range index gives null, through either the null list or an empty one.
      return __lst == null ? null : __lst.FirstOrDefault();
    }

    #endregion

    #region IIFWDataProviderService Members

    /// <summary>
    /// Answers synchronously: the callback runs before this returns, and a null result is reported
    /// as eOutOfRange.
    /// </summary>
    public void GetData(long nQueryId, long nStartIndex, long nItemsCount, DataRetrievedDelegate dlgCallback)
    {
      List<IIFWContract> __lstData = GetData(nStartIndex, nItemsCount);

      if (__lstData != null)
        dlgCallback(nQueryId, GetDataResults.eSuccess, nStartIndex, __lstData);
      else
        dlgCallback(nQueryId, GetDataResults.eOutOfRange, nStartIndex, null);
    }

    /// <summary>
    /// There is nothing to cancel, because GetData invokes the callback before it returns.
    /// </summary>
    public void CancelRequest(long nQueryId)
    {
    }

    #endregion

    #region IIFWDisposable Members

    public override void Dispose()
    {
      // Going through the Count setter releases each ghost's "GHOST" reference and raises the
      // change events before base disposal.
      this.Count=0;

      base.Dispose();
    }

    #endregion
  }
}
