/*
 * Holds one-shot callbacks in a static table keyed by normalized URL: RegisterCallback stores one,
 * and a later ExecuteCallback for the same URL removes it and passes it a GraphInfo holding that
 * URL and a graph pointer.
 */
using System;
using System.Collections.Generic;

namespace CalroTro
{
    public class GraphInfo
    {
        public IntPtr m_ptrGraph;
        public string m_strUrl = "";
    }

    public class BridgeManager
    {
        public delegate void LoadBridgeCallback(GraphInfo info);
        /// <summary>
        /// Shared by all callers; a URL holds at most one pending callback, so a second
        /// registration is refused until the first has fired.
        /// </summary>
        static private Dictionary<string, LoadBridgeCallback> m_hash = new 
            Dictionary<string, LoadBridgeCallback>();

        //Registers a callback to be called when the bridge is registered.
        //Will return false when callback already exists.
        static public bool RegisterCallback(string url, LoadBridgeCallback pCallback)
        {
            url = FormatUrl(url);
            if (m_hash.ContainsKey(url))
            {
                return false;//already exists
            }

            m_hash.Add(url, pCallback);
            return true;
        }

        static public bool ExecuteCallback(string url, IntPtr ptrGraph)
        {
            url = FormatUrl(url);
            if (!m_hash.ContainsKey(url))
            {
                return false;
            }

            LoadBridgeCallback pcallback = m_hash[url];
            // Removed before the call, so each registration fires once and the callback may
            // register its URL again.
            m_hash.Remove(url);

            GraphInfo info = new GraphInfo();
            info.m_strUrl = url;
            info.m_ptrGraph = ptrGraph;
            pcallback(info);
            
            return true;
        }

        private static string FormatUrl(string Url)
        {
            Url = Url.Trim();
            Url = Url.ToLower();
            // Example: " Foo " becomes "foo/", while "foo/" stays unchanged, so both forms match
            // one key.
            if (!Url.EndsWith("/"))
                Url = Url + @"/";
            return Url;
        }
    }
}
