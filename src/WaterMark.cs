/*
 * Adds a text or picture watermark to PDF, Excel and PowerPoint files and writes the marked copy
 * to a separate output path. The PDF methods use iTextSharp: a PdfReader feeds a PdfStamper, which
 * draws over every page using the first page's size. The Excel and PowerPoint methods drive Office
 * through COM interop in a fixed order: open the input read-only, change each sheet or slide,
 * SaveAs to the output path, close, then quit. The text methods use GetFontSize to search for a
 * font size whose measured width fits a target in points. Two of them also render the text into a
 * rotated bitmap with DrawText and use it through a temporary PNG. Several methods read the
 * logical DPI from WMI Win32_DesktopMonitor to turn pixels into points at 72 per inch.
 */
using System;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Office.Core;

namespace WaterMarkAlrano
{
    /// <summary>
    /// 水印
    /// </summary>
    public class WaterMark
    {
        /// <summary>
        /// Pdf文字水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Pdf文件路径</param>
        /// <param name="outputFilePath">添加水印后的Pdf文件路径</param>
        /// <param name="waterMarkName">文字水印的字符串</param>
        public void AddPdfWatermarkText(string inputFilePath, string outputFilePath, string waterMarkName)
        {
            // Empty text returns before anything is opened, so no output file is created. A null
            // string throws here.
            if (waterMarkName.Length == 0)
            {
                return;
            }

            // Declared outside the try so the finally can close whatever was opened before a
            // failure.
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try
            {
                //找出系统分辨率每英寸像素数是多少的
                int pixelsPreXInch = 0;
                // WMI enumerates every desktop monitor and the loop keeps the last instance's
                // PixelsPerXLogicalInch. With several monitors, the last one enumerated wins. If
                // no instance is returned, the value stays 0.
                using (ManagementClass managementClass = new System.Management.ManagementClass("Win32_DesktopMonitor"))
                using (ManagementObjectCollection moc = managementClass.GetInstances())
                {
                    foreach (ManagementObject item in moc)
                    {
                        pixelsPreXInch = int.Parse(item.Properties["PixelsPerXLogicalInch"].Value.ToString());
                    }
                }

                // The stamper writes into a FileStream that creates or truncates the output file.
                // The stamped PDF is produced when the stamper is closed in the finally.
                pdfReader = new PdfReader(inputFilePath);
                pdfStamper = new PdfStamper(pdfReader, new FileStream(outputFilePath, FileMode.Create));
                // One past the page count, because iText numbers pages from 1; the loop visits 1
                // through NumberOfPages.
                int numberOfPages = pdfReader.NumberOfPages + 1;
                // Only page 1 is measured. Every page gets the text at page 1's centre, even if
                // its own size differs.
                iTextSharp.text.Rectangle pageRect = pdfReader.GetPageSize(1);
                float pageWidth = pageRect.Width;
                float pageHeigth = pageRect.Height;
                // Loads simfang.ttf from the Windows Fonts folder with Identity-H encoding and
                // embedding turned on, so Chinese text can be encoded and shows without that font
                // installed.
                BaseFont baseFont = BaseFont.CreateFont(System.Environment.GetFolderPath(Environment.SpecialFolder.Fonts) + "\\simfang.ttf", "Identity-H", true);

                // One graphics state object is reused for every page.
                PdfGState gState = new PdfGState();

                //显示的文字的字体大小
                float fontSize = GetFontSize(pageWidth * 72 / pixelsPreXInch, waterMarkName, "仿宋", pageWidth * 72 / pixelsPreXInch / waterMarkName.Length);
                // The target width treats the page width as pixels and converts it to points. For
                // example, a 595-wide page at 96 DPI gives 446.25, and a 4-character text starts
                // the search at 111.56. The cap compares the truncated int, so a result of 300.5
                // is kept.
                if ((int)fontSize > 300)
                {
                    fontSize = 300;
                }

                //循环Pdf中的每一页，给每一页添加水印
                for (int i = 1; i < numberOfPages; i++)
                {
                    // Over-content is drawn above the page's existing content.
                    PdfContentByte pdfPageContent = pdfStamper.GetOverContent(i);

                    // Fill opacity covers the filled text glyphs, so the text is drawn at 30%
                    // opacity.
                    gState.FillOpacity = 0.3f;
                    pdfPageContent.SetGState(gState);

                    // The text matrix is reset before ShowTextAligned. That call centres the
                    // string on the page centre and turns it 45 degrees counterclockwise.
                    pdfPageContent.BeginText();
                    pdfPageContent.SetColorFill(iTextSharp.text.BaseColor.LightGray);
                    pdfPageContent.SetFontAndSize(baseFont, fontSize);
                    pdfPageContent.SetTextMatrix(0, 0);
                    pdfPageContent.ShowTextAligned(Element.ALIGN_CENTER, waterMarkName, pageWidth / 2, pageHeigth / 2, 45);
                    pdfPageContent.EndText();
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the caller; the finally still closes the stamper and reader.
                throw ex;
            }
            finally
            {
                // The stamper is closed before the reader it reads from.
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }

                if (pdfReader != null)
                {
                    pdfReader.Close();
                }
            }
        }

