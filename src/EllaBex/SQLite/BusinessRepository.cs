/*
 * Gives one entity type a repository over a shared SQLiteDatabase. Most calls delegate to the
 * database's own methods, which catch errors and return empty or zero results. Table, the counts
 * and Recreate go straight to the connection, so their exceptions reach the caller.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SQLite;

namespace EllaBex.SQLite
{
		public class BusinessRepository<T> where T : IBusinessEntity, new()
		{
				protected SQLiteDatabase db;

				public BusinessRepository (SQLiteDatabase db)
				{
						this.db = db;
				}

				public AsyncTableQuery<T> Table ()
				{
						// The query is lazy, so nothing runs until a method such as ToListAsync is
						// awaited.
						return db.Connection.Table<T> ();
				}
		
				public virtual async Task<T> GetItem (int id)
				{
						return await db.GetItem<T> (id);
				}

				public virtual async Task<List<T>> GetItems ()
				{
						return await db.GetItems<T> ();
				}

				public virtual async Task<List<T>> GetItems (System.Linq.Expressions.Expression<Func<T, bool>> where)
				{
						try {
								// Unlike the database's own filtered GetItems, a failure here
								// returns null rather than an empty list.
								return await db.Connection.Table<T> ().Where (where).ToListAsync ();
						} catch (Exception ex) {
								UnityEngine.Debug.Log ("ex: " + ex.Message);
								return null;
						}
				}

				public virtual async Task<int> SaveItem (T item)
				{
						return await db.SaveItem (item);
				}

				public virtual async Task<int> InsertItem (T item)
				{
						return await db.InsertItem (item);
				}

				public virtual async Task<int> InsertReplaceItem (T item)
				{
						return await db.InsertReplaceItem (item);
				}

				public virtual async Task<int> InsertAll (List<T> items)
				{
						return await db.InsertAll<T> (items);
				}

				public virtual async Task<int> DeleteItem (int id)
				{
						return await db.DeleteItem<T> (id);
				}

				public virtual async Task<int> DeleteAll ()
				{
						return await db.DeleteAll<T> ();
				}

				public virtual async Task<int> GetIemsCount ()
				{
						return await db.Connection.Table<T> ().CountAsync ();
				}

				public virtual async Task<int> GetIemsCount (System.Linq.Expressions.Expression<Func<T, bool>> where)
				{
						return await db.Connection.Table<T> ().CountAsync (where);
				}

				public virtual async Task Recreate ()
				{
						// Dropping before creating removes every stored row of this type, and the
						// new table is built from T's current mapping.
						await db.Connection.DropTableAsync<T> ();
						await db.Connection.CreateTableAsync<T> ();
				}
		}
}
