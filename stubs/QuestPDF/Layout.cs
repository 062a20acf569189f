// Stands in for QuestPDF, which can't be had here: turns what the fluent calls recorded into
// MigraDocCore paragraphs and tables, which lay out the pages and write the PDF.
using System;
using System.Collections.Generic;
using System.Linq;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.DocumentObjectModel.MigraDoc.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Shapes;
using MigraDocCore.DocumentObjectModel.Tables;
using MigraDocCore.Rendering;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SixLabors.ImageSharp.PixelFormats;
using Color = QuestPDF.Infrastructure.Color;

namespace QuestPDF
{
    internal sealed class Container : IContainer
    {
        internal Action<Frame>? Draw;

        internal void Render(Frame frame) => Draw?.Invoke(frame);
    }

    /// <summary>
    /// Where a container is drawn: the MigraDoc elements it adds to, the table cell holding them if
    /// any, the width there and the indents within it.
    /// </summary>
    internal sealed record Frame(DocumentElements Host, double Width, TextStyle Style)
    {
        public Cell? Cell { get; init; }
        public double Left { get; init; }
        public double Right { get; init; }
        public ParagraphAlignment Align { get; init; } = ParagraphAlignment.Left;
        public (float Left, float Top, float Right, float Bottom) Lines { get; init; }
        public Color? LineColor { get; init; }

        public double Inner => Width - Left - Right;

        public Frame InCell(Cell cell, double width) =>
            new(cell.Elements, width, Style) { Cell = cell, Align = Align };
    }

    internal static class Layout
    {
        /// <summary>
        /// Families missing here (Verdana, Arial on Linux) fall back to an installed sans face.
        /// </summary>
        private sealed class InstalledFonts : IFontResolver
        {
            private static readonly string[] Fallbacks = { "Arial", "DejaVu Sans", "Liberation Sans" };
            private readonly FontResolver _found = new() { NullIfFontNotFound = true };
            private readonly FontResolver _any = new();

            public string DefaultFontName => _any.DefaultFontName;
            public byte[] GetFont(string faceName) => _any.GetFont(faceName);

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) =>
                Fallbacks.Prepend(familyName).Select(f => _found.ResolveTypeface(f, isBold, isItalic)).FirstOrDefault(i => i != null)
                ?? _any.ResolveTypeface(familyName, isBold, isItalic);
        }

        internal static void UseInstalledFonts()
        {
            if (GlobalFontSettings.FontResolver is not InstalledFonts)
                GlobalFontSettings.FontResolver = new InstalledFonts();
            ImageSource.ImageSourceImpl ??= new ImageSharpImageSource<Rgba32>();
        }

        internal static MigraDocCore.DocumentObjectModel.Color ToMigra(Color color) => new(color.R, color.G, color.B);

        /// <summary>
        /// The height the container takes when laid out alone at the page's width.
        /// </summary>
        internal static double Measure(Container container, PageSize size, float margin, TextStyle style)
        {
            if (container.Draw == null) return 0;
            var document = new MigraDocCore.DocumentObjectModel.Document();
            var section = document.AddSection();
            section.PageSetup.PageWidth = size.Width;
            section.PageSetup.PageHeight = size.Height;
            section.PageSetup.TopMargin = section.PageSetup.BottomMargin = 0;
            section.PageSetup.LeftMargin = section.PageSetup.RightMargin = margin;
            container.Render(new Frame(section.Elements, size.Width - 2 * margin, style));
            var renderer = new DocumentRenderer(document);
            renderer.PrepareDocument();
            var areas = renderer.GetRenderInfoFromPage(1).Select(i => i.LayoutInfo.ContentArea);
            return areas.Select(a => a.Y.Point + a.Height.Point).DefaultIfEmpty(0).Max();
        }

        /// <summary>
        /// A page-sized filled shape in the header, which MigraDoc draws before the body.
        /// </summary>
        internal static void PageColor(HeaderFooter header, PageSize size, Color color)
        {
            var shape = header.AddTextFrame();
            shape.RelativeHorizontal = RelativeHorizontal.Page;
            shape.RelativeVertical = RelativeVertical.Page;
            shape.Left = 0;
            shape.Top = 0;
            shape.Width = size.Width;
            shape.Height = size.Height;
            shape.FillFormat.Color = ToMigra(color);
            shape.LineFormat.Visible = false;
            shape.WrapFormat.Style = WrapStyle.Through;
        }

        /// <summary>
        /// An empty line exactly as high as the space it stands for.
        /// </summary>
        internal static void Gap(Frame frame, double height)
        {
            if (height <= 0) return;
            var format = frame.Host.AddParagraph().Format;
            format.LineSpacingRule = LineSpacingRule.Exactly;
            format.LineSpacing = height;
        }

