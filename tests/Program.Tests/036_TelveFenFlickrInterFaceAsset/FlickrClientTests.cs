/*
 * Checks the Flickr REST client's request URIs and a photo's image URLs. A signed request appends
 * api_key and an api_sig computed as an MD5 over the secret followed by the name-value pairs in
 * sorted order, while values are percent-encoded in the query itself. An unsigned request carries
 * api_key alone. Photo URLs are built from farm, server, id and secret, with a size letter after
 * the secret for every size except 500.
 */
using System;
using System.Collections.Generic;
using TelveFen.Flickr.InterFaceAsset;
using Xunit;

namespace Program.Tests
{
    public class FlickrClientTests
    {
        static Dictionary<string, string> SearchFor(string text)
        {
            // These are the method and text parameters shared by both request tests.
            return new Dictionary<string, string> { { "method", "flickr.photos.search" }, { "text", text } };
        }

        [Fact]
        public void SignedRequest_CarriesMd5OfSecretAndSortedPairs()
        {
            var client = new FlickrClient { ApiKey = "KEY123", ApiSecret = "SECRET" };

            // The text holds a space and an ampersand, so the query must escape them as %20 and
            // %26 while the signature uses them unescaped.
            Uri uri = client.CalculateUri(SearchFor("cats & dogs"), true);

            // md5("SECRET" + "api_keyKEY123" + "methodflickr.photos.search" + "textcats & dogs")
            Assert.Equal("https://api.flickr.com/services/rest/?method=flickr.photos.search&text=cats%20%26%20dogs"
                + "&api_key=KEY123&api_sig=7f7fd49eaf31b5b36dada8b34ba14a1a&", uri.AbsoluteUri);
        }

        [Fact]
        public void UnsignedRequest_HasKeyButNoSignature()
        {
            var client = new FlickrClient { ApiKey = "KEY123", ApiSecret = "SECRET" };

            Uri uri = client.CalculateUri(SearchFor("cats"), false);

            // Only the query is compared: api_key follows the given parameters and the query keeps
            // a trailing ampersand.
            Assert.Equal("?method=flickr.photos.search&text=cats&api_key=KEY123&", uri.Query);
        }

        [Fact]
        public void PhotoUrls_PickTheSizeLetter_AndNoneFor500()
        {
            var photo = new Photo { Farm = "5", Server = "4321", Id = "987", Secret = "abc" };

            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_s.jpg", photo.Url_75x75.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_q.jpg", photo.Url_150x150.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_t.jpg", photo.Url_100_on_longest_side.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_m.jpg", photo.Url_240_on_longest_side.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_n.jpg", photo.Url_320_on_longest_side.AbsoluteUri);
            // The 500 size has no letter, so the file name ends right after the secret.
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc.jpg", photo.Url_500_on_longest_side.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_z.jpg", photo.Url_640_on_longest_side.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_c.jpg", photo.Url_800_on_longest_side.AbsoluteUri);
            Assert.Equal("http://farm5.staticflickr.com/4321/987_abc_b.jpg", photo.Url_1024_on_longest_side.AbsoluteUri);
        }
    }
}
