/*
 * The rules that uploads through the middleware rest on: what is rejected, what is left on disk,
 * how form fields are read and which requests the middleware answers.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

/// <summary>
/// xUnit creates one UploadHost for this class and shares it across all its tests, so its storage
/// folder and store collect results from every test that runs here.
/// </summary>
public class UploadRuleTests : IClassFixture<UploadHost>
{
    private readonly UploadHost _host;

    public UploadRuleTests(UploadHost host)
    {
        _host = host;
    }

    /// <summary>
    /// Every case posts to /attachments/orders and expects exactly one notification with the given
    /// key and message, and no new file on disk.
    /// </summary>
    [Theory]
    [InlineData("extension", "File", "Extensão não permitida. Extensões permitidas: .txt, .pdf, .png")]
    [InlineData("size", "File", "Arquivo inválido. Tamanho máximo permitido: 100 bytes")]
    [InlineData("aggregateId", "AggregateId", "É obrigatório informar o identificador do agregado")]
    [InlineData("empty", "File", "É obrigatório enviar um arquivo")]
    [InlineData("boundary", "File", "O limite (boundary) do conteúdo multipart não foi informado.")]
    [InlineData("two files", "File", "O Upload deve conter apenas um arquivo por vez.")]
    public async Task RejectedUploadAnswers400WithItsNotification(string rejected, string key, string message)
    {
        // "size" sends 101 bytes, one over the host's 100-byte limit; "aggregateId" omits the
        // field; "empty" sends a body with no multipart content type; "boundary" declares
        // multipart with no boundary parameter; "two files" starts from an otherwise valid form.
        HttpContent content = rejected switch
        {
            "extension" => UploadHost.Form("a.exe", new byte[] { 1 }, "aggregateId=42"),
            "size" => UploadHost.Form("a.txt", new byte[101], "aggregateId=42"),
            "aggregateId" => UploadHost.Form("a.txt", new byte[] { 1 }),
            "empty" => new ByteArrayContent(new byte[0]),
            "boundary" => new StringContent("x", Encoding.UTF8, "multipart/form-data"),
            _ => UploadHost.Form("a.txt", new byte[] { 1 }, "aggregateId=42")
        };
        // The second section is named "other", not "file", yet it still carries a filename and so
        // counts as a second file.
        if (rejected == "two files")
            ((MultipartFormDataContent)content).Add(new ByteArrayContent(new byte[] { 2 }), "other", "b.txt");
        // Counted per case because the shared folder already holds files saved by other tests.
        var before = _host.SavedFileCount();

        var response = await _host.CreateClient().PostAsync("/attachments/orders", content);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var notification = Assert.Single(JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.EnumerateArray());
        Assert.Equal((key, message), (notification.GetProperty("key").GetString(), notification.GetProperty("message").GetString()));
        // No rejected case may leave a file behind in the storage folder.
        Assert.Equal(before, _host.SavedFileCount());
    }

    [Fact]
    public async Task FieldNamesIgnoreCaseTheFirstWinsUndefinedIsEmptyAndExtensionsIgnoreCase()
    {
        // Field names are matched ignoring case and the first occurrence wins, so AGGREGATEID=7
        // before aggregateId=8 yields "7"; the literal text "undefined" becomes an empty
        // Description; "A.TXT" passes the extension rule while Name keeps its original case.
        var response = await _host.CreateClient().PostAsync("/attachments/orders", UploadHost.Form("A.TXT", new byte[] { 1 }, "AGGREGATEID=7", "aggregateId=8", "description=undefined"));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var entry = await _host.EntryOf(response);
        Assert.Equal(("7", "", "A.TXT"), (entry.AggregateId, entry.Description, entry.Name));
    }

    [Fact]
    public async Task NonMultipartBodyFailsAndOnlyPostsOnTheRouteAreAnswered()
    {
        var client = _host.CreateClient();

        // A JSON body on the upload route is expected to end in 500, with no notification body
        // checked.
        var json = await client.PostAsync("/attachments/orders", new StringContent("{}", Encoding.UTF8, "application/json"));
        var get = await client.GetAsync("/attachments/orders");
        // A path that does not match the route template is not answered by the middleware and
        // reaches MVC, which has no such route and returns 404.
        var other = await client.PostAsync("/other/orders", UploadHost.Form("a.txt", new byte[] { 1 }, "aggregateId=42"));

        Assert.Equal(HttpStatusCode.InternalServerError, json.StatusCode);
        // A GET on the upload route is expected to get 200 with an empty body.
        Assert.Equal((HttpStatusCode.OK, ""), (get.StatusCode, await get.Content.ReadAsStringAsync()));
        Assert.Equal(HttpStatusCode.NotFound, other.StatusCode);
    }
}
