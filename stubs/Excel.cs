// Stand-in for Microsoft Excel's interop object model, which this machine lacks: only what
// WaterMark.cs calls. It works on real .xlsx files through DocumentFormat.OpenXml.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange
    }

    public class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();

        /// <summary>
        /// Does nothing in this stub, while Excel's Quit ends the Excel application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password, object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            return new Workbook(Filename);
        }
    }

    public class Workbook
    {
        private readonly SpreadsheetDocument document;

        internal Workbook(string path)
        {
            document = SpreadsheetDocument.Open(Stubs.OpenXmlFiles.Load(path), true);
            WorkbookPart workbookPart = document.WorkbookPart;
            Worksheets = workbookPart.Workbook.Sheets.Elements<Sheet>()
                .Select(sheet => workbookPart.GetPartById(sheet.Id)).OfType<WorksheetPart>()
                .Select(part => new Worksheet(part)).ToList();
        }

        public List<Worksheet> Worksheets { get; }

        public void SaveAs(object Filename, object FileFormat, object Password, object WriteResPassword, object ReadOnlyRecommended, object CreateBackup, XlSaveAsAccessMode AccessMode, object ConflictResolution, object AddToMru, object TextCodepage, object TextVisualLayout, object Local)
        {
            document.Clone((string)Filename).Dispose();
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // SaveChanges and Filename are ignored and the in-memory copy is dropped, unlike
            // Excel, whose Close can save the workbook when asked.
            document.Dispose();
        }
    }

    public class Worksheet
    {
        private readonly WorksheetPart part;

        internal Worksheet(WorksheetPart part)
        {
            this.part = part;
        }

        // An .xlsx keeps a sheet background as an image part that the sheet's <picture> names.
        public void SetBackgroundPicture(string Filename)
        {
            string id = Stubs.OpenXmlFiles.AddPicture(part, Filename);
            part.Worksheet.RemoveAllChildren<Picture>();
            part.Worksheet.AddChild(new Picture { Id = id });
        }
    }
}
