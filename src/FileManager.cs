/*
 * Holds at most one file stream per instance. CopyFromAsync creates a new file under
 * StorageDirectory and fills it from a source, after which GetStream, GetPath, Discard and Dispose
 * act on that file. Files go in nested year, year-month and year-month-day folders with a random
 * .blob name.
 */
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public class FileManager : IFileManager, IDisposable
    {
        /// <summary>
        /// Null until CopyFromAsync runs, so GetPath and GetStream return null before then.
        /// </summary>
        private FileStream _fileStream;

        private readonly AttachmentsOptions _options;

        public FileManager(IOptions<AttachmentsOptions> options) : this(options.Value)
        {
        }

        public FileManager(AttachmentsOptions options)
        {
            _options = options;
        }

        public void Dispose()
        {
            if (_fileStream != null)
                _fileStream.Dispose();
        }

        public void Discard()
        {
            if (_fileStream != null)
            {
                // Disposing first releases the FileShare.None handle so the delete is not blocked.
                _fileStream.Dispose();
                if (File.Exists(_fileStream.Name))
                    File.Delete(_fileStream.Name);
            }
        }

        public string GetPath()
        {
            if (_fileStream != null)
                return _fileStream.Name;

            return null;
        }

        public Stream GetStream()
        {
            return _fileStream;
        }

        /// <summary>
        /// Copy an stream to a new file
        /// </summary>
        /// <param name="sourceStream">Stream to copy from</param>
        /// <returns>New Path File Stream</returns>
        public async Task<string> CopyFromAsync(Stream sourceStream)
        {
            var time = DateTime.Now;

            // Month and day are zero-padded to two digits, so month 3 becomes 03 and folder names
            // sort in order.
            var fileDir = Path.Combine(_options.StorageDirectory,
                time.Year.ToString(),
                $"{time.Year}{time.Month.ToString().PadLeft(2, '0')}",
                $"{time.Year}{time.Month.ToString().PadLeft(2, '0')}{time.Day.ToString().PadLeft(2, '0')}");

            var fileName = $"{Guid.NewGuid()}.blob";

            var filePath = Path.Combine(fileDir, fileName);

            if (!Directory.Exists(fileDir))
                Directory.CreateDirectory(fileDir);

            _fileStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.SequentialScan);

            var maxFileSize = _options.AllowedMaxFileSize;
            // Copies at most max plus one bytes, so an oversized upload shows up by its Length
            // without being saved whole. A max of 1000 gives 1001, a negative max gives 1, and
            // long.MaxValue leaves the copy unbounded.
            var remaining = maxFileSize < long.MaxValue ? Math.Max(maxFileSize, 0L) + 1L : long.MaxValue;
            var buffer = new byte[81920];
            int read;

            while (remaining > 0 && (read = await sourceStream.ReadAsync(buffer, 0, (int)Math.Min(buffer.Length, remaining))) > 0)
            {
                await _fileStream.WriteAsync(buffer, 0, read);
                remaining -= read;
            }

            return filePath;
        }
    }
}
