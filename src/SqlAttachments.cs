/*
 * Stores attachments in SQL Server through an Entity Framework context, keeping metadata in the
 * Attachment set and the bytes in an AttachmentData row keyed by the same ID. Uploads run the base
 * class preprocessors, then add both rows and save them together. Copy writes a new pair of rows
 * from an existing one, and delete removes both rows in one save. Stream uploads save the metadata
 * row first, then insert the bytes with a raw SQL command that reads from the stream.
 */
#nullable disable

using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Talrenia.Attachments.Common.Helpers;
using Talrenia.Attachments.Storage.Sql.Models;
using Talrenia.Common.EFCore;

namespace Talrenia.Attachments.Storage.Sql
{
    /// <summary>
    /// Every method works on the one injected context, so all of them share its tracked entities
    /// and its database connection.
    /// </summary>
    public class SqlAttachments<TKey> : AbstractAttachments<TKey>, IAttachments<TKey> where TKey : struct, IEquatable<TKey>
    {
        readonly IAttachmentsSqlDbContext<TKey> db;

        public SqlAttachments(IAttachmentsSqlDbContext<TKey> db, AbstractAttachmentsOptions options) : base(options)
        {
            this.db = db;
        }

        /// <summary>
        /// This value is stamped on each attachment row created by upload or copy.
        /// </summary>
        public override string AttachmentLocation { get; } = "SQL";

        public override async Task<UploadResult<TKey>> CopyAsync(TKey IDAttachmentSource, string DestinationFileName, string DestinationSubdirectory)
        {
            var attachmentModel = await db.Attachment.FindAsync(IDAttachmentSource);
            // The data row is looked up by the attachment's own ID, which shows that
            // AttachmentData is keyed by AttachmentID.
            var dataModel = await db.AttachmentData.FindAsync(attachmentModel.IDAttachment);
            var copyAttachment = db.Attachment.New();
            copyAttachment.FileName = DestinationFileName;
            copyAttachment.Description = attachmentModel.Description;
            copyAttachment.AttachmentTypeCode = attachmentModel.AttachmentTypeCode;
            copyAttachment.Directory = DestinationSubdirectory;
            copyAttachment.FileType = attachmentModel.FileType;
            copyAttachment.SHA256 = attachmentModel.SHA256;
            copyAttachment.AttachmentLocation = AttachmentLocation;
            var copyData = db.AttachmentData.New();
            // Setting the navigation ties the data row to the new attachment, so the single save
            // below inserts both rows as a pair.
            copyData.Attachment = copyAttachment;
            // The same byte array is assigned rather than cloned, so the new row gets identical
            // content and the copied SHA256 still matches it.
            copyData.BinaryData = dataModel.BinaryData;
            db.Attachment.Add(copyAttachment);
            db.AttachmentData.Add(copyData);
            await db.SaveChangesAsync();
            // IDAttachment is read only after the save, so it reflects any value the store
            // assigned on insert.
            return new UploadResult<TKey>
            {
                IDAttachment = copyAttachment.IDAttachment
            };
        }

        public override async Task DeleteAsync(TKey IDAttachment)
        {
            var attachmentModel = await db.Attachment.FindAsync(IDAttachment);
            var dataModel = await db.AttachmentData.FindAsync(attachmentModel.IDAttachment);
            // Both removals are applied by one SaveChangesAsync call, so the two rows are deleted
            // together.
            db.AttachmentData.Remove(dataModel);
            db.Attachment.Remove(attachmentModel);
            await db.SaveChangesAsync();
        }

        public override async Task<byte[]> DownloadAsync(TKey IDAttachment, bool ShowPlaceholder)
        {
            // Any failure, from a missing row to a database error, becomes the placeholder image
            // when ShowPlaceholder is true and is rethrown otherwise.
            try
            {
                var attachmentModel = await db.Attachment.FindAsync(IDAttachment);
                var dataModel = await db.AttachmentData.FindAsync(attachmentModel.IDAttachment);
                return dataModel.BinaryData;
            }
            catch
            {
                if (ShowPlaceholder)
                {
                    return await UnavailableImageAsync();
                }
                throw;
            }
        }

