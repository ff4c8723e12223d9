/*
 * Stand-in for the app's signed-in user: the example has no sign-in, so every upload is made by
 * this one fixed user.
 */
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment;

public class ExampleUser : INotesAndAttachmentsUser
{
    public string Id => "example-user";
}
