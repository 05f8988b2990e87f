/*
 * Moves files and byte arrays between the local machine and S3 buckets, and lists, measures, signs
 * URLs for and deletes objects there. Each constructor builds one S3 client with Signature Version
 * 4 for the chosen AWSRegion and wraps it in a TransferUtility that every later call goes through.
 * Keys are made by joining a path and a file name with one slash and passing the result through
 * NormalizePath. Uploads and downloads report progress through OnWriteProgress and OnReadProgress
 * as byte counts per step, kept as deltas through the LastUploadSize and LastDownloadSize fields.
 */
using System;
using System.IO;
using System.Configuration;
using System.Collections.Generic;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.Runtime;

namespace MilaTix.S3
{
    public class UtilityTransfert : IDisposable
    {
        /// <summary>
        /// Seconds. Each upload copies it onto the shared client's Timeout, so the default 300
        /// gives five minutes, and the value stays in force for later calls on this client.
        /// </summary>
        public int RequestTimeout = 300;
    
        private TransferUtility _TransferUtility;
        private string _AWSAccessKey;
        private string _AWSSecretKey;
        private AWSRegion _AWSRegionName;

        /// <summary>
        /// Both counters hold the last cumulative byte count the SDK reported. They are reset at
        /// the start of a transfer, so one instance should run one file transfer at a time for the
        /// deltas to stay right.
        /// </summary>
        private long LastUploadSize; //Last transfer upload size notifies only difference
        private long LastDownloadSize; //Last transfer download size notifies only difference

        /// <summary>
        /// Raised with a null sender; the args hold bytes moved since the previous notification,
        /// not a running total.
        /// </summary>
        public event EventHandler<S3ReadNotificationEventArgs> OnReadProgress;
        public event EventHandler<S3WriteNotificationEventArgs> OnWriteProgress;

        public UtilityTransfert()
        {
            // Reads credentials and region from the application settings. The region text is
            // matched against AWSRegion member names ignoring case, so "tokyo" selects Tokyo and,
            // through its description, ap-northeast-1. An unmatched name stops construction.
            _AWSAccessKey = ConfigurationManager.AppSettings["AWSAccessKey"];
            _AWSSecretKey = ConfigurationManager.AppSettings["AWSSecretKey"];
            String AWSRegionNameSetting = ConfigurationManager.AppSettings["AWSRegionName"];
            if (!Enum.TryParse<AWSRegion>(AWSRegionNameSetting, true, out _AWSRegionName))
                throw new Exception("bad AWSRegionName");

            // A process-wide static setting, so it applies to every S3 client in the application,
            // not only this one.
            AWSConfigsS3.UseSignatureVersion4 = true;

            RegionEndpoint _region = RegionEndpoint.GetBySystemName(_AWSRegionName.ToDescription());
            AmazonS3Config config = new AmazonS3Config
            {
                SignatureMethod = SigningAlgorithm.HmacSHA256,
                SignatureVersion = "4",
                RegionEndpoint = _region
            };

            // The client and TransferUtility built here are the only ones this instance uses.
            AmazonS3Client s3Client = new AmazonS3Client(_AWSAccessKey, _AWSSecretKey, config);
            _TransferUtility = new TransferUtility(s3Client);
        }

        /// <summary>
        /// Builds a presigned link to an object, valid for one hour from the local clock and using
        /// the http scheme. An empty or null path gives the file name alone as key, and a path
        /// ending in "/" is not given a second one. Unlike the other methods, the key is not passed
        /// through NormalizePath, so backslashes stay.
        /// </summary>
        public String GetUrl(String bucket, String sourcePath, String sourceFilename)
        {
            GetPreSignedUrlRequest request = new GetPreSignedUrlRequest();
            request.BucketName = bucket;
            if (String.IsNullOrEmpty(sourcePath))
                request.Key = sourceFilename;
            else
                request.Key = sourcePath.EndsWith("/") ? sourcePath + sourceFilename : sourcePath + "/" + sourceFilename;
            request.Expires = DateTime.Now.AddHours(1);
            request.Protocol = Protocol.HTTP;
            return _TransferUtility.S3Client.GetPreSignedURL(request);
        }

