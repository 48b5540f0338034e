// Stands in for TELTATRO.CssKit: stylesheets, their styles and the CSS property pages of dialogs.
using System;
using System.Xml;
using TELTATRO.AppKit;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
    public interface ICssVariableProvider
    {
    }

    public class CssStyle : ICssVariableProvider
    {
    }

    // The stylesheet of a layout for a medium ("print", "screen").
    public class CssStylesheet
    {
        public CssStylesheet(string medium)
        {
            Medium = medium;
        }

        public string Medium { get; private set; }

        public CssStyle GetStyle(XmlElement element)
        {
            return new CssStyle();
        }
    }

    public class CssPropertyDialogPage : Dialog
    {
        private readonly string mProperty;

        public CssPropertyDialogPage(string title, string property)
        {
            Text = title;
            mProperty = property;
            AddField(property, property + ":");
        }

        public string SourceTag { get; set; }

        protected internal override bool OnAccept()
        {
            NewPropertyBag = new PropertyBag();
            if (!String.IsNullOrEmpty(Field(mProperty)))
                NewPropertyBag[new DialogPropertyPath("style", mProperty)] = Field(mProperty);
            return true;
        }
    }

    public class BordersDialogPage : CssPropertyDialogPage
    {
        public BordersDialogPage() : base("Borders", "border")
        {
        }
    }

    public class BackgroundDialogPage : CssPropertyDialogPage
    {
        public BackgroundDialogPage(ICssVariableProvider provider) : base("Background", "background-color")
        {
            CssVariableProvider = provider;
        }
    }
}
