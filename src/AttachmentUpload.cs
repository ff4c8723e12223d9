/*
 * Turns an upload into a stored attachment record, either from a multipart request read by
 * IHttpRequestReader or from a caller's stream. Both paths end in AddAttachmentAsync, which checks
 * the saved stream, builds an AttachmentEntry and hands it to the service. The reader and this
 * class must share one IFileManager, because the reader writes the file through it and this class
 * later asks it for the stream and path.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Helpers;
using Brirelia.BuildingBlocks.NotesAndAttachments.Store;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class AttachmentUpload : IAttachmentUpload
    {
        private readonly IFileManager _fileManager;
        private readonly AttachmentsOptions _options;
        private readonly INotesAndAttachmentsUser _user;
        private readonly INoteAndAttachmentService _service;
        private readonly IHttpRequestReader _httpRequestReader;

        public AttachmentUpload(IOptions<AttachmentsOptions> options, IHttpRequestReader httpRequestReader, IFileManager fileManager, INoteAndAttachmentService service, INotesAndAttachmentsUser user) : this(options.Value, httpRequestReader, fileManager, service, user)
        {
        }

        public AttachmentUpload(AttachmentsOptions options, IHttpRequestReader httpRequestReader, IFileManager fileManager, INoteAndAttachmentService service, INotesAndAttachmentsUser user)
        {
            _httpRequestReader = httpRequestReader;
            _fileManager = fileManager;
            _options = options;
            _service = service;
            _user = user;
        }

        /// <summary>
        /// Passes a null aggregateId, so the multipart overload takes the id from the form field
        /// named aggregateId.
        /// </summary>
        public Task<AttachmentResponse<Guid>> Proccess(HttpRequest request, string aggregate)
        {
            return Proccess(request, aggregate, null);
        }

        /// <summary>
        /// The copy runs before any check, and the mime type comes from the extension alone. As in
        /// multipart mode, the saved file is closed at the end and deleted when the upload is
        /// rejected.
        /// </summary>
        public async Task<AttachmentResponse<Guid>> Proccess(Stream file, string aggregate, string aggregateId, string name, string extension, string description)
        {
            using (_fileManager)
            {
                var path = await _fileManager.CopyFromAsync(file);
                var mimeType = MimeMappingHelper.GetMimeType(extension);
                var response = await AddAttachmentAsync(file, aggregate, aggregateId, name, mimeType, extension, path, description);

                if (response.Invalid)
                    _fileManager.Discard();

                return response;
            }
        }

        private async Task<AttachmentResponse<Guid>> AddAttachmentAsync(Stream fileStream, string aggregate, string aggregateId, string name, string mimeType, string extension, string path, string description)
        {
            var response = new AttachmentResponse<Guid>();

            // Only the first failure is reported, checked in this order: missing stream, zero
            // length, then over AllowedMaxFileSize. In multipart mode CopyFromAsync caps the saved
            // file at max plus one byte, so with a max of 1000 a 5000-byte upload is saved as 1001
            // bytes and fails here.
            if (fileStream == null)
                response.AddNotification("File", "É obrigatório enviar um arquivo");
            else if (fileStream.Length <= 0)
                response.AddNotification("File", "Arquivo não encontrado ou está vazio");
            else if (fileStream.Length > _options.AllowedMaxFileSize)
                response.AddNotification("File", "Arquivo inválido. Tamanho máximo permitido: " + _options.AllowedMaxFileSize + " bytes");

            if (response.Invalid)
                return response;

            var attachment = new AttachmentEntry
            {
                Aggregate = aggregate,
                Name = name,
                CreatedUserId = _user.Id,
                Size = fileStream.Length,
                CreatedDate = DateTime.UtcNow,
                MimeType = mimeType,
                Extension = extension,
                Path = path,
                Description = description,
                AggregateId = aggregateId
            };

            if (attachment.IsValid())
            {
                await _service.AddAttachmentAsync(attachment);
                response.Data = attachment.Id;
            }
            else
            {
                response.AddNotification(attachment.GetErrors());
            }

            return response;
        }

        // Multipart File Mode
        public async Task<AttachmentResponse<Guid>> Proccess(HttpRequest request, string aggregate, string aggregateId)
        {
            var response = new AttachmentResponse<Guid>();

            // A null ContentLength, as with chunked bodies, makes this comparison false and yields
            // the missing-file notification.
            if (request.ContentLength > 0)
            {
                // Leaving this block disposes the reader, which in HttpRequestReader disposes its
                // IFileManager and closes the saved file stream.
                using (_httpRequestReader)
                {
                    HttpRequestFileInfo fileInfo;

                    try
                    {
                        // ReadFile must run before ReadText, because the first call reads all
                        // sections with these extensions and later calls return cached results.
                        // Only InvalidDataException becomes a notification; a non-multipart body
                        // throws a plain Exception.
                        fileInfo = await _httpRequestReader.ReadFile(request, _options.AllowedExtensions);
                    }
                    catch (InvalidDataException error)
                    {
                        response.AddNotification("File", error.Message);
                        // A second file section throws after the first file is saved; delete it.
                        _fileManager.Discard();
                        return response;
                    }

                    var formData = await _httpRequestReader.ReadText(request);
                    var fileStream = _fileManager.GetStream();
                    // An explicit aggregateId wins over the form field, and both may be absent,
                    // leaving null.
                    var aggregateAttachmentId = aggregateId ?? formData.GetValueOrDefault("aggregateId");

                    // With no file section, fileInfo and the stream are null and the path is
                    // empty, so validation reports a missing file.
                    response = await AddAttachmentAsync(fileStream, aggregate, aggregateAttachmentId, fileInfo?.Name, fileInfo?.MimeType, fileInfo?.Extension, _fileManager.GetPath() ?? "", formData.GetValueOrDefault("description"));

                    // Deletes the saved file so a rejected upload leaves nothing on disk.
                    if (response.Invalid)
                        _fileManager.Discard();
                }
            }
            else
            {
                response.AddNotification("File", "É obrigatório enviar um arquivo");
            }

            return response;
        }
    }
}
