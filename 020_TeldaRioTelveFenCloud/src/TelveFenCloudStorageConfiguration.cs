/*
 * Holds the S3 access credentials, region name, bucket and folder settings that the storage
 * provider deserializes from XML and serializes back when its configuration is saved.
 */
using System;
using TeldaRio.Interface;

namespace TeldaRio.TelveFenCloud
{
    [Serializable]
    public class TelveFenCloudStorageConfiguration
    {
        public string AWSAccessKey { get; set; }
        public string AWSSecretKey { get; set; }
        public string AWSToken { get; set; }
        public string AWSRegionName { get; set; }
        public string AWSBucket { get; set; }
        public string AWSFolder { get; set; }
        public string AWSRegionRealName { get; set; }
        public string AWSBucketRealName { get; set; }
    }
}
