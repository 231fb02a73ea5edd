/*
 * Generic table access for one entity type over the shared connection. Each method passes straight
 * to a sqlite-net call on Connection, and the results come back as lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using System.Linq.Expressions;

namespace quavelix.Data.Tables
{
    public class Repository<T> : BaseRepository where T : class, ISqlEntity, new()
    {
        /// <summary>
        /// Looks up by primary key, which is EntityId, not the entity's own Id; sqlite-net's Get
        /// throws when no row matches, while Find returns null.
        /// </summary>
        public T Get(long id)
        {
            return Connection.Get<T>(id);
        }

        public List<T> GetAll()
        {
            return Connection.Table<T>().ToList();
        }

        public void Insert(T item)
        {
            Connection.Insert(item);
        }

        public void InsertAll(List<T> items)
        {
            Connection.InsertAll(items);
        }

        public T Find(Expression<Func<T, bool>> predicate)
        {
            return Connection.Find<T>(predicate);
        }

        public List<T> Query(Expression<Func<T, bool>> predicate)
        {
            return Connection.Table<T>().Where(predicate).ToList();
        }

        /// <summary>
        /// Loads the matching rows, then deletes each by its EntityId, one statement per row. When
        /// nothing matches, it returns early.
        /// </summary>
        public void Delete(Expression<Func<T, bool>> predicate)
        {
            var items = Connection.Table<T>().Where(predicate).ToList();
            if (!items.Any()) return;
            foreach (var item in items)
            {
                Connection.Delete<T>(item.EntityId);
            }
        }

        public void DeleteAll()
        {
            Connection.DeleteAll<T>();
        }
    }
}
