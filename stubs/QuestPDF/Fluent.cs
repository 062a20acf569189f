// Stands in for QuestPDF, which can't be had here: the fluent calls that PdfService makes. Each call
// records what it asks for; GeneratePdf hands layout and PDF writing on to MigraDocCore.
using System;
using System.Collections.Generic;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using Color = QuestPDF.Infrastructure.Color;
using Unit = QuestPDF.Infrastructure.Unit;

namespace QuestPDF.Fluent
{
    public sealed class Document : IDocumentContainer
    {
        private readonly List<PageDescriptor> _pages = new();

        private Document() { }

        public static Document Create(Action<IDocumentContainer> handler)
        {
            var document = new Document();
            handler(document);
            return document;
        }

        internal void AddPage(PageDescriptor page) => _pages.Add(page);

        /// <summary>
        /// Nothing in this stub reads Settings.License, so no license is needed here, whereas
        /// QuestPDF throws when a document is generated and no license has been set.
        /// </summary>
        public void GeneratePdf(string filePath)
        {
            Layout.UseInstalledFonts();
            var document = new MigraDocCore.DocumentObjectModel.Document();
            foreach (var page in _pages)
                page.Compose(document.AddSection());
            var renderer = new PdfDocumentRenderer(true) { Document = document };
            renderer.RenderDocument();
            renderer.Save(filePath);
        }
    }

    public sealed class PageDescriptor
    {
        private PageSize _size = PageSizes.A4;
        private float _margin;
        private Color? _color;
        private TextStyle _style = TextStyle.Default;
        private readonly Container _header = new(), _content = new(), _footer = new();

        public void Size(PageSize size) => _size = size;
        public void Margin(float value, Unit unit) => _margin = unit == Unit.Centimetre ? value * 72 / 2.54f : value;
        public void PageColor(Color color) => _color = color;
        public void DefaultTextStyle(Func<TextStyle, TextStyle> handler) => _style = handler(TextStyle.Default);
        public IContainer Header() => _header;
        public IContainer Content() => _content;
        public IContainer Footer() => _footer;

        /// <summary>
        /// MigraDoc lays the header and footer over the body, so the body's margins grow by their
        /// measured heights.
        /// </summary>
        internal void Compose(Section section)
        {
            var setup = section.PageSetup;
            setup.PageWidth = _size.Width;
            setup.PageHeight = _size.Height;
            setup.LeftMargin = setup.RightMargin = setup.HeaderDistance = setup.FooterDistance = _margin;
            setup.TopMargin = _margin + Layout.Measure(_header, _size, _margin, _style);
            setup.BottomMargin = _margin + Layout.Measure(_footer, _size, _margin, _style);

            var width = _size.Width - 2 * _margin;
            if (_color is Color color)
                Layout.PageColor(section.Headers.Primary, _size, color);
            _header.Render(new Frame(section.Headers.Primary.Elements, width, _style));
            _content.Render(new Frame(section.Elements, width, _style));
            _footer.Render(new Frame(section.Footers.Primary.Elements, width, _style));
        }
    }

    public static class DocumentContainerExtensions
    {
        public static void Page(this IDocumentContainer document, Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            ((Document)document).AddPage(page);
        }
    }

    public sealed class ColumnDescriptor
    {
        internal readonly List<Container> Items = new();
        internal float Gap;

        public void Spacing(float value) => Gap = value;

        public IContainer Item()
        {
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public sealed class RowDescriptor
    {
        internal readonly List<(float Size, bool Constant)> Widths = new();
        internal readonly List<Container> Items = new();

        public IContainer RelativeItem(float size = 1)
        {
            Widths.Add((size, false));
            var item = new Container();
            Items.Add(item);
            return item;
        }
    }

    public sealed class TableColumnsDefinitionDescriptor
    {
        internal readonly List<(float Size, bool Constant)> Widths = new();

        public void ConstantColumn(float width) => Widths.Add((width, true));
        public void RelativeColumn(float width = 1) => Widths.Add((width, false));
    }

    public sealed class TableCellDescriptor
    {
        internal readonly List<Container> Cells = new();

        public IContainer Cell()
        {
            var cell = new Container();
            Cells.Add(cell);
            return cell;
        }
    }

    public sealed class TableDescriptor
    {
        internal readonly TableColumnsDefinitionDescriptor Columns = new();
        internal readonly TableCellDescriptor HeaderCells = new(), BodyCells = new();

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) => handler(Columns);
        public void Header(Action<TableCellDescriptor> handler) => handler(HeaderCells);
        public IContainer Cell() => BodyCells.Cell();
    }

    public class TextSpanDescriptor
    {
        internal readonly string? Text;
        internal readonly Func<FormattedText, DocumentObject>? Field;
        internal TextStyle Style = TextStyle.Default;

        internal TextSpanDescriptor(string? text, Func<FormattedText, DocumentObject>? field = null)
        {
            Text = text;
            Field = field;
        }

