/*
 * Runs two library demonstrations in turn and prints their results to the console. First it
 * registers a callback under one URL and executes it twice with a URL that differs in case and
 * trailing slash, printing what each call returns. Then it serializes one Channel object to XML
 * once per context name, each time with a serializer built from the attribute overrides that
 * OverridesManager gives for that context.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CalroTro;
using SelleVan.Representation.XmlOverrides;

namespace LibrariesExample
{
    public class Channel
    {
        public int Number;
        public string Name;
        public string Secret;
    }

    static class Program
    {
        static void Main()
        {
            // CalroTro: a one-shot callback keyed by URL
            BridgeManager.RegisterCallback("HTTP://Device/Graph", delegate(GraphInfo info)
            {
                Console.WriteLine("callback got url={0} graph=0x{1:x}", info.m_strUrl, info.m_ptrGraph.ToInt64());
            });
            Console.WriteLine("first execute: {0}", BridgeManager.ExecuteCallback("http://device/graph/", new IntPtr(0x1234)));
            Console.WriteLine("second execute: {0}", BridgeManager.ExecuteCallback("http://device/graph/", new IntPtr(0x1234)));

            // SelleVan.Representation.XmlOverrides: the same object in two representation contexts
            Channel channel = new Channel();
            channel.Number = 7;
            channel.Name = "News";
            channel.Secret = "hidden";
            foreach (string context in new string[] { "full", "compact" })
            {
                // A new serializer is built for each context because XmlSerializer takes its
                // attribute overrides only when it is constructed.
                XmlSerializer serializer = new XmlSerializer(typeof(Channel), new OverridesManager(typeof(Channel), "overrides").GetOverrides(context));
                StringWriter writer = new StringWriter();
                serializer.Serialize(writer, channel);
                Console.WriteLine("{0}:{1}{2}", context, Environment.NewLine, writer);
            }
        }
    }
}
