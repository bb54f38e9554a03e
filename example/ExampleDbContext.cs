// SQLite stands in here for SQL Server, which the library is written for; the direct streamed
// insert of UploadAsync(Stream) runs only on SQL Server.
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Talrenia.Attachments.Common.Models;
using Talrenia.Attachments.Storage.Sql;
using Talrenia.Attachments.Storage.Sql.Models;
using Talrenia.Common.EFCore;

namespace Example
{
    /// <summary>The caller's attachments context, on a SQLite file.</summary>
    public class ExampleDbContext : DbContext, IAttachmentsSqlDbContext<int>
    {
        readonly string path;

        public ExampleDbContext(string path)
        {
            this.path = path;
        }

        public GenericDbSet<IAttachment<int>> Attachment => new(this, Set<AttachmentEntity>());
        public GenericDbSet<IAttachmentData<int>> AttachmentData => new(this, Set<AttachmentDataEntity>());

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseSqlite("Data Source=" + path);

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AttachmentDataEntity>().HasOne(d => d.Attachment).WithOne().HasForeignKey<AttachmentDataEntity>(d => d.AttachmentID);
        }
    }

    /// <summary>A row of the table Attachment.</summary>
    [Table("Attachment")]
    public class AttachmentEntity : IAttachment<int>
    {
        [Key]
        public int IDAttachment { set; get; }
        public string FileName { set; get; }
        public string Description { set; get; }
        public string AttachmentTypeCode { set; get; }
        public string Directory { set; get; }
        public string FileType { set; get; }
        public string SHA256 { set; get; }
        public string AttachmentLocation { set; get; }
    }

    /// <summary>A row of the table AttachmentData, keyed by its attachment's ID.</summary>
    [Table("AttachmentData")]
    public class AttachmentDataEntity : IAttachmentData<int>
    {
        [Key]
        public int AttachmentID { set; get; }
        public AttachmentEntity Attachment { set; get; }
        IAttachment<int> IAttachmentData<int>.Attachment { get => Attachment; set => Attachment = (AttachmentEntity)value; }
        public byte[] BinaryData { set; get; }
        public DateTime? AddDate { set; get; }
        public string AddUser { set; get; }
        public DateTime? ChangeDate { set; get; }
        public string ChangeUser { set; get; }
    }
}
