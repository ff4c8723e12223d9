/*
 * Settings for attachment uploads: where files are saved, which extensions and how many bytes are
 * accepted, and the route that UploadMiddleware serves.
 */
namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class AttachmentsOptions
    {
        /// <summary>
        /// Folder under which uploads are saved in dated subfolders.
        /// </summary>
        public string StorageDirectory { get; set; }

        /// <summary>
        /// Lower-case extensions with the leading dot, such as ".pdf".
        /// </summary>
        public string[] AllowedExtensions { get; set; } = new string[] { };

        /// <summary>
        /// Largest accepted file in bytes; long.MaxValue leaves it unbounded.
        /// </summary>
        public long AllowedMaxFileSize { get; set; } = long.MaxValue;

        /// <summary>
        /// Route template whose {aggregate} part names the aggregate, such as attachments/{aggregate}.
        /// </summary>
        public string RouteTemplate { get; set; }
    }
}
