/*
 * Declares a contract for models exposing a readable and writable Name.
 */
namespace SellaNex.Presentation.XmlModel.Interfaces
{
    public interface INamedModel
    {
        string Name { get; set; }
    }
}
