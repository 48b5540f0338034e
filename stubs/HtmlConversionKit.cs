// Stands in for TELTATRO.HtmlConversionKit: converts tag-soup HTML to well-formed XHTML (HtmlAgilityPack parses it) and previews the result.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using HtmlAgilityPack;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.HtmlConversionKit
{
    public class HtmlConverter
    {
        private readonly Dictionary<string, string> mConverted = new Dictionary<string, string>();

        public MdiRootEditor RootEditor { get; set; }
        public bool PreviewMode { get; set; }
        public bool EnableBackup { get; set; }
        public UrlList ConvertedFiles { get; } = new UrlList();
        public UrlList OriginalPreviewFiles { get; } = new UrlList();
        public AppExecContext ExecContext { get; } = new AppExecContext();

        // The result goes to a temporary file beside a copy of the original; Save then writes it over the original.
        public void Convert(UrlList urls)
        {
            foreach (Url url in urls)
            {
                try
                {
                    mConverted[url.ToString()] = ToXhtml(File.ReadAllText(url.ToFileSystemPath()));
                    string folder = Path.Combine(Path.GetTempPath(), "catapult-preview", Guid.NewGuid().ToString("N"));
                    Directory.CreateDirectory(Path.Combine(folder, "original"));
                    string original = Path.Combine(folder, "original", url.Name);
                    string converted = Path.Combine(folder, url.Name);
                    File.Copy(url.ToFileSystemPath(), original);
                    File.WriteAllText(converted, mConverted[url.ToString()], new UTF8Encoding(false));
                    OriginalPreviewFiles.Add(new Url(original));
                    ConvertedFiles.Add(new Url(converted));
                }
                catch (Exception ex)
                {
                    ExecContext.LastExceptionString = url.Name + ": " + ex.Message;
                }
            }
        }

        public void Backup(UrlList urls)
        {
            if (!EnableBackup)
                return;
            foreach (Url url in urls)
                File.Copy(url.ToFileSystemPath(), url.ToFileSystemPath() + ".bak", true);
        }

        public void Save(UrlList urls)
        {
            foreach (Url url in urls)
            {
                if (mConverted.TryGetValue(url.ToString(), out string text))
                    File.WriteAllText(url.ToFileSystemPath(), text, new UTF8Encoding(false));
            }
        }

        private static string ToXhtml(string html)
        {
            var soup = new HtmlAgilityPack.HtmlDocument { OptionFixNestedTags = true, OptionAutoCloseOnEnd = true };
            soup.LoadHtml(html);
            var xml = new XmlDocument();
            HtmlNode root = soup.DocumentNode.SelectSingleNode("//html");
            if (root != null)
            {
                Copy(root, xml);
            }
            else
            {
                XmlNode body = xml.AppendChild(xml.CreateElement("html")).AppendChild(xml.CreateElement("body"));
                foreach (HtmlNode node in soup.DocumentNode.ChildNodes)
                    Copy(node, body);
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" + xml.DocumentElement.OuterXml;
        }

        private static void Copy(HtmlNode node, XmlNode parent)
        {
            XmlDocument xml = parent as XmlDocument ?? parent.OwnerDocument;
            if (node.NodeType == HtmlNodeType.Text)
            {
                parent.AppendChild(xml.CreateTextNode(HtmlEntity.DeEntitize(((HtmlTextNode)node).Text)));
                return;
            }
            if (node.NodeType != HtmlNodeType.Element)
                return;

            XmlElement element = xml.CreateElement(XmlConvert.EncodeLocalName(node.Name.ToLowerInvariant()));
            foreach (HtmlAttribute attribute in node.Attributes)
                element.SetAttribute(XmlConvert.EncodeLocalName(attribute.Name.ToLowerInvariant()), HtmlEntity.DeEntitize(attribute.Value));
            parent.AppendChild(element);
            foreach (HtmlNode child in node.ChildNodes)
                Copy(child, element);
        }
    }

    // Shows the original and the converted text side by side; "Backup" asks for a copy of the original first.
    public class ConversionPreviewDialog : Dialog
    {
        private readonly CheckBox mBackup = new CheckBox { Name = "Backup", Text = "Back up the original file", AutoSize = true };

        public ConversionPreviewDialog(Url original, Url converted)
        {
            Text = "Convert To XML - " + original.Name;
            Size = new Size(900, 600);
            FieldsPanel.Controls.Add(Preview("Original", original));
            FieldsPanel.Controls.Add(Preview("Converted", converted));
            FieldsPanel.Controls.Add(mBackup);
        }

        public bool BackupFile { get { return mBackup.Checked; } }

        private static TextBox Preview(string name, Url url)
        {
            return new TextBox { Name = name, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Size = new Size(420, 460), Text = File.ReadAllText(url.ToFileSystemPath()) };
        }
    }
}
