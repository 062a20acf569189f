// Stands in for QuestPDF, which can't be had here: the page size and the colours that PdfService names.
using QuestPDF.Infrastructure;

namespace QuestPDF.Helpers
{
    public sealed class PageSize
    {
        internal readonly float Width, Height;
        internal PageSize(float width, float height) { Width = width; Height = height; }
    }

    public static class PageSizes
    {
        public static readonly PageSize A4 = new(595.28f, 841.89f);
    }

    /// <summary>
    /// The shades of the Material Design palette.
    /// </summary>
    public static class Colors
    {
        public static readonly Color White = new(0xFFFFFF);

        public static class Blue
        {
            public static readonly Color Medium = new(0x2196F3);
            public static readonly Color Darken2 = new(0x1976D2);
        }

        public static class Green
        {
            public static readonly Color Medium = new(0x4CAF50);
        }

        public static class Grey
        {
            public static readonly Color Medium = new(0x9E9E9E);
            public static readonly Color Lighten2 = new(0xE0E0E0);
            public static readonly Color Lighten3 = new(0xEEEEEE);
            public static readonly Color Lighten4 = new(0xF5F5F5);
            public static readonly Color Lighten5 = new(0xFAFAFA);
        }
    }
}
