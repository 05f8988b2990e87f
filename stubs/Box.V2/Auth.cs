// Stands in for Box.V2.Auth of the Box.V2 SDK: the OAuth session and the exchange of the code a
// user's approval gives for one (the session is recorded by BoxStore, which refuses any other).
using System;
using System.Threading.Tasks;
using Box.V2.Config;

namespace Box.V2.Auth
{
    public class OAuthSession
    {
        public OAuthSession(string access_token, string refresh_token, int expires_in, string token_type)
        {
            AccessToken = access_token;
            RefreshToken = refresh_token;
            ExpiresIn = expires_in;
            TokenType = token_type;
        }

        public string AccessToken { get; private set; }
        public string RefreshToken { get; private set; }
        public int ExpiresIn { get; private set; }
        public string TokenType { get; private set; }
    }

    public class SessionAuthenticatedEventArgs : EventArgs
    {
        public SessionAuthenticatedEventArgs(OAuthSession session)
        {
            Session = session;
        }

        public OAuthSession Session { get; private set; }
    }

    public class AuthRepository
    {
        public AuthRepository(BoxConfig config, OAuthSession session)
        {
            // The config is ignored here, unlike Box.V2, which uses its client settings to
            // exchange codes.
            Session = session;
        }

        public OAuthSession Session { get; private set; }

        public event EventHandler<SessionAuthenticatedEventArgs> SessionAuthenticated;

        public Task<OAuthSession> AuthenticateAsync(string authCode)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(authCode))
                    throw BoxStore.Error(System.Net.HttpStatusCode.BadRequest, "invalid_grant: no authorization code");
                // Tokens here are random GUIDs lasting 3600 seconds and no request is sent, unlike
                // Box.V2, which exchanges the code with Box's server.
                var session = new OAuthSession(Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N"), 3600, "bearer");
                BoxStore.AddSession(session.AccessToken, session.RefreshToken);
                Session = session;
                if (SessionAuthenticated != null)
                    SessionAuthenticated(this, new SessionAuthenticatedEventArgs(session));
                return session;
            });
        }

        internal void CheckSession()
        {
            if (Session == null || !BoxStore.IsIssued(Session.AccessToken))
                throw BoxStore.Error(System.Net.HttpStatusCode.Unauthorized, "Unauthorized: invalid or missing access token");
        }
    }
}
