/*
 * Records attachment entries in memory for the life of the process, each under a new Id.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.Store
{
    public class NoteAndAttachmentService : INoteAndAttachmentService
    {
        private readonly ConcurrentDictionary<Guid, AttachmentEntry> _attachments = new ConcurrentDictionary<Guid, AttachmentEntry>();

        public Task AddAttachmentAsync(AttachmentEntry attachment)
        {
            attachment.Id = Guid.NewGuid();
            _attachments[attachment.Id] = attachment;
            return Task.CompletedTask;
        }
    }
}
