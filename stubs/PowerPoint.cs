// Stand-in for PowerPoint's interop object model (and the Office enums it uses), which this
// machine lacks: only what WaterMark.cs calls. It works on real .pptx files through
// DocumentFormat.OpenXml; each member writes what it sets into the slide. Sizes are in points.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        /// <summary>
        /// Here msoTrue is 0 and msoFalse is 1, while Office defines msoTrue as -1 and msoFalse as
        /// 0, so integer casts of these values differ from the real enum.
        /// </summary>
        msoTrue,
        msoFalse,
        msoTriStateMixed
    }

    public enum MsoTextOrientation
    {
        msoTextOrientationHorizontal
    }

    public enum MsoZOrderCmd
    {
        msoSendToBack
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSaveAsFileType
    {
        ppSaveAsDefault
    }

    public class Application
    {
        public Presentations Presentations { get; } = new Presentations();

        /// <summary>
        /// Does nothing in this stub; PowerPoint's Quit ends the PowerPoint application.
        /// </summary>
        public void Quit()
        {
        }
    }

    public class Presentations
    {
        /// <summary>
        /// ReadOnly, Untitled and WithWindow are ignored: the stub always opens an editable
        /// in-memory copy with no window.
        /// </summary>
        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            return new Presentation(FileName);
        }
    }

    public class Presentation
    {
        private readonly PresentationDocument document;

        internal Presentation(string path)
        {
            document = PresentationDocument.Open(Stubs.OpenXmlFiles.Load(path), true);
            PresentationPart part = document.PresentationPart;
            P.SlideSize size = part.Presentation.SlideSize;
            PageSetup = new PageSetup { SlideWidth = size.Cx.Value / EmusPerPoint, SlideHeight = size.Cy.Value / EmusPerPoint };
            Slides = part.Presentation.SlideIdList.Elements<P.SlideId>()
                .Select(slide => new Slide((SlidePart)part.GetPartById(slide.RelationshipId))).ToList();
        }

        internal const float EmusPerPoint = 12700f;

        public PageSetup PageSetup { get; }

        public List<Slide> Slides { get; }

        /// <summary>
        /// FileFormat and EmbedTrueTypeFonts are ignored; the stub always writes the same package
        /// format it opened, with no fonts embedded.
        /// </summary>
        public void SaveAs(string FileName, PpSaveAsFileType FileFormat, MsoTriState EmbedTrueTypeFonts)
        {
            document.Clone(FileName).Dispose();
        }

        public void Close()
        {
            document.Dispose();
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; internal set; }

        public float SlideHeight { get; internal set; }
    }

    public class Slide
    {
        private readonly SlidePart part;

        internal Slide(SlidePart part)
        {
            this.part = part;
            Shapes = new Shapes(part.Slide.CommonSlideData.ShapeTree);
        }

        public Shapes Shapes { get; }

        // A slide that stops following the master gets a background of its own, empty until filled.
        public MsoTriState FollowMasterBackground
        {
            set
            {
                P.CommonSlideData data = part.Slide.CommonSlideData;
                if (value == MsoTriState.msoTrue)
                {
                    data.Background?.Remove();
                }
                else if (data.Background == null)
                {
                    data.PrependChild(new P.Background(new P.BackgroundProperties(new A.NoFill(), new A.EffectList())));
                }
            }
        }

        public ShapeRange Background => new ShapeRange(new FillFormat(part, part.Slide.CommonSlideData.Background.BackgroundProperties));
    }

    public class ShapeRange
    {
        internal ShapeRange(FillFormat fill)
        {
            Fill = fill;
        }

        public FillFormat Fill { get; }
    }

    public class Shapes
    {
        private readonly P.ShapeTree tree;

        internal Shapes(P.ShapeTree tree)
        {
            this.tree = tree;
        }

        // Throws where no shape has that name.
        public Shape this[string name] => new Shape(tree.Elements<P.Shape>().First(shape => shape.NonVisualShapeProperties.NonVisualDrawingProperties.Name == name));

        public Shape AddTextbox(MsoTextOrientation Orientation, float Left, float Top, float Width, float Height)
        {
            uint id = tree.Descendants<P.NonVisualDrawingProperties>().Max(properties => properties.Id.Value) + 1;
            P.Shape shape = tree.AppendChild(new P.Shape(
                new P.NonVisualShapeProperties(
                    new P.NonVisualDrawingProperties { Id = id, Name = "TextBox " + id },
                    new P.NonVisualShapeDrawingProperties { TextBox = true },
                    new P.ApplicationNonVisualDrawingProperties()),
                new P.ShapeProperties(
                    new A.Transform2D(
                        new A.Offset { X = (long)(Left * Presentation.EmusPerPoint), Y = (long)(Top * Presentation.EmusPerPoint) },
                        new A.Extents { Cx = (long)(Width * Presentation.EmusPerPoint), Cy = (long)(Height * Presentation.EmusPerPoint) }),
                    new A.PresetGeometry(new A.AdjustValueList()) { Preset = A.ShapeTypeValues.Rectangle },
                    new A.NoFill()),
                new P.TextBody(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph(new A.Run(new A.RunProperties(), new A.Text())))));
            return new Shape(shape);
        }
    }

    public class Shape
    {
        private readonly P.Shape shape;

        internal Shape(P.Shape shape)
        {
            this.shape = shape;
        }

        public string Name
        {
            set { shape.NonVisualShapeProperties.NonVisualDrawingProperties.Name = value; }
        }

        public LineFormat Line => new LineFormat(shape.ShapeProperties);

        public FillFormat Fill => new FillFormat(null, shape.ShapeProperties);

        public TextFrame TextFrame => new TextFrame(shape.TextBody);

        // In degrees, clockwise.
        public float Rotation
        {
            set { shape.ShapeProperties.Transform2D.Rotation = (int)(value * 60000); }
        }

        // The slide draws its shapes in order, so the back is the first place after the tree's own properties.
        public void ZOrder(MsoZOrderCmd ZOrderCmd)
        {
            // The command is never read: every call sends the shape to the back, where
            // PowerPoint's ZOrder also accepts other commands.
            OpenXmlElement tree = shape.Parent;
            shape.Remove();
            tree.InsertAfter(shape, tree.GetFirstChild<P.GroupShapeProperties>());
        }

        public void Delete()
        {
            shape.Remove();
        }
    }

    public class LineFormat
    {
        private readonly P.ShapeProperties properties;

        internal LineFormat(P.ShapeProperties properties)
        {
            this.properties = properties;
        }

        public MsoTriState Visible
        {
            set
            {
                properties.RemoveAllChildren<A.Outline>();
                properties.AddChild(new A.Outline(value == MsoTriState.msoFalse ? new A.NoFill() : (OpenXmlElement)new A.SolidFill(new A.SchemeColor { Val = A.SchemeColorValues.Text1 })));
            }
        }
    }

    // The fill of a shape's or a background's properties, which always hold one fill element.
    public class FillFormat
    {
        private readonly SlidePart slide;
        private readonly OpenXmlCompositeElement properties;

        internal FillFormat(SlidePart slide, OpenXmlCompositeElement properties)
        {
            this.slide = slide;
            this.properties = properties;
        }

        private OpenXmlElement Current => properties.ChildElements.First(element => element is A.NoFill || element is A.SolidFill || element is A.GradientFill || element is A.BlipFill || element is A.PatternFill || element is A.GroupFill);

        private void Set(OpenXmlElement fill)
        {
            properties.ReplaceChild(fill, Current);
        }

        public MsoTriState Visible
        {
            set
            {
                if (value == MsoTriState.msoFalse)
                {
                    Set(new A.NoFill());
                }
                else if (Current is A.NoFill)
                {
                    Solid();
                }
            }
        }

        public ColorFormat ForeColor => new ColorFormat((A.SolidFill)Current);

        // 0 is opaque, 1 is clear.
        public float Transparency
        {
            set
            {
                int alpha = (int)((1 - value) * 100000);
                if (Current is A.BlipFill picture)
                {
                    picture.Blip.RemoveAllChildren<A.AlphaModulationFixed>();
                    picture.Blip.AddChild(new A.AlphaModulationFixed { Amount = alpha });
                }
                else
                {
                    OpenXmlElement color = Current.FirstChild;
                    color.RemoveAllChildren<A.Alpha>();
                    color.AppendChild(new A.Alpha { Val = alpha });
                }
            }
        }

        public void Solid()
        {
            if (!(Current is A.SolidFill))
            {
                Set(new A.SolidFill(new A.SchemeColor { Val = A.SchemeColorValues.Accent1 }));
            }
        }

        // The picture, tiled at its own size from the top left corner.
        public void UserTextured(string TextureFile)
        {
            string id = Stubs.OpenXmlFiles.AddPicture(slide, TextureFile);
            Set(new A.BlipFill(new A.Blip { Embed = id }, new A.Tile { HorizontalRatio = 100000, VerticalRatio = 100000 }));
        }
    }

    public class ColorFormat
    {
        private readonly OpenXmlCompositeElement fill;

        internal ColorFormat(OpenXmlCompositeElement fill)
        {
            this.fill = fill;
        }

        // A Win32 colour, 0x00BBGGRR.
        public int RGB
        {
            set
            {
                System.Drawing.Color color = System.Drawing.ColorTranslator.FromWin32(value);
                fill.RemoveAllChildren();
                fill.AppendChild(new A.RgbColorModelHex { Val = $"{color.R:X2}{color.G:X2}{color.B:X2}" });
            }
        }
    }

    public class TextFrame
    {
        private readonly P.TextBody body;

        internal TextFrame(P.TextBody body)
        {
            this.body = body;
        }

        public TextRange TextRange => new TextRange(body.Descendants<A.Run>().First());

        public MsoTriState WordWrap
        {
            set { body.BodyProperties.Wrap = value == MsoTriState.msoFalse ? A.TextWrappingValues.None : A.TextWrappingValues.Square; }
        }
    }

    public class TextRange
    {
        private readonly A.Run run;

        internal TextRange(A.Run run)
        {
            this.run = run;
        }

        public string Text
        {
            set { run.Text.Text = value; }
        }

        public Font Font => new Font(run.RunProperties);
    }

    public class Font
    {
        private readonly A.RunProperties properties;

        internal Font(A.RunProperties properties)
        {
            this.properties = properties;
        }

        public ColorFormat Color
        {
            get
            {
                if (properties.GetFirstChild<A.SolidFill>() == null)
                {
                    properties.AddChild(new A.SolidFill());
                }
                return new ColorFormat(properties.GetFirstChild<A.SolidFill>());
            }
        }

        // Both the Latin and the East Asian typeface, so the name holds for all of the text.
        public string Name
        {
            set
            {
                properties.RemoveAllChildren<A.LatinFont>();
                properties.RemoveAllChildren<A.EastAsianFont>();
                properties.AddChild(new A.LatinFont { Typeface = value });
                properties.AddChild(new A.EastAsianFont { Typeface = value });
            }
        }

        public float Size
        {
            set { properties.FontSize = (int)(value * 100); }
        }
    }
}
