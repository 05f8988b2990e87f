/*
 * Talks to an experience server over HTTP and builds Experience manifests from experience data.
 * Each command method posts the same identity fields plus a key derived from them, parses the JSON
 * reply, and turns a server-reported failure into an ExperienceException carrying the server's
 * code, message and title. The only shared state is a static writer flag that OpenExperience sets
 * and CloseExperience reads, so a close follows whichever open ran last in the process. The
 * loaders take text from storage, a URL, a file, bytes or a string, extract a manifest and attach
 * two resource entries. Utilities parse ids and paths from URLs.
 */
namespace LandeRa
{
  using LandeRa.Helpers;
  using System;
  using System.Collections.Specialized;
  using System.IO;
  using System.IO.Compression;
  using System.Net;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Web;

  using System.Web.Script.Serialization;
  using TeldaRio.Interface;

  /// <summary>
  /// All members are static, so callers never create an instance; isWriter is the only state kept
  /// between calls.
  /// </summary>
  public class ExperienceHelper
  {
    /// <summary>
    /// Set on every OpenExperience call and read by CloseExperience to choose between the
    /// "completed" and "close" commands. Being static, it is shared by all threads and experiences
    /// in the process. A CloseExperience with no earlier OpenExperience sees false and sends
    /// "close".
    /// </summary>
    private static bool isWriter = false;

    /// <summary>
    /// Posts the identity form to the open or manage command and returns the server's Result when
    /// its result flag is true. For experienceId "abc" with writing true the target is urlBase +
    /// "/abc/cmd/manage?key=" followed by the URL-encoded key; with writing false the segment is
    /// "open". Failures come out as ExperienceException when the server explains them, otherwise as
    /// errors built by Errors.Get.
    /// </summary>
    public static Result OpenExperience(string urlBase, string experienceId, long size, 
                      string securityKey, string deviceId, string userId, string licenseId, 
                      string application, string version, bool writing, bool playOnly = false)
    {
      try
      {
        // Recorded before the request is sent, so the flag changes even when the open then fails.
        isWriter = writing;

        using (var webClient = new WebDownloaderClient(null))
        {
          // The posted form carries the identity fields; size is sent as its decimal text, for
          // example 2048 as "2048".
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);
          parameters.Add("size", size.ToString());
          // playonly is only sent when true, and then as the bool text "True"; when false the
          // field is absent rather than "False".
          if(playOnly)
          {
            parameters.Add("playonly", playOnly.ToString());
          }
          // The key message is the six values joined with no separator in exactly this order,
          // securityKey first: "s", "d", "u", "l", "a", "1" give "sdula1". Every command method
          // here builds it the same way, so changing the order in one place makes its key input
          // differ from the others.
          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);
          webClient.Headers.Add("Accept", "application/json");
          // HttpUtility.UrlEncode keeps characters such as '+', '/' or '=' in the key from being
          // read as query-string syntax.
          string url = urlBase + "/" + experienceId + "/cmd/" + (writing ? "manage" : "open") + "?key=" + HttpUtility.UrlEncode(key);
          // UploadValues sends the collection as a form-urlencoded POST and returns the raw
          // response bytes. An HTTP error status does not arrive here as a body; it surfaces as
          // the WebException handled below.
          var response = webClient.UploadValues(url, parameters);
          // Decoded as UTF-8 whatever charset the response declares.
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          Result result = serializer.Deserialize<Result>(jsonText);
          // A 2xx reply can still report failure through its result flag. That case is raised here
          // and rethrown unchanged by the ExperienceException clause further down instead of being
          // wrapped as a generic error.
          if (!result.result)
          {
            throw new ExperienceException
            {
              ErrorCode = result.errorCode,
              ErrorMessage = result.errorMessage,
              ErrorTitle = result.errorTitle
            };
          }
          return result;
        }
      }
      catch (System.Net.WebException webex)
      {
        // Transport failures such as timeouts or refused connections have no server body to read,
        // so they map straight to a fixed error. ProtocolError means the server answered with an
        // error status, and that body is parsed below.
        if (webex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceOpenFailed);
        }

