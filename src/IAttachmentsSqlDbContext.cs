/*
 * Declares the context contract for SQL attachment storage: the shared attachment context plus a
 * set holding each attachment's binary content.
 */
using Talrenia.Attachments.Common.Data;
using Talrenia.Attachments.Storage.Sql.Models;
using Talrenia.Common.EFCore;

namespace Talrenia.Attachments.Storage.Sql
{
    public interface IAttachmentsSqlDbContext<TKey> : IAttachmentsDbContext<TKey>, IDbContext, IDisposable where TKey : struct, IEquatable<TKey>
    {
        GenericDbSet<IAttachmentData<TKey>> AttachmentData { get; }
    }
}
