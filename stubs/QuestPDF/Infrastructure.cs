// Stand-in for QuestPDF (not served by any registry here): the types PdfExporter names.
namespace QuestPDF
{
    /// <summary>Document-wide settings.</summary>
    public static class Settings
    {
        public static QuestPDF.Infrastructure.LicenseType? License { get; set; }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType
    {
        Community,
        Professional,
        Enterprise,
    }

    /// <summary>A slot that one element is placed into.</summary>
    public interface IContainer
    {
    }

    public interface IDocumentContainer
    {
        void Page(Action<QuestPDF.Fluent.PageDescriptor> handler);
    }

    /// <summary>A page size in points.</summary>
    public sealed record PageSize(float Width, float Height);

    /// <summary>Text appearance; unset parts are taken from the surrounding default.</summary>
    public sealed record TextStyle
    {
        public static TextStyle Default { get; } = new() { Size = 12, Color = "#000000", IsBold = false, IsItalic = false };

        public float? Size { get; init; }
        public string? Color { get; init; }
        public bool? IsBold { get; init; }
        public bool? IsItalic { get; init; }

        /// <summary>This style over <paramref name="parent"/>: what this one sets wins.</summary>
        internal TextStyle Over(TextStyle parent) => new()
        {
            Size = Size ?? parent.Size,
            Color = Color ?? parent.Color,
            IsBold = IsBold ?? parent.IsBold,
            IsItalic = IsItalic ?? parent.IsItalic,
        };
    }
}

namespace QuestPDF.Helpers
{
    public static class PageSizes
    {
        public static QuestPDF.Infrastructure.PageSize A4 { get; } = new(595.28f, 841.89f);
    }

    public static class Colors
    {
        public const string White = "#FFFFFF";
        public const string Black = "#000000";
    }
}

namespace QuestPDF.Drawing
{
    /// <summary>Fonts handed in by the program, used before the system's own.</summary>
    public static class FontManager
    {
        internal static List<byte[]> Registered { get; } = [];

        public static void RegisterFont(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            Registered.Add(copy.ToArray());
        }
    }
}
