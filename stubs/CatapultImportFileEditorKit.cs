// Stands in for TELTATRO.CatapultImportFileEditorKit: the editors of import files.
using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;

namespace TELTATRO.CatapultImportFileEditorKit
{
    public class CatapultImportCatapultProjectFileEditor : Editor
    {
        public CatapultImportCatapultProjectFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportDitaFileEditor : Editor
    {
        public CatapultImportDitaFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportFrameFileEditor : Editor
    {
        public CatapultImportFrameFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportWordFileEditor : Editor
    {
        public CatapultImportWordFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportExcelFileEditor : Editor
    {
        public CatapultImportExcelFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportHtmlFileEditor : Editor
    {
        public CatapultImportHtmlFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportConfluenceFileEditor : Editor
    {
        public CatapultImportConfluenceFileEditor(CatapultProject project)
        {
        }
    }

    public class CatapultImportMarkdownFileEditor : Editor
    {
        public CatapultImportMarkdownFileEditor(CatapultProject project)
        {
        }
    }
}
