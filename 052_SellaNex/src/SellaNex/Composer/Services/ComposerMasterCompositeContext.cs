/*
 * Declares an empty class that holds no state and defines no behaviour.
 */
namespace SellaNex.Composer.Services
{
    public class ComposerMasterCompositeContext
    {
    }
}
