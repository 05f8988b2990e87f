/*
 * Reads the XML document from the local file that Source points to, and reloads it when that file
 * is written, created or deleted. Setting Source reloads the data, then replaces the
 * FileSystemWatcher with one that watches the file's directory, filtered to the file's name.
 * Watcher events are marshalled to the main thread through IIFWInvokationService before
 * LoadDocument runs. LoadDocument parses under a lock, stores the document, and passes it to the
 * base class's UpdateDataFromDocument. Load errors are logged rather than thrown.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

using SellaNex.Assets.Attributes;
using SellaNex.Assets.Contracts;
using SellaNex.Helpers;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;

using SellaNex.ServicesLocator.Interfaces;

namespace SellaNex.Assets.ExternalAsset.DomainComponents
{
    [IFWDomainComponentDefinition(
            Name = "Xml file",
            DefaultContractType = typeof(IIFWContract))]  
    public class IFWXmlFileDataSourceDCVM : IFWXmlDataSourceDCVM
    {
        protected Uri   m_refSource = null;

        [IFWViewModelInterfaceProperty]
        public Uri      Source
        {
            get { return m_refSource; }
            set
            {
                var refOldValue = m_refSource;
                if (m_refSource != value)
                {
                    m_refSource = value;
                    HandleSourceChanged(refOldValue, m_refSource);
                    NotifyPropertyChanged("Source");
                    RaiseSourceChanged(refOldValue, m_refSource);
                }
            }
        }

        #region SourceChanged Event
        public event IFWPropertyChangedEventHandler<Uri>   SourceChanged;
        protected void  RaiseSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            if (this.SourceChanged != null)
                this.SourceChanged(this, new IFWPropertyChangedEventArgs<Uri>(refOldValue, refNewValue));
        }
        #endregion

        protected FileSystemWatcher m_refSourceWatcher                  = null;

        #region Event Handling

        protected void  OnChanged(object source, FileSystemEventArgs e)
        {
            // FileSystemWatcher raises events on a worker thread, so the reload is posted to the
            // main thread where Items is changed.
            this.ServicesLocator.Resolve<IIFWInvokationService>().InvokeOnMainThread(() =>
                {
					LoadDocument();
                });
        }

        protected object m_refLock = new object();

        protected override void LoadDocument()
        {
            // The lock keeps overlapping loads from interleaving their document swap and item
            // update.
            lock (m_refLock)
            {
                try
                {
                    XmlReaderSettings refSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                    // A null Source fails here and lands in the catch block. After a Source change
                    // the data stays cleared, because ReloadDocument emptied it first.
                    using (XmlReader refReader = XmlReader.Create(this.Source.LocalPath, refSettings))
                    {
                        m_refDocument = XDocument.Load(refReader);
                    }
                    UpdateDataFromDocument();

                }
                catch (Exception e)
                {
                    // On a failed parse triggered by the watcher, such as after the file is
                    // deleted, the previous document and items stay as they were.
                    IFWLoggerHelper.WriteErrorEntry(this.ServicesLocator, "Error loading document", e);
                }
            }
        }

        protected virtual void  HandleSourceChanged(Uri refOldValue, Uri refNewValue)
        {
            // The new file is loaded before the new watcher exists, so changes made in between are
            // not reported.
            ReloadDocument();
            if (m_refSourceWatcher != null)
            {
                // The old watcher is disposed so it stops firing for the previous file.
                m_refSourceWatcher.Dispose();
                m_refSourceWatcher = null;
            }
            if (this.Source != null)
            {
                m_refSourceWatcher = new FileSystemWatcher(System.IO.Path.GetDirectoryName(this.Source.LocalPath));
				// LastWrite only narrows which changes raise Changed. Created and Deleted are
				// wired to the same reload.
				m_refSourceWatcher.NotifyFilter = NotifyFilters.LastWrite;
                m_refSourceWatcher.Filter = System.IO.Path.GetFileName(this.Source.LocalPath);
                m_refSourceWatcher.Changed += new FileSystemEventHandler(OnChanged);
                m_refSourceWatcher.Created += new FileSystemEventHandler(OnChanged);
                m_refSourceWatcher.Deleted += new FileSystemEventHandler(OnChanged);

                m_refSourceWatcher.EnableRaisingEvents = true;
            }
        }
        #endregion
    }
}