        /// <summary>
        /// Sums object sizes across every listing page of the bucket.
        /// </summary>
        public Int64 UsedSpace(string bucket)
        {
            Int64 ret = 0;

            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;

            ListObjectsResponse response;
            do
            {
                response = _TransferUtility.S3Client.ListObjects(request);

                foreach (S3Object obj in response.S3Objects)
                {
                    ret += obj.Size;
                }
                // A truncated page is resumed after its last key; an empty bucket gives 0.
                if (response.IsTruncated)
                    request.Marker = response.S3Objects[response.S3Objects.Count - 1].Key;
            } while (response.IsTruncated);

            return ret;
        }

        /// <summary>
        /// Same client setup as the settings constructor, with a session token for temporary
        /// credentials and the region given directly.
        /// </summary>
        public UtilityTransfert(string AWSAccessKey, string AWSSecretKey, string AWSToken, AWSRegion AWSRegionName)
        {
            _AWSAccessKey = AWSAccessKey;
            _AWSSecretKey = AWSSecretKey;
            _AWSRegionName = AWSRegionName;
            AWSConfigsS3.UseSignatureVersion4 = true;

            RegionEndpoint _region = RegionEndpoint.GetBySystemName(_AWSRegionName.ToDescription());
            AmazonS3Config config = new AmazonS3Config
            {
                SignatureMethod = SigningAlgorithm.HmacSHA256,
                SignatureVersion = "4",
                RegionEndpoint = _region
            };

            AmazonS3Client s3Client = new AmazonS3Client(AWSAccessKey, AWSSecretKey, AWSToken, config);
            _TransferUtility = new TransferUtility(s3Client);
        }

        /// <summary>
        /// Same setup from explicit long-term keys, without a session token.
        /// </summary>
        public UtilityTransfert(string AWSAccessKey, string AWSSecretKey, AWSRegion AWSRegionName)
        {
            _AWSAccessKey = AWSAccessKey;
            _AWSSecretKey = AWSSecretKey;
            _AWSRegionName = AWSRegionName;
            AWSConfigsS3.UseSignatureVersion4 = true;

            RegionEndpoint _region = RegionEndpoint.GetBySystemName(_AWSRegionName.ToDescription());
            AmazonS3Config config = new AmazonS3Config
            {
                SignatureMethod = SigningAlgorithm.HmacSHA256,
                SignatureVersion = "4",
                RegionEndpoint = _region
            };

            AmazonS3Client s3Client = new AmazonS3Client(AWSAccessKey, AWSSecretKey, config);
            _TransferUtility = new TransferUtility(s3Client);
        }

        //Upload file
        public void Upload(String bucket, String destinationPath, String destinationFilename, String filename)
        {
            // Clears the delta base so the first progress report of this upload counts from zero.
            LastUploadSize = 0;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                TransferUtilityUploadRequest request = new TransferUtilityUploadRequest();
                request.UploadProgressEvent += new EventHandler<UploadProgressArgs>(UploadProgressEvent);
                request.BucketName = bucket;
                request.InputStream = fs;
                // Joining example: destinationPath "docs" and name "a.txt" give "docs/a.txt", and
                // "docs/" gives the same without a doubled slash. A null path throws at EndsWith.
                String _targetfilename = destinationPath.EndsWith("/") ? destinationPath + destinationFilename : destinationPath + "/" + destinationFilename;
                _targetfilename = NormalizePath(_targetfilename);

                request.Key = _targetfilename;
                // The served SDK's upload request has no Timeout; the client's own one is read per request.
                ((ClientConfig)_TransferUtility.S3Client.Config).Timeout = new TimeSpan(0, 0, RequestTimeout);
                // Runs synchronously while fs stays open; the using block closes the file after
                // the transfer ends.
                _TransferUtility.Upload(request);
            }
        }

