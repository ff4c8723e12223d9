/*
 * Records attachment entries.
 */
using System.Threading.Tasks;

namespace Brirelia.BuildingBlocks.NotesAndAttachments.Store
{
    public interface INoteAndAttachmentService
    {
        /// <summary>
        /// NoteAndAttachmentService sets attachment.Id to a new Guid while storing it.
        /// </summary>
        Task AddAttachmentAsync(AttachmentEntry attachment);
    }
}
