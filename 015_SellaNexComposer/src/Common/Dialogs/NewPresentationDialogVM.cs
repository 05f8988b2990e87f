/*
 * Backs the dialog that creates a new project. Construction picks a location (a "TelveFen" folder
 * under the user's documents folder or under a given directory, created if missing) and then the
 * first "Project N" name that has no existing folder there. The dialog validates PresentationName
 * and LocationPath through IDataErrorInfo and records failing property names in a list. That list,
 * together with a presentation type selected in ProjectTargets, decides whether the submit command
 * can run. PresentationPath and PresentationXmlPath derive the project folder and its .ip3 file
 * from the name and location.
 */
using System;
using System.Linq;
using System.IO;
using System.ComponentModel;
using System.Collections.Generic;
using SellaNex.Presentation.Common.Interfaces.Dialogs;
using SellaNex.Presentation.Common.Services.Dialogs;
using SellaNex.Attributes;
using SellaNex.MVVM.ViewModel.Attributes;
using SellaNex.MVVM.ViewModel;
using SellaNex.ServicesLocator.Interfaces;
using Microsoft.Windows.Controls;


namespace SellaNex.Composer.Common.Dialogs
{
  
  public class NewPresentationDialogVM : WindowContent, IDataErrorInfo
  {

    /// <summary>
    /// Holds the parent directory given to the second constructor; setting it later does not move
    /// LocationPath.
    /// </summary>
    private string m_strDirectoryPath;
    #region Constructors