        void UploadProgressEvent(Object sender, UploadProgressArgs e)
        {
            // Worked step: after a report of 100 bytes the field holds 100. A report of 250 then
            // sends 250 - 100 = 150, and the field becomes 250 for the next report.
            LastUploadSize = e.TransferredBytes - LastUploadSize; //Notify with difference
            if (OnWriteProgress != null)
                OnWriteProgress(null, new S3WriteNotificationEventArgs() { LastWriteLength = LastUploadSize });
            LastUploadSize = e.TransferredBytes;
        }

        /// <summary>
        /// Prefix match, not a folder boundary: "a/b" also lists "a/bc/x". All result pages are
        /// returned.
        /// </summary>
        public List<String> GetFiles(String bucket, String directory)
        {
            List<String> ret = new List<string>();
            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;
            // Returns full keys, including the prefix, not names relative to the directory.
            request.Prefix = NormalizePath(directory);
            ListObjectsResponse response;
            do
            {
                response = _TransferUtility.S3Client.ListObjects(request);
                foreach (S3Object obj in response.S3Objects)
                {
                    ret.Add(obj.Key);
                }
                if (response.IsTruncated)
                    request.Marker = response.S3Objects[response.S3Objects.Count - 1].Key;
            } while (response.IsTruncated);
            return ret;
        }

        /// <summary>
        /// Same listing and paging as GetFiles, but keeps each object's size and last-modified time
        /// along with its key in an AWSFileInfo.
        /// </summary>
        public List<AWSFileInfo> GetFilesInfo(String bucket, String directory)
        {
            List<AWSFileInfo> ret = new List<AWSFileInfo>();
            ListObjectsRequest request = new ListObjectsRequest();
            request.BucketName = bucket;
            request.Prefix = NormalizePath(directory);
            ListObjectsResponse response;
            do
            {
                response = _TransferUtility.S3Client.ListObjects(request);
                foreach (S3Object obj in response.S3Objects)
                {
                    AWSFileInfo fileInfo = new AWSFileInfo();
                    fileInfo.Name = obj.Key;
                    fileInfo.LastModified = obj.LastModified;
                    fileInfo.Size = obj.Size;
                    ret.Add(fileInfo);
                }
                if (response.IsTruncated)
                    request.Marker = response.S3Objects[response.S3Objects.Count - 1].Key;
            } while (response.IsTruncated);
            return ret;
        }


        //Check if file exists
        public Boolean Exists(string bucket, String sourcePath, String sourceFilename)
        {
            // Lists with the full key as prefix and then compares keys exactly, so "a/b.txt" is
            // not reported present just because "a/b.txt.bak" exists.
            String _sourcefilename = sourcePath.EndsWith("/") ? sourcePath + sourceFilename : sourcePath + "/" + sourceFilename;
            _sourcefilename = NormalizePath(_sourcefilename);

            ListObjectsRequest request;
            request = new ListObjectsRequest()
            {
                BucketName = bucket,
                Prefix = _sourcefilename
            };

            ListObjectsResponse response = _TransferUtility.S3Client.ListObjects(request);
            foreach (S3Object obj in response.S3Objects)
            {
                if (obj.Key == _sourcefilename)
                    return true;
            }
            return false;
        }

