/*
 * Downloads a URL's whole content into memory and returns it as a MemoryStream, or null when the
 * download throws.
 */
using System;
using System.IO;

namespace ServiceAccessLayer
{
    public static class Media
    {
        public static MemoryStream GetFileAsStream(string url)
        {
            try
            {
                using (var webClient = new System.Net.WebClient())
                    return new System.IO.MemoryStream(webClient.DownloadData(url));
            }
            catch (Exception e)
            {

            }
            return null;
        }
    }
}
