/*
 * Name, mime type and extension taken from the uploaded file's content disposition.
 */
namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class HttpRequestFileInfo
    {
        public string Name { get; set; }
        public string MimeType { get; set; }
        public string Extension { get; set; }
    }
}