        public TextSpanDescriptor FontSize(float value) { Style = Style.FontSize(value); return this; }
        public TextSpanDescriptor SemiBold() { Style = Style.SemiBold(); return this; }
        public TextSpanDescriptor Italic() { Style = Style.Italic(); return this; }
        public TextSpanDescriptor FontColor(Color color) { Style = Style.FontColor(color); return this; }
    }

    public sealed class TextDescriptor
    {
        internal readonly List<TextSpanDescriptor> Spans = new();

        private TextSpanDescriptor Add(TextSpanDescriptor span)
        {
            Spans.Add(span);
            return span;
        }

        public TextSpanDescriptor Span(string? text) => Add(new TextSpanDescriptor(text ?? ""));
        public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpanDescriptor(null, text => text.AddPageField()));
        public TextSpanDescriptor TotalPages() => Add(new TextSpanDescriptor(null, text => text.AddNumPagesField()));
    }

    public static class TextStyleExtensions
    {
        public static TextStyle FontSize(this TextStyle style, float value) => style.With(s => s.Size = value);
        public static TextStyle FontFamily(this TextStyle style, string family) => style.With(s => s.Family = family);
        /// <summary>
        /// SemiBold is drawn as plain bold in this stub, while QuestPDF uses the semi-bold weight
        /// 600.
        /// </summary>
        public static TextStyle SemiBold(this TextStyle style) => style.With(s => s.Bold = true);
        public static TextStyle Italic(this TextStyle style) => style.With(s => s.Italic = true);
        public static TextStyle FontColor(this TextStyle style, Color color) => style.With(s => s.Color = color);
    }

    public static class ContainerExtensions
    {
        /// <summary>
        /// Gives the container a child drawn in the frame that <paramref name="adjust"/> makes of
        /// the container's own.
        /// </summary>
        private static IContainer Wrap(IContainer container, Func<Frame, Frame> adjust)
        {
            var child = new Container();
            ((Container)container).Draw = frame => child.Render(adjust(frame));
            return child;
        }

        private static IContainer Pad(IContainer container, float left, float top, float right, float bottom)
        {
            var child = new Container();
            ((Container)container).Draw = frame =>
            {
                Layout.Gap(frame, top);
                child.Render(frame with { Left = frame.Left + left, Right = frame.Right + right });
                Layout.Gap(frame, bottom);
            };
            return child;
        }

        public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
        public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
        public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
        public static IContainer PaddingVertical(this IContainer container, float value) => Pad(container, 0, value, 0, value);
        public static IContainer PaddingHorizontal(this IContainer container, float value) => Pad(container, value, 0, value, 0);

        public static IContainer AlignRight(this IContainer container) => Wrap(container, f => f with { Align = ParagraphAlignment.Right });
        public static IContainer AlignCenter(this IContainer container) => Wrap(container, f => f with { Align = ParagraphAlignment.Center });
        public static IContainer Width(this IContainer container, float value) => Wrap(container, f => f with { Right = Math.Max(f.Right, f.Width - f.Left - value) });
        public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> handler) => Wrap(container, f => f with { Style = handler(f.Style) });
        public static IContainer Background(this IContainer container, Color color) => Wrap(container, f => Layout.Background(f, color));
        public static IContainer Border(this IContainer container, float value) => Wrap(container, f => Layout.Border(f, value, value, value, value));
        public static IContainer BorderBottom(this IContainer container, float value) => Wrap(container, f => Layout.Border(f, 0, 0, 0, value));
        public static IContainer BorderColor(this IContainer container, Color color) => Wrap(container, f => Layout.BorderColor(f, color));
        public static IContainer Element(this IContainer container, Func<IContainer, IContainer> handler) => handler(container);

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
        {
            var column = new ColumnDescriptor();
            handler(column);
            ((Container)container).Draw = frame =>
            {
                for (int i = 0; i < column.Items.Count; i++)
                {
                    if (i > 0) Layout.Gap(frame, column.Gap);
                    column.Items[i].Render(frame);
                }
            };
        }

        public static void Row(this IContainer container, Action<RowDescriptor> handler)
        {
            var row = new RowDescriptor();
            handler(row);
            ((Container)container).Draw = frame => Layout.Grid(frame, row.Widths, new List<Container>(), row.Items);
        }

        public static void Table(this IContainer container, Action<TableDescriptor> handler)
        {
            var table = new TableDescriptor();
            handler(table);
            ((Container)container).Draw = frame => Layout.Grid(frame, table.Columns.Widths, table.HeaderCells.Cells, table.BodyCells.Cells);
        }

        public static void Text(this IContainer container, Action<TextDescriptor> handler)
        {
            var text = new TextDescriptor();
            handler(text);
            ((Container)container).Draw = frame => Layout.Paragraph(frame, text.Spans);
        }

        public static TextSpanDescriptor Text(this IContainer container, string? text)
        {
            TextSpanDescriptor span = null!;
            container.Text(t => span = t.Span(text));
            return span;
        }

        public static void Image(this IContainer container, string filePath) => ((Container)container).Draw = frame => Layout.Image(frame, filePath);
    }
}
