/*
 * Holds the name and the icon strings of an icon set in three sizes, each with a hover variant.
 */
namespace SellaNex.Composer.Common.Infos
{
    public class IconsSetDefinition
    {
        public string Name { get; set; }
        public string SmallIcon { get; set; }
        public string SmallIconOver { get; set; }
        public string Icon { get; set; }
        public string IconOver { get; set; }
        public string BigIcon { get; set; }
        public string BigIconOver { get; set; }

        /// <summary>
        /// Every string starts empty rather than null, so readers need no null checks until a value
        /// is assigned.
        /// </summary>
        public IconsSetDefinition()
        {
            Name = string.Empty;
            SmallIcon = string.Empty;
            SmallIconOver = string.Empty;
            Icon = string.Empty;
            IconOver = string.Empty;
            BigIcon = string.Empty;
            BigIconOver = string.Empty;
        }
    }
}
