/*
 * xUnit tests that drive SqlAttachments<int> through ExampleDbContext, each on its own SQLite file
 * that is created in the constructor and deleted in Dispose. Step is a test preprocessor whose
 * name rewrite and content suffix make the order of conversions visible in both the stored bytes
 * and the stored file name. Upload stores the four bytes "data" and Stored reads them back as
 * text, so every expected value is "data" followed by the suffixes of the steps that ran.
 */
using System.Text;
using Example;
using Talrenia.Attachments.Common.Helpers;
using Talrenia.Attachments.Storage.Sql;
using Xunit;

/// <summary>The jobs of SqlAttachments, each on a SQLite file of its own.</summary>
public class SqlAttachmentsTests : IDisposable
{
    /// <summary>
    /// A GUID file name per instance keeps the tests apart, because xUnit creates a new instance
    /// for each test.
    /// </summary>
    readonly ExampleDbContext db = new(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
    readonly AbstractAttachmentsOptions options = new();
    readonly SqlAttachments<int> attachments;

    public SqlAttachmentsTests()
    {
        db.Database.EnsureCreated();
        attachments = new SqlAttachments<int>(db, options);
    }

    public void Dispose()
    {
        db.Database.EnsureDeleted();
        db.Dispose();
    }

    /// <summary>Takes names ending in From, appends To to the content and puts To in place of From.</summary>
    class Step : IAttachmentPreprocessor
    {
        readonly string From, To;
        /// <summary>
        /// Counts Convert calls, so a test can check that content is converted only once.
        /// </summary>
        public int Converted;

        public Step(string From, string To)
        {
            this.From = From;
            this.To = To;
        }

        public string OriginalFileName { set; get; }
        /// <summary>
        /// Cuts From off the end and appends To, so with From ".a" and To ".b" the name "f.a"
        /// becomes "f.b"; this holds only for names that HandleFile accepts.
        /// </summary>
        public string NewFileName => OriginalFileName[..^From.Length] + To;
        public bool HandleFile() => OriginalFileName.EndsWith(From);

        public byte[] Convert(byte[] data)
        {
            Converted++;
            // Appends To as ASCII, so "data" through Step(".a", ".b") becomes "data.b".
            return data.Concat(Encoding.ASCII.GetBytes(To)).ToArray();
        }
    }

    async Task<int> Upload(string FileName) => (await attachments.UploadAsync(Encoding.ASCII.GetBytes("data"), FileName, "dir")).IDAttachment;

    async Task<string> Stored(int id) => Encoding.ASCII.GetString(await attachments.DownloadAsync(id, false));

    [Fact]
    public async Task UploadedBytesDownload()
    {
        var id = await Upload("f.txt");
        Assert.Equal("data", await Stored(id));
    }

    [Fact]
    public async Task UploadedStreamIsBufferedAndConvertedOnce()
    {
        var step = new Step(".a", ".b");
        attachments.Preprocessors.Add(step);
        // A stream upload must run the preprocessors as a byte upload does: content "data.b", name
        // "f.b", and a single Convert call.
        var id = (await attachments.UploadAsync(new MemoryStream(Encoding.ASCII.GetBytes("data")), "f.a", "dir")).IDAttachment;
        Assert.Equal("data.b", await Stored(id));
        Assert.Equal("f.b", (await db.Attachment.FindAsync(id)).FileName);
        Assert.Equal(1, step.Converted);
    }

    [Fact]
    public async Task PreprocessorsRunInOrderOnTheNamesBeforeThem()
    {
        // Trace for "f.a": the first step makes "f.b" and "data.b", ".x" does not match, and the
        // third step sees the new name "f.b" and makes "f.c" and "data.b.c".
        attachments.Preprocessors.AddRange(new[] { new Step(".a", ".b"), new Step(".x", ".y"), new Step(".b", ".c") });
        var id = await Upload("f.a");
        Assert.Equal("data.b.c", await Stored(id));
        Assert.Equal("f.c", (await db.Attachment.FindAsync(id)).FileName);
    }

    [Fact]
    public async Task CopyKeepsContentAndSourceMetadata()
    {
        var id = await Upload("f.txt");
        var source = await db.Attachment.FindAsync(id);
        source.Description = "description";
        source.AttachmentTypeCode = "type";
        source.FileType = "text/plain";
        source.SHA256 = "hash";
        // The metadata is set on the tracked row and saved first, so the copy has something to
        // carry over.
        await db.SaveChangesAsync();

        var copyID = (await attachments.CopyAsync(id, "g.txt", "other")).IDAttachment;
        var copy = await db.Attachment.FindAsync(copyID);
        Assert.NotEqual(id, copyID);
        Assert.Equal("data", await Stored(copyID));
        // Name and directory come from the CopyAsync arguments, and the other four fields come
        // from the source.
        Assert.Equal(("g.txt", "other", "description", "type", "text/plain", "hash"), (copy.FileName, copy.Directory, copy.Description, copy.AttachmentTypeCode, copy.FileType, copy.SHA256));
    }

    [Fact]
    public async Task DeletedDownloadsOnlyAsPlaceholder()
    {
        var id = await Upload("f.txt");
        await attachments.DeleteAsync(id);
        // Without the placeholder, a deleted ID must throw; ThrowsAnyAsync accepts any exception
        // type.
        await Assert.ThrowsAnyAsync<Exception>(() => attachments.DownloadAsync(id, false));
        Assert.Equal(File.ReadAllBytes(options.UnavailableImagePath), await attachments.DownloadAsync(id, true));
    }

    [Fact]
    public async Task DownloadsAsStream()
    {
        var id = await Upload("f.txt");
        using var stream = await attachments.DownloadStreamingAsync(id, false);
        Assert.Equal("data", new StreamReader(stream).ReadToEnd());
    }

    [Fact]
    public async Task MissingStreamsOnlyAsPlaceholder()
    {
        // ID 1 is missing because nothing has been uploaded to this fresh database.
        await Assert.ThrowsAnyAsync<Exception>(() => attachments.DownloadStreamingAsync(1, false));
        using var stream = await attachments.DownloadStreamingAsync(1, true);
        // ReadBytes reads at most 1000 bytes, so this equality holds only while the placeholder
        // file is no larger than that.
        Assert.Equal(File.ReadAllBytes(options.UnavailableImagePath), new BinaryReader(stream).ReadBytes(1000));
    }
}
