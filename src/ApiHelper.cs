/*
 * Wraps the app's outgoing web calls. SendHttpGetRequest and SendHttpPostRequest do the transport
 * and log each step, and the other methods build URLs on top of them and parse the JSON replies.
 * Most methods catch and log their exceptions, then return null, an empty string or false, so
 * callers must check the return value. SendScanResults adds the assembly version, OS details and a
 * per-install identifier to the caller's result object, then posts it. UniqueID is shared static
 * state that only SendScanResults writes.
 */
namespace Galrotro
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Net;
    using System.Reflection;
    using System.Text;

    class ApiHelper
    {
        /// <summary>
        /// Stays empty until SendScanResults runs, then holds the identifier sent with the last
        /// result.
        /// </summary>
        public static string UniqueID = "";
        private const string AppID = "com.rallarix.wifiscan.windows";
        private const string URL = "https://wifiscan.speedtest-api.example/Users.svc/json";
        
        public static string GetVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return "";
        }

        /// <summary>
        /// Returns the body for a 200 reply and also for a 404 reply; any other status or failure
        /// returns null. statusCode stays 0 when no reply arrived, otherwise it holds the reply's
        /// status. The authorization text, in "name:secret" form, goes out as a Basic header after
        /// UTF-8 and Base64 encoding.
        /// </summary>
        public static string SendHttpGetRequest(string url, out HttpStatusCode statusCode, string authorization = "")
        {
            statusCode = 0;
            try
            {
                // Only the part before '?' is logged, so query values such as a token stay out of
                // this line, though the response body is logged in full below.
                LogHelper.LogMessage("SendHttpGetRequest:" + url.Split('?')[0], true);

                var request = HttpWebRequest.Create(url);
                if (!string.IsNullOrEmpty(authorization))
                {
                    request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(authorization)));
                }

                // GetResponse throws WebException for error statuses, so most non-success replies
                // reach the catch below rather than this block.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    statusCode = response.StatusCode;
                    LogHelper.LogMessage("SendHttpGetRequestStatus:" + statusCode, true);
                    if (statusCode == HttpStatusCode.OK)
                    {
                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            var responseText = streamReader.ReadToEnd();
                            LogHelper.LogMessage("SendHttpGetRequestResult:" + responseText, true);
                            return responseText;
                        }
                    }
                }
            }
            catch (WebException webException)
            {
                LogHelper.LogError(webException);
                // Response is null when no reply came at all, such as on a connection failure, and
                // statusCode then stays 0.
                if (webException.Response != null)
                {
                    statusCode = ((HttpWebResponse)webException.Response).StatusCode;
                    // A 404 body is handed back just like a success, so callers can tell the two
                    // apart only through statusCode.
                    if (statusCode == HttpStatusCode.NotFound)
                    {
                        using (StreamReader streamReader = new StreamReader(webException.Response.GetResponseStream()))
                        {
                            var responseText = streamReader.ReadToEnd();
                            LogHelper.LogMessage("SendHttpGetRequestResult:" + responseText, true);
                            return responseText;
                        }
                    }
                    // Any other error reply is closed unread, which frees its connection.
                    webException.Response.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed reply for the given token, which may be a 404 body. Returns null when
        /// the reply is empty or parsing fails. The token is appended to the query string without
        /// escaping.
        /// </summary>
        public static JObject CheckUserTokenIsExpired(string token, out HttpStatusCode statusCode)
        {
            statusCode = 0;

            try
            {
                var responseText = SendHttpGetRequest(@"https://token.results-proxy.example/api/v1/user-tokens/?token=" + token, out statusCode, "<username>:<password>");
                if (string.IsNullOrEmpty(responseText))
                {
                    return null;
                }

                return JObject.Parse(responseText);
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// jServer must carry "scheme" and "domain" fields, which are joined with "://" to form the
        /// host. Returns true only when the reply's "overloaded" field reads 0. A failed request,
        /// an empty reply, a non-JSON reply or a missing field all give false.
        /// </summary>
        public static bool CheckServerHasBandwidthCapacity(JToken jServer)
        {
            try
            {
                HttpStatusCode statusCode;
                var responseText = SendHttpGetRequest((string)jServer["scheme"] + "://" + (string)jServer["domain"] + @"/has-bandwidth-capacity.php", out statusCode);
                if (string.IsNullOrEmpty(responseText))
                {
                    return false;
                }

                return (int)JObject.Parse(responseText)["overloaded"] == 0;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return false;
        }

        public static string GenerateWifiScanCode()
        {
            return "";
        }

        public static WifiScanConfig GetWifiScanConfig()
        {
            return null;
        }

        /// <summary>
        /// Returns the raw server list text; an empty reply and a failed request both become null.
        /// </summary>
        public static string GetServers()
        {
            try
            {
                HttpStatusCode statusCode;
                var responseText = SendHttpGetRequest(@"https://result.results-proxy.example/Servers/GetServers", out statusCode);
                if (string.IsNullOrEmpty(responseText))
                {
                    return null;
                }

                return responseText;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Posts postData as UTF-8 JSON and returns the body only for a 200 or 202 reply. Every
        /// other outcome returns an empty string, unlike the null returned by the GET helper.
        /// </summary>
        public static string SendHttpPostRequest(string url, string postData)
        {
            try
            {
                // Unlike the GET helper, this logs the full URL and request body.
                LogHelper.LogMessage("SendHttpPostRequest:" + url + "|" + postData, true);

                var request = HttpWebRequest.Create(url);
                request.ContentType = "application/json";
                request.Method = "POST";
                byte[] data = Encoding.UTF8.GetBytes(postData);
                // The byte count, not the character count, so multi-byte characters are sized
                // correctly.
                request.ContentLength = data.Length;

                // The body must be written and its stream closed before GetResponse sends the
                // request.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    var statusCode = response.StatusCode;
                    LogHelper.LogMessage("SendHttpPostRequest:" + statusCode, true);
                    if (statusCode == HttpStatusCode.OK || statusCode == HttpStatusCode.Accepted)
                    {
                        using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                        {
                            var responseText = streamReader.ReadToEnd();
                            LogHelper.LogMessage("SendHttpPostRequest:" + responseText, true);
                            return responseText;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An error reply comes with the exception; closing it frees its connection.
                (ex as WebException)?.Response?.Close();
                LogHelper.LogError(ex);
            }

            return "";
        }

        public static string UpdateWifiScanCode(string wifiScanCode, int status)
        {
            return "";
        }

        public static string InsertWifiScanResults(string wifiScanCode, int status, string resultJson)
        {
            return "";
        }

        public static int GetWifiScanRouterAccessChange(string wifiScanCode, int status)
        {
            return -1;
        }

        /// <summary>
        /// Returns the parsed reply of an IP lookup only when its "status" field is "success".
        /// Returns null when GenerateWifiScanCode gives an empty code, when the reply is empty, or
        /// on any error.
        /// </summary>
        public static JObject GetIpApiComInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(GenerateWifiScanCode()))
                {
                    return null;
                }

                HttpStatusCode statusCode;
                var responseText = SendHttpGetRequest(@"http://ip-api.com/json", out statusCode);
                if (string.IsNullOrEmpty(responseText))
                {
                    return null;
                }

                var jObject = JObject.Parse(responseText);
                if ((string)jObject["status"] != "success")
                {
                    return null;
                }

                return jObject;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Works like GetIpApiComInfo but queries another lookup service and has no status check,
        /// so any parsed JSON object is returned.
        /// </summary>
        public static JObject GetIpInfoIoInfo()
        {
            try
            {
                if (string.IsNullOrEmpty(GenerateWifiScanCode()))
                {
                    return null;
                }

                HttpStatusCode statusCode;
                var responseText = SendHttpGetRequest(@"https://ipinfo.io/json", out statusCode);
                if (string.IsNullOrEmpty(responseText))
                {
                    return null;
                }

                var jObject = JObject.Parse(responseText);
                return jObject;
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return null;
        }

        /// <summary>
        /// Adds fields to jResult in place and posts it, returning the server's reply or an empty
        /// string.
        /// </summary>
        public static string SendScanResults(JObject jResult)
        {
            try
            {
                // A fresh lowercase GUID is made on every call, so an identifier exists even if
                // data.txt cannot be read or written.
                UniqueID = Guid.NewGuid().ToString().ToLowerInvariant();

                var WindowsProductName = "";
                try
                {
                    // If the registry read fails, OS stays empty and the send still goes ahead.
                    WindowsProductName = (string)Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", "");
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }

                try
                {
                    // data.txt is resolved against the current working directory, so the stored
                    // identifier is reused only while the process starts in the same folder. Text
                    // that is not blank is used as-is, including any trailing newline; a blank
                    // file is overwritten with the new GUID.
                    if (File.Exists("data.txt"))
                    {
                        var fileData = File.ReadAllText("data.txt");
                        if (!string.IsNullOrWhiteSpace(fileData))
                        {
                            UniqueID = fileData;
                        }
                        else
                        {
                            File.WriteAllText("data.txt", UniqueID);
                        }
                    }
                    else
                    {
                        File.WriteAllText("data.txt", UniqueID);
                    }

                    LogHelper.LogMessage("UniqueID:" + UniqueID, true);
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }

                try
                {
                    // JObject.Add throws on a duplicate key, so a jResult that already has, say,
                    // "Version" is never posted and the method returns an empty string through the
                    // catch below.
                    jResult.Add("Version", (JToken)GetVersion());
                    jResult.Add("Platform", "Windows");
                    jResult.Add("OsVersion", Environment.OSVersion.VersionString);
                    jResult.Add("OS", WindowsProductName);
                    jResult.Add("PackageName", "gr.galrotro.windows");
                    jResult.Add("UniqueID", UniqueID);

                    var jsonString = jResult.ToString(Newtonsoft.Json.Formatting.None);
                    LogHelper.LogMessage("Result:" + jsonString, true);

                    var responseText = SendHttpPostRequest(@"https://result.results-proxy.example/Results/Save", jsonString);

                    return responseText;
                }
                catch (Exception ex)
                {
                    LogHelper.LogError(ex);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError(ex);
            }

            return "";
        }
    }
}
