// Stand-in for the TORBETOR.Utility.Datalayer library (not to be had here): the repository and
// unit-of-work bases over Entity Framework 6's DbContext, with the members the agent calls.
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

namespace TORBETOR.Utility.Datalayer
{
    public interface IUnitOfWorkBase : IDisposable
    {
        int Commit();
    }

    public interface IBaseRepository<TEntity, in TKey> where TEntity : class
    {
        TEntity Get(TKey id);
        IQueryable<TEntity> Get();
        void Add(TEntity entity);
        void Update(TEntity entity);
    }

    public class BaseRepository<TContext, TEntity, TKey> : IBaseRepository<TEntity, TKey>
        where TContext : DbContext
        where TEntity : class
    {
        protected TContext Context { get; }

        public BaseRepository(TContext context)
        {
            Context = context;
        }

        public TEntity Get(TKey id)
        {
            return Context.Set<TEntity>().Find(id);
        }

        public IQueryable<TEntity> Get()
        {
            return Context.Set<TEntity>();
        }

        public IQueryable<TEntity> Get(Expression<Func<TEntity, bool>> predicate)
        {
            return Context.Set<TEntity>().Where(predicate);
        }

        public void Add(TEntity entity)
        {
            Context.Set<TEntity>().Add(entity);
        }

        public virtual void Update(TEntity entity)
        {
            Context.Set<TEntity>().Attach(entity);
            Context.Entry(entity).State = EntityState.Modified;
        }

        public virtual void Remove(TEntity entity)
        {
            var set = Context.Set<TEntity>();
            if (Context.Entry(entity).State == EntityState.Detached)
            {
                set.Attach(entity);
            }
            set.Remove(entity);
        }
    }
}
