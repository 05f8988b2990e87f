// Stands in for Awesomium.Core.Data.DataSource and DataSourceRequest of Awesomium.NET: a source of
// resources served to views under a custom address. The stand-in engine requests nothing from it.
namespace Awesomium.Core.Data
{
    public class DataSourceRequest
    {
    }

    public abstract class DataSource
    {
        protected abstract void OnRequest(DataSourceRequest request);
    }
}
