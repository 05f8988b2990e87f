namespace SellaNex.Presentation.Model.Common
{
    /// <summary>
    /// Description des parties d'une experience
    /// </summary>
    public enum PartEnumType
    {
        /// <summary>
        /// partie visuelle d'un visiteur ou d'un écran
        /// </summary>
        Visual,
        /// <summary>
        /// Règles gérant les interactions entre les visiteurs ou parties visuelles de l'experience
        /// </summary>
        Domain,
        /// <summary>
        /// Partie pouvant contenir visiteurs, écrans ou autres contextes
        /// </summary>
        Container
    }
}
