/*
 * Test helper: hands each entry to the real NoteAndAttachmentService and keeps it, so that a test
 * can read what an upload recorded.
 */
using Brirelia.BuildingBlocks.NotesAndAttachments.Store;
using System.Collections.Concurrent;
using System.Threading.Tasks;

public class RecordingNoteAndAttachmentService : INoteAndAttachmentService
{
    private readonly NoteAndAttachmentService _service = new NoteAndAttachmentService();

    public ConcurrentBag<AttachmentEntry> Entries { get; } = new ConcurrentBag<AttachmentEntry>();

    public Task AddAttachmentAsync(AttachmentEntry attachment)
    {
        Entries.Add(attachment);
        return _service.AddAttachmentAsync(attachment);
    }
}
