/*
 * Supplies the fixed catalogue of display targets offered for a project, each a named screen size
 * with pixel width, height, platform and a custom flag. The list holds seventeen entries, listed
 * platform by platform, and ends with one entry marked as custom.
 */
using System.Collections.Generic;

namespace SellaNex.Presentation.Common.Helpers
{
    public class ProjectTargetsHelper
    {
        /// <summary>
        /// Builds a new list and new ProjectTarget objects on every call, so a caller can edit an
        /// entry, such as the custom one's size, without changing what the next caller gets.
        /// Entries with no manufacturer use an empty string, not null.
        /// </summary>
        public static List<ProjectTarget> GetProjectTargets()
        {
            // Order is the order written here. Several entries share a size, for example three at
            // 2560 by 1600 and three at 1920 by 1200, so Width and Height alone do not identify an
            // entry.
            return
                new List<ProjectTarget>
                    {
                        new ProjectTarget{Manufacturer = "", Name = "Full HD", Width = 1920, Height = 1080, Platform = Platform.windows, IsCustom = false },
                        new ProjectTarget{Manufacturer = "", Name = "4K UHD", Width = 3840, Height = 2160, Platform = Platform.windows, IsCustom = false },
                        new ProjectTarget{Manufacturer = "Microsoft", Name = "Surface Pro 3", Width = 2160, Height = 1440, Platform = Platform.windows, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Asus", Name = "T100", Width = 1366, Height = 768, Platform = Platform.windows, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Dell", Name = "Venue 8 Pro", Width = 1280, Height = 800, Platform = Platform.windows, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Apple", Name = "iPad with Retina display", Width = 2048, Height = 1536, Platform = Platform.ios, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Apple", Name = "iPad mini", Width = 1024, Height = 768, Platform = Platform.ios, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Apple", Name = "iPad Pro", Width = 2732, Height = 2048, Platform = Platform.ios, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Samsung", Name = "Galaxy Note Pro 12.2", Width = 2560, Height = 1600, Platform = Platform.android, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Samsung", Name = "Galaxy Tab S", Width = 2560, Height = 1600, Platform = Platform.android, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Sony", Name = "Xperia Z2", Width = 1920, Height = 1200, Platform = Platform.android, IsCustom = false},
                        new ProjectTarget{Manufacturer = "LG", Name = "G PAD 10.1", Width = 1920, Height = 1200, Platform = Platform.android, IsCustom = false},
                        new ProjectTarget{Manufacturer = "Google", Name = "Nexus 10", Width = 2560, Height = 1600, Platform = Platform.android, IsCustom = false },
                        new ProjectTarget{Manufacturer = "Google", Name = "Nexus 9", Width = 2048, Height = 1536, Platform = Platform.android, IsCustom = false },
                        new ProjectTarget{Manufacturer = "Google", Name = "Nexus 7", Width = 1920, Height = 1200, Platform = Platform.android, IsCustom = false },
                        new ProjectTarget{Manufacturer = "Samsung", Name = "SMART Signage Platform", Width = 1920, Height = 1080, Platform = Platform.sssp, IsCustom = false },
                        new ProjectTarget{Manufacturer = "", Name = "Custom", Width = 1000, Height = 1000, Platform = Platform.windows, IsCustom = true }
                    };
        }
    }

    /// <summary>
    /// Plain mutable data holder with no validation: width and height are whole pixels, and nothing
    /// stops zero or negative values.
    /// </summary>
    public class ProjectTarget
    {
        public string Manufacturer { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public Platform Platform { get; set; }
        public bool IsCustom { get; set; }
    }
}
