/*
 * An app's own MVC action that streams an upload, with the aggregate id taken from its route.
 */
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

public class AttachmentsController : ControllerBase
{
    private readonly IAttachmentUpload _attachmentUpload;

    public AttachmentsController(IAttachmentUpload attachmentUpload)
    {
        _attachmentUpload = attachmentUpload;
    }

    [HttpPost("api/{aggregate}/{aggregateId}/attachments")]
    [DisableFormValueModelBinding]
    public async Task<IActionResult> Upload(string aggregate, string aggregateId)
    {
        var result = await _attachmentUpload.Proccess(Request, aggregate, aggregateId);
        if (result.Valid)
            return Ok(new { result.Data });

        return BadRequest(result.Notifications);
    }
}
