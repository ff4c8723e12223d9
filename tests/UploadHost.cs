/*
 * Test helper: the example host with StorageDirectory in a temporary folder, a 100-byte size
 * limit and a store whose entries the tests can read.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Brirelia.BuildingBlocks.NotesAndAttachments.Store;
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;

public class UploadHost : WebApplicationFactory<Program>
{
    public string StorageDirectory { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public RecordingNoteAndAttachmentService Store { get; } = new RecordingNoteAndAttachmentService();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("Attachments:StorageDirectory", StorageDirectory);
        builder.UseSetting("Attachments:AllowedMaxFileSize", "100");
        builder.ConfigureServices(services => services.AddSingleton<INoteAndAttachmentService>(Store));
    }

    public int SavedFileCount()
    {
        return Directory.Exists(StorageDirectory) ? Directory.GetFiles(StorageDirectory, "*", SearchOption.AllDirectories).Length : 0;
    }

    /// <summary>
    /// The entry recorded under the Id that a 200 answer carries as data.
    /// </summary>
    public async Task<AttachmentEntry> EntryOf(HttpResponseMessage response)
    {
        var id = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data").GetGuid();
        return Store.Entries.Single(entry => entry.Id == id);
    }

    /// <summary>
    /// A multipart body with one file section and text fields given as name=value.
    /// </summary>
    public static MultipartFormDataContent Form(string fileName, byte[] content, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        form.Add(new ByteArrayContent(content), "file", fileName);
        foreach (var field in fields)
            form.Add(new StringContent(field.Split('=')[1]), field.Split('=')[0]);
        return form;
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (Directory.Exists(StorageDirectory))
            Directory.Delete(StorageDirectory, true);
    }
}
