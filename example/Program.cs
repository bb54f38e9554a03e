/*
 * Runs each store job on every file named on the command line, against a fresh SQLite database in
 * the temp directory: upload, copy, download of the copy, streamed download of the original,
 * delete, then download with the placeholder. Each step prints the byte count and SHA-256 of what
 * it got, so equal hashes show the content came through unchanged.
 */
using System.Security.Cryptography;
using Example;
using Talrenia.Attachments.Common.Helpers;
using Talrenia.Attachments.Storage.Sql;

if (args.Length == 0)
{
    Console.WriteLine("Usage: dotnet run --project example -- FILE...");
    return;
}
using var db = new ExampleDbContext(Path.Combine(Path.GetTempPath(), "attachments-example.db"));
// Deleting before creating drops the rows of any earlier run.
db.Database.EnsureDeleted();
db.Database.EnsureCreated();
var attachments = new SqlAttachments<int>(db, new AbstractAttachmentsOptions());
foreach (var file in args)
{
    var data = File.ReadAllBytes(file);
    Print(file, data);
    var id = (await attachments.UploadAsync(data, Path.GetFileName(file), "uploads")).IDAttachment;
    var copy = (await attachments.CopyAsync(id, "copy of " + Path.GetFileName(file), "copies")).IDAttachment;
    Print($"uploaded as {id}, copied as {copy}, the copy downloaded", await attachments.DownloadAsync(copy, false));
    using (var stream = await attachments.DownloadStreamingAsync(id, false))
    using (var streamed = new MemoryStream())
    {
        await stream.CopyToAsync(streamed);
        Print($"{id} streamed", streamed.ToArray());
    }
    await attachments.DeleteAsync(id);
    // With ShowPlaceholder true, the deleted ID yields the default unavailable.png rather than
    // failing.
    Print($"{id} deleted, then downloaded with the placeholder", await attachments.DownloadAsync(id, true));
}

static void Print(string what, byte[] data) => Console.WriteLine($"{what}: {data.Length} bytes, SHA-256 {Convert.ToHexString(SHA256.HashData(data))}");
