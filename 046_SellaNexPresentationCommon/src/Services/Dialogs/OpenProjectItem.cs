/*
 * Recent-project entry that serves as the "Open project" item, named so at construction.
 */
using CyleRex;

namespace SellaNex.Presentation.Common.Services.Dialogs
{
    public class OpenProjectItem : RecentProjectItem
    {
        public OpenProjectItem() : base()
        {
            Name = "Open project";
        }
    }
}