        /// <summary>
        /// Pdf文字水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Pdf文件路径</param>
        /// <param name="outputFilePath">添加水印后的Pdf文件路径</param>
        /// <param name="waterMarkName">文字水印的字符串</param>
        public void AddPdfWatermarkText2(string inputFilePath, string outputFilePath, string waterMarkName)
        {
            // Empty text returns before any file or temp image is made, which also keeps the text
            // length nonzero for the division below.
            if (waterMarkName.Length == 0)
            {
                return;
            }

            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            // Records whether the temp PNG exists, so the catch and finally delete only a file
            // that was really written.
            bool tempPicCreatd = false;
            string tempPicPath = null;

            try
            {
                pdfReader = new PdfReader(inputFilePath);
                pdfStamper = new PdfStamper(pdfReader, new FileStream(outputFilePath, FileMode.Create));
                int numberOfPages = pdfReader.NumberOfPages + 1;

                iTextSharp.text.Rectangle pageRect = pdfReader.GetPageSize(1);
                float pageWidth = pageRect.Width;
                float pageHeigth = pageRect.Height;
                // The bitmap is a square three times the page width; for example, a 595-wide page
                // gives 1785 x 1785.
                float pictureWidth = pageWidth * 3;
                float pictureHeight = pictureWidth;
                //计算文字水印占pdf页面的像素数
                //找出系统分辨率每英寸像素数是多少的
                int pixelsPreXInch = 0;
                using (ManagementClass managementClass = new System.Management.ManagementClass("Win32_DesktopMonitor"))
                using (ManagementObjectCollection moc = managementClass.GetInstances())
                {
                    foreach (ManagementObject item in moc)
                    {
                        pixelsPreXInch = int.Parse(item.Properties["PixelsPerXLogicalInch"].Value.ToString());
                    }
                }
                // Pixels to points: 1785 * 72 / 96 = 1338.75 at 96 DPI. Minus the 60 margin, that
                // leaves a target of 1278.75, and the search starts at 1278.75 divided by the text
                // length.
                float pictureWidthInPoints = pictureWidth * 72 / pixelsPreXInch;
                //显示的文字的字体大小
                float fontSize = GetFontSize(pictureWidthInPoints - 60, waterMarkName, "宋体", (pictureWidthInPoints - 60) / waterMarkName.Length);
                // The System.Drawing font size here is in points, the same unit GetFontSize
                // returned.
                System.Drawing.Font font = new System.Drawing.Font("宋体", fontSize);
                // Color.Empty has alpha 0, so the bitmap background clears to transparent and only
                // the grey text is visible.
                System.Drawing.Image image = DrawText(waterMarkName, font, System.Drawing.Color.LightGray, System.Drawing.Color.Empty, pictureWidth, pictureHeight);

                // The current Ticks value goes into the file name so files from separate calls get
                // different names.
                tempPicPath = Path.GetTempPath() + "AlranoWaterMarkTextPic" + System.DateTime.Now.Ticks.ToString() + ".png";
                // The bitmap and font are freed once the PNG is on disk. The flag is set only
                // after the save succeeded.
                image.Save(tempPicPath, System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();
                font.Dispose();
                tempPicCreatd = true;
                iTextSharp.text.Image pdfImage = iTextSharp.text.Image.GetInstance(new FileStream(tempPicPath, FileMode.Open));
                pdfImage.GrayFill = 20;
                // ScaleToFit keeps the aspect ratio. Dividing by 3 undoes the factor of three used
                // for the bitmap, so the rotated text spans about the page width.
                pdfImage.ScaleToFit(pdfImage.Width / 3, pdfImage.Height / 3); //显示的文字的长度显示合理一点

                // Centres the image on page 1's size. An image wider than the page gets a negative
                // X and overhangs both edges equally.
                float picX = (pageWidth - pdfImage.ScaledWidth) / 2;
                float picY = (pageHeigth - pdfImage.ScaledHeight) / 2;

                pdfImage.SetAbsolutePosition(picX, picY);

                PdfGState gState = new PdfGState();

                //循环Pdf中的每一页，给每一页添加水印
                for (int i = 1; i < numberOfPages; i++)
                {
                    PdfContentByte pdfPageContent = pdfStamper.GetOverContent(i);

                    // Opacity for the stamped image, lower than the 0.3 used for plain text.
                    gState.FillOpacity = 0.15f; //显示的文字的透明度
                    pdfPageContent.SetGState(gState);
                    pdfPageContent.AddImage(pdfImage);
                }
            }
            catch (Exception ex)
            {
                // Deletes the temp PNG and ignores delete errors, so the original exception is the
                // one rethrown. Clearing the flag stops the finally from deleting again.
                try
                {
                    if (tempPicCreatd)
                    {
                        File.Delete(tempPicPath);
                        tempPicCreatd = false;
                    }
                }
                catch
                {
                }

                throw ex;
            }
            finally
            {
                // The stamper and reader are closed first, then the temp PNG is removed if it
                // still exists.
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }

                if (pdfReader != null)
                {
                    pdfReader.Close();
                }

                if (tempPicCreatd)
                {
                    try
                    {
                        File.Delete(tempPicPath);
                        tempPicCreatd = false;
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// 计算指定字体和大小的宽度内放置一个字符串，字符串的宽度最接近另一个字符串的字体大小
        /// </summary>
        /// <param name="width">指定的宽度</param>
        /// <param name="text">字符串</param>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字号</param>
        private static float GetFontSize(float width, string text, string fontName, float fontSize)
        {
            //Font 的大小对应像素值
            float fontSizeResult = fontSize;
            //找出系统分辨率每英寸像素数是多少的
            int PixelsPerXLogicalInch = 0;
            // The DPI is read again here, the same way as in the callers, to turn TextRenderer
            // pixel widths into points.
            using (ManagementClass managementClass = new System.Management.ManagementClass("Win32_DesktopMonitor"))
            using (ManagementObjectCollection moc = managementClass.GetInstances())
            {
                foreach (ManagementObject item in moc)
                {
                    PixelsPerXLogicalInch = int.Parse(item.Properties["PixelsPerXLogicalInch"].Value.ToString());
                }
            }

            // The text is measured once at the starting size to choose between shrinking and
            // growing.
            System.Drawing.Font font = new System.Drawing.Font(fontName, fontSizeResult);
            //Font 的大小对应像素值
            Size size = TextRenderer.MeasureText(text, font);
            // The arithmetic is integer, so the point width is truncated; for example, 130 px at
            // 96 DPI gives 97, not 97.5.
            float actualWidth = size.Width * 72 / PixelsPerXLogicalInch;
            // Caps both searches at 500 one-point steps, so the result stays within 500 of the
            // start.
            int count = 500;
            // If too wide, the size is lowered one point at a time until the width is strictly
            // below the target. For example, a start of 20.5 tries 20.5, 19.5, 18.5 and so on, and
            // returns the first size that fits. The first pass measures the start size again.
            if (actualWidth > width) //大概在500次内可以找到对应像素值的 font 比规定的长度小的像素值
            {
                while (count > 0)
                {
                    font.Dispose();
                    font = new System.Drawing.Font(fontName, fontSizeResult);
                    //Font 的大小对应像素值
                    size = TextRenderer.MeasureText(text, font);
                    if (size.Width * 72 / PixelsPerXLogicalInch < width)
                    {
                        break;
                    }
                    // Fractional starts keep their fraction, since only whole points are
                    // subtracted.
                    fontSizeResult = fontSizeResult - 1;
                    count = count - 1;
                }
            }
            else
            {
                // Otherwise the size grows one point at a time until a trial is wider than the
                // target, then steps back one. For example, if 10, 11 and 12 fit and 13 does not,
                // the result is 12. Here an equal width counts as fitting, while the shrink branch
                // needs strictly less.
                while (count > 0)
                {
                    System.Drawing.Font trialFont = new System.Drawing.Font(fontName, fontSizeResult);
                    if (TextRenderer.MeasureText(text, trialFont).Width * 72 / PixelsPerXLogicalInch > width)
                    {
                        trialFont.Dispose();
                        fontSizeResult = fontSizeResult - 1;
                        break;
                    }
                    trialFont.Dispose();
                    fontSizeResult = fontSizeResult + 1;
                    count = count - 1;
                }
            }

            font.Dispose();
            // After 500 steps with no crossing, the result is the start plus or minus 500.
            return fontSizeResult;
        }

        /// <summary>
        /// 旋转45度
        /// </summary>
        private static System.Drawing.Image DrawText(String text, System.Drawing.Font font, System.Drawing.Color textColor, System.Drawing.Color backColor, double width, double height)
        {
            // The bitmap size is the truncated width and height, in pixels.
            System.Drawing.Image img = new Bitmap((int)width, (int)height);
            Graphics g = Graphics.FromImage(img);
            SizeF sizef = g.MeasureString(text, font);
            // Moves to the centre, rotates -45 degrees, and moves back, so the text turns about
            // the bitmap centre. GDI+ has y pointing down, so the text reads from lower left to
            // upper right.
            g.TranslateTransform((int)width / 2, (int)height / 2);
            g.RotateTransform(-45);
            g.TranslateTransform(-(int)width / 2, -(int)height / 2);
            // Clear fills the whole bitmap whatever the transform.
            g.Clear(backColor);

            Brush textBrush = new SolidBrush(textColor);
            // Draws the measured string so its box is centred before the rotation is applied.
            g.DrawString(text, font, textBrush, ((int)width - sizef.Width) / 2, ((int)height - sizef.Height) / 2);

            g.Save();
            textBrush.Dispose();
            g.Dispose();

            // The caller owns the returned image and disposes it.
            return img;
        }

        /// <summary>
        /// Excel文字水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Excel文件路径</param>
        /// <param name="outputFilePath">添加水印后的Excel文件路径</param>
        /// <param name="waterMarkName">文字水印的字符串</param>
        public void AddExcelWatermarkText(string inputFilePath, string outputFilePath, string waterMarkName)
        {
            // Flags for the temp PNG, the Excel instance and the workbook let the catch undo only
            // what exists. This method has no finally.
            bool tempPicCreatd = false;
            string tempPicPath = null;

            bool excelObjectCreated = false;
            bool excelWorkBookOpend = false;
            // Excel starts before the try, so a failure to start it reaches the caller without
            // cleanup.
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            excelObjectCreated = true;

            Microsoft.Office.Interop.Excel.Workbook excelWorkBook = null;
            try
            {
                // The third argument opens the workbook read-only; the result goes out only
                // through SaveAs.
                excelWorkBook = excelApp.Workbooks.Open(inputFilePath, Missing.Value, true, Missing.Value, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Missing.Value);
                excelWorkBookOpend = true;

                //计算文字水印占Excel页面中每一个Sheet页面的像素数
                //找出系统分辨率每英寸像素数是多少的
                int pixelsPreXInch = 0;
                using (ManagementClass managementClass = new System.Management.ManagementClass("Win32_DesktopMonitor"))
                using (ManagementObjectCollection moc = managementClass.GetInstances())
                {
                    foreach (ManagementObject item in moc)
                    {
                        pixelsPreXInch = int.Parse(item.Properties["PixelsPerXLogicalInch"].Value.ToString());
                    }
                }

                // A fixed 1000-pixel square, whatever the sheet size. At 96 DPI that is 750
                // points.
                float pictureWidth = 1000f;
                float pictureHeight = pictureWidth;

                float pictureWidthInPoints = pictureWidth * 72 / pixelsPreXInch;

                //显示的文字的字体大小
                float fontSize = GetFontSize(pictureWidthInPoints, waterMarkName, "宋体", (pictureWidthInPoints - 20) / waterMarkName.Length);
                // The search targets the full 750 points but starts at (750 - 20) divided by the
                // length, for example 146 for 5 characters.
                System.Drawing.Font font = new System.Drawing.Font("宋体", fontSize);
                // A white background, unlike the transparent one in the PDF text path.
                System.Drawing.Image image = DrawText(waterMarkName, font, System.Drawing.Color.LightGray, System.Drawing.Color.White, pictureWidth, pictureHeight);
                //这里先保存图片，再将图片设置为每页的背景
                tempPicPath = Path.GetTempPath() + "AlranoWaterMarkTextPic" + System.DateTime.Now.Ticks.ToString() + ".png";
                image.Save(tempPicPath, System.Drawing.Imaging.ImageFormat.Png);
                image.Dispose();
                font.Dispose();
                tempPicCreatd = true;

                // Each worksheet gets the PNG as its background picture. A sheet that rejects it
                // is skipped so the rest still get it.
                foreach (Microsoft.Office.Interop.Excel.Worksheet item in excelWorkBook.Worksheets)
                {
                    try
                    {
                        item.SetBackgroundPicture(tempPicPath);
                    }
                    catch
                    {
                    }
                }

                // Saved to the new path with the access mode unchanged. Close(false) then discards
                // changes to the read-only original.
                excelWorkBook.SaveAs(outputFilePath, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                excelWorkBook.Close(false, Type.Missing, Type.Missing);
                excelWorkBookOpend = false;

                // Quit comes after Close, so Excel is not left holding the workbook.
                excelApp.Quit();
                excelObjectCreated = false;

                // On success the temp PNG is deleted here, and delete errors are ignored.
                try
                {
                    File.Delete(tempPicPath);
                    tempPicCreatd = false;
                }
                catch
                {
                }
            }
            catch (Exception ex)
            {
                // Undoes in reverse order: close the workbook, quit Excel, delete the temp PNG,
                // then rethrow.
                try
                {
                    if (excelWorkBookOpend)
                    {
                        excelWorkBook.Close(false, Type.Missing, Type.Missing);
                        excelWorkBookOpend = false;
                    }
                }
                catch
                {
                }

                if (excelObjectCreated)
                {
                    excelApp.Quit();
                    excelObjectCreated = false;
                }

                if (tempPicCreatd)
                {
                    try
                    {
                        File.Delete(tempPicPath);
                        tempPicCreatd = false;
                    }
                    catch
                    {
                    }
                }

                throw ex;
            }
        }

        /// <summary>
        /// Ppt文字水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Ppt文件路径</param>
        /// <param name="outputFilePath">添加水印后的Ppt文件路径</param>
        /// <param name="waterMarkName">文字水印的字符串</param>
        public void AddPptWatermarkText(string inputFilePath, string outputFilePath, string waterMarkName)
        {
            // Empty text returns before PowerPoint is started; it also keeps the text length
            // nonzero for the size division.
            if (waterMarkName.Length == 0)
            {
                return;
            }

            bool pptObjectCreated = false;
            bool pptPresentationOpened = false;
            Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.Application();
            pptObjectCreated = true;

            Microsoft.Office.Interop.PowerPoint.Presentation pptPresentation = null;
            try
            {
                // Opens the presentation read-only, not as untitled, and without a window.
                pptPresentation = pptApp.Presentations.Open(inputFilePath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                pptPresentationOpened = true;

                //文字水印文本框的名称
                string objectName = "PowerPlusWaterMarkObject1";
                //文字水印文本框中文字的大小
                float fontSize = GetFontSize(pptPresentation.PageSetup.SlideHeight, waterMarkName, "宋体", pptPresentation.PageSetup.SlideWidth / 2 / waterMarkName.Length);

                //计算文字水印占Ppt页面中的每一个幻灯片的像素数
                System.Drawing.Font font = new System.Drawing.Font("宋体", fontSize);
                // The size comes from GetFontSize, with the slide height as the target and half
                // the slide width divided by the length as the start. For example, a 960 x 540
                // slide and 4 characters give a target of 540 and a start of 120. The text is then
                // measured in pixels at that size to size the text box.
                Size size = TextRenderer.MeasureText(waterMarkName, font);
                font.Dispose();

                //找出系统分辨率每英寸像素数是多少的
                int pixelsPreXInch = 0;
                // DPI turns the measured pixel size into slide points below.
                using (ManagementClass managementClass = new System.Management.ManagementClass("Win32_DesktopMonitor"))
                using (ManagementObjectCollection moc = managementClass.GetInstances())
                {
                    foreach (ManagementObject item in moc)
                    {
                        pixelsPreXInch = int.Parse(item.Properties["PixelsPerXLogicalInch"].Value.ToString());
                    }
                }

                //删除文字水印文本
                foreach (Microsoft.Office.Interop.PowerPoint.Slide item in pptPresentation.Slides)
                {
                    // Deletes one shape with the fixed name on each slide, so running on a marked
                    // file replaces the old watermark instead of stacking it. Slides without it
                    // throw and are ignored.
                    try
                    {
                        item.Shapes[objectName].Delete();
                    }
                    catch
                    {
                    }
                }

                foreach (Microsoft.Office.Interop.PowerPoint.Slide pptSlide in pptPresentation.Slides)
                {
                    // The arithmetic is integer; for example, 400 x 60 px at 96 DPI gives a box of
                    // 300 x 45 points, centred on the slide.
                    float actualHeight = size.Height * 72 / pixelsPreXInch;
                    float actualWidth = size.Width * 72 / pixelsPreXInch;

                    float textBoxLeft = (pptPresentation.PageSetup.SlideWidth - actualWidth) / 2;
                    float textBoxTop = (pptPresentation.PageSetup.SlideHeight - actualHeight) / 2;

                    Microsoft.Office.Interop.PowerPoint.Shape shape = pptSlide.Shapes.AddTextbox(Microsoft.Office.Core.MsoTextOrientation.msoTextOrientationHorizontal, textBoxLeft, textBoxTop, actualWidth, actualHeight);
                    // The fixed name is what later runs use to find and delete this box.
                    shape.Name = objectName;

                    // No outline. The fill is made solid, then its colour and transparency are set
                    // below.
                    shape.Line.Visible = MsoTriState.msoFalse;
                    shape.Fill.Visible = MsoTriState.msoTrue;
                    shape.Fill.Solid();

                    shape.TextFrame.TextRange.Text = waterMarkName;
                    // ToWin32 drops the alpha of 50, so the text is plain LightBlue.
                    shape.TextFrame.TextRange.Font.Color.RGB = ColorTranslator.ToWin32(System.Drawing.Color.FromArgb(50, System.Drawing.Color.LightBlue));

                    shape.TextFrame.TextRange.Font.Name = "宋体";
                    shape.TextFrame.TextRange.Font.Size = fontSize;

                    // With no wrapping, the text stays on one line in the measured box.
                    shape.TextFrame.WordWrap = MsoTriState.msoFalse;
                    // Transparent has alpha 0, and ToWin32 keeps only its RGB, which is white, so
                    // the fill is white at 40% transparency.
                    shape.Fill.ForeColor.RGB = ColorTranslator.ToWin32(System.Drawing.Color.Transparent);
                    shape.Fill.Transparency = 0.4f;
                    // PowerPoint rotation turns the box 45 degrees clockwise.
                    shape.Rotation = 45.0f;

                    // Sent behind the existing shapes so slide content stays on top.
                    shape.ZOrder(MsoZOrderCmd.msoSendToBack);
                }

                // SaveAs writes the new file in the default format; the read-only input is left as
                // it was.
                pptPresentation.SaveAs(outputFilePath, Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                pptPresentation.Close();
                pptPresentationOpened = false;

                pptApp.Quit();
                pptObjectCreated = false;

            }
            catch (Exception ex)
            {
                // Closes the presentation if it is open, quits PowerPoint, then rethrows.
                try
                {
                    if (pptPresentationOpened)
                    {
                        pptPresentation.Close();
                        pptPresentationOpened = false;
                    }
                }
                catch
                {
                }

                if (pptObjectCreated)
                {
                    pptApp.Quit();
                    pptObjectCreated = false;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Pdf图片水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Pdf文件路径</param>
        /// <param name="outputFilePath">添加水印后的Pdf文件路径</param>
        /// <param name="picName">图片水印的图片的路径</param>
        public void AddPdfWatermarkPicture(string inputFilePath, string outputFilePath, string picName)
        {
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try
            {
                // The reader is opened and page 1 measured before the stamper creates the output
                // file.
                pdfReader = new PdfReader(inputFilePath);
                int numberOfPages = pdfReader.NumberOfPages + 1;
                iTextSharp.text.Rectangle pageRect = pdfReader.GetPageSize(1);
                float pageWidth = pageRect.Width;
                float pageHeigth = pageRect.Height;
                pdfStamper = new PdfStamper(pdfReader, new FileStream(outputFilePath, FileMode.Create));

                // The watermark image is read from the given path.
                iTextSharp.text.Image pdfImage = iTextSharp.text.Image.GetInstance(new FileStream(picName, FileMode.Open, FileAccess.Read));
                pdfImage.GrayFill = 20;

                // Scaled to a third of the image's width and height, keeping the aspect ratio.
                pdfImage.ScaleToFit(pdfImage.Width / 3, pdfImage.Height / 3); //显示的图片的长度显示合理一点

                // Centred on page 1's size; other page sizes get the same position.
                float picX = (pageWidth - pdfImage.ScaledWidth) / 2;
                float picY = (pageHeigth - pdfImage.ScaledHeight) / 2;
                pdfImage.SetAbsolutePosition(picX, picY);

                PdfGState gState = new PdfGState();

                //循环Pdf中的每一页，给每一页添加水印
                for (int i = 1; i < numberOfPages; i++)
                {
                    PdfContentByte pdfPageContent = pdfStamper.GetOverContent(i);
                    // 15% opacity applies to each stamped copy.
                    gState.FillOpacity = 0.15f; //水印图片显示的透明度
                    pdfPageContent.SetGState(gState);
                    pdfPageContent.AddImage(pdfImage);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (pdfStamper != null)
                {
                    pdfStamper.Close();
                }

                if (pdfReader != null)
                {
                    pdfReader.Close();
                }
            }
        }

        /// <summary>
        /// Excel图片水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Excel文件路径</param>
        /// <param name="outputFilePath">添加水印后的Excel文件路径</param>
        /// <param name="picName">图片水印的图片的路径</param>
        public void AddExcelWatermarkPicture(string inputFilePath, string outputFilePath, string picName)
        {
            bool excelObjectCreated = false;
            bool excelWorkBookOpend = false;
            // Excel starts before the try, and the flags record what the catch must close and
            // quit.
            Microsoft.Office.Interop.Excel.Application excelApp = new Microsoft.Office.Interop.Excel.Application();
            excelObjectCreated = true;

            Microsoft.Office.Interop.Excel.Workbook excelWorkBook = null;
            try
            {
                // Read-only open; changes leave only through SaveAs.
                excelWorkBook = excelApp.Workbooks.Open(inputFilePath, Missing.Value, true, Missing.Value, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, Missing.Value);
                excelWorkBookOpend = true;

                foreach (Microsoft.Office.Interop.Excel.Worksheet item in excelWorkBook.Worksheets)
                {
                    try
                    {
                        // The picture file is used directly as each sheet's background. Per-sheet
                        // errors are ignored.
                        item.SetBackgroundPicture(picName);
                    }
                    catch
                    {

                    }
                }

                // Saved to the new path, then closed without saving the original, then Excel
                // quits.
                excelWorkBook.SaveAs(outputFilePath, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, Microsoft.Office.Interop.Excel.XlSaveAsAccessMode.xlNoChange, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                excelWorkBook.Close(false, Type.Missing, Type.Missing);
                excelWorkBookOpend = false;

                excelApp.Quit();
                excelObjectCreated = false;
            }
            catch (Exception ex)
            {
                // Closes the workbook if it is open, quits Excel, then rethrows.
                try
                {
                    if (excelWorkBookOpend)
                    {
                        excelWorkBook.Close(false, Type.Missing, Type.Missing);
                        excelWorkBookOpend = false;
                    }
                }
                catch
                {
                }

                if (excelObjectCreated)
                {
                    excelApp.Quit();
                    excelObjectCreated = false;
                }

                throw ex;
            }
        }

        /// <summary>
        /// Ppt图片水印
        /// </summary>
        /// <param name="inputFilePath">待添加水印的Ppt文件路径</param>
        /// <param name="outputFilePath">添加水印后的Ppt文件路径</param>
        /// <param name="picName">图片水印的图片的路径</param>
        public void AddPptWatermarkPicture(string inputFilePath, string outputFilePath, string picName)
        {
            bool pptObjectCreated = false;
            bool pptPresentationOpened = false;
            // PowerPoint starts before the try, and the flags record what the catch must close and
            // quit.
            Microsoft.Office.Interop.PowerPoint.Application pptApp = new Microsoft.Office.Interop.PowerPoint.Application();
            pptObjectCreated = true;

            Microsoft.Office.Interop.PowerPoint.Presentation pptPresentation = null;
            try
            {
                pptPresentation = pptApp.Presentations.Open(inputFilePath, Microsoft.Office.Core.MsoTriState.msoTrue, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse);
                pptPresentationOpened = true;

                //删除文字水印文本
                string objectName = "PowerPlusWaterMarkObject1";
                foreach (Microsoft.Office.Interop.PowerPoint.Slide item in pptPresentation.Slides)
                {
                    try
                    {
                        item.Shapes[objectName].Delete();
                    }
                    catch
                    {
                    }
                }

                foreach (Microsoft.Office.Interop.PowerPoint.Slide pptSlide in pptPresentation.Slides)
                {
                    // Stops the slide following the master background, so the picture applies to
                    // this slide alone.
                    pptSlide.FollowMasterBackground = Microsoft.Office.Core.MsoTriState.msoFalse;
                    // The picture file becomes the slide background as a texture fill.
                    pptSlide.Background.Fill.UserTextured(picName);
                    // 70% transparency makes the picture fade behind the slide content.
                    pptSlide.Background.Fill.Transparency = 0.7f;
                }

                // Saved to the new path, then the presentation is closed and PowerPoint quits.
                pptPresentation.SaveAs(outputFilePath, Microsoft.Office.Interop.PowerPoint.PpSaveAsFileType.ppSaveAsDefault, Microsoft.Office.Core.MsoTriState.msoTriStateMixed);
                pptPresentation.Close();
                pptPresentationOpened = false;

                pptApp.Quit();
                pptObjectCreated = false;

            }
            catch (Exception ex)
            {
                // Closes the presentation if it is open, quits PowerPoint, then rethrows.
                try
                {
                    if (pptPresentationOpened)
                    {
                        pptPresentation.Close();
                        pptPresentationOpened = false;
                    }
                }
                catch
                {
                }

                if (pptObjectCreated)
                {
                    pptApp.Quit();
                    pptObjectCreated = false;
                }

                throw ex;
            }
        }
    }
}
