/*
 * Reads a multipart request body once, section by section, saving the single file section to disk
 * through IFileManager and collecting text fields into a case-insensitive dictionary. The first
 * call to ReadFile or ReadText drives the whole read. After the last section _hasNextSection is
 * false, so later calls return the cached file info and fields. Because of this, the extension
 * list passed by the first call is the only one ever applied.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Helpers;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class HttpRequestReader : IHttpRequestReader, IDisposable
    {
        /// <summary>
        /// Starts true and turns false once the MultipartReader returns no section; it guards both
        /// the one-pass read and ReadNextSectionAsync.
        /// </summary>
        private bool _hasNextSection;
        private MultipartReader _reader;

        private HttpRequestFileInfo _fileInfo;
        private readonly IFileManager _fileManager;
        private Dictionary<string, string> _keyValues;

        private readonly FormOptions _defaultFormOptions = new FormOptions();

        public void Dispose()
        {
            // Disposing the reader also disposes the file manager, closing any file it has
            // written.
            if (_fileManager != null)
                _fileManager.Dispose();
        }

        /// <summary>
        /// Multipart HTTP Request reader
        /// </summary>
        public HttpRequestReader(IFileManager fileManager)
        {
            _keyValues = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _fileManager = fileManager;
            _hasNextSection = true;
        }

        public async Task<HttpRequestFileInfo> ReadFile(HttpRequest request, string[] allowedExtensions)
        {
            if (_hasNextSection)
                await ReadWholeRequest(request, allowedExtensions);

            return _fileInfo;
        }

        public async Task<Dictionary<string, string>> ReadText(HttpRequest request)
        {
            if (_hasNextSection)
                await ReadWholeRequest(request, new string[] { });

            return _keyValues;
        }

        private async Task ReadWholeRequest(HttpRequest request, string[] allowedExtensions)
        {
            var section = await ReadNextSectionAsync(request);

            while (section != null)
            {
                var hasContentDispositionHeader = ContentDispositionHeaderValue.TryParse(
                    section.ContentDisposition, out var contentDisposition);

                if (hasContentDispositionHeader)
                {

                    if (MultipartRequestHelper.HasFileContentDisposition(contentDisposition))
                    {
                        var infos = MultipartRequestHelper.GetFileInfos(contentDisposition);

                        // A second file section throws, and the first file is already saved by
                        // then.
                        if (_fileInfo != null)
                            throw new InvalidDataException("O Upload deve conter apenas um arquivo por vez.");

                        // The extension is lowercased but the allowed list is not, so entries must
                        // be lowercase to match; a null extension never matches.
                        if (!allowedExtensions.Contains(infos["extension"]?.ToLower()))
                        {
                            throw new InvalidDataException($"Extensão não permitida. Extensões permitidas: {string.Join(", ", allowedExtensions)}");
                        }

                        // Both checks run before this copy, so a rejected file is never written,
                        // and the file info is recorded only after the copy completes.
                        await _fileManager.CopyFromAsync(section.Body);

                        _fileInfo = new HttpRequestFileInfo
                        {
                            Name = infos["name"],
                            MimeType = infos["mimeType"],
                            Extension = infos["extension"]
                        };

                    }
                    else if (MultipartRequestHelper.HasFormDataContentDisposition(contentDisposition))
                    {
                        
                        var key = HeaderUtilities.RemoveQuotes(contentDisposition.Name);
                        var encoding = GetEncoding(section);

                        // leaveOpen keeps the section body open for the MultipartReader, and
                        // byte-order marks may override the chosen encoding.
                        using (var streamReader = new StreamReader(section.Body, encoding, true, 1024, true))
                        {
                            var value = await streamReader.ReadToEndAsync();

                            // A client sending the literal text undefined gets an empty value
                            // instead.
                            if (String.Equals(value, "undefined", StringComparison.OrdinalIgnoreCase))
                            {
                                value = String.Empty;
                            }

                            // On duplicate field names, matched case-insensitively, the first
                            // value wins.
                            if (!_keyValues.ContainsKey(key.Value))
                                _keyValues.Add(key.Value, value);
                        }
                    }
                }

                section = await ReadNextSectionAsync(request);
            }
        }

        private static System.Text.Encoding GetEncoding(MultipartSection section)
        {
            MediaTypeHeaderValue mediaType;
            var hasMediaTypeHeader = MediaTypeHeaderValue.TryParse(section.ContentType, out mediaType);
            // UTF-7 is insecure and should not be honored. UTF-8 will succeed in 
            // most cases.
            if (!hasMediaTypeHeader || System.Text.Encoding.UTF7.Equals(mediaType.Encoding))
            {
                // A missing or unparsable section Content-Type also falls back to UTF-8.
                return System.Text.Encoding.UTF8;
            }
            return mediaType.Encoding;
        }

        private async Task<MultipartSection> ReadNextSectionAsync(HttpRequest request)
        {
            // The MultipartReader is created lazily on the first call from the request boundary,
            // limited by the default FormOptions boundary length; a non-multipart content type
            // throws here.
            if (_reader == null)
            {
                if (!MultipartRequestHelper.IsMultipartContentType(request.ContentType))
                {
                    throw new Exception($"Expected a multipart request, but got {request.ContentType}");
                }

                var boundary = MultipartRequestHelper.GetBoundary(
                    MediaTypeHeaderValue.Parse(request.ContentType),
                    _defaultFormOptions.MultipartBoundaryLengthLimit);

                _reader = new MultipartReader(boundary, request.Body);
            }

            if (_hasNextSection)
            {
                var section = await _reader.ReadNextSectionAsync();

                _hasNextSection = section != null;

                return section;
            }

            return null;
        }
    }
}
