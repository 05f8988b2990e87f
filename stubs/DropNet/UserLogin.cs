// Stands in for DropNet.Models.UserLogin of the DropNet library (a Dropbox sign-in token pair).
namespace DropNet.Models
{
    public class UserLogin
    {
        public string Token { get; set; }
        public string Secret { get; set; }
    }
}
