/*
 * Holds the account credentials and endpoint for derived connections, signs each request and posts
 * it as a form, and offers static helpers for reading XML replies. FetchDataFromServer builds two
 * HMAC-SHA1 signatures of the action name. Their keys are MD5 password digests joined with a UTC
 * time string from GetFormattedDateTime. The signatures go to URL together with the caller's extra
 * parameters. Nothing in this class assigns URL, so it has to be set before a fetch. The reply
 * text can then go to ParseXmlAttributes or GetFirstAttributeFromXml.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace MelviRia.VembuStoreGridPlugin.API {
    internal abstract class BaseConnection {
        /// <summary>
        /// The credentials are used only for signing: the username is sent as is, but the password
        /// leaves only as digests inside the signatures.
        /// </summary>
        protected readonly string Username;
        protected readonly string Password;

        protected string URL;

        public BaseConnection(string username, string password) {
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Treats the value as seconds since the Unix epoch, keeping fractions, then converts to
        /// local time; 86400 is midnight of the epoch's second day in UTC, shown in the local zone.
        /// </summary>
        protected static DateTime ParseTimestamp(double timestamp) {
            var StartTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            return StartTime.AddSeconds(timestamp).ToLocalTime();
        }

        /// <summary>
        /// Cuts at the first dot, so "123.9" gives 123, which truncates rather than rounds.
        /// </summary>
        protected static long ParseLong(string Text) {
            if (Text.IndexOf('.') > 0) {
                return long.Parse(Text.Remove(Text.IndexOf('.')));
            }
            return long.Parse(Text);
        }

        /// <summary>
        /// Returns one row per node matched by Path, holding its first AttributeCount attribute
        /// values by position, not name. Bad XML or a node with fewer attributes gives null rather
        /// than a partial table.
        /// </summary>
        protected static string[,] ParseXmlAttributes(string XmlDoc, int AttributeCount, string Path) {
            try {
                var Doc = new XmlDocument();
                Doc.LoadXml(XmlDoc);

                var Nodes = Doc.SelectNodes(Path);
                var Attributes = new string[Nodes.Count, AttributeCount];

                for (int i = 0; i < Nodes.Count; i++) {
                    for (int j = 0; j < AttributeCount; j++) {
                        Attributes[i, j] = Nodes[i].Attributes[j].Value;
                    }
                }

                return Attributes;
            } catch {
                // Just ignore whatever happens, and hope for the best
            }
            
            return null;
        }

        /// <summary>
        /// Returns the first attribute of the first matching node. If parsing fails, nothing
        /// matches or the node has no attributes, it returns null.
        /// </summary>
        protected static string GetFirstAttributeFromXml(string XmlDoc, string Path) {
            try {
                var Doc = new XmlDocument();
                Doc.LoadXml(XmlDoc);

                var Node = Doc.SelectSingleNode(Path);
                return Node.Attributes[0].Value;
            } catch {
                // Do nothing
            }

            return null;
        }

        protected string FetchDataFromServer(string Request, string Parameters) {
            string LoginTime = GetFormattedDateTime();
            // The two keys differ only in hashing the password once or twice, and both end with
            // the same time string that is also sent as LoginTime.
            string Signature1 = MD5(Password) + LoginTime;
            string Signature2 = MD5(MD5(Password)) + LoginTime;
            string Result1 = HMACSHA1(Request, Signature1);
            string Result2 = HMACSHA1(Request, Signature2);
            string Params = string.Format("UserName={0}&Signature1={1}&Signature2={2}&SignatureVersion={3}&LoginTime={4}&Action={5}",
                                            Username, Result1, Result2, 2, LoginTime, Request);

            // Appended unencoded, so Parameters must start with '&' and already be form-encoded.
            Params += Parameters;

            HttpWebRequest HttpRequest = (HttpWebRequest)WebRequest.Create(URL);
            HttpRequest.Method = "POST";

            // ASCII encoding turns any non-ASCII character into '?'.
            byte[] Body = Encoding.ASCII.GetBytes(Params);
            HttpRequest.ContentLength = Body.Length;
            HttpRequest.ContentType = "application/x-www-form-urlencoded";

            using (Stream s = HttpRequest.GetRequestStream()) {
                s.Write(Body, 0, Body.Length);
            }

            using (HttpWebResponse Response = (HttpWebResponse)HttpRequest.GetResponse())
            using (Stream StreamResponse = Response.GetResponseStream())
            using (var ReadStream = new StreamReader(StreamResponse)) {
                return ReadStream.ReadToEnd();
            }
        }

        /// <summary>
        /// Fits the certificate validation callback shape and accepts only when no policy errors
        /// are reported.
        /// </summary>
        protected static bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors) {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// The weekday number, 0 for Sunday to 6 for Saturday, sits between month and day.
        /// </summary>
        protected static string GetFormattedDateTime() {
            var UniversalDateTime = System.DateTime.Now.ToUniversalTime();
            return
                UniversalDateTime.ToString("yyyyMM") +
                ((int) UniversalDateTime.DayOfWeek) +
                UniversalDateTime.ToString("ddhhmmss");
        }

        /// <summary>
        /// Gives the lowercase hex of the UTF-8 bytes' MD5, always 32 characters.
        /// </summary>
        protected static string MD5(string Text) {
            using (var MD5 = new MD5CryptoServiceProvider()) {
                var Bytes = Encoding.UTF8.GetBytes(Text);
                Bytes = MD5.ComputeHash(Bytes);
                var Builder = new StringBuilder();
                foreach (byte Byte in Bytes) {
                    Builder.Append(Byte.ToString("x2").ToLower());
                }
                return Builder.ToString();
            }
        }

        /// <summary>
        /// The key and text are ASCII-encoded, unlike MD5's UTF-8, and the result is 40 lowercase
        /// hex characters.
        /// </summary>
        protected static string HMACSHA1(string Text, string key) {
            var Encoding = System.Text.Encoding.ASCII;

            using (var HMACSHA1 = new HMACSHA1(Encoding.GetBytes(key))) {
                HMACSHA1.Initialize();
                var BufferValue = Encoding.GetBytes(Text);
                return BitConverter.ToString(HMACSHA1.ComputeHash(BufferValue)).Replace("-", "").ToLower();
            }
        }
    }
}
