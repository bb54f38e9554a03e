/*
 * Turns one DbCommand into a forward-only read stream over the first column of its first row. The
 * constructor runs the reader with SequentialAccess and takes that column through GetStream, so
 * the value is not loaded whole, and Read passes straight through to it. The stream owns the
 * command, its reader and its connection, so the caller must dispose it to release them.
 */
using System.Data;
using System.Data.Common;

namespace Talrenia.Attachments.Storage.Sql
{
    /// <summary>Reads the first column of the command's first row sequentially, without loading it whole.</summary>
    public class SqlStream : Stream
    {
        readonly DbCommand cmd;
        readonly DbDataReader reader;
        readonly Stream data;

        public SqlStream(DbCommand cmd)
        {
            this.cmd = cmd;
            reader = cmd.ExecuteReader(CommandBehavior.SequentialAccess);
            if (!reader.Read())
            {
                // Dispose runs here while data is still null, which is why Dispose(bool)
                // null-checks data.
                Dispose();
                throw new InvalidOperationException("The command gave no row.");
            }
            data = reader.GetStream(0);
        }

        public override bool CanRead => true;
        /// <summary>
        /// No seeking and no Length, since the column stream underneath is read once, in order.
        /// </summary>
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => data.Read(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The column stream closes first, then the reader, then the connection, so that
                // each closes before the one it reads from.
                data?.Dispose();
                reader.Dispose();
                cmd.Connection?.Close();
                cmd.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
