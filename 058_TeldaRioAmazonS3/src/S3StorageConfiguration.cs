/*
 * Holds the AWS credentials, region name and bucket that S3StorageProvider deserializes to build
 * its transfer helper.
 */
namespace TeldaRio.AmazonS3
{
    public class S3StorageConfiguration
    {
        //Various properties
        public string AWSAccessKey
        {get;set;}
        public string AWSSecretKey
        {get;set;}
        public string AWSRegionName
        {get;set;}
        public string AWSBucket
        {get;set;}
        public string AWSRegionRealName
        {
            get;set;
        }
    }
}
