/*
 * Owns one saved upload file: copies a stream in, exposes it, or deletes it.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public interface IFileManager : IDisposable
    {
        string GetPath();

        Stream GetStream();

        void Discard();

        Task<string> CopyFromAsync(Stream sourceStream);
    }
}
