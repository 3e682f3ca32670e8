/*
 * Sends form-encoded HTTP POST requests to a sync server and turns its text or XML replies into
 * booleans and shared settings. Login must succeed first, because it stores the user and mobile
 * IDs in clsSetting, and every later upload, download and sync request reads those IDs back from
 * there. Success replies are detected by a leading "1" for login and by the substring "1_SUCCESS"
 * for most other calls. Downloaded payloads are not returned; they are left in
 * clsGlobal.downarraystring for the caller to read after a true result. Each method catches its
 * own exceptions and reports them as false, except the up-front length check in UploadContent.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Text;
using System.IO;
using System.Data;
using System.Web;
using System.Configuration;

namespace Mobile_Sync
{
    /// <summary>
    /// Holds no connection state between calls; each method opens, uses and closes its own request,
    /// so instances are cheap and only loginStatus carries data out.
    /// </summary>
    class clsHTTP
    {
        /// <summary>
        /// Read once from app settings when the type is first used, so changing the config needs a
        /// restart. Page names are appended with no separator, so the value must end in "/":
        /// "…/panel/" plus "lastsync.php" gives "…/panel/lastsync.php".
        /// </summary>
        public static readonly string urlPath = ConfigurationManager.AppSettings["urlPath"] ?? "http://www.devicepanel.example/panel/";

        /// <summary>
        /// Empty until a login is rejected, then holds the server's first reply line so the caller
        /// can show why.
        /// </summary>
        public string loginStatus = "";

        /// <summary>
        /// Reports reachability by fetching one URL and counting any response as online.
        /// HttpWebRequest throws WebException for error status codes and timeouts, so those end in
        /// the catch and return false.
        /// </summary>
        public  static bool IsConnected()
        {
            Uri httpUri = null;
            WebRequest httpRequest = null;
            WebResponse httpResponse = null;
            bool connectionMode = false;
            try
            {
                // The check URL can be overridden by the "connectionCheckUrl" app setting, which
                // is useful where the default host is blocked.
                httpUri = new Uri(ConfigurationManager.AppSettings["connectionCheckUrl"] ?? "http://www.google.com");
                httpRequest = System.Net.HttpWebRequest.Create(httpUri);
                httpRequest.Timeout = 60000;
                // Blocks for up to the 60-second timeout set above, so calling this on the UI
                // thread freezes the form for that long when offline.
                httpResponse = httpRequest.GetResponse();
                if (httpRequest != null) httpRequest = null;
                // Closing the response hands its connection back to the pool; responses left open
                // keep holding the few connections allowed per host, and later requests to that
                // host would wait until they time out.
                if (httpResponse != null) httpResponse.Close();
                connectionMode = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex);
                if (httpRequest != null) httpRequest = null;
                if (httpResponse != null) httpResponse.Close();
            }
            return connectionMode;
        }

        /// <summary>
        /// Posts credentials and a device identity to the login page and, on acceptance, saves the
        /// IDs the server assigns. Returns false when the first reply line does not begin with "1"
        /// or when any step throws.
        /// </summary>
        internal bool Login(string username, string password)
        {
            bool status = true;
            Uri pageUri;
            HttpWebRequest webRequest = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            Stream requestStream = null;
            byte[] _encodedcontent;
            string content;
            string[] splitter;
            try
            {
                string deviceID = clsUtility.getUniqueDeviceID();
                string _postcontent = "usr={0}&pwd={1}&device={2}&deviceid={3}&loggeduser={4}";
                pageUri = new Uri(ConfigurationManager.AppSettings["loginUrl"] ?? "http://www.devicepanel.example/panel/login_pc.php");

                webRequest = (HttpWebRequest)HttpWebRequest.Create(pageUri);
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // Every user-supplied field is URL-encoded so characters such as "&" or "=" cannot
                // split or forge form fields; a password "a&b" is sent as "a%26b". The device type
                // is fixed to "PC", and the logged-in name is the Windows user plus "-PC", so
                // "admin" becomes "admin-PC".
                _encodedcontent = Encoding.UTF8.GetBytes(string.Format(_postcontent, HttpUtility.UrlEncode(username), HttpUtility.UrlEncode(password), "PC", HttpUtility.UrlEncode(deviceID), HttpUtility.UrlEncode(Environment.UserName + "-PC")));
                // The length must be the UTF-8 byte count, not the string length, because
                // non-ASCII characters take more than one byte; "é" is one char but two bytes.
                webRequest.ContentLength = _encodedcontent.Length;
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                // The body must be fully written and the stream closed before GetResponse, or the
                // request is not complete.
                requestStream.Close();
                response = (HttpWebResponse)webRequest.GetResponse();
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    reader = new StreamReader(response.GetResponseStream());

                    // Only the first line matters. An empty body makes ReadLine return null,
                    // StartsWith then throws, and the catch turns that into false.
                    content = reader.ReadLine();

                    if (content.StartsWith("1"))
                    {
                        // An accepted reply has the form "1_<userid>_<mobileid>", so "1_42_7"
                        // stores "42" and "7". A reply of just "1" has too few parts, and the
                        // index error lands in the catch.
                        splitter = content.Split('_');
                        clsSetting.userid = splitter[1];
                        clsSetting.mobileid = splitter[2];
                        clsSetting.username = username;
                        clsSetting.password = password;
                        clsSetting.Update();
                    }

                    // A rejection keeps the server's text in loginStatus instead of a fixed
                    // message, so the shown reason is whatever the server sent.
                    if (!(content.StartsWith("1")))
                    {
                        status = false;
                        this.loginStatus = content;
                    }

                    if (response != null) response.Close();
                    if (webRequest != null) webRequest = null;
                    if (response != null) response = null;
                    if (reader != null) reader.Close();

                }
            }
            catch (Exception ex)
            {
                // Credentials are already saved by clsSetting.Update only on acceptance, so a
                // failure here leaves the previously stored account untouched.
                System.Diagnostics.Debug.WriteLine(ex.Message);
                status = false;
                if (response != null) response.Close();
                if (webRequest != null) webRequest = null;
                if (response != null) response = null;
                if (reader != null) reader.Close();
            }
            return status;
        }

        /// <summary>
        /// Registers this PC as a device under the IDs saved by Login and returns true when the
        /// reply contains "1_SUCCESS".
        /// </summary>
        public bool registerPhone(string pageName)
        {
            HttpWebRequest webRequest = null;
            Stream requestStream = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            string _content = null;
            byte[] _encodedcontent;
            string info;
            bool status = false;
            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(urlPath + pageName));
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // Only "register_mobile.php" gets a body. Any other page leaves _content null,
                // Encoding.GetBytes then throws ArgumentNullException, and the method returns
                // false without sending anything.
                if (pageName == "register_mobile.php")
                {
                    _content = string.Format("UID={0}&MID={1}&Number={2}&Family={3}&Desc={4}&OS={5}&Username={6}", clsSetting.userid, clsSetting.mobileid, "", "Windows",  "Personal Computer", "Windows", "User");
                }

                // The fixed values (empty number, "Windows", "Personal Computer", "User") describe
                // the device to the server; only the two IDs come from stored settings.
                _encodedcontent = Encoding.UTF8.GetBytes(_content);
                webRequest.ContentLength = _encodedcontent.Length;
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                requestStream.Close();

                response = (HttpWebResponse)webRequest.GetResponse();
                info = string.Empty;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    reader = new StreamReader(response.GetResponseStream());
                    info = reader.ReadToEnd();
                    reader.Close();
                }

                // The marker may appear anywhere in the body, so "1_SUCCESS" wrapped in extra text
                // still counts. A non-OK status leaves info empty, which gives false.
                if (info.IndexOf("1_SUCCESS") == -1)
                {
                    status = false;
                }
                else if (info.IndexOf("1_SUCCESS") != -1)
                {
                    status = true;
                }

                if (webRequest != null) webRequest = null;
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                if (webRequest != null) webRequest = null;
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Posts a prepared payload with the stored IDs to the given page and returns whether the
        /// reply contains "1_SUCCESS".
        /// </summary>
        public bool UploadContent(string _content, string contentPage)
        {
            bool status = false;
            string _postcontent;
            string info;
            byte[] _encodedcontent;
            HttpWebRequest webRequest = null;
            Stream requestStream = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            // An empty payload returns false without contacting the server. A null payload throws
            // here, outside the try, so it reaches the caller instead of becoming false.
            if (_content.Length > 0)
            {
                try
                {
                    webRequest = (HttpWebRequest)WebRequest.Create(new Uri(urlPath + contentPage));
                    // An empty proxy makes the request go straight to the server and ignore the
                    // system proxy settings; requests without this line follow the default proxy.
                    webRequest.Proxy = System.Net.GlobalProxySelection.GetEmptyWebProxy();
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/x-www-form-urlencoded";

                    // The payload is inserted as it stands, so the caller must URL-encode it
                    // beforehand if it can contain "&", "=" or "+".
                    _postcontent = string.Format("uid={0}&mid={1}&content={2}", clsSetting.userid, clsSetting.mobileid, _content);

                    _encodedcontent = Encoding.UTF8.GetBytes(_postcontent);
                    webRequest.ContentLength = _encodedcontent.Length;
                    requestStream = webRequest.GetRequestStream();
                    requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                    requestStream.Close();

                    response = (HttpWebResponse)webRequest.GetResponse();
                    info = string.Empty;

                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        reader = new StreamReader(response.GetResponseStream());
                        info = reader.ReadToEnd();
                        reader.Close();
                    }

                    if (info.IndexOf("1_SUCCESS") == -1)
                    {
                        status = false;
                    }
                    else if (info.IndexOf("1_SUCCESS") != -1)
                    {
                        status = true;
                    }

                    if (webRequest != null) webRequest = null;
                    if (response != null) response.Close();
                    if (requestStream != null) requestStream.Close();
                    if (reader != null) reader.Close();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex.Message);
                    if (webRequest != null) webRequest = null;
                    if (response != null) response.Close();
                    if (requestStream != null) requestStream.Close();
                    if (reader != null) reader.Close();
                    status = false;
                }
            }
            return status;
        }

        /// <summary>
        /// Fetches one kind of item for the stored user and device and leaves the text in
        /// clsGlobal.downarraystring. Returns false on failure and also when the server has nothing
        /// to send.
        /// </summary>
        public bool downloadData(string Pagename,string Item)
        {
            bool status = true;
            string _postcontent;
            byte[] _encodedcontent;
            Stream requestStream = null;
            HttpWebRequest webRequest = null;
            HttpWebResponse response = null;
            StringBuilder temp = new StringBuilder();
            Stream receivestream;
            string _content = string.Empty;
            string str = null;
            int count = 0;
            byte[] buf8;
            try
            {
                webRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(urlPath + Pagename));
                webRequest.Method = "POST";
                // Downloads get 120 seconds, twice the other calls, since item lists can be large.
                webRequest.Timeout = 120000;
                webRequest.ContentType = "application/x-www-form-urlencoded";

                _postcontent = string.Format("UID={0}&MID={1}&Item={2}", clsSetting.userid, clsSetting.mobileid, Item);

                _encodedcontent = Encoding.UTF8.GetBytes(_postcontent);
                webRequest.ContentLength = _encodedcontent.Length;
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                requestStream.Close();

                response = (HttpWebResponse)webRequest.GetResponse();
                _content = string.Empty;
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    receivestream = response.GetResponseStream();
                    str = null;
                    count = 0;
                    buf8 = new byte[1024];
                    // A Decoder keeps any incomplete multi-byte UTF-8 sequence left at the end of
                    // one 1024-byte read and finishes it with the next. Decoding each chunk on its
                    // own would corrupt characters that straddle a chunk boundary.
                    Decoder utf8 = Encoding.UTF8.GetDecoder();
                    char[] chars = new char[1024];
                    do
                    {
                        count = receivestream.Read(buf8, 0, buf8.Length);

                        if (count != 0)
                        {
                            // Only the chars produced by this read are taken, so the stale tail of
                            // the reused buffer never reaches the result.
                            str = new string(chars, 0, utf8.GetChars(buf8, 0, count, chars, 0));
                            temp.Append(str);
                        }
                    } while (count > 0);
                }

                _content = temp.ToString();

                // These exact strings are empty documents for events, tasks and contacts; they are
                // reduced to "" so callers see them the same way as an empty body. Any difference
                // in spacing or quoting makes the comparison miss.
                if (_content == "<?xml version='1.0' encoding='utf-8' ?><Events></Events>" ||
                    _content == "<?xml version='1.0' encoding='utf-8' ?><Tasks></Tasks>" ||
                    _content == "<?xml version='1.0' encoding='utf-8' ?><Contacts></Contacts>")
                {
                    _content = "";
                    status = false;
                }

                // A non-OK status never fills temp, so it also ends here as an empty result and
                // false.
                if (_content.Equals(""))
                {
                    status = false;
                }

                // The shared string is overwritten even when empty, so a failed or empty download
                // clears the previous payload. An exception skips this line and leaves the old
                // value in place.
                clsGlobal.downarraystring = _content;
                clsSetting.Update();
                if (response != null) response.Close();
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (webRequest != null) webRequest = null;
                if (temp != null) temp = null;
            }
            catch (Exception)
            {
                // No message is logged on this path, unlike the other methods; the caller learns
                // only that the download did not succeed.
                status = false;
                if (response != null) response.Close();
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (webRequest != null) webRequest = null;
                if (temp != null) temp = null;
            }

            return status;
        }

        /// <summary>
        /// Posts a single "Content" field with no user or mobile IDs, so the page must identify the
        /// records from the contents alone. The result follows the same "1_SUCCESS" rule as the
        /// uploads.
        /// </summary>
        public bool acknoledgePoom(string contentPage, string contents)
        {
            bool status = false;
            string _postcontent;
            string info;
            byte[] _encodedcontent;
            HttpWebRequest webRequest = null;
            Stream requestStream = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create(new Uri(urlPath + contentPage));
                webRequest.Proxy = System.Net.GlobalProxySelection.GetEmptyWebProxy();
                webRequest.Method = "POST";
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // The contents go in without URL encoding, like UploadContent, so the caller must
                // supply a form-safe value.
                _postcontent = string.Format("Content={0}", contents);

                _encodedcontent = Encoding.UTF8.GetBytes(_postcontent);
                webRequest.ContentLength = _encodedcontent.Length;
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                requestStream.Close();

                response = (HttpWebResponse)webRequest.GetResponse();
                info = string.Empty;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    reader = new StreamReader(response.GetResponseStream());
                    info = reader.ReadToEnd();
                    reader.Close();
                }

                if (info.IndexOf("1_SUCCESS") == -1)
                {
                    status = false;
                }
                else if (info.IndexOf("1_SUCCESS") != -1)
                {
                    status = true;
                }

                if (webRequest != null) webRequest = null;
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(ex.Message);
                if (webRequest != null) webRequest = null;
                if (response != null) response.Close();
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
                status = false;
            }
            return status;
        }

        /// <summary>
        /// Handles four sync pages through one request path, with the page name choosing the form
        /// fields. Only the "downloadsyncwhat.php" reply is parsed; for the other pages true means
        /// only that no exception occurred and the account was not flagged.
        /// </summary>
        public bool multiUploadDownload(string pageName, string datetime, string oldsimid, string newsimid, string longitude, string latitude, string ExternalIP, string wifiname, string syncwhat)
        {
            bool status = true;
            string _content = string.Empty;
            string _postcontent = string.Empty;
            byte[] _encodedcontent;
            Stream requestStream = null;
            HttpWebRequest webRequest = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            clsXML xmlread;
            DataSet dsread;
            DataTable dtsetting;
            string strcontent;
            try
            {
                webRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(urlPath + pageName));
                webRequest.Method = "POST";
                webRequest.Timeout = 60000;
                webRequest.ContentType = "application/x-www-form-urlencoded";
                // These checks are independent ifs on exact names. A page matching none of them
                // sends an empty body with a zero content length.
                if (pageName == "uploadsyncwhat.php")
                {
                    _postcontent = string.Format("uid={0}&mid={1}&content={2}", clsSetting.userid, clsSetting.mobileid, syncwhat);
                }
                if (pageName == "lastsync.php")
                {
                    _postcontent = string.Format("uid={0}&mid={1}&date={2}",clsSetting.userid, clsSetting.mobileid, datetime);
                }
                if (pageName == "downloadsyncwhat.php")
                {
                    _postcontent = string.Format("uid={0}&mid={1}",clsSetting.userid,clsSetting.mobileid);
                }
                if (pageName == "uploadupdates.php")
                {
                    _postcontent = string.Format("uid={0}&mid={1}&content={2}", clsSetting.userid, clsSetting.mobileid, syncwhat);
                }
                
                // The upload pages send the syncwhat argument as content; lastsync.php sends only
                // the date.
                _encodedcontent = Encoding.UTF8.GetBytes(_postcontent);
                webRequest.ContentLength = _encodedcontent.Length;
                requestStream = webRequest.GetRequestStream();
                requestStream.Write(_encodedcontent, 0, _encodedcontent.Length);
                requestStream.Close();

                response = (HttpWebResponse)webRequest.GetResponse();
                _content = string.Empty;

                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    reader = new StreamReader(response.GetResponseStream());
                    _content = reader.ReadToEnd();
                    // The server sends tabs as the two characters backslash and t; this turns them
                    // into real tab characters before any parsing.
                    _content = _content.Replace("\\t","\t");
                    reader.Close();
                    // An empty reply is skipped, so downarraystring keeps its previous value and
                    // status stays true.
                    if (pageName == "downloadsyncwhat.php")
                    {
                        if (_content != "")
                        {
                            xmlread = new clsXML();
                            dsread = xmlread.ConvertXMLToDataSet(_content);
                            dtsetting = dsread.Tables["Setting"];
                            strcontent = string.Empty;
                            // Assumes a "Setting" table in the parsed XML; if it is missing,
                            // dtsetting is null, Rows throws, and the catch returns false.
                            foreach (DataRow dr in dtsetting.Rows)
                            {
                                // Each row becomes five log flags joined by tabs, with "@" before
                                // the optional date. Flags 1, 0, 1, 0, 1 and no Datelog column
                                // give "1\t0\t1\t0\t1@".
                                strcontent +=dr["Contactlog"].ToString()+'\t';
                                strcontent += dr["Eventlog"].ToString() + '\t';
                                strcontent += dr["Tasklog"].ToString() + '\t';
                                strcontent += dr["Noteslog"].ToString() + '\t';
                                strcontent += dr["Emaillog"].ToString() + '@';
                                // Rows are appended with no separator between them, so several
                                // rows run together in one string.
                                if (dr.Table.Columns.Contains("Datelog"))
                                {
                                    strcontent += dr["Datelog"].ToString();
                                }
                                if (dr.Table.Columns.Contains("Deleted"))
                                {
                                    // "1" or "3" marks the account deleted and "2" marks sync
                                    // disabled; both set a text in clsGlobal.accountDetail and
                                    // make the call return false, while the parsed settings are
                                    // still published.
                                    if (dr["Deleted"].ToString() == "1" || dr["Deleted"].ToString() == "3")
                                    {
                                        clsGlobal.accountDetail = "Account Deleted";
                                        status = false;
                                    }
                                    if (dr["Deleted"].ToString() == "2")
                                    {
                                        clsGlobal.accountDetail = "Disable Sync";
                                        status = false;
                                    }
                                }

                                // Assigned inside the loop with the accumulated text, so after the
                                // last row it holds every row.
                                clsGlobal.downarraystring = strcontent;
                            }
                        }
                    }
                }
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
                if (response != null) response.Close();
                if (webRequest != null) webRequest = null;
            }
            catch (Exception)
            {
                status = false;
                if (requestStream != null) requestStream.Close();
                if (reader != null) reader.Close();
                if (response != null) response.Close();
                if (webRequest != null) webRequest = null;
            }
            // Runs after both success and failure, so stored settings are written even when the
            // request throws.
            clsSetting.Update();
            return status;
        }
    }
}
