// Replacement for the analytics server that ZenveTor's reports go to. POST /api/log/gzip/receive
// takes the multipart field "body" (gzip-compressed JSON, as PostClient sends it), writes each
// report to standard output as one line of JSON and answers 200; a body that is not gzip or not a
// JSON object gets 400. It listens where --urls says.
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();
var oneLine = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

app.MapPost("/api/log/gzip/receive", async (HttpRequest request) =>
{
    if (!MediaTypeHeaderValue.TryParse(request.ContentType, out var contentType) || contentType.Boundary.Length == 0)
        return Results.BadRequest(new { code = 400, msg = "multipart body expected" });
    var reader = new MultipartReader(HeaderUtilities.RemoveQuotes(contentType.Boundary).Value!, request.Body);
    for (var section = await reader.ReadNextSectionAsync(); section != null; section = await reader.ReadNextSectionAsync())
    {
        if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition)
            || HeaderUtilities.RemoveQuotes(disposition.Name).Value != "body")
            continue;
        try
        {
            using var gzip = new GZipStream(section.Body, CompressionMode.Decompress);
            using var report = await JsonDocument.ParseAsync(gzip);
            if (report.RootElement.ValueKind != JsonValueKind.Object)
                return Results.BadRequest(new { code = 400, msg = "JSON object expected" });
            Console.WriteLine(JsonSerializer.Serialize(report.RootElement, oneLine));
            return Results.Ok(new { code = 200, msg = "ok" });
        }
        catch (Exception e) when (e is InvalidDataException || e is JsonException)
        {
            return Results.BadRequest(new { code = 400, msg = "gzip-compressed JSON expected" });
        }
    }
    return Results.BadRequest(new { code = 400, msg = "field body expected" });
});

app.Run();
