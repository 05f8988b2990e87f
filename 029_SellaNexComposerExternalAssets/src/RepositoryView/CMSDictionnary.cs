/*
 * Plain property holder for a dictionnary's ID and name, plus its experience owner's name and ID,
 * with no behaviour.
 */
namespace SellaNex.Composer.ExternalAssets.RepositoryView
{
    public class CMSDictionnary
    {
        public string DictionnaryID { get; set; }
        public string DictionnaryName { get; set; }
        public string ExperienceOwnerName { get; set; }
        public string ExperienceOwnerID { get; set; }
    }
}
