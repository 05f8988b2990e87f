/*
 * Supplies the presentation formats offered when creating a project. Each target from
 * ProjectTargetsHelper is added twice: once to a landscape list, and once to a portrait list with
 * width and height swapped. The selected entry produces an example text naming the devices of the
 * same size. ItemWidth drives the layout, since item height and each entry's ItemSize are
 * recomputed from it with fixed margins.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using SellaNex.MVVM.ViewModel;
using SellaNex.Presentation.Common.Helpers;


namespace SellaNex.Composer.Common.Dialogs
{
  public class ProjectTargetsVM : IFWViewModel
  {
    public ProjectTargetsVM()
    {
      // After filling the lists, HandleItemWidthChanged computes ItemHeight and gives every new
      // entry its ItemSize.
      if (portraitProjectsList.Count == 0 && landscapeProjectsList.Count == 0)
      {
        List<ProjectTarget> projectTargets = ProjectTargetsHelper.GetProjectTargets();

        foreach (ProjectTarget projectTarget in projectTargets)
        {
          PopulateProjectsLists(projectTarget.Manufacturer, projectTarget.Name, projectTarget.Width, projectTarget.Height, projectTarget.Platform, projectTarget.IsCustom);
        }
      }

      HandleItemWidthChanged();
    }

    #region Properties
    private ObservableCollection<NewPresentationType> landscapeProjectsList = new ObservableCollection<NewPresentationType>();

    private ObservableCollection<NewPresentationType> portraitProjectsList = new ObservableCollection<NewPresentationType>();

    protected double m_refItemWidth = 140;
    public double ItemWidth
    {
      get { return m_refItemWidth; }
      set 
      {
        if (m_refItemWidth != value)
        {
          m_refItemWidth = value;
          HandleItemWidthChanged();
          NotifyPropertyChanged("ItemWidth");
        }
      }
    }

    /// <summary>
    /// With the default width 140, ItemHeight becomes 140 + 15 = 155 and every entry's ItemSize
    /// becomes 140 - 15 = 125. ItemHeight is written to its field without a notification.
    /// </summary>
    protected virtual void HandleItemWidthChanged()
    {
      m_refItemHeight = ItemWidth + verticalMarginBetweenItems;

      if (landscapeProjectsList != null)
        foreach (NewPresentationType projectType in landscapeProjectsList)
          projectType.ItemSize = this.ItemWidth - horizontalMarginBetweenItems;

      if (portraitProjectsList != null)
        foreach (NewPresentationType projectType in portraitProjectsList)
          projectType.ItemSize = this.ItemWidth - horizontalMarginBetweenItems;
    }

    protected double horizontalMarginBetweenItems = 15;
    protected double verticalMarginBetweenItems = 15;

    protected double m_refItemHeight;
    public double ItemHeight
    {
      get { return m_refItemHeight; }
      // Ignores assigned values; the height only follows ItemWidth.
      set { }
    }

    /// <summary>
    /// Entry name whose single match yields no example text.
    /// </summary>
    protected string CustomName = "Custom";

    protected bool m_refIsFilteredOnLandscapeProjects = true;
    public bool IsFilteredOnLandscapeProjects
    {
      get
      {
        return m_refIsFilteredOnLandscapeProjects;
      }
      set
      {
        if (m_refIsFilteredOnLandscapeProjects != value)
        {
          // If a bound control changes SelectedIndex while handling this notification, for
          // instance when it switches to the other list, the saved index is put back; otherwise
          // the setter sees no change and does nothing.
          int oldSelectedIndex = SelectedIndex;
          m_refIsFilteredOnLandscapeProjects = value;
          NotifyPropertyChanged("IsFilteredOnLandscapeProjects");
          SelectedIndex = oldSelectedIndex;          
        }
      }
    }

    protected int m_refSelectedIndex;
    public int SelectedIndex
    {
      get
      {
        return m_refSelectedIndex;
      }
      set
      {
        int refOldValue = m_refSelectedIndex;

        if (m_refSelectedIndex != value)
        {
          m_refSelectedIndex = value;
          HandleSelectedIndexChanged(refOldValue, m_refSelectedIndex);
          NotifyPropertyChanged("SelectedIndex");
        }
      }
    }

    private void HandleSelectedIndexChanged(int oldValue, int newValue)
    {     
    }

    protected NewPresentationType m_refSelectedPresentationType;
    public virtual NewPresentationType SelectedPresentationType
    {
      get
      {
        return m_refSelectedPresentationType;
      }
      set
      {
        m_refSelectedPresentationType = value;
        NotifyPropertyChanged("SelectedPresentationType");

        // Recomputed on every assignment, including null, which clears the text.
        ComputeDevicesExampleForSelectedPresentationType();
      }
    }

    protected string m_refDevicesExampleForSelectedPresentationType;
    public virtual string DevicesExampleForSelectedPresentationType
    {
      get
      {
        return m_refDevicesExampleForSelectedPresentationType;
      }
      set
      {
        m_refDevicesExampleForSelectedPresentationType = value;
        NotifyPropertyChanged("DevicesExampleForSelectedPresentationType");
      }
    }

    private void ComputeDevicesExampleForSelectedPresentationType()
    {
      string devicesToDisplay = "";
      List<string> corrspondingDevicesName = new List<string>();

      if (SelectedPresentationType != null)
      {
        int selectedPresentationWidth = SelectedPresentationType.PresentationWidth;
        int selectedPresentationHeight = SelectedPresentationType.PresentationHeight;

        // A width below the height picks the portrait list; square and wider formats search the
        // landscape list. Matching is by exact width and height.
        if (selectedPresentationWidth < selectedPresentationHeight)
        {
          if (this.PortraitProjectsList != null)
            corrspondingDevicesName = this.PortraitProjectsList.Where(projectType => (projectType.PresentationWidth == selectedPresentationWidth
                                                                                  && projectType.PresentationHeight == selectedPresentationHeight))
                                                                     .Select(projectType => projectType.PresentationTypeName)
                                                                     .ToList();
        }
        else
        {
          if (this.LandscapeProjectsList != null)
            corrspondingDevicesName = this.LandscapeProjectsList.Where(projectType => (projectType.PresentationWidth == selectedPresentationWidth
                                                                                    && projectType.PresentationHeight == selectedPresentationHeight))
                                                                     .Select(projectType => projectType.PresentationTypeName)
                                                                     .ToList();
        }

        // Trace of the cases: one match "A" gives "(e.g. A)", or empty text if that name is
        // "Custom"; two give "(e.g. A or B)"; three give "(e.g. A, B, C)"; none gives empty text.
        if (corrspondingDevicesName.Count == 1)
        {
          string device = corrspondingDevicesName[0];
          if (device == CustomName)
            devicesToDisplay = "";
          else
            devicesToDisplay = "(e.g. " + device + ")";
        }
        else if (corrspondingDevicesName.Count == 2)
        {
          string device1 = corrspondingDevicesName[0];
          string device2 = corrspondingDevicesName[1];
          devicesToDisplay = "(e.g. " + device1 + " or " + device2 + ")";
        }
        else if (corrspondingDevicesName.Count > 1)
        {
          // Reached only with three or more names, since two are handled above; the last one is
          // held back so it can close the list without a trailing comma.
          int lastIndex = corrspondingDevicesName.Count - 1;
          string lastDevice = corrspondingDevicesName[lastIndex];
          corrspondingDevicesName.RemoveAt(lastIndex);

          devicesToDisplay = "(e.g. ";
          foreach (string device in corrspondingDevicesName)
            devicesToDisplay += device + ", ";

          devicesToDisplay += lastDevice + ")";
        }
        else 
          devicesToDisplay = "";
      }

      // Assigned through the property so the view is notified even when the text is empty.
      this.DevicesExampleForSelectedPresentationType = devicesToDisplay;
    }

    public ObservableCollection<NewPresentationType> LandscapeProjectsList
    {
      get
      {
        return landscapeProjectsList;
      }
    }

    public ObservableCollection<NewPresentationType> PortraitProjectsList
    {
      get
      {
        return portraitProjectsList;
      }
    }

    /// <summary>
    /// A 1024 by 768 target is passed as width 1024 and height 768 to the landscape entry and with
    /// the two swapped to the portrait entry, so each call adds one entry to both lists.
    /// </summary>
    private void PopulateProjectsLists(string Manufacturer, string Name, int width, int height, Platform platform, bool isCustom = false)
    {
      landscapeProjectsList.Add(new NewPresentationType(Manufacturer, Name, width, height, platform, isCustom));
      portraitProjectsList.Add(new NewPresentationType(Manufacturer, Name, height, width, platform, isCustom));
    }
    #endregion
  }
}
