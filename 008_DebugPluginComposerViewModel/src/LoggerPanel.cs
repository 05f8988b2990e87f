/*
 * Exports a log viewer panel through MEF for the .NET and HTML perspectives, bound to the shared
 * Logger instance. When the host calls Load, the panel takes that logger and adds a "Logger" View
 * menu entry wired to ToggleVisibilityCommand.
 */
using System.ComponentModel.Composition;
using SellaNex.Composer.Common.Workspace.Panels;
using SellaNex.Composer.Contracts.Services;
using SellaNex.Composer.Utilities;
using SellaNex.Composer.Common.Workspace.Settings;
using SellaNex.ServicesLocator.Interfaces;
using SellaNex.Composer.Extensibility.Attributes;

namespace Debug.Plugin.Composer.ViewModel
{
  [AssociatedPerspective(Perspective = ".NET")]
  [AssociatedPerspective(Perspective = "HTML")]
  [Export(typeof(IPanel))]
  public partial class LoggerPanel : AbstractPanel
  {
    // Size the panel opens with before the user resizes it.
    private const double DEFAULT_PANEL_WIDTH = 400;
    private const double DEFAULT_PANEL_HEIGHT = 200;

    private Logger m_refLogger;

    #region Public properties

    public Logger Logger
    {
      get { return m_refLogger; }

      set
      {
        // Skipping equal assignments avoids raising a change notification when the same logger is
        // set again.
        if (m_refLogger != value)
        {
          m_refLogger = value;
          NotifyPropertyChanged("Logger");
        }
      }
    }

    public override string Name
    {
      get
      {
        return "Logs";
      }
    }
    #endregion


    #region Constructor
    public LoggerPanel()
    {
      IsDockingEnabled = false;
    }
    #endregion


    #region AbstractPanel implementation
    public override void Load(IIFWServicesLocator services)
    {
      base.Load(services);
      // Assigning through the property, not the field, raises the notification so bound views
      // receive the logger.
      Logger = Logger.Instance;

      IMainMenuService visibilityMenuService = services.Resolve<IMainMenuService>();

      MainMenuItemInfos visibilityItem = new MainMenuItemInfos
      {
        Header = "Logger",
        MenuCategory = MainMenuItemInfos.MenuCategories.ViewMenu,
        IndexInMenu = GetVisibilityMenuIndex()
      };

      visibilityItem.Commands.Add(ToggleVisibilityCommand);

      // Load adds a new entry on each call, so calling it twice would register the item twice.
      visibilityMenuService.AddMenuItem(visibilityItem);
    }

    public override void SetDefaultSettingsValues()
    {
      Settings.Width = DEFAULT_PANEL_WIDTH;
      Settings.Height = DEFAULT_PANEL_HEIGHT;
      // Starts hidden, so the View menu entry is the way to open it.
      Settings.IsVisible = false;

      Settings.MinWidth = 100;
      Settings.MinHeight = 50;

      Settings.Zone = PanelZone.FirstColumn;
    }

    public override void UpgradeSettings(PanelSettings panelSettings, int fromVersion, int toVersion)
    {
    }

    protected override int GetVisibilityMenuIndex()
    {
      // Load reads this as the menu entry's IndexInMenu.
      return 99;
    }

    #endregion
  }
}