        public override async Task<Stream> DownloadStreamingAsync(TKey IDAttachment, bool ShowPlaceholder)
        {
            // The command below is only built, not run, so the connection is opened here and
            // SqlStream receives the command with it already open. This method does not close the
            // connection.
            await db.Database.OpenConnectionAsync();
            // The query is translated to SQL that selects only BinaryData for at most one matching
            // row, and CreateDbCommand returns that command without executing it.
            var cmd = db.AttachmentData
                .Where(a => a.AttachmentID.Equals(IDAttachment))
                .Select(a => a.BinaryData)
                .Take(1)
                .CreateDbCommand();
            // A missing row surfaces as an exception here, which the catch turns into the
            // placeholder when asked, as in DownloadAsync.
            try
            {
                return new SqlStream(cmd);
            }
            catch
            {
                if (ShowPlaceholder)
                {
                    return new MemoryStream(await UnavailableImageAsync());
                }
                throw;
            }
        }

        public override async Task<UploadResult<TKey>> UploadAsync(byte[] data, string FileName, string Subdirectory, CancellationToken cancellationToken = default)
        {
            // Preprocessors run in order, and each one that handles the file replaces both the
            // data and the name. With two handling preprocessors, the second converts the first
            // one's output under the first one's new name.
            foreach (var p in Preprocessors)
            {
                p.OriginalFileName = FileName;
                if (p.HandleFile())
                {
                    data = p.Convert(data);
                    FileName = p.NewFileName;
                }
            }
            var model = db.Attachment.New();
            model.FileName = FileName;
            model.Directory = Subdirectory;
            model.AttachmentLocation = AttachmentLocation;
            var modelData = db.AttachmentData.New();
            modelData.Attachment = model;
            modelData.BinaryData = data;
            db.Attachment.Add(model);
            db.AttachmentData.Add(modelData);
            // Both rows are saved in one call, and the caller's token is honoured here.
            await db.SaveChangesAsync(cancellationToken);
            return new UploadResult<TKey>
            {
                IDAttachment = model.IDAttachment
            };
        }

        public override async Task<UploadResult<TKey>> UploadAsync(Stream stream, string FileName, string Subdirectory, CancellationToken cancellationToken = default)
        {
            // If any preprocessor would handle the file, the whole stream is buffered and passed
            // to the byte-array overload, which runs every preprocessor again from the first one.
            foreach (var p in Preprocessors)
            {
                p.OriginalFileName = FileName;
                if (p.HandleFile())
                {
                    byte[] data;
                    using (var ms = new MemoryStream())
                    {
                        await stream.CopyToAsync(ms);
                        data = ms.ToArray();
                    }
                    return await UploadAsync(data, FileName, Subdirectory, cancellationToken);
                }
            }
            // The attachment row is saved first so that its ID exists for the raw insert of the
            // data row below.
            var model = db.Attachment.New();
            model.FileName = FileName;
            model.Directory = Subdirectory;
            model.AttachmentLocation = AttachmentLocation;
            db.Attachment.Add(model);
            await db.SaveChangesAsync();

            var conn = db.Database.GetDbConnection();
            await db.Database.OpenConnectionAsync();
            using (var cmd = conn.CreateCommand())
            {
                cmd.Connection = conn;
                // https://stackoverflow.com/questions/24473006/how-can-i-insert-a-byte-into-a-sqlcommand-parameter-when-the-size-is-unknown
                // https://stackoverflow.com/questions/839296/is-it-possible-to-stream-binary-data-to-sql-server-from-a-stream
                SqlParameter AttachmentIDParam = new SqlParameter("@AttachmentID", model.IDAttachment);
                cmd.Parameters.Add(AttachmentIDParam);
                // A size of -1 declares a max-length binary parameter. Assigning the stream as its
                // value lets SqlClient send the bytes as it reads them rather than from one
                // buffer.
                SqlParameter BinaryDataParam = new SqlParameter("@BinaryData", System.Data.SqlDbType.Binary, -1);
                BinaryDataParam.Value = stream;
                cmd.Parameters.Add(BinaryDataParam);
                // The data row is inserted with plain SQL, outside the context, so the context
                // does not track it.
                cmd.CommandText = "INSERT INTO [AttachmentData] (AttachmentID, BinaryData) VALUES (@AttachmentID, @BinaryData)";
                try
                {
                    await cmd.ExecuteNonQueryAsync(cancellationToken);
                }
                catch(OperationCanceledException)
                {
                    // On cancellation the already saved attachment row is deleted so no attachment
                    // is left without data, and the cancellation reaches the caller.
                    db.Attachment.Remove(model);
                    await db.SaveChangesAsync();
                    throw;
                }
                finally
                {
                    // The connection is closed whether the insert succeeds, is cancelled or fails.
                    await db.Database.CloseConnectionAsync();
                }
            }

            return new UploadResult<TKey>
            {
                IDAttachment = model.IDAttachment
            };
        }
    }
}