        private static void Format(Paragraph paragraph, Frame frame)
        {
            paragraph.Format.LeftIndent = frame.Left;
            paragraph.Format.RightIndent = frame.Right;
            paragraph.Format.Alignment = frame.Align;
        }

        internal static void Paragraph(Frame frame, List<TextSpanDescriptor> spans)
        {
            var paragraph = frame.Host.AddParagraph();
            Format(paragraph, frame);
            foreach (var span in spans)
            {
                var text = paragraph.AddFormattedText();
                var style = span.Style.Over(frame.Style);
                if (style.Size is float size) text.Size = size;
                if (style.Family != null) text.FontName = style.Family;
                if (style.Bold == true) text.Bold = true;
                if (style.Italic == true) text.Italic = true;
                if (style.Color is Color color) text.Color = ToMigra(color);
                if (span.Field != null) span.Field(text);
                else text.AddText(span.Text ?? "");
            }
        }

        /// <summary>
        /// Fills the width it is given, keeping its proportions.
        /// </summary>
        internal static void Image(Frame frame, string filePath)
        {
            var paragraph = frame.Host.AddParagraph();
            Format(paragraph, frame);
            var image = paragraph.AddImage(ImageSource.FromFile(filePath, 90));
            image.Width = frame.Inner;
            image.LockAspectRatio = true;
        }

        /// <summary>
        /// A background or border inside a table cell marks that cell; elsewhere it gets a
        /// one-cell table of its own.
        /// </summary>
        private static Frame Box(Frame frame)
        {
            if (frame.Cell != null) return frame;
            var table = NewTable(frame);
            table.Rows.LeftIndent = frame.Left;
            table.AddColumn(frame.Inner);
            return frame.InCell(table.AddRow().Cells[0], frame.Inner);
        }

        internal static Frame Background(Frame frame, Color color)
        {
            var box = Box(frame);
            box.Cell!.Shading.Color = ToMigra(color);
            return box;
        }

        internal static Frame Border(Frame frame, float left, float top, float right, float bottom)
        {
            var box = Box(frame) with { Lines = (left, top, right, bottom) };
            Stroke(box);
            return box;
        }

        internal static Frame BorderColor(Frame frame, Color color)
        {
            var coloured = frame with { LineColor = color };
            if (coloured.Cell != null) Stroke(coloured);
            return coloured;
        }

        private static void Stroke(Frame frame)
        {
            var borders = frame.Cell!.Borders;
            var colour = frame.LineColor is Color c ? ToMigra(c) : MigraDocCore.DocumentObjectModel.Colors.Black;
            void Side(Func<MigraDocCore.DocumentObjectModel.Border> side, float width)
            {
                if (width <= 0) return;
                side().Width = width;
                side().Color = colour;
            }
            Side(() => borders.Left, frame.Lines.Left);
            Side(() => borders.Top, frame.Lines.Top);
            Side(() => borders.Right, frame.Lines.Right);
            Side(() => borders.Bottom, frame.Lines.Bottom);
        }

        private static Table NewTable(Frame frame)
        {
            var table = frame.Host.AddTable();
            table.LeftPadding = table.RightPadding = table.TopPadding = table.BottomPadding = 0;
            return table;
        }

        /// <summary>
        /// Constant widths are kept; relative ones share what is left in proportion. Cells fill
        /// the rows from left to right, and header rows repeat on every page the table reaches.
        /// The frame's indents pad the outer columns, as MigraDoc indents no table in a cell.
        /// </summary>
        internal static void Grid(Frame frame, List<(float Size, bool Constant)> columns, List<Container> header, List<Container> body)
        {
            if (columns.Count == 0) return;
            double rest = frame.Inner - columns.Where(c => c.Constant).Sum(c => c.Size);
            double shares = columns.Where(c => !c.Constant).Sum(c => c.Size);
            var widths = columns.Select(c => c.Constant ? c.Size : Math.Max(0, rest) * c.Size / shares).ToList();

            var table = NewTable(frame);
            foreach (var width in widths)
                table.AddColumn(width);
            table.Columns[0].LeftPadding = frame.Left;
            table.Columns[0].Width += frame.Left;
            table.Columns[widths.Count - 1].RightPadding = frame.Right;
            table.Columns[widths.Count - 1].Width += frame.Right;
            foreach (var (cells, heading) in new[] { (header, true), (body, false) })
            {
                Row? row = null;
                for (int i = 0; i < cells.Count; i++)
                {
                    int column = i % widths.Count;
                    if (column == 0)
                    {
                        row = table.AddRow();
                        row.HeadingFormat = heading;
                    }
                    cells[i].Render(frame.InCell(row!.Cells[column], widths[column]));
                }
            }
        }
    }
}
