using System;
using CyleRex;
using Xunit;

namespace Program.Tests
{
    // SignIn builds a 24-byte TripleDES key whose last third is zeros: the .NET Framework takes it, Mono refuses it
    // as a weak key, so under Mono these tests are skipped.
    public sealed class NotOnMonoFactAttribute : FactAttribute
    {
        public NotOnMonoFactAttribute()
        {
            if (Type.GetType("Mono.Runtime") != null)
                Skip = "Mono refuses SignIn's TripleDES key as weak";
        }
    }

    public class SignInTests
    {
        const string Key = "0123456789ABCDEFGHIJ";
        const string Page = "http://localhost/experience?id=42";
        static readonly Guid User = new Guid("6f1c2a3b-4d5e-4f60-8a9b-0c1d2e3f4a5b");

        [NotOnMonoFact]
        public void SignInUrl_IsReadBack_WithUserAndPage()
        {
            string link = SignIn.GetSignInUrl(Key, Page, User);
            Assert.Contains("/SignIn.ashx?token=", link);

            string url = link;
            Assert.Equal(User, SignIn.CheckSignInUrl(Key, ref url));
            Assert.Equal(Page, url);
        }

        [NotOnMonoFact]
        public void SignInUrl_AlteredByOneCharacter_IsRefused()
        {
            string link = SignIn.GetSignInUrl(Key, Page, User);
            char last = link[link.Length - 1];
            string url = link.Substring(0, link.Length - 1) + (last == '0' ? '1' : '0');

            Assert.Null(SignIn.CheckSignInUrl(Key, ref url));
        }
    }
}
