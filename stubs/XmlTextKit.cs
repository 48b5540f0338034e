// Stands in for TELTATRO.XmlTextKit: the box layout of XML content, its view and the page flow renderer.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CatapultMdiEditorKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.XmlEditorKit;
using TELTATRO.XmlPageKit;
using TELTATRO.XmlTableStyleKit;

namespace TELTATRO.XmlTextKit
{
    public class Box
    {
        public Box(XmlElement sourceElement)
        {
            SourceElement = sourceElement;
        }

        public XmlElement SourceElement { get; private set; }
    }

    public class BoxSelection
    {
        public Box SingleNodeBox { get; set; }
    }

    public class SharedResourcesManager
    {
    }

    public class BoxDocument
    {
        public enum Mode
        {
            Normal
        }

        public List<Box> Boxes { get; } = new List<Box>();
        public SharedResourcesManager SharedResourcesManager { get; set; }
        public string DefaultLanguage { get; set; }
    }

    public class BoxLayout
    {
        public BoxLayout(BoxDocument document, CssStylesheet stylesheet)
        {
            BoxDocument = document;
            Stylesheet = stylesheet;
        }

        public BoxDocument BoxDocument { get; private set; }
        public CssStylesheet Stylesheet { get; private set; }
    }

    public class BoxLayoutSettings
    {
        public bool ResolveVariablesToTheirNames { get; set; }
    }

    // Lays a page flow's content out as one box per element.
    public class PageFlowRenderer
    {
        private readonly XmlPageFlow mFlow;

        public PageFlowRenderer(XmlPageFlow flow, object editor, IUrl masterPageUrl, IUrl brandingUrl, object a, object b, string medium, BoxDocument.Mode mode)
        {
            mFlow = flow;
            BoxLayout = new BoxLayout(new BoxDocument(), new CssStylesheet(medium));
        }

        public BoxLayout BoxLayout { get; private set; }
        public BoxLayoutSettings LayoutSettings { get; } = new BoxLayoutSettings();

        public void Layout()
        {
            List<Box> boxes = BoxLayout.BoxDocument.Boxes;
            boxes.Clear();
            if (mFlow?.Content != null)
                boxes.AddRange(mFlow.Content.SelectNodes("descendant-or-self::*").OfType<XmlElement>().Select(e => new Box(e)));
        }
    }

    public class BoxView : Control
    {
        public BoxSelection BoxSelection { get; set; }
        public BoxLayout CurrentLayout { get; set; }

        public static List<Command> GetApplyTableStyleCommands(CatapultMdiEditor editor, IResponder target, object selection, bool enabled)
        {
            var res = new List<Command>();
            if (editor.Project != null)
            {
                foreach (Url style in editor.Project.CollectContentFiles(editor.Project.ContentFolder, XmlTableStyle.Extension))
                    res.Add(new ApplyTableStyleCommand(style));
            }
            return res;
        }
    }

    public class ApplyTableStyleCommand : Command
    {
        public ApplyTableStyleCommand(IUrl style)
        {
            DefaultArgument = style;
        }

        public override string ToString()
        {
            return ((IUrl)DefaultArgument).GetFileName();
        }
    }

    public class BoxViewController : IResponder
    {
        public bool OnCommand(CommandContext cc)
        {
            if (!(cc.Command is ApplyTableStyleCommand))
                return false;

            var editor = TELTATRO.AppKit.Application.Shared.PrimaryMdiEditor?.ActiveMdiChild as XmlEditor;
            cc.Enabled = editor != null;
            if (!cc.InUpdate && editor != null)
                editor.ApplyTableStyle(cc.Command.ToString());
            return true;
        }
    }

    public class PaneViewsController : IResponder
    {
        public PaneViewsController(CatapultMdiEditor editor)
        {
        }

        public bool OnCommand(CommandContext cc)
        {
            return false;
        }

        public static IPaneView CreatePaneView(Pane pane)
        {
            return null;
        }
    }
}
