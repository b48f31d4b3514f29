/*
 * Keeps an in-memory lookup filled from a fixed-width text file cached in the temp folder and
 * refreshed from the web. Init first loads the cached file if it exists. It then downloads a page,
 * finds a link by a fixed prefix, downloads the linked file over the cache on a thread-pool thread
 * and reparses it. TryGetCity only reads the dictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Common.UI.ServiceLocator.Impl
{
    /// <summary>
    /// Implementation of IPostalService.
    /// </summary>
    public class PostalService : IPostalService
    {
        /// <summary>
        /// This is null until a parse succeeds, and each successful parse replaces it whole,
        /// possibly from a thread-pool thread.
        /// </summary>
        private Dictionary<string, string> _postNumberDictionary;

        #region IPostalService
        public async Task<bool> Init(string url)
        {
            bool oldDataOk = false;
            string tempFolderRoaming = Path.GetTempPath();
            string datFileName = Path.Combine(tempFolderRoaming, "LatestPostNumbers.dat");

            if (File.Exists(datFileName))
            {
                try
                {
                    string contents = File.ReadAllText(datFileName, Encoding.Default);
                    // A malformed cached file makes ParseContents throw; it is then ignored and
                    // the download below is still tried.
                    this._postNumberDictionary = ParseContents(contents);
                    oldDataOk = this._postNumberDictionary != null;
                }
                catch
                {
                    oldDataOk = false;
                }
            }

            try
            {
                // The page download runs synchronously on the caller's thread, before the first
                // await.
                string tmp = GetHtml(url);
                string keyString = "<a class=\"NORM\" href=\"https://www.posti.fi/webpcode/unzip/PCF_";
                int keyPos1 = tmp.IndexOf(keyString);
                // When the link is missing, Init returns false and keeps any data loaded from the
                // cache.
                if (keyPos1 < 0)
                    return false;

                // keyPos2 is where the href value starts. DownloadAndParseFile takes the rest of
                // keyString from there, plus 12 more characters.
                int keyPos2 = keyPos1 + "<a class=\"NORM\" href=\"".Length;

                await Task.Run(() => DownloadAndParseFile(datFileName, tmp, keyString, keyPos1, keyPos2)).ConfigureAwait(false);

                return true;
            }
            catch
            {
                // A failure with usable cached data returns false and keeps that data. With no
                // usable cache, the exception reaches the caller.
                if (oldDataOk)
                    return false;

                throw;
            }
        }

        public string TryGetCity(string postalCode)
        {
            if (this._postNumberDictionary == null)
                return null;
            // A null postalCode makes ContainsKey throw.
            return this._postNumberDictionary.ContainsKey(postalCode) ? this._postNumberDictionary[postalCode] : null;
        }

        private void DownloadAndParseFile(string datFileName, string tmp, string keyString, int keyPos1, int keyPos2)
        {
            using (WebClient myWebClient = new WebClient())
                myWebClient.DownloadFile(tmp.Substring(keyPos2, keyPos1 + keyString.Length - keyPos2 + 12), datFileName);

            string contents = File.ReadAllText(datFileName, Encoding.Default);
            this._postNumberDictionary = ParseContents(contents);
        }

        private static Dictionary<string, string> ParseContents(string contents)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            // Each non-blank line needs at least 48 characters. Characters 13–17 become the key,
            // and characters 18–47 with trailing spaces removed become the value. A shorter line
            // throws, and a repeated key makes Add throw.
            foreach (string str in contents.Split('\n'))
            {
                if (!string.IsNullOrWhiteSpace(str))
                {
                    string key = str.Substring(13, 5);
                    string str2 = str.Substring(18, 30).TrimEnd(' ');
                    dictionary.Add(key, str2);
                }
            }

            return dictionary.OrderBy(x => x.Key).ToDictionary(x => x.Key, y => y.Value);
        }

        private static string GetHtml(string url)
        {
            string html = "";
            using (WebClient oClient = new WebClient())
                html = oClient.DownloadString(url);
            return html;
        }
        #endregion
    }
}
