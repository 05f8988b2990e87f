/*
 * Mutable set of search filters read by FlickrClient.SearchAdvanced, which sends only non-empty
 * strings and non-null dates. Page starts at 1, and a value of 0 makes the page parameter omitted.
 */
using System;

namespace TelveFen.Flickr.InterFaceAsset
{
    public class PhotoSearchCriteria
    {
        public PhotoSearchCriteria()
        {
            Page = 1;
        }
        public string UserId { get; set; }

        public string Tags { get; set; }

        public string Text { get; set; }

        public DateTime? MinTakenDate { get; set; }

        public DateTime? MaxTakenDate { get; set; }


        public string Longitude { get; set; }

        public string Latitude { get; set; }

        public string Radius { get; set; }

        public string RadiusUnits { get; set; }

        public int Page { get; set; }
    }
}