    /// <summary>
    /// NewPresentationDialogVM Constructor
    /// </summary>
    /// <param name="refServicesLocator">The interfaces services locator</param>
    public NewPresentationDialogVM(IIFWServicesLocator refServicesLocator)
      : base(WindowType.Normal)
    {
      this.ServicesLocator = refServicesLocator;

      m_cmdSelectLocationCommand = new IFWDelegateCommand(ExecuteSelectLocationCommand, CanExecuteSelectLocationCommand);
      
      this.Title = "Create a new project";
       
      // If creating the default folder throws IOException, a message box is shown and LocationPath
      // keeps its empty initial value, so the name search below tests "Project N" relative to the
      // current directory.
      try
      {
        this.LocationPath = GetDefaultPresentationFolder();
      }
      catch (IOException)
      {
        MessageBox.Show("There is not enough space on the disk, Please free up space on your hard drive and try again",
                        "TelveFen Composer", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
      }

      this.PresentationName = GetUniquePresentationName(this.LocationPath);
    }

    #endregion

    /// <summary>
    /// This overload places the project folder under the given directory path.
    /// </summary>
    public NewPresentationDialogVM(IIFWServicesLocator refServicesLocator, string directoryPath)
      : base(WindowType.Normal)
    {
      this.ServicesLocator = refServicesLocator;
      m_cmdSelectLocationCommand = new IFWDelegateCommand(ExecuteSelectLocationCommand, CanExecuteSelectLocationCommand);
      this.Title = "Create a new project";
      this.DirectoryPath = directoryPath;
      // There is no IOException handling here, so a failure to create the folder leaves the
      // constructor by exception.
      this.LocationPath = GetPresentationFolder(this.DirectoryPath);
      this.PresentationName = GetUniquePresentationName(this.LocationPath);
    }

    /// <summary>
    /// Counts up from 1 until the combined folder does not exist; if "Project 1" and "Project 2"
    /// exist, the result is "Project 3".
    /// </summary>
    private static string GetUniquePresentationName(string path)
    {
      string presentationName;
      int nbProject = 1;
      
      do
      {
        presentationName = string.Format("Project {0}", nbProject++);
      }
      while(Directory.Exists(GetFullDirectoriesPath(path, presentationName)));

      return presentationName;
    }

    private static string GetDefaultPresentationFolder()
    {
      string strDocpath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

      string folderPath = Path.GetFullPath(Path.Combine(strDocpath, "TelveFen"));
      if (!Directory.Exists(folderPath))
      {
        Directory.CreateDirectory(folderPath);
      }
      return folderPath;
    }

    private static string GetPresentationFolder(string directoryPath)
    {
      string folderPath = Path.GetFullPath(Path.Combine(directoryPath, "TelveFen"));
      if (!Directory.Exists(folderPath))
      {
        Directory.CreateDirectory(folderPath);
      }
      return folderPath;
    }
      
    /// <summary>
    /// Removes a trailing ".ip3" in any letter case, so the location plus "Demo.IP3" maps to the
    /// same folder as "Demo"; other names are only combined with the location.
    /// </summary>
    private static string GetFullDirectoriesPath(string path, string name)
    {
      string fullDirectoriesPath = Path.Combine(path, name);

      if (fullDirectoriesPath.EndsWith(".ip3", StringComparison.CurrentCultureIgnoreCase))
        fullDirectoriesPath = fullDirectoriesPath.Substring(0, fullDirectoriesPath.Length - 4);

      return fullDirectoriesPath;
    }

    #region Properties
    private IIFWServicesLocator m_refServicesLocator;
    public IIFWServicesLocator ServicesLocator
    {
      get
      {
        return m_refServicesLocator;
      }
      private set
      {
        m_refServicesLocator = value;
      }
    }

    protected NewPresentationType m_refPresentationTypeSelected;
    public NewPresentationType PresentationTypeSelected
    {
      get
      {
        return m_refPresentationTypeSelected;
      }
      set
      {
        if (m_refPresentationTypeSelected != value)
        {
          m_refPresentationTypeSelected = value;
          NotifyPropertyChanged("PresentationTypeSelected");
        }
      }
    }
 
    public string DirectoryPath
    {
      get
      {
        return m_strDirectoryPath;
      }
      set
      {
        m_strDirectoryPath = value;
      }
    }

    private ProjectTargetsVM m_refProjectTargets = new ProjectTargetsVM();
    public ProjectTargetsVM ProjectTargets
    {
      get
      {
        return m_refProjectTargets;
      }
      private set
      {
        m_refProjectTargets = value;
      }
    }

    protected string m_refPresentationName = "";
    [IFWShowHeader(true)]
    [IFWEditable(true)]
    [IFWViewModelInterfaceProperty]
    [Browsable(true)]
    public virtual string PresentationName
    {
      get
      {
        return m_refPresentationName;
      }
      set
      {
        string refOldValue = m_refPresentationName;
        m_refPresentationName = value;
        NotifyPropertyChanged("PresentationName");

        RaisePresentationNameChanged(refOldValue, m_refPresentationName);
      }
    }

    public event IFWPropertyChangedEventHandler<string> PresentationNameChanged;
    protected void RaisePresentationNameChanged(string refOldValue, string refNewValue)
    {
      if (PresentationNameChanged != null)
        PresentationNameChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }

    protected string m_refLocationPath = "";
    [IFWShowHeader(true)]
    [IFWEditable(true)]
    [IFWViewModelInterfaceProperty]
    [Browsable(true)]
    public virtual string LocationPath
    {
      get
      {
        return m_refLocationPath;
      }
      set
      {
        string refOldValue = m_refLocationPath;
        m_refLocationPath = value;
        NotifyPropertyChanged("LocationPath");

        RaiseLocationPathChanged(refOldValue, m_refLocationPath);
      }
    }

    public event IFWPropertyChangedEventHandler<string> LocationPathChanged;
    protected void RaiseLocationPathChanged(string refOldValue, string refNewValue)
    {
      if (LocationPathChanged != null)
        LocationPathChanged(this, new IFWPropertyChangedEventArgs<string>(refOldValue, refNewValue));
    }
    #endregion    


    #region Command Properties

    protected IFWDelegateCommand m_cmdSelectLocationCommand;
    [Browsable(false)]
    public virtual IFWDelegateCommand SelectLocationCommand
    {
      get
      {
        return m_cmdSelectLocationCommand;
      }
    }


   
    protected virtual void ExecuteSelectLocationCommand(object objArguments)
    {
      // Nothing happens when Resolve returns null; otherwise the browser opens at the current
      // location, and only an OK result with a non-empty path replaces it.
      IDialogService refDialogService = this.ServicesLocator.Resolve<IDialogService>();

      if (refDialogService == null)
        return;

      IFolderBrowserResult refFolderResult = refDialogService.ShowFolderBrowserDialog("Select project folder", this.LocationPath, true);

      if (refFolderResult.Result == DialogResult.OK && !string.IsNullOrEmpty(refFolderResult.SelectedPath))
      {
        this.LocationPath = refFolderResult.SelectedPath;
      }
    }

    protected virtual bool CanExecuteSelectLocationCommand(object objArguments)
    {
      return true;
    }

    /// <summary>
    /// Submit needs a selected type and an empty error list; the list only reflects properties the
    /// binding system has already validated through the indexer.
    /// </summary>
    protected override bool CanExecuteSubmitCommand(object objArguments)
    {
      if (ProjectTargets.SelectedPresentationType == null)
        return false;
      
      return (this.errors.Count == 0);
    }

    /// <summary>
    /// Characters rejected on top of the platform's invalid file-name characters.
    /// </summary>
    private static readonly char[] UnauthorizedChar = { '&', '<', '>', '\"', '\'', '%' };
    /// <summary>
    /// Names of properties currently failing validation; each is added once on failure and removed
    /// when the indexer next finds it valid.
    /// </summary>
    private List<string> errors = new List<string>();
    public string Error
    {
      get
      {
        // No object-level error; all messages come per property from the indexer.
        return null;
      }
    }
    public string this[string columnName]
    {
      get
      {
        // Checks run in order and stop at the first failure: empty name, forbidden characters,
        // then an existing folder at PresentationPath.
        if (columnName == "PresentationName")
        {
          //Check if the name if valid
          if (string.IsNullOrEmpty(PresentationName)) //=> If the name is empty
          {
            if (!errors.Contains(columnName))
              errors.Add(columnName);
            return "Project name cannot be empty";
          }
          //=> If the name contains a invalid char
          IEnumerable<char> errorsChar = Path.GetInvalidFileNameChars().Intersect(PresentationName.ToCharArray());
          // Both character sets are merged without repeats, so a character found in both is
          // reported once.
          errorsChar = errorsChar.Concat(UnauthorizedChar.Intersect(PresentationName.ToCharArray())).Distinct();
          if (errorsChar.Any())
          {
            if(!errors.Contains(columnName))
              errors.Add(columnName);
            // Concatenates the offending characters into one string for the message; for the name
            // "a%b'" it lists both "%" and "'".
            string chars = errorsChar.Aggregate("", (s, c) => s += c);
            return "The name can't contain the following character : " + chars;
          }
          //=> If the name is already used
          if (Directory.Exists(this.PresentationPath))
          {
            if (!errors.Contains(columnName))
              errors.Add(columnName);
            return PresentationName + " already exists in the selected location";
          }
        }
        else if (columnName == "LocationPath")
        {
          //If the name is not valid, we must say that the name attribut is not valid anymore
          NotifyPropertyChanged("PresentationName");

          //Check if the path exists
          if (!Directory.Exists(LocationPath))
          {
            // Reached when LocationPath names no existing directory; before this check
            // PresentationName was re-announced, because the name's existence test depends on the
            // location and must be validated again.
            if (!errors.Contains(columnName))
                errors.Add(columnName);
            return "This directory doesn't exist";
          }

          //Check if the path is a valid path
          try
          {
            // The Uri constructor throws UriFormatException for text it cannot parse as an
            // absolute URI, which rejects an existing path that is relative.
            new Uri(LocationPath);
          }
          catch(UriFormatException)
          {
            if (!errors.Contains(columnName))
              errors.Add(columnName);
            return "This path can't be used.";
          }
        }

        //If the value is censed valid
        errors.Remove(columnName);
        // Reached for other columns and for columns that passed every check; the line above has
        // just removed them from the error list.
        return null;
      }
    }

    public string PresentationPath
    {
      get 
      {
        // Folder the project would occupy: LocationPath combined with the name, minus any trailing
        // .ip3.
        return GetFullDirectoriesPath(LocationPath, PresentationName);
      }
    }

    public string PresentationXmlPath
    {
        get
        {
            // For the name "Demo" this is "Demo.ip3" inside the Demo folder under the location.
            return Path.Combine(PresentationPath, PresentationName + ".ip3");
        }
    }

    public virtual NewPresentationType SelectedPresentationType
    {
      get
      {
        // Delegates to ProjectTargets, so the submit check sees the same selection; this
        // notification is raised on this view model, separately from the one ProjectTargets
        // raises.
        return m_refProjectTargets.SelectedPresentationType;
      }
      set
      {
        NewPresentationType oldPresentationType = m_refProjectTargets.SelectedPresentationType;
        m_refProjectTargets.SelectedPresentationType = value;
        NotifyPropertyChanged("SelectedPresentationType");
      }
    }

    #endregion
  }
}
