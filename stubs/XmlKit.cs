// Stands in for TELTATRO.XmlKit: loading, saving and walking XML documents, and small node helpers.
using System;
using System.IO;
using System.Text;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
    public static class XmlDocumentWrapper
    {
        public static bool IsXmlFile(IUrl url, bool localOnly)
        {
            if (localOnly && !url.IsLocalFile)
                return false;

            if (!url.DoesFileExist())
                return url.HasExtensionIn("xml;xhtml;htm;html");

            try
            {
                using (var reader = XmlReader.Create(url.ToFileSystemPath(), new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                {
                    while (reader.Read())
                    {
                    }
                }
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        // Whitespace is kept so that a document written back differs from the file only where it was changed;
        // external DTDs are not fetched.
        public static void Load(XmlDocument doc, IUrl url)
        {
            doc.XmlResolver = null;
            doc.PreserveWhitespace = true;
            doc.Load(url.ToFileSystemPath());
        }

        public static void SaveAsXhtml(XmlDocument doc, Stream output)
        {
            var settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = !(doc.FirstChild is XmlDeclaration) };
            using (var writer = XmlWriter.Create(output, settings))
                doc.Save(writer);
        }

        // Elements are counted in document order, the root being 0; ProjectContentAnalyzer reports the same indexes.
        public static XmlNode GetElementAt(XmlDocument doc, int index, bool elementsOnly)
        {
            XmlNodeList elements = doc.SelectNodes("//*");
            return index >= 0 && index < elements.Count ? elements[index] : null;
        }
    }

    public class XmlNodeWrapper
    {
        private readonly XmlElement mElement;

        // A missing node throws NullReferenceException, which callers take as "no such node".
        public XmlNodeWrapper(XmlNode node)
        {
            if (node == null)
                throw new NullReferenceException();
            mElement = (XmlElement)node;
        }

        public XmlNodeList LookupDecendants(string name)
        {
            return mElement.GetElementsByTagName(name);
        }

        public string GetAttributeString(string name, string defaultValue)
        {
            return mElement.HasAttribute(name) ? mElement.GetAttribute(name) : defaultValue;
        }

        public void SetAttribute(string name, string value)
        {
            mElement.SetAttribute(name, value);
        }

        public static void SetAttribute(XmlNode node, string name, string value)
        {
            ((XmlElement)node).SetAttribute(name, value);
        }

        public static void RemoveAttribute(XmlNode node, string name)
        {
            ((XmlElement)node).RemoveAttribute(name);
        }
    }
}
