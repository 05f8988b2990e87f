/*
 * Exposes a WPF DocumentPageView, which shows one page of a vectorial document, as a view model
 * whose state changes are observable. When a view is assigned, the class subscribes to its
 * PageConnected event; the first time that event fires, the handler unsubscribes itself and sets
 * IsLoaded to true. Source, OriginalSource, IsLoaded and IsVisible call NotifyPropertyChanged and
 * then raise a typed event carrying the old and new values, while IsFailed and PageNumber only
 * notify. Dispose removes the PageConnected subscription from the current view.
 */
#region Using Directives

using SellaNex.MVVM.ViewModel; // IFWViewModel
using System.Windows.Controls.Primitives; // DocumentPageView

using SellaNex.Assets.Attributes; // IFWDomainComponentDefinitionAttribute
using SellaNex.Assets.Medias.Contracts; // IIFWDocumentPageContract
using SellaNex.Attributes; // IFWComposerAttribute
using SellaNex.Assets.DomainComponents;
using System;

#endregion // Using Directives

namespace SellaNex.Assets.Medias.DomainComponents
{

    /// <summary>
    /// Class which expose the DocumentPageView for mvvm.
    /// </summary>
    /// <remarks>Used by all vectorial document</remarks>
    [IFWDomainComponentDefinition(Name = "VectorialDocumentPage", DefaultContractType = typeof(IIFWDocumentPageContract))]
    [IFWComposer(DisplayedName = "VectorialDocumentPage", IsBrowsable = false)]
    public class IFWVectorialDocumentPageDCVM : IFWDomainComponentVM, IIFWDocumentPageContract
    {

    #region Members

    /// <summary>
    /// Backing field for PageView; it is written only by the PageView setter, so subscriptions
    /// always follow the view that is currently assigned.
    /// </summary>
    private DocumentPageView m_refPageView;

//<editor-fold defaultstate="collapsed" desc="PageView">

    /// <summary>
    /// Gets or sets the IFWPageView.
    /// </summary>
    /// <value>
    /// The IFWPageView.
    /// </value>
    public DocumentPageView PageView
    {
        get { return m_refPageView; }
        set
        {
            var refOldValue = m_refPageView;
            // Rejected assignments, such as assigning the same view again, skip the resubscription
            // and the notification.
            if (ValidatePageViewChange(refOldValue, value))
            {
                m_refPageView = value;
                // Runs after the field is updated, so the old view is detached and the new view is
                // attached before listeners hear about the change.
                HandlePageViewChanged(refOldValue, m_refPageView);
                NotifyPropertyChanged("PageView");
            }
        }
    }

    protected virtual bool ValidatePageViewChange(DocumentPageView refOldValue, DocumentPageView refRequestedValue)
    {
        // DocumentPageView does not overload ==, so this is a reference comparison: assigning the
        // same instance again returns false, which keeps OnPageConnected from being subscribed
        // twice to one view.
        return !(refOldValue == refRequestedValue);
    }

    protected virtual void HandlePageViewChanged(DocumentPageView refOldValue, DocumentPageView refNewValue)
    {
        // Detaching from the old view stops a view that was replaced from later marking this page
        // as loaded.
        if (refOldValue != null)
            refOldValue.PageConnected -= OnPageConnected;
        if (refNewValue != null)
            refNewValue.PageConnected += OnPageConnected;
    }

    /// <summary>
    /// Acts as a one-shot handler for the first connection of each assigned view.
    /// </summary>
    protected void OnPageConnected(object sender, EventArgs e)
    {
        // The handler detaches itself, so later PageConnected events from the same view do not run
        // it again.
        if (sender != null && (sender is DocumentPageView))
            (sender as DocumentPageView).PageConnected -= OnPageConnected;
        else
            Console.WriteLine(GetType() + "::OnPageConnected: sender is not a DocumentPageView");
        // Runs even when the sender is not a DocumentPageView, so IsLoaded becomes true in either
        // branch.
        IsLoaded = true;
    }

//</editor-fold>

    protected string m_refSource = string.Empty;
//<editor-fold defaultstate="collapsed" desc="Source">

    /// <summary>
    /// Gets or sets the Uri of the source for the page.
    /// </summary>
    public string Source
    {
        get { return m_refSource; }
        set
        {
            string refOldValue = m_refSource;
            if (m_refSource != value)
            {
                m_refSource = value;
                // Runs before the Source notification, so OriginalSource listeners hear their
                // change first.
                HandleSourceChanged(refOldValue, m_refSource);
                NotifyPropertyChanged("Source");
                RaiseSourceChanged(refOldValue, m_refSource);
            }
        }
    }

    public event IFWPropertyChangedEventHandler<string> SourceChanged;

