/*
 * Keeps, for one owner composite, a collection of detail view models for those design properties
 * whose value is a binding with an original chain root. The collection is an
 * IFWSynchronizedCollection built over the composite's "Properties", with three callbacks. One
 * evaluates whether a property qualifies, one creates a detail of a type chosen from the chain
 * root's type, and one disposes a removed detail. Changing OwnerComposite disposes the previous
 * collection and builds a new one. Dispose clears the owner, so the last collection is disposed
 * through the same path.
 */
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.SystemCore;

namespace SellaNex.Composer.Common.Referencing.CrossReferences
{
  public class CrossReferenceBindingsDetailsVM : IFWViewModel
  {
    #region Properties
  
    protected DesignLocalCompositeVM m_refOwnerComposite = null;
    public DesignLocalCompositeVM OwnerComposite
    {
      get { return m_refOwnerComposite; }
      set
      {
        DesignLocalCompositeVM refOldValue = m_refOwnerComposite;

        // Reassigning the same composite keeps the existing collection instead of rebuilding it.
        if(m_refOwnerComposite != value)
        {
          m_refOwnerComposite = value;
          HandleOwnerCompositeChanged(refOldValue, m_refOwnerComposite);
          NotifyPropertyChanged("OwnerComposite");
          RaiseOwnerCompositeChanged(refOldValue, m_refOwnerComposite);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<DesignLocalCompositeVM> OwnerCompositeChanged;

    protected void RaiseOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
    {
      if(OwnerCompositeChanged != null)
        OwnerCompositeChanged(this, new IFWPropertyChangedEventArgs<DesignLocalCompositeVM>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Set only by HandleOwnerCompositeChanged here, so it is non-null exactly when OwnerComposite
    /// is non-null.
    /// </summary>
    protected IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> m_refBindings = null;
    public IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> Bindings
    {
      get { return m_refBindings; }
      set
      {
        IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> refOldValue = m_refBindings;

        if(m_refBindings != value)
        {
          m_refBindings = value;
          HandleBindingsChanged(refOldValue, m_refBindings);
          NotifyPropertyChanged("Bindings");
          RaiseBindingsChanged(refOldValue, m_refBindings);
        }
      }
    }

    public event IFWPropertyChangedEventHandler<IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM>> BindingsChanged;

    protected void RaiseBindingsChanged(IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> refOldValue, 
                                        IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> refNewValue)
    {
      if(BindingsChanged != null)
        BindingsChanged(this, new IFWPropertyChangedEventArgs<IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM>>(refOldValue, refNewValue));
    }

    public IIFWServicesLocator ServicesLocator { get; protected set; }

    #endregion

    /// <summary>
    /// Assigning OwnerComposite here runs the hook, so Bindings is built during construction
    /// whenever refComposite is non-null.
    /// </summary>
    public CrossReferenceBindingsDetailsVM(IIFWServicesLocator refServicesLocator, DesignLocalCompositeVM refComposite)
    {
      ServicesLocator = refServicesLocator;
      OwnerComposite = refComposite;
    }

    #region Update
    protected virtual void HandleOwnerCompositeChanged(DesignLocalCompositeVM refOldValue, DesignLocalCompositeVM refNewValue)
    {
      // This relies on Bindings being non-null whenever the old owner was. That holds because the
      // branch below creates it for every non-null owner.
      if(refOldValue != null)
      {
        // The old collection is disposed before the reference is dropped and the replacement is
        // built.
        Bindings.Dispose();
        Bindings = null;
      }

      if(refNewValue != null)
      {
        // The field already holds refNewValue at this point, so the factory callback can read
        // OwnerComposite.
        Bindings = new IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM>(refNewValue, "Properties",BindingDetailEvaluationDelegate, CreateBindingDetailForDesignProperty, FinalizeRemoveBindingDetail);
      }
    }

    protected virtual void HandleBindingsChanged(IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> refOldValue, IFWSynchronizedCollection<DesignPropertyVM, CrossReferencePropertyBindingDetailVM> refNewValue)
    {
    }
    #endregion

    #region Bindings
    /// <summary>
    /// Four value types are accepted, but true is returned only when the value's original chain
    /// root is non-null. For example, a converter binding whose chain root is a composite binding
    /// passes this check.
    /// </summary>
    protected virtual bool BindingDetailEvaluationDelegate(DesignPropertyVM refSource)
    {
      if(refSource.Value != null)
      {
        if(((refSource.Value is DesignCompositeBindingValueVM) || 
            (refSource.Value is DesignContextPropertyFetchingValueVM) ||
            (refSource.Value is DesignCmsResourceValueVM) ||
            (refSource.Value is DesignConverterBindingValueVM)))
        {
          // This cast is reached only for the four types tested above.
          return (refSource.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot() != null;
        }
      }

      return false;
    }

    protected virtual CrossReferencePropertyBindingDetailVM CreateBindingDetailForDesignProperty(DesignPropertyVM refSource)
    {
      // The root is fetched again rather than shared with the evaluation callback. A root that is
      // none of the three types below makes this return null.
      DesignBindingValueVM refValue = (refSource.Value as DesignBindingValueVM).GetOriginalBindingsChainsRoot();

      if(refValue is DesignCompositeBindingValueVM)
      {
        return new CrossReferenceBoundToCompositeDetailVM(ServicesLocator, OwnerComposite, refSource);
      }
      else if(refValue is DesignContextPropertyFetchingValueVM)
      {
        return new CrossReferenceBoundToDataContextDetailVM(ServicesLocator, OwnerComposite, refSource);
      }
      else if(refValue is DesignCmsResourceValueVM)
      {
        return new CrossReferenceBoundToCmsDataStoreDetailVM(ServicesLocator, OwnerComposite, refSource);
      }

      return null;
    }

    /// <summary>
    /// Each detail removed from the collection is disposed here.
    /// </summary>
    protected virtual void FinalizeRemoveBindingDetail(CrossReferencePropertyBindingDetailVM refElement)
    {
      refElement.Dispose();
    }
    #endregion


    #region Disposing
    /// <summary>
    /// Nulling the owner makes HandleOwnerCompositeChanged dispose the current Bindings collection
    /// before base disposal.
    /// </summary>
    public override void Dispose()
    {
      OwnerComposite = null;
      base.Dispose();
    }
    #endregion
  }
}
