// Stand-in for the host platform's Nop.Data library: one in-memory table per entity type.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nop.Core;

namespace Nop.Data
{
    public interface IRepository<TEntity> where TEntity : BaseEntity
    {
        IQueryable<TEntity> Table { get; }
        Task InsertAsync(TEntity entity);
        Task DeleteAsync(TEntity entity);
    }

    /// <summary>
    /// Keeps the rows in memory for the life of the host; ids are given on insert.
    /// </summary>
    public class MemoryRepository<TEntity> : IRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly List<TEntity> _rows = new();
        private int _lastId;

        public IQueryable<TEntity> Table
        {
            get
            {
                lock (_rows)
                    return _rows.ToList().AsQueryable();
            }
        }

        public Task InsertAsync(TEntity entity)
        {
            lock (_rows)
            {
                entity.Id = ++_lastId;
                _rows.Add(entity);
            }
            return Task.CompletedTask;
        }

        public Task DeleteAsync(TEntity entity)
        {
            lock (_rows)
                _rows.Remove(entity);
            return Task.CompletedTask;
        }
    }
}
