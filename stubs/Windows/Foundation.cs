// Stands in for Windows.Foundation.TypedEventHandler (Windows Runtime).
namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}