    protected void RaiseSourceChanged(string refOldValue, string refNewValue)
    {
        if (SourceChanged != null)
            SourceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Example: Source moving from "" to "p1" sets OriginalSource to "p1"; a later change to "p2"
    /// leaves OriginalSource at "p1". If Source is reset to empty and then set again,
    /// OriginalSource takes the new value.
    /// </summary>
    protected void HandleSourceChanged(string refOldValue, string refNewValue)
    {
        if (String.IsNullOrEmpty(refOldValue))
            OriginalSource = refNewValue;
    }

//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="OriginalSource">

    /// <summary>
    /// The origin source uri of the loaded page. In case of resume, this value will be used.
    /// </summary>
    protected string m_refOriginalSource = string.Empty;
    public string OriginalSource
    {
        get { return m_refOriginalSource; }
        set
        {
            string refOldValue = m_refOriginalSource;
            if (m_refOriginalSource != value)
            {
                m_refOriginalSource = value;
                HandleOriginalSourceChanged(refOldValue, m_refOriginalSource);
                NotifyPropertyChanged("OriginalSource");
                RaiseOriginalSourceChanged(refOldValue, m_refOriginalSource);
            }
        }
    }

    public event IFWPropertyChangedEventHandler<string> OriginalSourceChanged;

    protected void RaiseOriginalSourceChanged(string refOldValue, string refNewValue)
    {
        if (OriginalSourceChanged != null)
            OriginalSourceChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    /// <summary>
    /// Empty hook, kept so that the OriginalSource setter has the same shape as the other setters.
    /// </summary>
    protected void HandleOriginalSourceChanged(string refOldValue, string refNewValue)
    {
    }

//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="IsLoaded">
    protected bool m_refIsLoaded = false;
    /// <summary>
    /// Indicates if the page is done loading.
    /// </summary>
    public bool IsLoaded
    {
        get { return m_refIsLoaded; }
        set
        {
            bool refOldValue = m_refIsLoaded;
            if (m_refIsLoaded != value)
            {
                m_refIsLoaded = value;
                NotifyPropertyChanged("IsLoaded");
                // IsLoaded has no validation or handle hook; any change of value notifies and
                // raises the event.
                RaiseIsLoadedChanged(refOldValue, m_refIsLoaded);
            }
        }
    }

    public event IFWPropertyChangedEventHandler<bool> IsLoadedChanged;

    protected void RaiseIsLoadedChanged(bool refOldValue, bool refNewValue)
    {
        if (IsLoadedChanged != null)
            IsLoadedChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }

//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="IsFailed">
    protected bool m_refIsFailed = false;
    /// <summary>
    /// Indicates if the document failed to load.
    /// </summary>
    public bool IsFailed
    {
        get { return m_refIsFailed; }
        set
        {
            if (m_refIsFailed != value)
            {
                m_refIsFailed = value;
                NotifyPropertyChanged("IsFailed");
            }
        }
    }

//</editor-fold>

//<editor-fold defaultstate="collapsed" desc="PageNumber">
    protected int m_refPageNumber = -1;
    /// <summary>
    /// Gets the page number.
    /// </summary>
    public int PageNumber
    {
        // The field starts at -1, and that value stays until a page number is assigned.
        get { return m_refPageNumber; }
        set
        {
            if (m_refPageNumber != value)
            {
                m_refPageNumber = value;
                NotifyPropertyChanged("PageNumber");
            }
        }
    }

//</editor-fold>

    #endregion // Members

    #region Properties

//<editor-fold defaultstate="collapsed" desc="IsVisible">
    protected bool m_refIsVisible = false;
    /// <summary>
    /// Gets or sets the IsVisible property of the page.
    /// </summary>
    public bool IsVisible
    {
        get { return m_refIsVisible; }
        set
        {
            var refOldValue = m_refIsVisible;
            // The validation hook is virtual, so a subclass can veto a visibility change; a vetoed
            // change neither stores the value nor notifies.
            if (ValidateIsVisibleChange(refOldValue, value))
            {
                m_refIsVisible = value;
                HandleIsVisibleChanged(refOldValue, m_refIsVisible);
                NotifyPropertyChanged("IsVisible");
                RaiseIsVisibleChanged(refOldValue, m_refIsVisible);
            }
        }
    }

    public event IFWPropertyChangedEventHandler<bool> IsVisibleChanged;

    protected void RaiseIsVisibleChanged(bool refOldValue, bool refNewValue)
    {
        if (IsVisibleChanged != null)
            IsVisibleChanged(this, new IFWPropertyChangedEventArgs<bool>(refOldValue, refNewValue));
    }

    protected virtual bool ValidateIsVisibleChange(bool refOldValue, bool refRequestedValue)
    {
        // Returns true only when the requested value differs from the current one.
        return (refOldValue == refRequestedValue) ? false : true;
    }

    /// <summary>
    /// Empty virtual hook, called after the field is stored and before notification.
    /// </summary>
    protected virtual void HandleIsVisibleChanged(bool refOldValue, bool refNewValue) { }

//</editor-fold>

    #endregion // Properties

    #region Dispose

    public override void Dispose()
    {
        // The base is disposed first; after that the remaining PageConnected subscription, if any,
        // is removed so the view stops calling into this instance.
        base.Dispose();

        // Removing a handler that was already removed by OnPageConnected has no effect, so this is
        // correct whether or not the page has connected.
        if (PageView != null)
            PageView.PageConnected -= OnPageConnected;
    }

    #endregion // Dispose
    }
}
