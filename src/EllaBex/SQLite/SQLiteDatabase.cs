/*
 * Opens one async SQLite connection on a file under Unity's persistent data path and offers
 * generic read, write and delete helpers on it. Every helper except the raw-query GetItems catches
 * exceptions, logs the message and returns an empty list, a default value or zero, so a failure
 * looks like an empty result to callers. The raw-query GetItems lets exceptions through.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;

using SQLite;
using UnityEngine;

namespace EllaBex.SQLite
{

		public class SQLiteDatabase
		{
				protected SQLiteAsyncConnection connection;
				public SQLiteAsyncConnection Connection { get { return connection; } }

				bool copyPremadeDb = false;

				protected string dbPath;

				public SQLiteDatabase (string DatabaseName)
				{
						Debug.Log ("SQLiteDatabase constructor 0");

						// For example, a name of data.db gives persistentDataPath/data.db.
						string filepath = string.Format ("{0}/{1}", Application.persistentDataPath, DatabaseName);

						if (copyPremadeDb) {
								if (!System.IO.File.Exists (filepath)) {
										Debug.Log ("Database not in Persistent path");

										Debug.Log ("Database written");
								}
						}

						dbPath = filepath;

						Debug.Log ("SQLiteDatabase constructor 1");
						// storeDateTimeAsTicks stores DateTime columns as tick counts, so values
						// read back keep their full precision.
						connection = new SQLiteAsyncConnection (dbPath, storeDateTimeAsTicks: true);
						Debug.Log ("SQLiteDatabase constructor 2");
				}

				public async Task<List<T>> GetItems<T> () where T : IBusinessEntity, new()
				{
						try {
								return await Connection.Table<T> ().ToListAsync ();
						} catch (Exception ex) {
								Debug.Log (ex.Message);

								return new List<T> ();
						}
				}

				public async Task<List<T>> GetItems<T> (Expression<Func<T, bool>> where) where T : IBusinessEntity, new()
				{
						try {
								return await connection.Table<T> ().Where (where).ToListAsync ();
						} catch (Exception ex) {
								Console.WriteLine (ex.Message);
								return new List<T> ();
						}
				}

				public async Task<List<T>> GetItems<T, U> (Expression<Func<T, bool>> where, Expression<Func<T, U>> orderby)
						where T : IBusinessEntity, new()
				{
						try {
								return await connection.Table<T> ().Where (where).OrderBy (orderby).ToListAsync ();
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return new List<T> ();
						}
				}

				public async Task<List<T>> GetItems<T> (string query, object[] args) where T : IBusinessEntity, new()
				{
						// There is no catch here, so SQL or mapping errors propagate to the
						// caller.
						return await connection.QueryAsync<T> (query, args);
				}

				public async Task<T> GetItem<T> (int id) where T : IBusinessEntity, new()
				{
						try {
								// GetAsync throws when no row has that key, and the catch turns
								// that into default(T), which is null for class entities.
								return await connection.GetAsync<T> (id);
						} catch (Exception ex) {
								Console.WriteLine (ex.Message);
								return default (T);
						}
				}

				public async Task<int> SaveItem<T> (T item) where T : IBusinessEntity
				{
						try {
								// An ID of 0 marks an unsaved entity, which is inserted, and any
								// other ID is updated. An update that matches no row returns 0.
								if (item.ID != 0) {
										return await connection.UpdateAsync (item);
								} else {
										return await connection.InsertAsync (item);
								}
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}

				public async Task<int> InsertReplaceItem<T> (T item) where T : IBusinessEntity
				{
						try {
								// Replaces any existing row with the same primary key, and
								// otherwise inserts.
								return await connection.InsertOrReplaceAsync (item);
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}

				public async Task<int> InsertItem<T> (T item) where T : IBusinessEntity
				{
						try {
								return await connection.InsertAsync (item);
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}

				public async Task<int> InsertAll<T> (List<T> items) where T : IBusinessEntity
				{
						try {
								// The true argument runs all inserts in one transaction, so a
								// failure rolls back the whole batch and 0 is returned.
								return await connection.InsertAllAsync (items, true);
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}

				public async Task<int> DeleteItem<T> (int id) where T : IBusinessEntity, new()
				{
						try {
								return await connection.DeleteAsync<T> (id);
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}

				public async Task<int> DeleteAll<T> () where T : IBusinessEntity, new()
				{
						try {
								return await connection.DeleteAllAsync<T> ();
						} catch (Exception ex) {
								Debug.Log (ex.Message);
								return 0;
						}
				}
		}
}
