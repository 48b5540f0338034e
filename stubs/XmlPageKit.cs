// Stands in for TELTATRO.XmlPageKit: page layout documents and the flows of their frames.
using System.Xml;
using TELTATRO.CommonInterfacesKit;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;
using TELTATRO.XmlTextKit;

namespace TELTATRO.XmlPageKit
{
    public class XmlPageDocument
    {
        public XmlDocument Document { get; private set; }

        public void Load(IUrl url)
        {
            Document = new XmlDocument();
            XmlDocumentWrapper.Load(Document, url);
        }
    }

    public class XmlPageFlow : IPageFlow
    {
        public XmlPageFlow(XmlElement content)
        {
            Content = content;
        }

        public XmlElement Content { get; private set; }
        public PageFlowRenderer FlowRenderer { get; set; }
    }
}
