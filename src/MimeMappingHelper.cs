/*
 * Maps a file extension to its mime type with ASP.NET Core's table of known types.
 */
using Microsoft.AspNetCore.StaticFiles;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Helpers
{
    public static class MimeMappingHelper
    {
        private static readonly FileExtensionContentTypeProvider _provider = new FileExtensionContentTypeProvider();

        /// <summary>
        /// The mime type of an extension such as ".pdf", or application/octet-stream when unknown.
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (extension != null && _provider.TryGetContentType(extension, out var mimeType))
                return mimeType;

            return "application/octet-stream";
        }
    }
}
