namespace SellaNex.Assets.Infos
{
  /// <summary>
  /// Enumérateur présentant les différents niveaux de matching possibles pour la selection de l'input visual
  /// </summary>
  public enum IFWInputCultureMatching
  {
    /// <summary>
    /// L'input visual correspond parfaitement a la plupart des informations : langue, pays
    /// </summary>
    PerfectMatch = 0,

    /// <summary>
    /// L'input visual fonctionne pour le pays en question et fonctionne malgré tout pour toutes les cultures du pays mais n'est pas spécifique : default theme clavier français est le clavier d'Azerty   
    /// </summary>
    KnownCountry = 1,

    /// <summary>
    /// L'input visual ne répond pas forcément au besoin de culture mais peut tout de même gérer la culture : par exemple : theme du clavier qwerty
    /// </summary>
    CanHandle = 2,

    /// <summary>
    /// L'input visual ne correspond pas à la demande
    /// </summary>
    Invalid = 3,
  }
}