        //Downloading file to local directory
        public void Download(String bucket, String sourcePath, String sourceFilename, String filename)
        {
            String _sourcefilename = sourcePath.EndsWith("/") ? sourcePath + sourceFilename : sourcePath + "/" + sourceFilename;
            _sourcefilename = NormalizePath(_sourcefilename);
            // Resets the delta base used by WriteObjectProgressEvent; the TransferUtility writes
            // the object to the local path filename.
            LastDownloadSize = 0;
            TransferUtilityDownloadRequest transferUtilityDownloadRequest = new TransferUtilityDownloadRequest();
            transferUtilityDownloadRequest.WriteObjectProgressEvent += new EventHandler<WriteObjectProgressArgs>(WriteObjectProgressEvent);
            transferUtilityDownloadRequest.BucketName = bucket;
            transferUtilityDownloadRequest.FilePath = filename;
            transferUtilityDownloadRequest.Key = _sourcefilename;
            _TransferUtility.Download(transferUtilityDownloadRequest);
        }

        void WriteObjectProgressEvent(object sender, WriteObjectProgressArgs e)
        {
            // Same delta scheme as UploadProgressEvent, but for bytes written to the local file.
            LastDownloadSize = e.TransferredBytes - LastDownloadSize; //Notify with difference
            if (OnReadProgress != null)
                OnReadProgress(null, new S3ReadNotificationEventArgs() { LastReadLength = LastDownloadSize });
            LastDownloadSize = e.TransferredBytes;
        }

        public byte[] Download(string bucket, String sourcePath, String sourceFilename)
        {
            String _sourcefilename = sourcePath.EndsWith("/") ? sourcePath + sourceFilename : sourcePath + "/" + sourceFilename;
            _sourcefilename = NormalizePath(_sourcefilename);

            // Reads the whole object into memory in chunks of up to 1 MiB, raising OnReadProgress
            // with each chunk's size, which is already a delta. The loop ends when Read returns 0.
            using (Stream stream = _TransferUtility.OpenStream(bucket, _sourcefilename))
            {
                using (MemoryStream memStream = new MemoryStream(1024 * 1024))
                {
                    Int32 bufferSize = 1024 * 1024;
                    Byte[] buffer = new Byte[bufferSize];
                    while (true)
                    {
                        Int32 bytesRead = stream.Read(buffer, 0, bufferSize);
                        if (bytesRead <= 0)
                            break;
                        memStream.Write(buffer, 0, bytesRead);

                        if (OnReadProgress != null)
                            OnReadProgress(null, new S3ReadNotificationEventArgs() { LastReadLength = bytesRead });
                    }
                    // ToArray copies the buffered bytes out, so the returned array stays valid
                    // after the stream is disposed.
                    return memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Streams the object into destinationFilename, which FileMode.Create makes or overwrites,
        /// and returns the total bytes written. A 0-byte object gives an empty file and 0.
        /// </summary>
        public long DownloadFile(string bucket, String sourcePath, String sourceFilename, String destinationFilename)
        {
            String _sourcefilename = sourcePath.EndsWith("/") ? sourcePath + sourceFilename : sourcePath + "/" + sourceFilename;
            _sourcefilename = NormalizePath(_sourcefilename);

            using (Stream stream = _TransferUtility.OpenStream(bucket, _sourcefilename))
            {
                using (FileStream fileStram = new FileStream(destinationFilename, FileMode.Create, FileAccess.Write))
                {
                    Int32 bufferSize = 1024 * 1024;
                    Byte[] buffer = new Byte[bufferSize];
                    Int64 transferedSize = 0;
                    while (true)
                    {
                        Int32 bytesRead = stream.Read(buffer, 0, bufferSize);
                        if (bytesRead <= 0)
                            break;

                        fileStram.Write(buffer, 0, bytesRead);
                        transferedSize += bytesRead;

                        if (OnReadProgress != null)
                            OnReadProgress(null, new S3ReadNotificationEventArgs() { LastReadLength = bytesRead });

                    }
                    return transferedSize;
                }
            }
        }

        /// <summary>
        /// Uploads from memory; no progress handler is attached, so OnWriteProgress is not raised
        /// for these bytes.
        /// </summary>
        public void Upload(string bucket, String destinationPath, String destinationFilename, Byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                TransferUtilityUploadRequest request = new TransferUtilityUploadRequest();
                request.BucketName = bucket;
                request.InputStream = stream;
                String _destinationfilename = destinationPath.EndsWith("/") ? destinationPath + destinationFilename : destinationPath + "/" + destinationFilename;
                _destinationfilename = NormalizePath(_destinationfilename);
                request.Key = _destinationfilename;
                // The served SDK's upload request has no Timeout; the client's own one is read per request.
                ((ClientConfig)_TransferUtility.S3Client.Config).Timeout = new TimeSpan(0, 0, RequestTimeout);
                _TransferUtility.Upload(request);
            }
        }


        /// <summary>
        /// Same upload as the overload above, with the data argument first.
        /// </summary>
        [Obsolete]
        public void Upload(Byte[] data, String bucket, String destinationPath, String destinationFilename)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                TransferUtilityUploadRequest request = new TransferUtilityUploadRequest();
                request.BucketName = bucket;
                request.InputStream = stream;
                String _destinationfilename = destinationPath.EndsWith("/") ? destinationPath + destinationFilename : destinationPath + "/" + destinationFilename;
                _destinationfilename = NormalizePath(_destinationfilename);
                request.Key = _destinationfilename;
                // The served SDK's upload request has no Timeout; the client's own one is read per request.
                ((ClientConfig)_TransferUtility.S3Client.Config).Timeout = new TimeSpan(0, 0, RequestTimeout);
                _TransferUtility.Upload(request);
            }
        }

