/*
 * Contract for any component that can supply an OAuth2 token as a string.
 */
namespace TeldaRio.Interface
{
    public interface IOAuth2
    {
        string GetOAuth2Token();
    }
}
