/*
 * One test for each way of uploading: the middleware route, an app's MVC action and a stream.
 */
using Brirelia.BuildingBlocks.NotesAndAttachments.AspNetCore.Attachment;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// Gets its own UploadHost instance, separate from the one UploadRuleTests uses.
/// </summary>
public class UploadTests : IClassFixture<UploadHost>
{
    private readonly UploadHost _host;
    /// <summary>
    /// Contains a non-ASCII character, so the byte-for-byte comparisons with the saved file also
    /// check that no re-encoding happened.
    /// </summary>
    private readonly byte[] _content = Encoding.UTF8.GetBytes("conteúdo do anexo");

    public UploadTests(UploadHost host)
    {
        _host = host;
    }

    [Fact]
    public async Task MiddlewareSavesTheFileUnderItsDateAndRecordsTheEntry()
    {
        var response = await _host.CreateClient().PostAsync("/attachments/orders", UploadHost.Form("a.txt", _content, "aggregateId=42", "description=x"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var entry = await _host.EntryOf(response);
        // The expected folder is StorageDirectory, then the year, then year and month, then year,
        // month and day, built from the local clock after the upload.
        var now = DateTime.Now;
        var folder = Path.Combine(_host.StorageDirectory, now.ToString("yyyy"), now.ToString("yyyyMM"), now.ToString("yyyyMMdd"));
        Assert.Equal(folder, Path.GetDirectoryName(entry.Path));
        // The stored file ends in .blob even though the upload was a.txt; the original name and
        // extension live only on the entry.
        Assert.EndsWith(".blob", entry.Path);
        Assert.Equal(_content, File.ReadAllBytes(entry.Path));
        // Aggregate comes from the route, CreatedUserId from ExampleUser, Size from the byte count
        // and the mime type from the ".txt" extension.
        Assert.Equal(("orders", "42", "a.txt", ".txt", "text/plain", "x", "example-user", (long)_content.Length),
            (entry.Aggregate, entry.AggregateId, entry.Name, entry.Extension, entry.MimeType, entry.Description, entry.CreatedUserId, entry.Size));
    }

    [Fact]
    public async Task ControllerActionTakesTheAggregateIdFromItsRouteOverTheForm()
    {
        // The form's aggregateId=99 is ignored because the controller passes the route's 42 to
        // Proccess.
        var response = await _host.CreateClient().PostAsync("/api/orders/42/attachments", UploadHost.Form("a.txt", _content, "aggregateId=99"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var entry = await _host.EntryOf(response);
        Assert.Equal(("orders", "42"), (entry.Aggregate, entry.AggregateId));
        Assert.Equal(_content, File.ReadAllBytes(entry.Path));
    }

    [Fact]
    public async Task StreamUploadSavesACopyAndRejectsAnEmptyStream()
    {
        AttachmentResponse<Guid> saved, empty;
        // Outside a request the scoped IAttachmentUpload and its IFileManager need a scope of
        // their own, so each call gets a fresh one.
        using (var scope = _host.Services.CreateScope())
            saved = await scope.ServiceProvider.GetRequiredService<IAttachmentUpload>().Proccess(new MemoryStream(_content), "orders", "42", "a.pdf", ".pdf", "x");
        using (var scope = _host.Services.CreateScope())
            empty = await scope.ServiceProvider.GetRequiredService<IAttachmentUpload>().Proccess(new MemoryStream(), "orders", "42", "a.pdf", ".pdf", "x");

        Assert.True(saved.Valid);
        // Data carries the Guid the store assigned, which finds the recorded entry.
        var entry = _host.Store.Entries.Single(e => e.Id == saved.Data);
        // The mime type comes from the ".pdf" extension passed in, since a stream has no headers
        // to read.
        Assert.Equal("application/pdf", entry.MimeType);
        Assert.Equal(_content, File.ReadAllBytes(entry.Path));
        Assert.Equal("Arquivo não encontrado ou está vazio", Assert.Single(empty.Notifications).Message);
    }
}