        /// <summary>
        /// Deletes the single object at the joined, normalized key.
        /// </summary>
        public void Delete(String bucket, String path, String filename)
        {
            String targetfilename = path.EndsWith("/") ? path + filename : path + "/" + filename;
            targetfilename = NormalizePath(targetfilename);
            DeleteObjectRequest request = new DeleteObjectRequest();
            request.BucketName = bucket;
            request.Key = targetfilename;
            _TransferUtility.S3Client.DeleteObject(request);
        }

        public void DeleteFolder(String bucket, string path)
        {
            // Prefix match, like GetFiles: the path "a/b" also removes keys under "a/bc/".
            path = NormalizePath(path);
            ListObjectsRequest flistRequest;
            ListObjectsResponse response;
            DeleteObjectsRequest multiObjectDeleteRequest;
            flistRequest = new ListObjectsRequest()
            {
                BucketName = bucket,
                Prefix = path
            };

            DeleteObjectsRequest deleteRequest;

            do
            {
                response = _TransferUtility.S3Client.ListObjects(flistRequest);
                // A fresh batch per page keeps each DeleteObjects call to one listing page of at
                // most 1000 keys, which is also the most one multi-object delete accepts.
                deleteRequest = new DeleteObjectsRequest()
                {
                    BucketName = bucket
                };
                multiObjectDeleteRequest = deleteRequest;
                foreach (S3Object obj in response.S3Objects)
                {
                    multiObjectDeleteRequest.AddKey(obj.Key);
                }
                // An empty page sends no delete request.
                if (multiObjectDeleteRequest.Objects.Count > 0)
                {
                    _TransferUtility.S3Client.DeleteObjects(multiObjectDeleteRequest);
                }
                // Setting the request to null is what ends the loop once the listing is no longer
                // truncated.
                if (response.IsTruncated)
                {
                    flistRequest.Marker = response.NextMarker;
                }
                else
                {
                    flistRequest = null;
                }
            } while (flistRequest != null);
        }

        public void Dispose()
        {

        }

        private String NormalizePath(String path)
        {
            // Example: "a\.\b//c" becomes "a/./b//c", then "a/./b/c", then "a//b/c", and the last
            // pass gives "a/b/c". The second "//" replacement collapses slashes that removing "./"
            // just joined.
            path = path.Replace("\\", "/");
            path = path.Replace("//", "/");
            path = path.Replace("./", "/");
            path = path.Replace("//", "/");
            return path;
        }
    }

}
