/*
 * Declares a domain component that holds an HTML string in Content. Changing its value stores the
 * new text, sends a property-change notification and raises ContentChanged as a direct-routed tree
 * event. Its icon is the text media icon. Dispose sets Content to null before the base disposal
 * runs.
 */
using SellaNex.Assets.Attributes;
using SellaNex.Assets.Medias.Contracts;
using SellaNex.Assets.Medias.Common;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Common;
using SellaNex.Interfaces;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel.TreeViewModel;
using System.ComponentModel;
using SellaNex.Assets.DomainComponents;
using SellaNex.Attributes;

namespace SellaNex.Assets.Medias.DomainComponents
{
    [IFWDomainComponentDefinition(Name = "HTML5Greybox", DefaultContractType = typeof(IIFWHTML5GreyboxContract))]
    [IFWComposer(DisplayedName = "HTML5 Greybox", IsBrowsable = true)]
    public class IFWHTML5GreyboxDCVM : IFWDomainComponentVM, IIFWHTML5GreyboxContract, IIFWIconable
    {
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "HTML content", IsBrowsable = true, Category = "Content")]
        public string Content
        {
            get
            {
                return m_refContent;
            }
            set
            {
                // Strings compare by value, so assigning identical text raises neither the
                // notification nor the tree event.
                if (m_refContent != value)
                {
                    m_refContent = value;

                    NotifyPropertyChanged("Content");
                    RaiseEvent(new IFWTreeEventArgs(ContentChangedTreeEvent, this));
                }
            }
        }
        /// <summary>
        /// Starts as an empty string, not null, so reading Content before any assignment gives "".
        /// </summary>
        protected string m_refContent = "";

        public virtual IFWIcon Icon
        {
            get { return IFWMediaIcons.Text; }
        }

        /// <summary>
        /// One static event object is shared by every instance. The ContentChanged add and remove
        /// accessors register handlers against it through the tree handler methods, rather than
        /// storing a delegate.
        /// </summary>
        public static IFWTreeEvent ContentChangedTreeEvent = new IFWTreeEvent(nameof(ContentChanged), IFWRoutingMode.Direct);
        [IFWViewModelInterfaceTreeEvent(RoutingMode = IFWRoutingMode.Direct)]
        [IFWViewModelInterfaceEvent(Description = "Evenement raised when the HTML5 content has changed")]
        public event IFWTreeEventHandler ContentChanged
        {
            add
            {
                AddTreeEventHandler(ContentChangedTreeEvent, value);
            }
            remove
            {
                RemoveTreeEventHandler(ContentChangedTreeEvent, value);
            }
        }

        public override void Dispose()
        {
            // Clearing through the property, rather than the field, means listeners receive a
            // final ContentChanged before the base disposal runs. They receive nothing if Content
            // was already null.
            Content = null;

            base.Dispose();
        }
    }
}
