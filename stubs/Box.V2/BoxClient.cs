// Stands in for Box.V2.BoxClient of the Box.V2 SDK: the entry point holding the session and the
// managers for files, folders and the user.
using Box.V2.Auth;
using Box.V2.Config;
using Box.V2.Managers;

namespace Box.V2
{
    public class BoxClient
    {
        public BoxClient(BoxConfig boxConfig, OAuthSession authSession = null)
        {
            Auth = new AuthRepository(boxConfig, authSession);
            FilesManager = new BoxFilesManager(Auth);
            FoldersManager = new BoxFoldersManager(Auth);
            UsersManager = new BoxUsersManager(Auth);
        }

        public AuthRepository Auth { get; private set; }
        public BoxFilesManager FilesManager { get; private set; }
        public BoxFoldersManager FoldersManager { get; private set; }
        public BoxUsersManager UsersManager { get; private set; }
    }
}
