using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Talrenia.Common.EFCore
{
    /// <summary>The part of a DbContext that the stores use, so that any DbContext fits it as it is.</summary>
    public interface IDbContext
    {
        DatabaseFacade Database { get; }
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    }
}
