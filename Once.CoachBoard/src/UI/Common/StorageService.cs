/*
 * Supplies the file-type filters for the board's pickers: XML and MP4 are built here with glob
 * patterns, MIME types and Apple type identifiers, while PNG, PDF and All forward to Avalonia's
 * predefined FilePickerFileTypes entries.
 */
using Avalonia.Platform.Storage;

namespace Once.CoachBoard.UI.Common
{
    /// <summary>The file types the board's save pickers offer.</summary>
    public static class StorageService
    {
        /// <summary>
        /// A get-only auto-property initialised once, so every read returns the same instance.
        /// </summary>
        public static FilePickerFileType Xml { get; } = new("XML")
        {
            Patterns = ["*.xml"],
            MimeTypes = ["application/xml", "text/xml"],
            AppleUniformTypeIdentifiers = ["public.xml"]
        };

        public static FilePickerFileType Png => FilePickerFileTypes.ImagePng;

        public static FilePickerFileType PDF => FilePickerFileTypes.Pdf;

        public static FilePickerFileType MP4 { get; } = new("MP4")
        {
            Patterns = ["*.mp4"],
            MimeTypes = ["video/mp4"],
            AppleUniformTypeIdentifiers = ["public.mpeg-4"]
        };

        public static FilePickerFileType All => FilePickerFileTypes.All;
    }
}
