/*
 * Tests whether a service at a base URL answers and reports that it is compatible with this
 * client. CheckUrl returns GetServiceInfo's "OK" or "Failed", or the message of any exception that
 * escapes it. GetServiceInfo requests {base}/Api/Rest/ServiceInfo with a client version header and
 * scans the JSON reply with plain string operations instead of a parser.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Symeza.Sync.Setup.Functoid
{
    public class Url
    {
        public string CheckUrl(string url)
        {
            string result = string.Empty;
                        
            try
            {

                result = GetServiceInfo(url);
            }
            catch(Exception ex)
            {
                result = ex.Message;
            }


            return result;
        }

        private string GetServiceInfo(string baseUrl)
        {
            string result = "OK";
            HttpWebResponse response = null;

            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(string.Format("{0}/Api/Rest/ServiceInfo", baseUrl));
                
                request.UserAgent = "PROOM API";
                request.Headers.Add("x-Proom-Client-Version", "2000");
                request.AllowAutoRedirect = true;
                // GetResponse throws WebException for error status codes, which the catch below
                // turns into "Failed".
                response = (HttpWebResponse)request.GetResponse();
                if (response != null)
                {
                    Stream resStream = response.GetResponseStream();
                    // Any non-JSON content type counts as failure.
                    if (response.ContentType.ToLower().Contains("json"))
                    {
                        MemoryStream ms = new MemoryStream();
                        resStream.CopyTo(ms);
                        byte[] data = ms.ToArray();
                        // Strips braces and quotes and splits on commas:
                        // {"ClientIsCompatible":true,"Name":"x"} becomes "ClientIsCompatible:true"
                        // and "Name:x". Commas inside values split fields too.
                        string[] fields = Encoding.UTF8.GetString(data).Replace("{", "").Replace("}", "").Replace("\"", "").Replace("\\/", "/").Split(',');
                        // Only exactly one matching field is judged; with none or several, the
                        // result stays "OK".
                        if (fields.Where(t => t.ToUpper().Contains("CLIENTISCOMPATIBLE")).Count() == 1)
                        {
                            // The field passes if "TRUE" appears anywhere in it,
                            // case-insensitively.
                            if (!fields.Where(t => t.ToUpper().Contains("CLIENTISCOMPATIBLE")).FirstOrDefault().ToUpper().Contains("TRUE"))
                            {
                                
                                result = "Failed";
                            }
                        }
                    }
                    else
                    {
                        
                        result = "Failed";
                    }
                }
                else
                {
                    
                    result = "Failed";
                }
            }
            catch
            {
                
                // Every exception in the request or parsing becomes "Failed", so CheckUrl rarely
                // receives an exception message from here.
                result = "Failed";
            }
            finally
            {
                // Closing the response also closes its stream and frees the connection for the
                // next request to the host.
                if (response != null)
                {
                    response.Close();
                }
            }

            return result;
        }


    }
}
