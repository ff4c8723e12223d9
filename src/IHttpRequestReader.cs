/*
 * Reads a multipart request once; whichever method runs first performs the read and the other
 * returns its cached result.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public interface IHttpRequestReader : IDisposable
    {
        Task<HttpRequestFileInfo> ReadFile(HttpRequest request, string[] allowedExtensions);
        Task<Dictionary<string, string>> ReadText(HttpRequest request);
    }
}
