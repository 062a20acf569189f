// Stands in for QuestPDF, which can't be had here: the settings and types that PdfService names.
using System;

namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }

    public enum Unit { Centimetre }

    public readonly struct Color
    {
        internal readonly byte R, G, B;
        internal Color(uint rgb) { R = (byte)(rgb >> 16); G = (byte)(rgb >> 8); B = (byte)rgb; }
    }

    public interface IContainer { }

    public interface IDocumentContainer { }

    /// <summary>
    /// Each value left unset is taken from the style it is laid over.
    /// </summary>
    public sealed class TextStyle
    {
        internal float? Size;
        internal string? Family;
        internal bool? Bold;
        internal bool? Italic;
        internal Color? Color;

        internal static readonly TextStyle Default = new();

        internal TextStyle With(Action<TextStyle> change)
        {
            var copy = (TextStyle)MemberwiseClone();
            change(copy);
            return copy;
        }

        internal TextStyle Over(TextStyle below) => new()
        {
            Size = Size ?? below.Size,
            Family = Family ?? below.Family,
            Bold = Bold ?? below.Bold,
            Italic = Italic ?? below.Italic,
            Color = Color ?? below.Color
        };
    }
}