        // For ProtocolError the exception carries the HTTP response; its error body is read as
        // UTF-8 and the response is closed before parsing.
        HttpWebResponse HttpResponse = (HttpWebResponse)webex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
        }
        
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        // If the error body is not valid JSON, the serializer's exception leaves the method
        // unwrapped, because the sibling catch clauses below do not cover code running inside this
        // catch block.
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          // Thrown from inside a catch block, so it passes the later catch clauses and reaches the
          // caller as is.
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        // Reached when an error status came with a body whose result flag is true, so there is no
        // server message to report.
        throw Errors.Get(Errors.Error.UrlForbbiden);
      }
      catch (ExperienceException ex)
      {
        // Keeps the exception raised in the try block for an unsuccessful 2xx reply out of the
        // generic clause below.
        throw ex;
      }
      catch (Exception e)
      {
        // Anything else from the try block, such as a malformed 2xx reply body, is wrapped as
        // Errors.Error.Other with the original as inner exception.
        throw Errors.Get(Errors.Error.Other, null, e);
      }
    }

    /// <summary>
    /// Same request shape as OpenExperience but against the dismiss command and without size. It
    /// returns true on success and throws on any failure, so it never returns false. Its transport
    /// failures are reported with the ExperienceOpenFailed code.
    /// </summary>
    public static bool DismissExperience(string urlBase, string experienceId, 
                       string securityKey, string deviceId, string userId, string licenseId, 
                       string application, string version)
    {
      try
      {
        using (var webClient = new WebDownloaderClient(null))
        {
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);

          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);
          webClient.Headers.Add("Accept", "application/json");
          // For experienceId "abc" the target is urlBase + "/abc/cmd/dismiss?key=" plus the
          // encoded key.
          string url = urlBase + "/" + experienceId + "/cmd/" + "dismiss" + "?key=" + HttpUtility.UrlEncode(key);
          var response = webClient.UploadValues(url, parameters);
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          Result result = serializer.Deserialize<Result>(jsonText);
          if (!result.result)
          {
            throw new ExperienceException
            {
              ErrorCode = result.errorCode,
              ErrorMessage = result.errorMessage,
              ErrorTitle = result.errorTitle
            };
          }

          return true;
        }
      }
      catch (System.Net.WebException webex)
      {
        // Same split as in OpenExperience: only an HTTP error status has a body worth parsing.
        if (webex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceOpenFailed);
        }

        HttpWebResponse HttpResponse = (HttpWebResponse)webex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
        }
        
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        throw Errors.Get(Errors.Error.UrlForbbiden);
      }
      catch (ExperienceException ex)
      {
        throw ex;
      }
      catch (Exception e)
      {
        throw Errors.Get(Errors.Error.Other, null, e);
      }
    }

    /// <summary>
    /// Sends the desired lock state to the lock command. Its errors use the ExperienceLockStatus
    /// family of codes instead of the open codes, including for transport failures and wrapped
    /// exceptions.
    /// </summary>
    public static bool LockExperience(string urlBase, string experienceId,
                      string securityKey, string deviceId, string userId, string licenseId,
                      string application, string version, bool locked)
    {
      try
      {
        using (var webClient = new WebDownloaderClient(null))
        {
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);
          // The flag travels as the form field "lock" with the bool text "True" or "False".
          parameters.Add("lock", locked.ToString());

          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);
          webClient.Headers.Add("Accept", "application/json");
          string url = urlBase + "/" + experienceId + "/cmd/" + "lock" + "?key=" + HttpUtility.UrlEncode(key);
          var response = webClient.UploadValues(url, parameters);
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          Result result = serializer.Deserialize<Result>(jsonText);
          if (!result.result)
          {
            throw new ExperienceException
            {
              ErrorCode = result.errorCode,
              ErrorMessage = result.errorMessage,
              ErrorTitle = result.errorTitle
            };
          }
          // Always true at this point, since a false flag has already thrown above.
          return result.result;
        }
      }
      catch (System.Net.WebException webex)
      {
        if (webex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceLockStatusFailed);
        }

        HttpWebResponse HttpResponse = (HttpWebResponse)webex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
        }
        
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        // An error status whose body still reports success is treated as a forbidden lock request.
        throw Errors.Get(Errors.Error.ExperienceLockStatusFailedForbidden);
      }
      catch (ExperienceException ex)
      {
        throw ex;
      }
      catch (Exception e)
      {
        // Wrapped with the lock-specific code so callers can tell lock failures from open
        // failures.
        throw Errors.Get(Errors.Error.ExperienceLockStatusFailedOther, null, e);
      }
    }

    /// <summary>
    /// Tells the server that the experience is finished, sending no key or identity fields, only
    /// the optional caller-supplied form. The reply body is ignored, so any 2xx response returns
    /// true. After OpenExperience with writing true, a call for id "abc" with status true posts to
    /// urlBase + "/abc/cmd/completed?status=True"; otherwise the command is "close".
    /// </summary>
    public static bool CloseExperience(string urlBase, string experienceId, bool status, NameValueCollection args = null)
    {
      try
      {
        using (var webClient = new WebDownloaderClient(null))
        {
          webClient.Headers.Add("Accept", "application/json");
          // status is appended through bool.ToString, which gives "True" or "False" with a capital
          // letter.
          string url = urlBase + "/" + experienceId + "/cmd/" + (isWriter ? "completed" : "close") + "?status=" + status;
          // UploadValues rejects a null collection, so an empty one is posted when no args are
          // given.
          if(args == null)
          {
            args = new NameValueCollection();
          }
          webClient.UploadValues(url, args);
        }

        return true;
      }
      catch (System.Net.WebException ex)
      {
        if (ex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceCloseFailed);
        }
        // As in the other methods, the error body is parsed only for an HTTP error status.
        HttpWebResponse HttpResponse = (HttpWebResponse)ex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
        }
        
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        // An error status whose body reports success maps to the forbidden close code.
        throw Errors.Get(Errors.Error.ExperienceCloseFailedForbidden);
      }
      catch (Exception e)
      {
        // Catches failures of the request itself. Exceptions thrown inside the WebException
        // handler above are not caught here and leave unchanged.
        throw Errors.Get(Errors.Error.ExperienceCloseFailedOther, null, e);
      }
    }

    /// <summary>
    /// Fetches the server configuration from urlBase + "/info/status", posting the same identity
    /// fields and key as the experience commands but with no experience id. It uses a plain
    /// WebClient rather than WebDownloaderClient.
    /// </summary>
    public static TelveFenMCConfiguration GetConfiguration(string urlBase,
                                                            string securityKey, string deviceId, string userId, string licenseId, 
                                                            string application, string version)
    {
      try
      {
        using (WebClient webClient = new WebClient())
        {
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);

          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);

          webClient.Headers.Add("Accept", "application/json");
          string url = urlBase + "/" + "info/status" + "?key=" + HttpUtility.UrlEncode(key);
          var response = webClient.UploadValues(url, parameters);
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          // A 2xx reply is deserialized straight into TelveFenMCConfiguration; unlike the
          // commands, there is no result-flag check here.
          return serializer.Deserialize<TelveFenMCConfiguration>(jsonText);
        }
      }
      catch (System.Net.WebException webex)
      {
        // Transport failures get the request-failed code; error statuses fall through to body
        // parsing.
        if (webex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceConfigurationRequestFailed);
        }

        HttpWebResponse HttpResponse = (HttpWebResponse) webex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
          
        }
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        // An error status whose body reports success maps to the same code as the generic clause
        // below, but without an inner exception.
        throw Errors.Get(Errors.Error.ExperienceConfigurationRequestFailedOther);
      }
      catch (Exception e)
      {
        throw Errors.Get(Errors.Error.ExperienceConfigurationRequestFailedOther, null, e);
      }
    }

    /// <summary>
    /// Asks the status command about an experience. It returns true only when the reply has result
    /// true and status exactly the string "2". A false result flag or any other status, such as
    /// "02" or a missing value, returns false rather than throwing; only transport failures and
    /// HTTP error statuses throw.
    /// </summary>
    public static bool GetExperienceStatus(string urlBase, string experienceId,
                                            string securityKey, string deviceId, string userId, string licenseId,
                                            string application, string version)
    {
      try
      {
        using (var webClient = new WebDownloaderClient(null))
        {
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);

          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);
          webClient.Headers.Add("Accept", "application/json");
          // For experienceId "abc" the target is urlBase + "/abc/cmd/status?key=" plus the encoded
          // key.
          string url = urlBase + "/" + experienceId + "/" + "cmd/status" + "?key=" + HttpUtility.UrlEncode(key);
          var response = webClient.UploadValues(url, parameters);
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          ExperienceStatus result = serializer.Deserialize<ExperienceStatus>(jsonText);
          if (!result.result)
          {
            return false;
          }

          // Compared as a string, so the JSON value has to deserialize to the text "2".
          if (result.status == "2")
          {
            return true;
          }

          return false;
        }
      }
      catch (System.Net.WebException webex)
      {
        if (webex.Status != WebExceptionStatus.ProtocolError)
        {
          throw Errors.Get(Errors.Error.ExperienceGetStatusFailed);
        }

        HttpWebResponse HttpResponse = (HttpWebResponse)webex.Response;
        Stream strm = HttpResponse.GetResponseStream();
        Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
        // Pipes the stream to a higher level stream reader with the required encoding format. 
        string body = "";
        using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
        {
          body = readStream.ReadToEnd();
        }
        
        HttpResponse.Close();

        JavaScriptSerializer serializer = new JavaScriptSerializer();
        Result result = serializer.Deserialize<Result>(body);
        if (!result.result)
        {
          throw new ExperienceException
          {
            ErrorCode = result.errorCode,
            ErrorMessage = result.errorMessage,
            ErrorTitle = result.errorTitle
          };
        }
        
        // An error status whose body reports success maps to the forbidden status code.
        throw Errors.Get(Errors.Error.ExperienceGetStatusFailedForbidden);
      }
      catch(ExperienceException ex)
      {
        throw ex;
      }
      catch (Exception e)
      {
        throw Errors.Get(Errors.Error.ExperienceGetStatusFailedOther, null, e);
      }
    }

    /// <summary>
    /// Lightweight check against the ping command that returns the reply's result flag. Every
    /// exception, from a failed connection to a malformed reply, yields false, so this method never
    /// throws.
    /// </summary>
    public static bool PingExperience(string urlBase, string experienceId,
                                      string securityKey, string deviceId, string userId, string licenseId,
                                      string application, string version)
    {
      try
      {
        using (var webClient = new WebDownloaderClient(null))
        {
          var parameters = new NameValueCollection();
          parameters.Add("licenseid", licenseId);
          parameters.Add("userid", userId);
          parameters.Add("deviceid", deviceId);
          parameters.Add("application", application);
          parameters.Add("version", version);

          string message = string.Format("{0}{1}{2}{3}{4}{5}", securityKey, deviceId, userId, licenseId, application, version);
          string key = KeyHelper.MakePublicKey(message);
          webClient.Headers.Add("Accept", "application/json");
          // For experienceId "abc" the target is urlBase + "/abc/cmd/ping?key=" plus the encoded
          // key.
          string url = urlBase + "/" + experienceId + "/" + "cmd/ping" + "?key=" + HttpUtility.UrlEncode(key);
          var response = webClient.UploadValues(url, parameters);
          string jsonText = System.Text.Encoding.UTF8.GetString(response);
          JavaScriptSerializer serializer = new JavaScriptSerializer();
          ExperienceStatus result = serializer.Deserialize<ExperienceStatus>(jsonText);

          // ExperienceStatus is used only for its result flag; the status value is not looked at
          // here.
          return result.result;
        }
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// Builds a manifest from an experience held in storage under the id parsed from uri. When
    /// isReadOnly is set, the stored name is switched to its ifx2 form and the bytes are decoded
    /// through IfxHelper.Ifx2ToIfx; otherwise they are converted to text as they are. FileName and
    /// Url still come from the original uri.
    /// </summary>
    public static Experience LoadFromStorage(IStorageProvider storage, string uri, bool isReadOnly)
    {
      string data = "";
      try
      {
        //
        // Load experience XML
        //
        var expId = ExperienceHelper.GetExperienceId(uri);
        // When uri has no usable experience id, GetExperienceId returns null and that null is
        // passed on to storage.
        string filename = Path.GetFileName(uri);
        if(isReadOnly)
        {
          // Replace affects every ".ifx" in the name: "demo.ifx" becomes "demo.ifx2".
          filename = filename.Replace(".ifx", ".ifx2");
        }
        // Load from storage
        var bytes = storage.Read(expId, filename);

        if (isReadOnly)
        {
          data = IfxHelper.Ifx2ToIfx(bytes);
        }
        else
        {
          data = ConvertHelper.ConvertBytesToString(bytes);
        }
      }
      catch (Exception notfound)
      {
        // Read failures are swallowed here, so data stays empty and any resulting problem shows up
        // as a ManifestCreation error from the block below.
        notfound.ToString();
      }
      try
      {
        //
        // Create manifest from the XML that contains the experience
        //
        var manifest = ManifestHelper.ExtractManifest(data);
        manifest.IsReadOnly = isReadOnly;
        // Size is the character count of the decoded text, not the stored byte count, and the two
        // differ when the text holds multi-byte characters.
        manifest.Size = data.Length;
        manifest.FileName = Path.GetFileName(uri);
        manifest.Url = uri;
        //
        // add the json file
        //
        var item = new ExperienceResourceFile
        {
          FileName = manifest.FileName + ".json",
          Path = "",
          Length = data.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "json"
        };
        // Each loaded experience lists two resource entries: FileName + ".json" (for "demo.ifx",
        // "demo.ifx.json") and the ifx file itself. Both are sized by the text length and dated
        // from the manifest.
        manifest.Files.Add(item);
        //
        // add the ifx file
        //
        item = new ExperienceResourceFile
        {
          FileName = manifest.FileName,
          Path = "",
          Length = data.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "ifx"
        };
        manifest.Files.Add(item);
        return manifest;
      }
      catch (Exception e) { throw Errors.Get(Errors.Error.ManifestCreation, null, e); }
    }

    /// <summary>
    /// Downloads an experience from uri and builds its manifest, recognising the ifx2 format from
    /// the bytes and marking such manifests read-only. A 404 raises UrlNotFound naming the uri, a
    /// 403 returns null, and any other error status is parsed as a server Result.
    /// </summary>
    public static Experience LoadFromUri(string uri)
    {
      string data = "";
      bool isReadOnly = false;
      //load the experience XML
      using (var webClient = new WebDownloaderClient(null))
      {
        try
        {
          var bytes = webClient.DownloadData(uri);
          // The format is judged from content, not from the file name, so an ifx2 payload under a
          // ".ifx" URL is still decoded.
          if (IfxHelper.IsIfx2(bytes))
          {
            data = IfxHelper.Ifx2ToIfx(bytes);
            isReadOnly = true;
          }
          else
          {
            data = ConvertHelper.ConvertBytesToString(bytes);
            isReadOnly = false;
          }
        }
        catch (WebException webex)
        {
          if (webex.Status != WebExceptionStatus.ProtocolError)
          {
            throw Errors.Get(Errors.Error.ExperienceDownloadFailed);
          }

          HttpWebResponse HttpResponse = (HttpWebResponse)webex.Response;
          // The status is checked before the body is read, so 404 and 403 replies never reach the
          // JSON parsing below.
          if(HttpResponse.StatusCode == HttpStatusCode.NotFound)
          {
            throw Errors.Get(Errors.Error.UrlNotFound, uri);
          }
          else if(HttpResponse.StatusCode == HttpStatusCode.Forbidden)
          {
            // Returning from inside the catch still disposes the client through the enclosing
            // using block.
            return null;
          }

          Stream strm = HttpResponse.GetResponseStream();
          Encoding encode = System.Text.Encoding.GetEncoding("utf-8");
          // Pipes the stream to a higher level stream reader with the required encoding format. 
          string body = "";
          using (System.IO.StreamReader readStream = new System.IO.StreamReader(strm, encode))
          {
            body = readStream.ReadToEnd();
          }
          HttpResponse.Close();

          JavaScriptSerializer serializer = new JavaScriptSerializer();
          Result result = serializer.Deserialize<Result>(body);
          if (!result.result)
          {
            throw new ExperienceException
            {
              ErrorCode = result.errorCode,
              ErrorMessage = result.errorMessage,
              ErrorTitle = result.errorTitle
            };
          }
          
          throw Errors.Get(Errors.Error.ExperienceDownloadFailedForbidden);
        }
        catch (Exception e)
        {
          // Wraps download and conversion failures that are not WebExceptions. Exceptions thrown
          // inside the WebException handler above pass this clause.
          throw Errors.Get(Errors.Error.ExperienceDownloadFailedOther, null, e);
        }
        // Reached only after a successful download, since every failure path above throws or
        // returns.
        try
        {
          //
          // Create manifest from the XML that contains the experience
          //
          var manifest = ManifestHelper.ExtractManifest(data);
          manifest.IsReadOnly = isReadOnly;
          manifest.Size = data.Length;
          manifest.FileName = Path.GetFileName(uri);
          manifest.Url = uri;
          //
          // add the json file
          //
          var item = new ExperienceResourceFile
          {
            FileName = manifest.FileName + ".json",
            Path = "",
            Length = data.Length,
            LastModificationDate = manifest.LastModificationDate,
            Type = "json"
          };
          manifest.Files.Add(item);
          //
          // add the ifx file
          //
          item = new ExperienceResourceFile
          {
            FileName = manifest.FileName,
            Path = "",
            Length = data.Length,
            LastModificationDate = manifest.LastModificationDate,
            Type = "ifx"
          };
          manifest.Files.Add(item);
          return manifest;
        }
        catch(PathTooLongException longP)
        {
          // A too-long path gets its own error code, with the exception text passed as detail.
          throw Errors.Get(Errors.Error.FileNamePathTooLong, longP.ToString(), longP);
        }
        catch (Exception e){ throw Errors.Get(Errors.Error.ManifestCreation, null, e); }
      }
    }

    /// <summary>
    /// Reads an experience file from disk and returns null for any read failure except an over-long
    /// path, which raises FileReadPathTooLong. The manifest keeps the file name and its directory
    /// separately and has no Url.
    /// </summary>
    public static Experience LoadFromFile(string file)
    {
      string data = null;
      bool isReadOnly = false;
      //load the experience XML
      
      try
      {
        var bytes = File.ReadAllBytes(file);
        // As with downloads, the ifx2 check on the bytes decides both the decoding and the
        // read-only flag.
        if (IfxHelper.IsIfx2(bytes))
        {
          data = IfxHelper.Ifx2ToIfx(bytes);
          isReadOnly = true;
        }
        else
        {
          data = ConvertHelper.ConvertBytesToString(bytes);
          isReadOnly = false;
        }
      }
      catch(PathTooLongException longP)
      {
        throw Errors.Get(Errors.Error.FileReadPathTooLong, null, longP);
      }
      catch{ return null; }

      try
      {
        //
        // Create manifest from the XML that contains the experience
        //
        var manifest = ManifestHelper.ExtractManifest(data);
        manifest.IsReadOnly = isReadOnly;
        manifest.Size = data.Length;
        manifest.FileName = Path.GetFileName(file);
        manifest.Url = null;
        // For "C:\exp\demo.ifx" this gives FileName "demo.ifx" and FileNamePath "C:\exp".
        manifest.FileNamePath = Path.GetDirectoryName(file);
        //
        // add the json file
        //
        var item = new ExperienceResourceFile
        {
          FileName = manifest.FileName + ".json",
          Path = "",
          Length = data.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "json"
        };
        manifest.Files.Add(item);
        //
        // add the ifx file
        //
        item = new ExperienceResourceFile
        {
          FileName = manifest.FileName,
          Path = "",
          Length = data.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "ifx"
        };
        manifest.Files.Add(item);
        return manifest;
      }
      catch (PathTooLongException longP)
      {
        throw Errors.Get(Errors.Error.FileNamePathTooLong, longP.ToString(), longP);
      }
      catch (Exception e) { throw Errors.Get(Errors.Error.FileLoadingError, null, e); }
    }

    /// <summary>
    /// Builds a manifest from raw bytes without the ifx2 check used by the URI and file loaders, so
    /// the bytes are always read as plain text. IsReadOnly is not set here.
    /// </summary>
    public static Experience LoadFromBytes(byte[] data, string filename = null)
    {
      try
      {
        //
        // Create manifest from the XML that contains the experience
        //
        string xml = ConvertHelper.ConvertBytesToString(data);
        var manifest = ManifestHelper.ExtractManifest(xml);
        manifest.FileName = filename;
        if (manifest.FileName == null)
        {
          // Without a filename the name comes from the manifest: Name "demo" gives "demo.ifx" and
          // the entries "demo.ifx.json" and "demo.ifx".
          manifest.FileName = manifest.Name + ".ifx";
        }
        // Sized by the converted text's length, as in the other loaders.
        manifest.Size = xml.Length;
        manifest.Url = null;
        //
        // add the json file
        //
        var item = new ExperienceResourceFile
        {
          FileName = manifest.FileName + ".json",
          Path = "",
          Length = xml.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "json"
        };
        manifest.Files.Add(item);
        //
        // add the ifx file
        //
        item = new ExperienceResourceFile
        {
          FileName = manifest.FileName,
          Path = "",
          Length = xml.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "ifx"
        };
        manifest.Files.Add(item);
        return manifest;
      }
      catch (Exception e) { throw Errors.Get(Errors.Error.ExperienceLoadFailed, null, e); }
    }

    /// <summary>
    /// Works like LoadFromBytes for text already in memory; failures are reported as
    /// ManifestExtractionFailed.
    /// </summary>
    public static Experience LoadFromString(string xml, string filename = null)
    {
      try
      {
        //
        // Create manifest from the XML that contains the experience
        //
        var manifest = ManifestHelper.ExtractManifest(xml);
        manifest.FileName = filename;
        if (manifest.FileName == null)
        {
          manifest.FileName = manifest.Name + ".ifx";
        }
        manifest.Size = xml.Length;
        manifest.Url = null;
        //
        // add the json file
        //
        var item = new ExperienceResourceFile
        {
          FileName = manifest.FileName + ".json",
          Path = "",
          Length = xml.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "json"
        };
        manifest.Files.Add(item);
        //
        // add the ifx file
        //
        item = new ExperienceResourceFile
        {
          FileName = manifest.FileName,
          Path = "",
          Length = xml.Length,
          LastModificationDate = manifest.LastModificationDate,
          Type = "ifx"
        };
        manifest.Files.Add(item);
        return manifest;
      }
      catch (Exception e) { throw Errors.Get(Errors.Error.ManifestExtractionFailed, null, e); }
    }

    /// <summary>
    /// Builds a manifest only from the files present under folder. No experience text is parsed, so
    /// apart from what the Experience constructor sets, only the Files list is filled.
    /// </summary>
    public static Experience LoadFromPartialDownload(string folder)
    {
      try
      {
        Experience manifest = new Experience();
        // folder is passed as both root and starting point, so every recorded path is relative to
        // it.
        LoadFilesFromFolder(folder, folder, manifest);
        // Sorted with the default ordering of ExperienceResourceFile; if that type defines none,
        // the failure is wrapped as ManifestExtractionFailed.
        manifest.Files.Sort();
        return manifest;
      }
      catch (Exception e) { throw Errors.Get(Errors.Error.ManifestExtractionFailed, null, e); }
    }

    /// <summary>
    /// Depth-first walk that adds the files of the current folder before descending into each
    /// subdirectory.
    /// </summary>
    private static void LoadFilesFromFolder(string root, string folder, Experience manifest)
    {
      foreach (string file in Directory.GetFiles(folder))
      {
        FileInfo fi = new FileInfo(file);
        var name = Path.GetFileName(file);
        var extension = Path.GetExtension(file);
        // The relative path comes from replacing the root text with ".": for root "C:\dl" and file
        // "C:\dl\img\a.png", the directory "C:\dl\img" becomes ".\img". Files directly in root get
        // ".", which is then cleared to "".
        var path = Path.GetDirectoryName(file).Replace(root, ".");
        if (path == ".")
        {
          path = "";
        }
        // Type is the extension without its dot, so "a.png" gives "png" and a file without an
        // extension gives "".
        var item = new ExperienceResourceFile
        {
          FileName = name,
          Path = path,
          Length = fi.Length,
          LastModificationDate = fi.LastWriteTime,
          Type = string.IsNullOrEmpty(extension) ? "" : extension.Substring(1)
        };
        manifest.Files.Add(item);
      }

      foreach (var dir in Directory.GetDirectories(folder))
      {
        LoadFilesFromFolder(root, dir, manifest);
      }
    }
    #region Utils

    /// <summary>
    /// Reads a leading number from an id shaped like "&lt;number&gt;-&lt;rest&gt;": "3-abc" gives
    /// 3, while "abc", "x-abc", null or "" give 0.
    /// </summary>
    public static int Version(string experienceId)
    {
      if (string.IsNullOrEmpty(experienceId))
      {
        return 0;
      }

      var splits = experienceId.Split('-');
      if (splits.Length <= 1)
      {
        return 0;
      }

      int version;
      if (Int32.TryParse(splits[0], out version))
      {
        return version;
      }
      return 0;
    }

    /// <summary>
    /// Returns the second path segment of url that is neither "/" nor begins with 'v', with its
    /// trailing slash removed. For a path /v2/items/abc-1/file.ifx the segments are "/", "v2/",
    /// "items/", "abc-1/", "file.ifx": "v2/" is skipped, "items/" counts first and "abc-1" is
    /// returned. Returns null when fewer than two segments qualify.
    /// </summary>
    public static string GetExperienceId(string url)
    {
      if(string.IsNullOrEmpty(url))
      {
        return null;
      }
      // A relative or malformed url makes the Uri constructor throw UriFormatException; it is not
      // caught here.
      Uri uri = new Uri(url);
      int counter = 0;
      string id = null;
      foreach (var segment in uri.Segments)
      {
        // Any segment beginning with 'v' is skipped, whatever follows the 'v'.
        if (segment != "/" && !segment.StartsWith("v"))
        {
          counter++;
          if (counter == 2)
          {
            if (segment.EndsWith("/"))
            {
              id = segment.Substring(0, segment.Length - 1);
              break;
            }
            id = segment;
            break;
          }
        }
      }

      return id;
    }

    /// <summary>
    /// Returns the part of url after the first occurrence of experienceId, without one leading
    /// slash: for ".../abc-1/media/img.png" and "abc-1" it gives "media/img.png". When the id is
    /// the last segment, the result is "".
    /// </summary>
    public static string GetExperiencePath(string url, string experienceId)
    {
      if (string.IsNullOrEmpty(url))
      {
        return null;
      }
      int pos = url.IndexOf(experienceId);
      
      pos += experienceId.Length;

      url = url.Substring(pos);

      if (url.StartsWith("/"))
      {
        url = url.Substring(1);
      }
      
      return url;
    }
    #endregion

    #region Touch Experience

    /// <summary>
    /// Marks one resource as changed inside an experience file by rewriting the XML text in place
    /// with regular expressions, and returns false if anything throws. resxName is first put into
    /// the form it has in the file, URI-escaped and with &amp; as &amp;amp;, and then ( ) + . are
    /// escaped so it can sit inside the pattern.
    /// </summary>
    public static bool TouchRessource(string filename, string resxName)
    {
      try
      {
        string xml = System.IO.File.ReadAllText(filename);
        // For example, "my pic (1).png" becomes "my%20pic%20(1).png" here and
        // "my%20pic%20\(1\)\.png" after the replacements below.
        resxName = System.Uri.EscapeUriString(resxName);
        resxName = resxName.Replace("&", "&amp;");
        resxName = resxName.Replace("(", "\\(");
        resxName = resxName.Replace(")", "\\)");
        resxName = resxName.Replace("+", "\\+");
        resxName = resxName.Replace(".", "\\.");
        // Sets the Length of the resource to -1 and resets the LastModificationDate
        // of the presentation so that the resource is treated as modified.
        string pattern = "(<.*)(Length=\"\\d{1,}\")(.*" + resxName + "\".*/>)";
        // The first and third groups are kept through $1 and $3, so only the Length attribute
        // value changes on the matching line.
        string xml1 = Regex.Replace(xml, pattern, "$1Length=\"-1\"$3");
        pattern = "(<Presentation.*)(LastModificationDate=\".*\")(.*/>)";
        string xml2 = Regex.Replace(xml1, pattern, "$1LastModificationDate=\"00000\"$3");
        // This pattern covers a Presentation element whose LastModificationDate is followed by
        // whitespace and more content ending in '>', instead of the self-closing form the previous
        // pattern targets.
        pattern = "(<Presentation.*)(LastModificationDate=\".*\")\\s(.+>)";
        string xml3 = Regex.Replace(xml2, pattern, "$1LastModificationDate=\"2000-01-01T00:00:00\" $3");
        // The whole file is written back even when no pattern matched.
        System.IO.File.WriteAllText(filename, xml3);
        return true;
      }
      catch
      {
        return false;
      }
    }
    #endregion


  }
}
