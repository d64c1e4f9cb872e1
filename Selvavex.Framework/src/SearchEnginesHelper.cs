/*
 * Tells whether an address is the result page of a known search engine, and if so which engine it
 * is and what words were searched.
 */
using System;
using System.Web;

namespace Selvavex.Framework
{
    public class SearchEnginesHelper
    {
        /// <summary>
        /// Host name part, engine name and the query-string key that holds the search words.
        /// </summary>
        private static readonly string[,] engines =
        {
            { "google.", "Google", "q" },
            { "bing.com", "Bing", "q" },
            { "baidu.com", "Baidu", "wd" },
            { "yahoo.", "Yahoo", "p" },
            { "sogou.com", "Sogou", "query" },
            { "soso.com", "Soso", "w" },
            { "youdao.com", "Youdao", "q" }
        };

        public SearchEnginesHelper()
        {
            EngineName = "";
        }

        /// <summary>
        /// The engine that QueryReferrer recognised; empty when the address was no engine's.
        /// </summary>
        public string EngineName { get; private set; }

        /// <summary>
        /// Returns the words searched on the engine's result page, or an empty string.
        /// </summary>
        public string QueryReferrer(Uri referrer)
        {
            EngineName = "";
            string host = referrer.Host.ToLowerInvariant();
            for (int i = 0; i < engines.GetLength(0); i++)
            {
                if (host.Contains(engines[i, 0]))
                {
                    string words = HttpUtility.ParseQueryString(referrer.Query)[engines[i, 2]];
                    if (!string.IsNullOrEmpty(words))
                    {
                        EngineName = engines[i, 1];
                        return words.Trim();
                    }
                }
            }
            return "";
        }
    }
}
