// Stands in for DropNet.Models.UserLogin of the DropNet library (a Dropbox sign-in token pair).
// Only the type is used so far (as a property type of DropBoxStorageConfiguration); add members
// as code that calls them joins the build.
namespace DropNet.Models
{
    public class UserLogin
    {
    }
}
