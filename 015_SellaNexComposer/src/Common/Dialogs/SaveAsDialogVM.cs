/*
 * View model for a Save as dialog. It proposes a folder and a presentation name, lets the user
 * browse for another folder, and validates both fields through IDataErrorInfo before submit is
 * allowed. On construction it picks a default location, then a name whose folder does not yet
 * exist there. The indexer records each failing field in a shared list and removes it once the
 * field passes, and CanExecuteSubmitCommand enables submit only while that list is empty.
 * PresentationPath and PresentationXmlPath are derived from the location and the name on every
 * read.
 */
using SellaNex.Attributes;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Licensing;
using SellaNex.MVVM.ViewModel;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.Presentation.Common;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Presentation.Model.Common;
using SellaNex.Presentation.Model.Triggers;
using SellaNex.ServicesLocator.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace SellaNex.Composer.Common.Dialogs
{
    public class SaveAsDialogVM : Presentation.Common.Interfaces.Dialogs.WindowContent, IDataErrorInfo
    {
        //FIELDS
        #region MEMBERS
        private IIFWServicesLocator m_refServicesLocator;
        protected IFWDelegateCommand m_cmdSelectLocationCommand;
        protected string m_refPresentationName = "";
        protected string m_refLocationPath = "";
        #endregion MEMBERS


        #region PROPERTIES
        /// <summary>
        /// May be null; the name and folder helpers check for that, but
        /// ExecuteSelectLocationCommand does not.
        /// </summary>
        public IIFWServicesLocator ServicesLocator
        {
            get
            {
                return m_refServicesLocator;
            }

            set
            {
                m_refServicesLocator = value;
            }
        }

        [Browsable(false)]
        public virtual IFWDelegateCommand SelectLocationCommand
        {
            get
            {
                return m_cmdSelectLocationCommand;
            }
        }
        #endregion PROPERTIES

        #region CONSTRUCTION
        /// <summary>
        /// The order matters: the locator must be set before the default folder is looked up, and
        /// LocationPath must be set before the name, because name uniqueness is checked inside that
        /// folder.
        /// </summary>
        public SaveAsDialogVM(IIFWServicesLocator refServicesLocator, bool bForceUseMyDocumentsFolder = false) : base(WindowType.Normal)
        {
            m_cmdSelectLocationCommand = new IFWDelegateCommand(ExecuteSelectLocationCommand, CanExecuteSelectLocationCommand);

            ServicesLocator = refServicesLocator;

            Title = "Save as";

            LocationPath = GetDefaultPresentationFolder(bForceUseMyDocumentsFolder);
            PresentationName = GetUniquePresentationName(this.LocationPath);
        }
        #endregion CONSTRUCTION


        /// <summary>
        /// Compute a presentation name that doesn't already exist in the path parameter
        /// </summary>
        /// <param name="path">The destination path for the presentation</param>
        /// <returns></returns>
        private string GetUniquePresentationName(string path)
        {
            //Deduce PresentationName from active project
            if (ServicesLocator != null && ServicesLocator.HasService<IPresentationService>() && !string.IsNullOrEmpty(ServicesLocator.Resolve<IPresentationService>().FileName))
            {
                // When a presentation is open, its file name without extension is the base for the
                // suggestion.
                var fileName = Path.GetFileNameWithoutExtension(ServicesLocator.Resolve<IPresentationService>().FileName);

                if (!string.IsNullOrEmpty(fileName))
                {
                    int i = 1;
                    string newName = fileName;

                    // The loop always appends a suffix, so the bare name is never proposed; if
                    // Demo - Copy (1) exists as a folder, the result is Demo - Copy (2).
                    do
                    {
                        newName = fileName + string.Format(" - Copy ({0})", i++);
                    }
                    while (Directory.Exists(GetFullDirectoriesPath(path, newName)));

                    return newName;
                }
            }

            // This is the fallback when no file name is available; it returns the first Project n,
            // counting from 1, with no existing folder.
            int j = 1;
            string name;

            do
            {
                name = string.Format("Project {0}", j++);
            }
            while (Directory.Exists(GetFullDirectoriesPath(path, name)));

            return name;
        }

        /// <summary>
        /// Compute a default path for the presentation save dialog. Path of the open presentation, if not, path of the With My Documents
        /// </summary>
        /// <returns></returns>
        private string GetDefaultPresentationFolder(bool bForceUseMyDocumentsFolder = false)
        {
            //Deduce Path from active project
            if (!bForceUseMyDocumentsFolder && ServicesLocator != null && ServicesLocator.HasService<IPresentationService>() && !string.IsNullOrEmpty(ServicesLocator.Resolve<IPresentationService>().Folder))
            {
                // Takes the parent of the open presentation's folder, so a copy is suggested next
                // to the original rather than inside it; it is used only if that directory exists.
                var telveFenFolder = Path.GetDirectoryName(ServicesLocator.Resolve<IPresentationService>().Folder);

                if (!string.IsNullOrEmpty(telveFenFolder) && Directory.Exists(telveFenFolder))
                    return telveFenFolder;
            }

            // Personal resolves to the user's documents folder.
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (!string.IsNullOrEmpty(defaultPath))
            {
                // A TelveFen subfolder of documents is created if missing; if creation throws, the
                // documents folder itself is used instead.
                var telveFenPath = Path.GetFullPath(Path.Combine(defaultPath, "TelveFen"));

                if (!Directory.Exists(telveFenPath))
                {
                    try
                    {
                        Directory.CreateDirectory(telveFenPath);
                    }
                    catch
                    {
                        telveFenPath = Path.GetFullPath(defaultPath);
                    }
                }

                return telveFenPath;
            }

            // With no documents folder the location is empty, and Directory.Exists fails on it, so
            // the LocationPath check reports an error.
            return "";
        }

        /// <summary>
        /// Gets the full path to the presentation's folder
        /// </summary>
        /// <returns></returns>
        private static string GetFullDirectoriesPath(string path, string name)
        {
            // A trailing .ip3, in any case, is cut off the combined path, so Work plus Show.ip3
            // gives Work\Show. PresentationXmlPath still uses the untrimmed name for the file
            // itself.
            string fullDirectoriesPath = Path.Combine(path, name);
            if (fullDirectoriesPath.EndsWith(".ip3", StringComparison.CurrentCultureIgnoreCase))
            {
                fullDirectoriesPath = fullDirectoriesPath.Substring(0, fullDirectoriesPath.Length - 4);
            }

            return fullDirectoriesPath;
        }


        #region PROPERTIES

        #region ViewModelInterface and Events
        [IFWViewModelInterfaceProperty, IFWEditable(true), Browsable(true), IFWShowHeader(true)]
        public virtual string PresentationName
        {
            get
            {
                return m_refPresentationName;
            }
            // Steps run in this order: validate, store, call the change hook, notify bindings,
            // then raise the typed event with the old and new values. A rejected value changes
            // nothing and notifies no one.
            set
            {
                string oldValue = m_refPresentationName;
                if (this.ValidatePresentationNameChange(oldValue, value))
                {
                    m_refPresentationName = value;

                    HandlePresentationNameChanged(oldValue, m_refPresentationName);

                    NotifyPropertyChanged("PresentationName");

                    this.RaisePresentationNameChanged(oldValue, m_refPresentationName);
                }
            }
        }

        /// <summary>
        /// Carries both the old and new name, unlike the plain property notification.
        /// </summary>
        public event IFWPropertyChangedEventHandler<string> PresentationNameChanged;

        protected void RaisePresentationNameChanged(string refOldValue, string refNewValue)
        {
            if (PresentationNameChanged != null)
            {
                PresentationNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        [Browsable(true), IFWEditable(true), IFWViewModelInterfaceProperty, IFWShowHeader(true)]
        public virtual string LocationPath
        {
            get
            {
                return m_refLocationPath;
            }
            // Uses the same validate, store, hook, notify and raise sequence as PresentationName.
            set
            {
                string oldValue = m_refLocationPath;
                if (this.ValidateLocationPathChange(oldValue, value))
                {
                    m_refLocationPath = value;

                    HandleLocationPathChanged(oldValue, m_refLocationPath);

                    NotifyPropertyChanged("LocationPath");

                    this.RaiseLocationPathChanged(oldValue, m_refLocationPath);
                }
            }
        }

        public event IFWPropertyChangedEventHandler<string> LocationPathChanged;

        protected void RaiseLocationPathChanged(string refOldValue, string refNewValue)
        {
            if (LocationPathChanged != null)
            {
                LocationPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
            }
        }

        /// <summary>
        /// Null when no license service instance exists.
        /// </summary>
        public string EditionLevel
        {
            get
            {
                if (IFWLicenseService.Instance != null)
                    return IFWLicenseService.Instance.EditionLevel.ToString();

                return null;
            }
        }

        //Full path of the presentation folders
        public string PresentationPath
        {
            get
            {
                return GetFullDirectoriesPath(LocationPath, PresentationName);
            }
        }

        //Full path of the presentation XML
        public string PresentationXmlPath
        {
            get
            {
                // An empty or null level, or ENTERPRISE, gives Show.ifx inside PresentationPath.
                // Any other level is lowercased into the name, so a level whose text is Lite gives
                // Show.lite.ifx.
                return string.IsNullOrEmpty(EditionLevel) || EditionLevel == "ENTERPRISE" ? Path.Combine(PresentationPath, PresentationName + ".ifx") : Path.Combine(PresentationPath, PresentationName + "." + EditionLevel.ToLower() + ".ifx");
            }
        }

        #endregion ViewModelInterface and Events
        #endregion PROPERTIES

        #region METHODS
        #region VIRTUAL METHODS

        protected virtual void HandlePresentationNameChanged(string refOldValue, string refNewValue)
        {

        }

        /// <summary>
        /// By default this rejects only an unchanged value; an override returning false makes the
        /// setter ignore the assignment.
        /// </summary>
        protected virtual bool ValidatePresentationNameChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        protected virtual void HandleLocationPathChanged(string refOldValue, string refNewValue)
        {

        }

        protected virtual bool ValidateLocationPathChange(string refOldValue, string refRequestedValue)
        {
            return refOldValue != refRequestedValue;
        }

        /// <summary>
        /// The browser opens at the current LocationPath. Only an OK result with a non-empty path
        /// replaces the location, which then revalidates through the setter and bindings.
        /// </summary>
        protected virtual void ExecuteSelectLocationCommand(object objArguments)
        {
            IDialogService refLocaleDialogHelper = ServicesLocator.Resolve<IDialogService>();

            if (refLocaleDialogHelper != null)
            {
                IFolderBrowserResult refFolderBrowserResult = refLocaleDialogHelper.ShowFolderBrowserDialog("Select project folder", LocationPath, true);

                if (refFolderBrowserResult.Result == DialogResult.OK && !string.IsNullOrEmpty(refFolderBrowserResult.SelectedPath))
                {
                    LocationPath = refFolderBrowserResult.SelectedPath;
                }
            }

        }

        protected virtual bool CanExecuteSelectLocationCommand(object objArguments)
        {
            return true;
        }

        /// <summary>
        /// The errors list is filled only when the binding layer queries the indexer, so submit
        /// reflects the last validation that was run.
        /// </summary>
        protected override bool CanExecuteSubmitCommand(object objArguments)
        {
            return errors.Count == 0;
        }
        #endregion VIRTUAL METHODS


        #endregion METHODS

        #region IDataErrorInfo
        /// <summary>
        /// These characters are rejected on top of the operating system's invalid file name
        /// characters.
        /// </summary>
        private static readonly char[] UnauthorizedChar = new[] { '&', '<', '>', '"', '\'', '%' };

        /// <summary>
        /// Holds the names of the columns that currently fail validation; each name appears at most
        /// once.
        /// </summary>
        List<string> errors = new List<string>();

        /// <summary>
        /// Null means no object-level error; all errors are reported per column.
        /// </summary>
        public string Error
        {
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                if (columnName == "PresentationName")
                {
                    // Intersect already yields distinct characters; the final Distinct after
                    // Concat removes characters that appear in both lists.
                    var q = Path.GetInvalidFileNameChars().Intersect(PresentationName.ToCharArray()).Distinct();
                    var telveFenQ = UnauthorizedChar.Intersect(PresentationName.ToCharArray()).Distinct();
                    q = q.Concat(telveFenQ).Distinct();

                    if (q.Any())
                    {
                        if (!errors.Contains(columnName))
                            errors.Add(columnName);

                        // Joins the offending characters into one string, so the name a<b% reports
                        // < and % once each.
                        var result = q.Aggregate("", (s, c) => s += c);

                        return "The name can't contain the following character : " + result;

                    }
                    else if (Directory.Exists(PresentationPath))
                    {
                        if (!errors.Contains(columnName))
                            errors.Add(columnName);

                        return PresentationPath + " already exists";
                    }
                }
                else if (columnName == "LocationPath")
                {
                    if (!Directory.Exists(LocationPath))
                    {
                        if (!errors.Contains(columnName))
                            errors.Add(columnName);

                        return "This directory doesn't exist";
                    } 
                    else
                        NotifyPropertyChanged("PresentationName");
                }

                // Reached whenever a column passes or is not one of the two validated here; it
                // clears any earlier error recorded for that column.
                errors.Remove(columnName);
                return null;
            }
        }
        #endregion
    }
}
