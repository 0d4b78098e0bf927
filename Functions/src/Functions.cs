/*
 * Posts form data to a URL and reads the reply as text. GetWebPageData percent-encodes each key
 * and value, joins the pairs with "&", sends them as a UTF-8 body with the given cookie container,
 * and returns the response. HttpWebResponseToString then reads that response to the end and
 * disposes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Functions
{
    public static class Functions
    {
        public enum Method
        {
            POST
        }

        public static HttpWebResponse GetWebPageData(string url, Method method, Dictionary<string, string> data, CookieContainer cookies)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // Method has only POST, so every request made here is a POST.
            request.Method = method.ToString();
            request.CookieContainer = cookies;
            request.ContentType = "application/x-www-form-urlencoded";

            // For example, {"a b": "1&2"} becomes "a%20b=1%262". An empty dictionary gives an
            // empty body with ContentLength 0.
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", data.Select(d => Uri.EscapeDataString(d.Key) + "=" + Uri.EscapeDataString(d.Value))));
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }

        public static string HttpWebResponseToString(HttpWebResponse response)
        {
            // The response is disposed once it has been read, so the caller cannot read it a
            // second time.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
