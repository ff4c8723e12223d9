/*
 * The signed-in user who makes an upload. The host app supplies it.
 */
namespace Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment
{
    public interface INotesAndAttachmentsUser
    {
        string Id { get; }
    }
}
