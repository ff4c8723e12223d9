/*
 * Upload entry points. The two request overloads read a multipart body, and the shorter one leaves
 * the aggregate id to the form; the stream overload takes every detail from the caller.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public interface IAttachmentUpload
    {
        Task<AttachmentResponse<Guid>> Proccess(HttpRequest request, string aggregate);
        Task<AttachmentResponse<Guid>> Proccess(HttpRequest request, string aggregate, string aggregateId);
        Task<AttachmentResponse<Guid>> Proccess(Stream file, string aggregate, string aggregateId, string name, string extension, string description);
    }
}
