/*
 * Tests two library parts. BridgeManager keeps a static table of callbacks keyed by a normalised
 * URL, and each callback runs once. OverridesManager reads per-type override files from a folder
 * and gives XmlSerializer the element and array names of a named context, with a child context
 * adding to its parent's settings. Show and Channel are plain public-field types whose members the
 * files rename or ignore.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using CalroTro;
using SelleVan.Representation.XmlOverrides;
using Xunit;

namespace SelleVan.Tests
{
    public class BridgeManagerTests
    {
        [Fact]
        public void CallbackRunsOnceForTheNormalisedUrl()
        {
            GraphInfo got = null;
            Assert.True(BridgeManager.RegisterCallback("  HTTP://Host/Bridge-Once ", delegate(GraphInfo g) { got = g; }));
            Assert.False(BridgeManager.RegisterCallback("http://host/bridge-once/", delegate(GraphInfo g) { }));

            Assert.True(BridgeManager.ExecuteCallback("http://HOST/bridge-once", new IntPtr(0x1234)));
            Assert.Equal("http://host/bridge-once/", got.m_strUrl);
            Assert.Equal(new IntPtr(0x1234), got.m_ptrGraph);

            // The first run removed the entry, so a second call, like a call for a URL never
            // registered, returns false.
            Assert.False(BridgeManager.ExecuteCallback("http://host/bridge-once/", new IntPtr(1)));
            Assert.False(BridgeManager.ExecuteCallback("http://host/never-registered", IntPtr.Zero));
        }
    }

    public class Show
    {
        public string Title;
        public int Minutes;
    }

    public class Channel
    {
        public int Number;
        public string Name;
        public string Secret;
        public Show[] Shows;
    }

    public class OverridesManagerTests : IDisposable
    {
        /// <summary>
        /// Placed at the head of each override file. It declares each context's id as an XML ID,
        /// plus the attributes that contexts and properties use.
        /// </summary>
        const string Dtd = "<?xml version=\"1.0\"?><!DOCTYPE overrides [<!ELEMENT overrides ANY><!ELEMENT context ANY><!ELEMENT property EMPTY>"
            + "<!ATTLIST context id ID #REQUIRED parent-context CDATA #IMPLIED element-name CDATA #IMPLIED array-name CDATA #IMPLIED>"
            + "<!ATTLIST property name CDATA #REQUIRED element-name CDATA #IMPLIED array-name CDATA #IMPLIED xml-ignore CDATA #IMPLIED>]>";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "overrides-" + Guid.NewGuid().ToString("N"));

        public OverridesManagerTests()
        {
            Directory.CreateDirectory(_folder);
            // Channel.xml: "full" renames the element, the array, Number and Shows. "compact"
            // builds on "full", renames Name and ignores Secret.
            File.WriteAllText(Path.Combine(_folder, "Channel.xml"), Dtd + "<overrides>"
                + "<context id='full' element-name='channel' array-name='channels'>"
                + "<property name='Number' element-name='number'/><property name='Shows' array-name='shows' element-name='show'/></context>"
                + "<context id='compact' parent-context='full' element-name='ch' array-name='chs'>"
                + "<property name='Name' element-name='n'/><property name='Secret' xml-ignore='true'/></context></overrides>");
            // Show.xml: "full" renames Title, and "compact" also ignores Minutes.
            File.WriteAllText(Path.Combine(_folder, "Show.xml"), Dtd + "<overrides>"
                + "<context id='full'><property name='Title' element-name='title'/></context>"
                + "<context id='compact' parent-context='full'><property name='Minutes' xml-ignore='true'/></context></overrides>");
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        string Serialize(Type type, object value, string context)
        {
            XmlSerializer serializer = new XmlSerializer(type, new OverridesManager(type, _folder).GetOverrides(context));
            StringWriter writer = new StringWriter();
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            // The empty prefix mapping keeps XmlSerializer from adding namespace declarations to
            // the root, so tags like "<channel>" appear with no attributes.
            noNamespaces.Add("", "");
            serializer.Serialize(writer, value, noNamespaces);
            return writer.ToString();
        }

        static Channel News()
        {
            Channel c = new Channel();
            c.Number = 7;
            c.Name = "News";
            c.Secret = "s3";
            Show show = new Show();
            show.Title = "Morning";
            show.Minutes = 30;
            c.Shows = new Show[] { show };
            return c;
        }

        [Fact]
        public void ContextRenamesElementsAndArrays()
        {
            string xml = Serialize(typeof(Channel), News(), "full");
            Assert.Contains("<channel>", xml);
            Assert.Contains("<number>7</number>", xml);
            Assert.Contains("<shows>", xml);
            Assert.Contains("<show>", xml);
            Assert.Contains("<title>Morning</title>", xml);
            // Members that no context in "full" touches keep their default element names.
            Assert.Contains("<Secret>s3</Secret>", xml);
            Assert.Contains("<Minutes>30</Minutes>", xml);
        }

        [Fact]
        public void ChildContextInheritsFromParentAndIgnoresMembers()
        {
            string xml = Serialize(typeof(Channel), News(), "compact");
            Assert.Contains("<ch>", xml);
            Assert.Contains("<n>News</n>", xml);
            // "number" and "title" come from the parent context "full", since "compact" does not
            // mention them.
            Assert.Contains("<number>7</number>", xml);
            Assert.Contains("<title>Morning</title>", xml);
            Assert.DoesNotContain("Secret", xml);
            Assert.DoesNotContain("Minutes", xml);

            // Serialised as an array, the root takes the context's array name "chs", and its items
            // take "ch".
            string array = Serialize(typeof(Channel[]), new Channel[] { News() }, "compact");
            Assert.Contains("<chs>", array);
            Assert.Contains("<ch>", array);
        }

        [Fact]
        public void UnknownContextGivesDefaultXml()
        {
            // For a context found in neither file, the output has the default names, and ignored
            // members are kept.
            string xml = Serialize(typeof(Channel), News(), "no-such-context");
            Assert.Contains("<Channel>", xml);
            Assert.Contains("<Number>7</Number>", xml);
            Assert.Contains("<Secret>s3</Secret>", xml);
        }
    }
}
