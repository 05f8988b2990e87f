/*
 * Queries the Flickr REST photo search method and exposes the results and paging state as
 * properties that raise PropertyChanged. Changing Text or ResultsByPage restarts a one-shot 250 ms
 * timer; when it fires, Search resets to page 1 and calls SearchAdvanced, which turns the private
 * criteria into query parameters and starts an asynchronous WebClient download. The completion
 * handler parses the XML reply on a task, then, under _photosLock, appends the photos to a fresh
 * list unless a newer search has changed _searchGeneration. CalculateUri always adds api_key and,
 * on request, an MD5 signature over the sorted parameters prefixed by the secret.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Net;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Timers;


namespace TelveFen.Flickr.InterFaceAsset
{
    public class FlickrClient : INotifyPropertyChanged
    {
        /// <summary>
        /// Every request URI is resolved against this endpoint, and CalculateUri supplies only the
        /// query string.
        /// </summary>
        private static readonly Uri BaseUri = new Uri("https://api.flickr.com/services/rest/");

        private int _resultsByPage = 10;
        public int ResultsByPage
        {
            get { return _resultsByPage; }
            // Values above 500 are clamped to 500, and 0 makes SearchAdvanced omit per_page; each
            // assignment, even of an unchanged value, restarts the debounce timer.
            set
            {
                if (value > 500)
                {
                    value = 500;
                }
                // The timer only starts the countdown; Search runs later on the timer thread and
                // reads the value stored below.
                HandleTempoSearchLaunch();
                _resultsByPage = value;
                RaisePropertyChanged("ResultsByPage");
            }
        }

        private bool _isLoading;
        /// <summary>
        /// Set true when a request is sent and false after its photos have been merged into Photos.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set { _isLoading = value; RaisePropertyChanged("IsLoading"); }
        }

        /// <summary>
        /// Created in the constructor and changed by the Set...Criteria methods and the paging
        /// methods; SearchAdvanced reads it whenever it builds a request.
        /// </summary>
        private PhotoSearchCriteria Criteria { get; set; }

        private int _currentPage = 1;
        private List<Photo> _photos = new List<Photo>();
        private int _total;
        private int _perPage;
        private int _pages;
        private string _apiKey;
        private string _sharedSecret;
        /// <summary>
        /// Guards Photos replacement and _searchGeneration between callers and the download
        /// completion handler.
        /// </summary>
        private readonly object _photosLock = new object();
        /// <summary>
        /// Incremented by every search that clears results; each completion handler compares its
        /// captured copy against it to spot stale replies.
        /// </summary>
        private int _searchGeneration;

        public string Text
        {
            get
            {
                return Criteria.Text;
            }
            set
            {
                string currentValue = Criteria.Text;

                // Only a real change restarts the timer and notifies, so assigning "cat" twice
                // schedules one search.
                if (currentValue != value)
                {
                    HandleTempoSearchLaunch();

                    Criteria.Text = value;
                    RaisePropertyChanged("Text");
                }
            }
        }

        /// <summary>
        /// The first call starts the timer; later calls stop and restart it, so the 250 ms window
        /// counts from the latest change and rapid edits produce one Search. The Elapsed handler
        /// clears _isStarted.
        /// </summary>
        private void HandleTempoSearchLaunch()
        {
            if (!_isStarted)
            {
                _timer.Start();
                _isStarted = true;
                return;
            }

            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// These setters start no search; the new values apply to the next Search or paging call.
        /// </summary>
        public void SetTagsCriteria(string tags)
        {
            Criteria.Tags = tags;
        }


        public void SetLatitudeCriteria(string lat)
        {
            Criteria.Latitude = lat;
        }

        public void SetLongitudeCriteria(string lon)
        {
            Criteria.Longitude = lon;
        }

        public void SetRadiusCriteria(string radius)
        {
            Criteria.Radius = radius;
        }

        public void SetRadiusUnitCriteria(string unit)
        {
            Criteria.RadiusUnits = unit;

        }


        /// <summary>
        /// Text that fails to parse under the current culture leaves the previous minimum date
        /// unchanged; the same holds for the maximum date below.
        /// </summary>
        public void SetMinTakenDateCriteria(string dateMin)
        {
            DateTime minDate;

            if (DateTime.TryParse(dateMin, out minDate))
                Criteria.MinTakenDate = minDate;
        }

        public void SetMaxTakenDateCriteria(string dateMax)
        {
            DateTime maxDate;

            if (DateTime.TryParse(dateMax, out maxDate))
                Criteria.MaxTakenDate = maxDate;
        }

        /// <summary>
        /// Both the displayed page and the requested page go back to 1 before a search that clears
        /// earlier results.
        /// </summary>
        public void Search()
        {
            CurrentPage = 1;
            Criteria.Page = 1;
            SearchAdvanced(true, null);
        }

        /// <summary>
        /// With reinitResult true, Photos and the paging totals are cleared and the generation
        /// advances; with false, the reply is appended to the existing list. The callback runs only
        /// after a successful merge.
        /// </summary>
        public void SearchAdvanced(bool reinitResult, Action callback)
        {
            if (Criteria == null)
                return;

            int generation;
            lock (_photosLock)
            {
                if (reinitResult)
                {
                    _searchGeneration++;
                    ReinitResult();
                }
                generation = _searchGeneration;
            }

            IsLoading = true;

            // Clears any earlier error before the new request starts.
            Error = "";

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Only filters with a value are sent, so an empty criteria object yields just method,
            // page, per_page and api_key.
            parameters.Add("method", "flickr.photos.search");

            if (!string.IsNullOrEmpty(Criteria.UserId))
            {
                parameters.Add("user_id", Criteria.UserId);
            }
            if (!string.IsNullOrEmpty(Criteria.Tags))
            {
                parameters.Add("tags", Criteria.Tags);
            }
            if (!string.IsNullOrEmpty(Criteria.Text))
            {
                parameters.Add("text", Criteria.Text);
            }

            // Only the date part is sent; any time of day is dropped by the yyyy-MM-dd format.
            if (Criteria.MaxTakenDate != null)
            {
                parameters.Add("max_taken_date", Criteria.MaxTakenDate.Value.ToString("yyyy-MM-dd"));
            }


            if (Criteria.MinTakenDate != null)
            {
                parameters.Add("min_taken_date", Criteria.MinTakenDate.Value.ToString("yyyy-MM-dd"));
            }
            if (!string.IsNullOrEmpty(Criteria.Latitude))
            {
                parameters.Add("lat", Criteria.Latitude);
            }
            if (!string.IsNullOrEmpty(Criteria.Longitude))
            {
                parameters.Add("lon", Criteria.Longitude);
            }
            if (!string.IsNullOrEmpty(Criteria.Radius))
            {
                parameters.Add("radius", Criteria.Radius);
            }
            if (!string.IsNullOrEmpty(Criteria.RadiusUnits))
            {
                parameters.Add("radius_units", Criteria.RadiusUnits);
            }

            if (Criteria.Page != 0)
            {
                parameters.Add("page", Criteria.Page.ToString(CultureInfo.InvariantCulture));
            }

            if (ResultsByPage != 0)
            {
                parameters.Add("per_page", ResultsByPage.ToString(CultureInfo.InvariantCulture));
            }

            // Search requests are sent unsigned, so only api_key is appended.
            Uri uri = CalculateUri(parameters, false);

            WebClient client = new WebClient();
            // The handler captures generation, so it can tell whether its search is still the
            // latest one when the reply arrives.
            client.DownloadStringCompleted += (s, ea) =>
            {
                try
                {

                    // searchTask.Result blocks until parsing ends; any exception from ea.Result or
                    // from parsing comes out of it wrapped in an AggregateException and reaches
                    // the catch below.
                    var searchTask = Task<List<Photo>>.Factory.StartNew(() =>
                                                                                       GetSearchResult(ea.Result));

                    lock (_photosLock)
                    {
                        // Replies belonging to an earlier search are dropped.
                        if (generation != _searchGeneration)
                            return;
                        // A new list is assigned instead of mutating Photos, so binders get a new
                        // reference; 10 existing photos plus 10 new ones give a 20-item list.
                        var result = new List<Photo>();
                        result.AddRange(Photos);
                        result.AddRange(searchTask.Result);
                        Photos = result;
                    }

                    IsLoading = false;

                    if (callback != null)
                        callback();

                }
                catch (Exception ex)
                {
                    // After a failure the callback is not invoked.
                    Error = ex.Message;
                }
            };
            client.DownloadStringAsync(uri);

        }


        /// <summary>
        /// Called only from SearchAdvanced while _photosLock is held; it empties the current list
        /// in place and zeroes the paging totals.
        /// </summary>
        private void ReinitResult()
        {
            Photos.Clear();

            CurrentPage = 1;
            Pages = 0;
            Total = 0;
        }

        /// <summary>
        /// With CurrentPage 2 and Pages 3, page 3 is requested and appended to Photos. CurrentPage
        /// is set right after the request is sent, and GetSearchResult later overwrites it with the
        /// page the server reports.
        /// </summary>
        public void GetNextPage()
        {
            int nPage = CurrentPage + 1;

            if (Pages >= nPage)
            {
                Criteria.Page = nPage;
            }

            SearchAdvanced(false, null);

            CurrentPage = nPage;

        }
        /// <summary>
        /// Criteria.Page never goes below 1 here; the reply is appended to Photos as in
        /// GetNextPage.
        /// </summary>
        public void GetPreviousPage()
        {
            int nPage = CurrentPage - 1;
            if (nPage >= 1)
            {
                Criteria.Page = nPage;
            }
            SearchAdvanced(false, null);
            CurrentPage = nPage;
        }

        private string _error;
        public string Error
        {
            get { return _error; }
            set { _error = value; RaisePropertyChanged("Error"); }
        }

        /// <summary>
        /// Runs on a task thread, so the paging setters raise PropertyChanged there. If stat is not
        /// "ok", Error gets the err message and code, and an empty list is returned.
        /// </summary>
        private List<Photo> GetSearchResult(string p)
        {

            List<Photo> lstPhoto = new List<Photo>();

            XDocument xdoc = XDocument.Parse(p);

            if ("ok" != xdoc.Root.Attribute("stat").Value)
            {
                var xErr = xdoc.Root.Element("err");

                if (xErr != null)
                    Error = xErr.Attribute("msg").Value + " Code:" + xErr.Attribute("code").Value;

                return lstPhoto;
            }

            // The photos element carries the paging totals; each of its photo children becomes one
            // Photo.
            var xResult = xdoc.Root.Element("photos");

            Total = int.Parse(xResult.Attribute("total").Value);
            PerPage = int.Parse(xResult.Attribute("perpage").Value);
            Pages = int.Parse(xResult.Attribute("pages").Value);
            CurrentPage = int.Parse(xResult.Attribute("page").Value);


            foreach (var xNode in xResult.Elements("photo"))
            {
                Photo aPhoto = GetPhotoFromXmlResponse(xNode);
                lstPhoto.Add(aPhoto);
            }

            return lstPhoto;


        }

        /// <summary>
        /// Copies five attributes; Owner is not set. A missing attribute makes .Value throw
        /// NullReferenceException, which fails the whole reply.
        /// </summary>
        private static Photo GetPhotoFromXmlResponse(XElement xNode)
        {
            Photo aPhoto = new Photo()
            {
                Id = xNode.Attribute("id").Value,

                Title = xNode.Attribute("title").Value,
                Server = xNode.Attribute("server").Value,
                Secret = xNode.Attribute("secret").Value,
                Farm = xNode.Attribute("farm").Value
            };


            return aPhoto;
        }

        public int Total
        {
            get { return _total; }
            set { _total = value; RaisePropertyChanged("Total"); }
        }
        public int PerPage
        {
            get { return _perPage; }
            set { _perPage = value; RaisePropertyChanged("PerPage"); }
        }
        public int Pages
        {
            get { return _pages; }
            set { _pages = value; RaisePropertyChanged("Pages"); }
        }
        public int CurrentPage
        {
            get { return _currentPage; }
            set { _currentPage = value; RaisePropertyChanged("CurrentPage"); }
        }
        public List<Photo> Photos
        {
            get { return _photos; }
            set { _photos = value; RaisePropertyChanged("Photos"); }
        }

        /// <summary>
        /// Falls back to _defaultApiKey whenever the assigned key is null or empty; ApiSecret
        /// behaves the same way with _defaultSharedSecret.
        /// </summary>
        public string ApiKey
        {
            get
            {
                if (!string.IsNullOrEmpty(_apiKey))
                    return _apiKey;

                return _defaultApiKey;
            }
            set { _apiKey = value; RaisePropertyChanged("ApiKey"); }
        }

        public string ApiSecret
        {
            get
            {
                if (!string.IsNullOrEmpty(_sharedSecret))
                    return _sharedSecret;

                return _defaultSharedSecret;
            }
            set { _sharedSecret = value; RaisePropertyChanged("ApiSecret"); }
        }

        private void CheckApiKey()
        {
            if (string.IsNullOrEmpty(ApiKey))
            {
                throw new ApiKeyRequiredException();
            }
        }
        /// <summary>
        /// Checks the key first, so a missing key is reported before a missing secret.
        /// </summary>
        private void CheckSigned()
        {
            CheckApiKey();
            if (string.IsNullOrEmpty(ApiSecret))
            {
                throw new SignatureRequiredException();
            }
        }

        private string _defaultApiKey = "";

        private string _defaultSharedSecret = "";

        public void GetOAuthToken()
        {
            var parameters = new Dictionary<string, string>()
            {
                { "method", "flickr.auth.oauth.getAccessToken"},
                { "api_key", ApiKey },
            };

            Uri uri = CalculateUri(parameters, true);
        }

        /// <summary>
        /// Adds api_key, and api_sig when asked, to the caller's dictionary, so it must not already
        /// hold those keys, since Dictionary.Add throws on duplicates. The signature is computed
        /// after api_key is added, so the key is signed.
        /// </summary>
        internal Uri CalculateUri(Dictionary<string, string> parameters, bool includeSignature)
        {
            parameters.Add("api_key", ApiKey);

            if (includeSignature)
            {
                var signature = CalculateAuthSignature(parameters);
                parameters.Add("api_sig", signature);
            }
            StringBuilder resultAsString = new StringBuilder();
            resultAsString.Append("?");
            foreach (var pair in parameters)
            {
                // Values are escaped but keys are not, null values become empty, and a trailing
                // '&' is left; text "red car" becomes text=red%20car&.
                resultAsString.AppendFormat(CultureInfo.InvariantCulture, "{0}={1}&", pair.Key, Uri.EscapeDataString(pair.Value ?? ""));
            }


            // Resolving a "?..." relative URI keeps BaseUri's path and supplies only the query.
            return new Uri(BaseUri, new Uri(resultAsString.ToString(), UriKind.Relative));
        }

        /// <summary>
        /// Sorts the parameters by key with the default string comparer and concatenates the
        /// secret, then each key and value; secret S with {b:2, a:1} hashes "Sa1b2".
        /// </summary>
        private string CalculateAuthSignature(Dictionary<string, string> parameters)
        {
            SortedList<string, string> sparams = new SortedList<string, string>();
            foreach (var pair in parameters)
            {
                sparams.Add(pair.Key, pair.Value);
            }
            StringBuilder sb = new StringBuilder(ApiSecret);
            foreach (var pair in sparams)
            {
                sb.Append(pair.Key);
                sb.Append(pair.Value);
            }
            return Md5Hash(sb.ToString());
        }

        /// <summary>
        /// Hashes the UTF-8 bytes and returns 32 lowercase hex characters with no separators.
        /// </summary>
        public static string Md5Hash(string data)
        {
            byte[] hash;
            using (var crypto = new MD5CryptoServiceProvider())
            {
                var bytes = Encoding.UTF8.GetBytes(data);
                hash = crypto.ComputeHash(bytes, 0, bytes.Length);
            }
            string result = BitConverter.ToString(hash).Replace("-", string.Empty);
            return result.ToLower(CultureInfo.InvariantCulture);
        }


        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local keeps a concurrent unsubscribe from nulling it between
        /// the check and the call. Events fire on whichever thread sets the property, including the
        /// timer and task threads.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion


        private object _apiToken;


        /// <summary>
        /// With AutoReset set to false in the constructor, each start fires Elapsed once, after 250
        /// ms.
        /// </summary>
        private Timer _timer = new Timer(250);
        private bool _isStarted;
        public FlickrClient()
        {
            Criteria = new PhotoSearchCriteria();
            _timer.AutoReset = false;
            // Runs on a thread-pool thread; Search returns once the download has started, and
            // clearing _isStarted makes the next change start the timer fresh.
            _timer.Elapsed += (s, ea) =>
                {
                    Search();
                    _isStarted = false;
                };
        }
    }
}
