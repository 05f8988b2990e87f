/*
 * Holds the identifiers of one photo from a search reply and builds image URLs from them. Each
 * Url_ property formats Farm, Server, Id and Secret into a staticflickr.com address, adding a
 * one-letter size suffix through UriString, except Url_500_on_longest_side, which has no suffix.
 * Each getter builds a new Uri on every read.
 */
using System;


namespace TelveFen.Flickr.InterFaceAsset
{
    public class Photo
    {

        public string Id
        {
            get;
            set;
        }

        /// <summary>
        /// GetPhotoFromXmlResponse does not set this, so it stays null for search results.
        /// </summary>
        public string Owner
        {
            get;
            set;
        }


        public string Secret
        {
            get;
            set;
        }

        public string Server
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Farm
        {
            get;
            set;
        }

        public Uri Url_640_on_longest_side
        {
            get
            {
                return new Uri(UriString("z"));
            }
        }

        public Uri Url_800_on_longest_side
        {
            get
            {
                return new Uri(UriString("c"));
            }
        }

        public Uri Url_1024_on_longest_side
        {
            get
            {
                return new Uri(UriString("b"));
            }
        }

        public Uri Url_75x75
        {
            get
            {
                return new Uri(UriString("s"));
            }
        }



        public Uri Url_150x150
        {
            get
            {
                return new Uri(UriString("q"));
            }
        }



        public Uri Url_100_on_longest_side
        {
            get
            {
                return new Uri(UriString("t"));
            }
        }


        public Uri Url_240_on_longest_side
        {
            get
            {
                return new Uri(UriString("m"));
            }
        }


        public Uri Url_320_on_longest_side
        {
            get
            {
                return new Uri(UriString("n"));
            }
        }

        /// <summary>
        /// Same pattern as UriString but without the trailing size suffix.
        /// </summary>
        public Uri Url_500_on_longest_side
        {
            get
            {
                return new Uri(string.Format("http://farm{0}.staticflickr.com/{1}/{2}_{3}.jpg", Farm, Server, Id, Secret));
            }
        }

        /// <summary>
        /// Builds the image address with a file name of Id, Secret and the suffix joined by
        /// underscores; Id 99, Secret ab and suffix z give 99_ab_z.jpg in folder Server on host
        /// farm{Farm}. Null fields format as empty text.
        /// </summary>
        private string UriString(string args)
        {
            return string.Format("http://farm{0}.staticflickr.com/{1}/{2}_{3}_{4}.jpg", Farm, Server, Id, Secret, args);
        }

    }
}
