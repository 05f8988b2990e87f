/*
 * Keeps three sublists (images, videos and documents) in step with the export selection's items,
 * so a view can show the selection split by media type. When items are added, each URI is resolved
 * through a resolver taken from the services locator, and the first resolution's component name
 * picks its sublist and is stored as its MediaType. Removed items are taken out of the sublist
 * named by that stored MediaType, and a Reset clears all three. Each sublist property goes through
 * a validate, reference-count, notify and raise sequence, and Dispose nulls all three through
 * those setters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.SystemCore.Reflection;

using SellaNex.Assets.Contracts;
using SellaNex.Assets.Services;
using SellaNex.Assets.Services.UriResolving;
using SellaNex.Assets.DomainComponents;
using SellaNex.Dynamic;

namespace SellaNex.Assets.ExternalAssets.Export
{
    public class IFWExportUriSelectionList : IFWExportSelectionList<IFWExportedUri>
    {
        #region [Images]

        #region {Fields}
        /// <summary>
        /// Sublist of exported URIs resolved as images; it is created on the first image added, and
        /// the reference it holds is taken in HandleImagesChanged.
        /// </summary>
        protected IFWSimpleDataSourceVM m_refImages;
        #endregion

        #region {Properties}
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Images", Description = "Indicates images selected for export", IsBrowsable = false)]
        public IFWSimpleDataSourceVM Images
        {
            get { return m_refImages; }
            set
            {
                // The previous value is kept so the handler and the typed event receive both the
                // old and the new sublist.
                IFWSimpleDataSourceVM _refOldValue = m_refImages;
                // Assigning the value already held does nothing, so reference counts are not
                // changed twice and no notifications fire.
                if (ValidateImagesChange(_refOldValue, value))
                {
                    m_refImages = value;
                    // The field is updated before the handler and both notifications run, so
                    // listeners reading Images already see the new sublist.
                    HandleImagesChanged(_refOldValue, m_refImages);
                    NotifyPropertyChanged("Images");
                    RaiseImagesChanged(_refOldValue, m_refImages);
                }
            } 
        }
        #endregion

        
        #region {Events}
        public event IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> ImagesChanged;
        protected void RaiseImagesChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            // The delegate is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null invocation.
            IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> _propertyImagesChanged = ImagesChanged;
            if (_propertyImagesChanged != null)
                _propertyImagesChanged(this, new IFWPropertyChangedEventArgs<IFWSimpleDataSourceVM>(refOldValue, refNewValue));
        }
        #endregion   
        
        #region {Methods}
        protected virtual bool ValidateImagesChange(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refRequestedValue)
        {
            // Uses the != operator between the two values; overrides can add further conditions
            // for rejecting a change.
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleImagesChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            // Moving from sublist A to B calls A.RemoveReference and then B.AddReference; setting
            // null only releases A, and setting from null only takes B.
            if (refOldValue != null) refOldValue.RemoveReference();
            if(refNewValue != null) refNewValue.AddReference();
        }
        #endregion    
   
        #endregion

        #region [Videos]

        #region {Fields}
        /// <summary>
        /// Sublist for URIs resolved as videos, created on the first video added and
        /// reference-counted like the images sublist.
        /// </summary>
        protected IFWSimpleDataSourceVM m_refVideos;
        #endregion

        #region {Properties}
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Videos", Description = "Indicates Videos selected for export", IsBrowsable = false)]
        public IFWSimpleDataSourceVM Videos
        {
            get { return m_refVideos; }
            set
            {
                IFWSimpleDataSourceVM _refOldValue = m_refVideos;
                // Same rule as for images: an unchanged value skips the handler and both
                // notifications.
                if (ValidateVideosChange(_refOldValue, value))
                {
                    m_refVideos = value;
                    HandleVideosChanged(_refOldValue, m_refVideos);
                    NotifyPropertyChanged("Videos");
                    RaiseVideosChanged(_refOldValue, m_refVideos);
                }
            }
        }
        #endregion


        #region {Events}
        public event IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> VideosChanged;
        protected void RaiseVideosChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> _propertyVideosChanged = VideosChanged;
            if (_propertyVideosChanged != null)
                _propertyVideosChanged(this, new IFWPropertyChangedEventArgs<IFWSimpleDataSourceVM>(refOldValue, refNewValue));
        }
        #endregion

        #region {Methods}
        protected virtual bool ValidateVideosChange(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleVideosChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            if (refOldValue != null) refOldValue.RemoveReference();
            if (refNewValue != null) refNewValue.AddReference();
        }
        #endregion

        #endregion

        #region [Documents]

        #region {Fields}
        /// <summary>
        /// Sublist shared by the three document kinds that the resolver can report; they are all
        /// stored with MediaType "Document".
        /// </summary>
        protected IFWSimpleDataSourceVM m_refDocuments;
        #endregion

        #region {Properties}
        [IFWViewModelInterfaceProperty]
        [IFWComposer(DisplayedName = "Documents", Description = "Indicates Documents selected for export", IsBrowsable = false)]
        public IFWSimpleDataSourceVM Documents
        {
            get { return m_refDocuments; }
            set
            {
                IFWSimpleDataSourceVM _refOldValue = m_refDocuments;
                // Same rule as for images: an unchanged value skips the handler and both
                // notifications.
                if (ValidateDocumentsChange(_refOldValue, value))
                {
                    m_refDocuments = value;
                    HandleDocumentsChanged(_refOldValue, m_refDocuments);
                    NotifyPropertyChanged("Documents");
                    RaiseDocumentsChanged(_refOldValue, m_refDocuments);
                }
            }
        }
        #endregion


        #region {Events}
        public event IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> DocumentsChanged;
        protected void RaiseDocumentsChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            IFWPropertyChangedEventHandler<IFWSimpleDataSourceVM> _propertyDocumentsChanged = DocumentsChanged;
            if (_propertyDocumentsChanged != null)
                _propertyDocumentsChanged(this, new IFWPropertyChangedEventArgs<IFWSimpleDataSourceVM>(refOldValue, refNewValue));
        }
        #endregion

        #region {Methods}
        protected virtual bool ValidateDocumentsChange(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refRequestedValue)
        {
            return (refOldValue != refRequestedValue);
        }

        protected virtual void HandleDocumentsChanged(IFWSimpleDataSourceVM refOldValue, IFWSimpleDataSourceVM refNewValue)
        {
            if (refOldValue != null) refOldValue.RemoveReference();
            if (refNewValue != null) refNewValue.AddReference();
        }
        #endregion

        #endregion

        public IFWExportUriSelectionList()
        {
            // Sets the base list's IsSplittedListByTypeEnabled flag to true when the list is
            // constructed.
            IsSplittedListByTypeEnabled = true;
        }

        protected override void OnItemsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // The base class processes the change before the sublists are updated.
            base.OnItemsCollectionChanged(sender, args);

            #region OldItems

            if (args.OldItems != null)
            {
                foreach (object _refItem in args.OldItems)
                {
                    // Entries that are not IFWExportedUri are ignored here and in the NewItems
                    // loop.
                    IFWExportedUri _refExportedUri = _refItem as IFWExportedUri;

                    if (_refExportedUri != null)
                    {
                        IFWSimpleDataSourceVM _refListByType = null;
                        // Uses the MediaType written when the item was added, which is why the
                        // document case is "Document" rather than the resolver's component names.
                        switch (_refExportedUri.MediaType)
                        {
                            case "Image":
                                _refListByType = this.Images;
                                break;
                            case "Video":
                                _refListByType = this.Videos;
                                break;
                            case "Document":
                                _refListByType = this.Documents;
                                break;
                        }

                        // Unknown media types, or a sublist that was never created, leave nothing
                        // to remove.
                        if (_refListByType != null)
                            _refListByType.Items.Remove(_refExportedUri);
                    }
                }
            }

            #endregion

            #region NewItems

            if (args.NewItems != null)
            {
                // Without a services locator, new items are not filed, and returning here also
                // skips the Reset handling below.
                if (this.ServicesLocator == null)
                    return;

                // One resolver and one configuration are obtained per change and reused for every
                // new item.
                IIFWUriResolver _refResolver = this.ServicesLocator.Resolve<IIFWUriResolver>();
                IFWUriResolutionConfiguration _refConfig = new IFWUriResolutionConfiguration(true, false);

                foreach (object _refItem in args.NewItems)
                {
                    IFWExportedUri _refExportedUri = _refItem as IFWExportedUri;

                    if (_refExportedUri != null)
                    {
                        // we get the list in which to add the new item
                        List<IFWUriResolutionInfos> _lstResolutions = _refResolver.GetCompliantResolutions(_refExportedUri.Uri, null, _refConfig);

                        // A null or empty resolution list leaves the item out of every sublist and
                        // leaves its MediaType unchanged.
                        if (_lstResolutions != null && _lstResolutions.Count > 0)
                        {
                            // Only the first compliant resolution decides the media type.
                            IFWUriResolutionInfos _refResolution = _lstResolutions[0];

                            if (_refResolution.DomainComponentInfos != null)
                            {
                                string _sMediaType = _refResolution.DomainComponentInfos.Name;
                                IFWSimpleDataSourceVM _refListByType = null;
                                switch (_sMediaType)
                                {
                                    case "Image":
                                        // Creating the sublist through the property setter means
                                        // it gets its AddReference and the change notifications.
                                        if (this.Images == null)
                                            this.Images = new IFWSimpleDataSourceVM(1);

                                        _refListByType = this.Images;
                                        break;
                                    case "Video":
                                        if (this.Videos == null)
                                            this.Videos = new IFWSimpleDataSourceVM(1);

                                        _refListByType = this.Videos;
                                        break;
                                    case "PDF Document":
                                    case "Virtualizable PDF Document":
                                    case "Xps Document":
                                        // All three document kinds are folded into "Document",
                                        // which matches the key the removal switch uses.
                                        _sMediaType = "Document";

                                        if (this.Documents == null)
                                            this.Documents = new IFWSimpleDataSourceVM(1);

                                        _refListByType = this.Documents;
                                        break;
                                }

                                // MediaType is written even when no case matched; a name such as
                                // "Audio" is stored as is, no sublist receives the item, and a
                                // later removal finds no case.
                                _refExportedUri.MediaType = _sMediaType;
                                if (_refListByType != null)
                                    _refListByType.Items.Add(_refExportedUri);
                            }
                        }
                    }
                }
            }

            #endregion

            #region Action

            // A Reset empties the three sublists but keeps the sublist objects and the references
            // held on them.
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                if (this.Images != null)
                    this.Images.Items.Clear();

                if (this.Videos != null)
                    this.Videos.Items.Clear();

                if (this.Documents != null)
                    this.Documents.Items.Clear();
            }

            #endregion
        }

        #region {TypeDescriptor}
        public override IFWTypeDescriptor GetTypeDescriptor()
        {
            // The descriptor is built on the first call and cached in m_refTypeDescriptor, so
            // later calls return the same instance.
            if (m_refTypeDescriptor == null)
            {
                // The base descriptor is fetched first because each added property is built with
                // it.
                IFWTypeDescriptor _refParentTypeDescriptor = base.GetTypeDescriptor();

                IFWDynamicObjectTypeDescriptor _refTypeDescriptor = new IFWDynamicObjectTypeDescriptor();
                m_refTypeDescriptor = _refTypeDescriptor;
                _refTypeDescriptor.Name = "IFWExportUriSelectionList";

                // Images, Videos and Documents are declared on this descriptor so the dynamic type
                // system can see them.
                _refTypeDescriptor.AddProperty(new IFWDynamicPropertyInfo(null, "Images", _refParentTypeDescriptor, true, false, null));
                _refTypeDescriptor.AddProperty(new IFWDynamicPropertyInfo(null, "Videos", _refParentTypeDescriptor, true, false, null));
                _refTypeDescriptor.AddProperty(new IFWDynamicPropertyInfo(null, "Documents", _refParentTypeDescriptor, true, false, null));
            }

            return m_refTypeDescriptor;
        }
        #endregion

        #region {Methods}
        public override void Dispose()
        {
            // Nulling through the setters runs each Handle method, so every sublist's reference is
            // released and change events fire before the base disposes.
            this.Images = null;
            this.Videos = null;
            this.Documents = null;

            base.Dispose();
        }
        #endregion
    }
}
