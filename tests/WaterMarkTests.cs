/*
 * xUnit tests that run each of the seven WaterMark jobs on fixture files in a data folder beside
 * the test assembly, write into a fresh temp folder, then reopen the output with iTextSharp or the
 * Open XML SDK to check what was drawn. PDF checks read the raw page content streams and the fill
 * opacities of the graphics states. Excel checks follow each sheet's picture element to its image
 * part. PowerPoint checks find shapes by the watermark object name and read the slide background
 * fill. Each reader helper asserts that the fixture has two pages, sheets or slides, so the loops
 * cannot pass on empty output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using iTextSharp.text.pdf;
using WaterMarkAlrano;
using Xunit;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using X = DocumentFormat.OpenXml.Spreadsheet;

// The jobs share the screen and the temp folder, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WaterMarkTests
{
    private const string ObjectName = "PowerPlusWaterMarkObject1";
    private static readonly string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
    /// <summary>
    /// Set per instance, and xUnit makes a new instance for every test, so each test writes into
    /// its own empty folder; EmptyText_WritesNoOutput depends on that.
    /// </summary>
    private readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly WaterMark waterMark = new WaterMark();

    private static string Input(string name) => Path.Combine(Data, name);

    private string Output(string name) => Path.Combine(folder, name);

    // Each page of the PDF: its size, its content as text and the fill opacities of its graphics states.
    private static List<(iTextSharp.text.Rectangle Size, string Content, float[] Opacities)> Pages(string path)
    {
        PdfReader reader = new PdfReader(path);
        // iTextSharp numbers pages from 1, so the range runs from 1 to NumberOfPages.
        var pages = Enumerable.Range(1, reader.NumberOfPages).Select(i =>
        {
            PdfDictionary states = reader.GetPageN(i).GetAsDict(PdfName.Resources).GetAsDict(PdfName.Extgstate);
            // The ca key of a graphics state is its fill opacity; tests look for the watermark's
            // value among all of a page's states, so other states on the page do no harm.
            float[] opacities = states.Keys.Cast<PdfName>().Select(key => states.GetAsDict(key).GetAsNumber(new PdfName("ca")).FloatValue).ToArray();
            // ISO-8859-1 maps each byte to one char, so the binary content stream becomes a string
            // whose operators can be matched as plain text.
            return (reader.GetPageSize(i), Encoding.GetEncoding("ISO-8859-1").GetString(reader.GetPageContent(i)), opacities);
        }).ToList();
        reader.Close();
        // Checking the count keeps a missing page from letting every loop over the pages pass.
        Assert.Equal(2, pages.Count);
        return pages;
    }

    // The image drawn on the page, as the width and height it is shown at and where.
    private static float[] ImagePlacement(string content)
    {
        // Matches a saved state that sets an unrotated cm matrix and draws one XObject; the groups
        // are the scale a and d, which are the shown width and height, then the offset e and f,
        // the lower left corner.
        Match match = Regex.Match(content, @"q ([-\d.]+) 0 0 ([-\d.]+) ([-\d.]+) ([-\d.]+) cm /\w+ Do Q");
        Assert.True(match.Success, content);
        // Skip(1) drops group 0, the whole match; the invariant culture makes the dot parse as the
        // decimal point.
        return match.Groups.Cast<Group>().Skip(1).Select(group => float.Parse(group.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
    }

    private static void AssertCentred(iTextSharp.text.Rectangle page, float[] placement)
    {
        // Centred means equal margins: on a 600 wide page a 400 wide image must start at (600 -
        // 400) / 2 = 100, compared to one decimal place.
        Assert.Equal((page.Width - placement[0]) / 2, placement[2], 1);
        Assert.Equal((page.Height - placement[1]) / 2, placement[3], 1);
    }

    [Fact]
    public void PdfText_DrawsTurnedGreyEmbeddedTextOnEveryPage()
    {
        waterMark.AddPdfWatermarkText(Input("deck.pdf"), Output("out.pdf"), "机密 CONFIDENTIAL");

        foreach (var page in Pages(Output("out.pdf")))
        {
            // Equal r, g and b values give a grey fill; 0.70711 is both the cosine and the sine of
            // 45 degrees, so the matrix turns the text by 45 degrees.
            Assert.Contains("0.75294 0.75294 0.75294 rg", page.Content);
            Assert.Contains("0.70711 0.70711 -0.70711 0.70711", page.Content);
            // A literal string closed right before Tj shows the watermark is drawn as real text,
            // not as a picture.
            Assert.Contains(")Tj", page.Content);
            Assert.Contains(0.3f, page.Opacities);
        }
        // /FontFile2 is the key for an embedded TrueType font program; fonts sit outside page
        // content, so the whole file is searched.
        Assert.Contains("/FontFile2", File.ReadAllText(Output("out.pdf"), Encoding.GetEncoding("ISO-8859-1")));
    }

    [Fact]
    public void PdfText2_StampsTextPictureOnEveryPageAndRemovesIt()
    {
        // Snapshot of matching temp files, compared after the job so that no new one may remain.
        string[] before = Directory.GetFiles(Path.GetTempPath(), "AlranoWaterMarkTextPic*");

        waterMark.AddPdfWatermarkText2(Input("deck.pdf"), Output("out.pdf"), "机密 CONFIDENTIAL");

        foreach (var page in Pages(Output("out.pdf")))
        {
            float[] placement = ImagePlacement(page.Content);
            // Precision 0 compares after rounding to whole points, so the picture must span the
            // full page width.
            Assert.Equal(page.Size.Width, placement[0], 0);
            AssertCentred(page.Size, placement);
            Assert.Contains(0.15f, page.Opacities);
        }
        Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "AlranoWaterMarkTextPic*"));
    }

    [Fact]
    public void PdfPicture_StampsPictureAtAThirdOnEveryPage()
    {
        waterMark.AddPdfWatermarkPicture(Input("deck.pdf"), Output("out.pdf"), Input("logo.png"));

        foreach (var page in Pages(Output("out.pdf")))
        {
            float[] placement = ImagePlacement(page.Content);
            // 160/3 by 80/3 is about 53.3 by 26.7 points, compared to one decimal place.
            Assert.Equal(160f / 3, placement[0], 1);
            Assert.Equal(80f / 3, placement[1], 1);
            AssertCentred(page.Size, placement);
            Assert.Contains(0.15f, page.Opacities);
        }
    }

    [Fact]
    public void EmptyText_WritesNoOutput()
    {
        waterMark.AddPdfWatermarkText(Input("deck.pdf"), Output("1.pdf"), "");
        waterMark.AddPdfWatermarkText2(Input("deck.pdf"), Output("2.pdf"), "");
        waterMark.AddPptWatermarkText(Input("deck.pptx"), Output("6.pptx"), "");

        // None of the three text jobs may create a file when given empty text.
        Assert.Empty(Directory.GetFiles(folder));
    }

    // The picture behind each sheet of the workbook, in sheet order.
    private static List<byte[]> SheetBackgrounds(string path)
    {
        using (SpreadsheetDocument document = SpreadsheetDocument.Open(path, false))
        {
            WorkbookPart workbook = document.WorkbookPart;
            List<byte[]> pictures = workbook.Workbook.Sheets.Elements<X.Sheet>().Select(sheet =>
            {
                WorksheetPart part = (WorksheetPart)workbook.GetPartById(sheet.Id);
                using (MemoryStream bytes = new MemoryStream())
                {
                    // Resolves the relationship id in the sheet's picture element to its image
                    // part and copies the stored bytes.
                    part.GetPartById(part.Worksheet.GetFirstChild<X.Picture>().Id).GetStream().CopyTo(bytes);
                    return bytes.ToArray();
                }
            }).ToList();
            Assert.Equal(2, pictures.Count);
            return pictures;
        }
    }

    [Fact]
    public void ExcelText_SetsTextPictureAsEverySheetBackground()
    {
        byte[] input = File.ReadAllBytes(Input("book.xlsx"));
        string[] before = Directory.GetFiles(Path.GetTempPath(), "AlranoWaterMarkTextPic*");

        waterMark.AddExcelWatermarkText(Input("book.xlsx"), Output("out.xlsx"), "机密 CONFIDENTIAL");

        foreach (byte[] picture in SheetBackgrounds(Output("out.xlsx")))
        {
            using (Bitmap bitmap = new Bitmap(new MemoryStream(picture)))
            {
                Assert.Equal(new Size(1000, 1000), bitmap.Size);
                // ToArgb includes alpha, so this demands an opaque white corner rather than a
                // clear one.
                Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(0, 0).ToArgb());
            }
        }
        // Byte-for-byte equality shows the job leaves the input workbook untouched.
        Assert.Equal(input, File.ReadAllBytes(Input("book.xlsx")));
        Assert.Equal(before, Directory.GetFiles(Path.GetTempPath(), "AlranoWaterMarkTextPic*"));
    }

    [Fact]
    public void ExcelPicture_SetsThePictureAsEverySheetBackground()
    {
        waterMark.AddExcelWatermarkPicture(Input("book.xlsx"), Output("out.xlsx"), Input("logo.png"));

        foreach (byte[] picture in SheetBackgrounds(Output("out.xlsx")))
        {
            // Every background must equal the logo file byte for byte, so the picture is stored
            // unchanged.
            Assert.Equal(File.ReadAllBytes(Input("logo.png")), picture);
        }
    }

    private static void EachSlide(string path, Action<SlidePart> check)
    {
        using (PresentationDocument document = PresentationDocument.Open(path, false))
        {
            PresentationPart presentation = document.PresentationPart;
            // Slides in presentation order, taken from the slide id list rather than from part
            // order.
            List<SlidePart> slides = presentation.Presentation.SlideIdList.Elements<P.SlideId>().Select(id => (SlidePart)presentation.GetPartById(id.RelationshipId)).ToList();
            Assert.Equal(2, slides.Count);
            slides.ForEach(check);
        }
    }

    private static List<P.Shape> Watermarks(SlidePart slide) =>
        slide.Slide.CommonSlideData.ShapeTree.Elements<P.Shape>().Where(shape => shape.NonVisualShapeProperties.NonVisualDrawingProperties.Name == ObjectName).ToList();

    // A deck with an earlier text watermark on the second slide only.
    private string OldWatermarkOnSecondSlide()
    {
        // Runs the text job first, then opens its output read-write and removes the watermark
        // shapes from the first slide; disposing the document writes the change back to old.pptx.
        waterMark.AddPptWatermarkText(Input("deck.pptx"), Output("old.pptx"), "old");
        using (PresentationDocument document = PresentationDocument.Open(Output("old.pptx"), true))
        {
            PresentationPart presentation = document.PresentationPart;
            SlidePart first = (SlidePart)presentation.GetPartById(presentation.Presentation.SlideIdList.GetFirstChild<P.SlideId>().RelationshipId);
            Watermarks(first).ForEach(shape => shape.Remove());
        }
        return Output("old.pptx");
    }

    [Fact]
    public void PptText_LeavesOneWatermarkBehindEverySlide()
    {
        waterMark.AddPptWatermarkText(OldWatermarkOnSecondSlide(), Output("out.pptx"), "机密 CONFIDENTIAL");

        EachSlide(Output("out.pptx"), slide =>
        {
            // Exactly one per slide: the old watermark on slide two must be replaced rather than
            // joined by a second, and slide one must gain one.
            P.Shape watermark = Assert.Single(Watermarks(slide));
            Assert.Equal("机密 CONFIDENTIAL", watermark.TextBody.InnerText);
            // Rotation is stored in 60000ths of a degree, so 45 degrees is 2700000.
            Assert.Equal(45 * 60000, watermark.ShapeProperties.Transform2D.Rotation.Value);
            // The first shape in the tree is drawn first, so the watermark lies behind every other
            // shape.
            Assert.Same(watermark, slide.Slide.CommonSlideData.ShapeTree.Elements<P.Shape>().First());
        });
    }

    [Fact]
    public void PptPicture_SetsTiledPictureBackgroundAndRemovesTextWatermark()
    {
        waterMark.AddPptWatermarkPicture(OldWatermarkOnSecondSlide(), Output("out.pptx"), Input("logo.png"));

        EachSlide(Output("out.pptx"), slide =>
        {
            // The picture job must also remove the text watermark left on slide two.
            Assert.Empty(Watermarks(slide));
            A.BlipFill fill = slide.Slide.CommonSlideData.Background.BackgroundProperties.GetFirstChild<A.BlipFill>();
            Assert.NotNull(fill.GetFirstChild<A.Tile>());
            // Alpha amounts are in thousandths of a percent, so 30000 draws the background picture
            // at 30% opacity.
            Assert.Equal(30000, fill.Blip.GetFirstChild<A.AlphaModulationFixed>().Amount.Value);
            using (MemoryStream bytes = new MemoryStream())
            {
                // Embed holds the relationship id of the image part, so the slide resolves it to
                // the stored picture bytes.
                slide.GetPartById(fill.Blip.Embed).GetStream().CopyTo(bytes);
                Assert.Equal(File.ReadAllBytes(Input("logo.png")), bytes.ToArray());
            }
        });
    }
}
