/*
 * The shortest host for the library: binds AttachmentsOptions, registers the upload services,
 * supplies the signed-in user and puts UploadMiddleware before the MVC controllers.
 */
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment;
using Brirelia.BuildingBlocks.NotesAndAttachments.Store;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.Services.Configure<AttachmentsOptions>(builder.Configuration.GetSection("Attachments"));
// One IFileManager per request, shared by the reader that writes the file and the upload that reads it.
builder.Services.AddScoped<IFileManager, FileManager>();
builder.Services.AddScoped<IHttpRequestReader, HttpRequestReader>();
builder.Services.AddScoped<IAttachmentUpload, AttachmentUpload>();
builder.Services.AddScoped<INotesAndAttachmentsUser, ExampleUser>();
builder.Services.AddSingleton<INoteAndAttachmentService, NoteAndAttachmentService>();
builder.Services.AddControllers();

var app = builder.Build();

app.UseMiddleware<UploadMiddleware>();
app.MapControllers();

app.Run();
