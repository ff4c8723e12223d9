/*
 * Reads the multipart parts of a request's headers: the content type and boundary, and whether a
 * section is a file or a plain form field.
 */
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.IO;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Helpers
{
    public static class MultipartRequestHelper
    {
        /// <summary>
        /// Matches "multipart/" anywhere in the header and ignores case, so "Multipart/Form-Data;
        /// boundary=x" passes; null or empty returns false.
        /// </summary>
        public static bool IsMultipartContentType(string contentType)
        {
            return !string.IsNullOrEmpty(contentType)
                && contentType.IndexOf("multipart/", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static string GetBoundary(MediaTypeHeaderValue contentType, int lengthLimit)
        {
            // RemoveQuotes strips the surrounding quotes, so boundary="abc" yields abc; a header
            // with no boundary parameter leaves an empty value that the next check rejects, which
            // UploadRuleTests expects as a 400 under the key File.
            var boundary = HeaderUtilities.RemoveQuotes(contentType.Boundary).Value;

            if (string.IsNullOrWhiteSpace(boundary))
                throw new InvalidDataException("O limite (boundary) do conteúdo multipart não foi informado.");

            // With lengthLimit 5, a boundary of "abcdef" (6 characters) throws, while "abcde" is
            // returned.
            if (boundary.Length > lengthLimit)
                throw new InvalidDataException($"O limite (boundary) do conteúdo multipart excede {lengthLimit} caracteres.");

            return boundary;
        }

        public static bool HasFileContentDisposition(ContentDispositionHeaderValue contentDisposition)
        {
            // A section is a file when it is form-data and carries a non-empty filename or
            // filename* parameter.
            return contentDisposition != null
                && contentDisposition.DispositionType.Equals("form-data")
                && (!string.IsNullOrEmpty(contentDisposition.FileName.Value)
                    || !string.IsNullOrEmpty(contentDisposition.FileNameStar.Value));
        }

        public static bool HasFormDataContentDisposition(ContentDispositionHeaderValue contentDisposition)
        {
            // Mutually exclusive with the file check: form-data without a filename is a field, and
            // a section that is not form-data is neither.
            return contentDisposition != null
                && contentDisposition.DispositionType.Equals("form-data")
                && !HasFileContentDisposition(contentDisposition);
        }

        /// <summary>
        /// The file's name, extension and mime type, under the keys name, extension and mimeType.
        /// </summary>
        public static Dictionary<string, string> GetFileInfos(ContentDispositionHeaderValue contentDisposition)
        {
            // filename* is preferred whenever present, even when a plain filename is also sent.
            var fileName = contentDisposition.FileNameStar.HasValue ? contentDisposition.FileNameStar : contentDisposition.FileName;
            var name = HeaderUtilities.RemoveQuotes(fileName).Value;
            // Path.GetExtension keeps the dot and the case, so "A.TXT" gives ".TXT"; the content
            // type lookup ignores case and maps ".txt" to text/plain.
            var extension = Path.GetExtension(name);

            return new Dictionary<string, string>
            {
                ["name"] = name,
                ["extension"] = extension,
                ["mimeType"] = MimeMappingHelper.GetMimeType(extension)
            };
        }
    }
}
