/*
 * Tests SQLiteDatabase and BusinessRepository<Item> against a real database file. xUnit builds a
 * new instance per test, so the constructor runs before each one. Fill recreates the table and
 * inserts three rows in the order c, a, b. The tests check returned row counts, ID assignment,
 * ordering and filtering, and what each call does when the table was never created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EllaBex.SQLite;
using SQLite;
using UnityEngine;
using Xunit;

namespace EllaBex.Tests
{
		public class Item : IBusinessEntity
		{
				/// <summary>
				/// SQLite assigns the key on insert, and IBusinessEntity treats 0 as not yet
				/// stored.
				/// </summary>
				[PrimaryKey, AutoIncrement]
				public int ID { get; set; }
				/// <summary>
				/// NotNull gives InsertAll_OneRowFails_StoresNone a way to make one row fail.
				/// </summary>
				[NotNull]
				public string Name { get; set; }
				public int Score { get; set; }
		}

		/// <summary>
		/// Each test opens a fresh database file under a fresh persistentDataPath.
		/// </summary>
		public class SQLiteTests
		{
				SQLiteDatabase db;
				BusinessRepository<Item> repo;

				public SQLiteTests ()
				{
						// The path must be set before the database is opened, because the file is
						// made under it, as Recreate_MakesFileAndEmptiesTable checks.
						Application.persistentDataPath = Path.Combine (Path.GetTempPath (), Guid.NewGuid ().ToString ());
						db = new SQLiteDatabase ("test.db");
						repo = new BusinessRepository<Item> (db);
				}

				async Task<List<Item>> Fill ()
				{
						await repo.Recreate ();
						var items = new List<Item> { new Item { Name = "c", Score = 3 }, new Item { Name = "a", Score = 1 }, new Item { Name = "b", Score = 2 } };
						// InsertAll returns the number of rows inserted.
						Assert.Equal (3, await repo.InsertAll (items));
						return items;
				}

				[Fact]
				public async Task Recreate_MakesFileAndEmptiesTable ()
				{
						await Fill ();
						Assert.True (File.Exists (Path.Combine (Application.persistentDataPath, "test.db")));
						await repo.Recreate ();
						Assert.Empty (await repo.GetItems ());
				}

				[Fact]
				public async Task SaveItem_InsertsNewAndUpdatesStored ()
				{
						await repo.Recreate ();
						var item = new Item { Name = "a", Score = 1 };
						// An item with ID 0 is inserted, and its ID is set. Saving it again
						// updates the same row, so the count stays at 1.
						Assert.Equal (1, await repo.SaveItem (item));
						Assert.NotEqual (0, item.ID);
						item.Score = 5;
						Assert.Equal (1, await repo.SaveItem (item));
						Assert.Equal (5, (await repo.GetItem (item.ID)).Score);
						Assert.Equal (1, await repo.GetIemsCount ());
				}

				[Fact]
				public async Task SaveItemAndGetItem_UnknownID_ChangeNothing ()
				{
						await Fill ();
						// A nonzero ID with no row behind it gets 0 rows back, and nothing is
						// inserted.
						Assert.Equal (0, await repo.SaveItem (new Item { ID = 99, Name = "x" }));
						Assert.Null (await repo.GetItem (99));
						Assert.Equal (3, await repo.GetIemsCount ());
				}

				[Fact]
				public async Task InsertItemAndInsertReplaceItem_StoreRows ()
				{
						await repo.Recreate ();
						var item = new Item { Name = "a", Score = 1 };
						Assert.Equal (1, await repo.InsertItem (item));
						// Reusing a stored ID replaces that row rather than adding one.
						Assert.Equal (1, await repo.InsertReplaceItem (new Item { ID = item.ID, Name = "b", Score = 2 }));
						Assert.Equal ("b", (await repo.GetItem (item.ID)).Name);
						Assert.Equal (1, await repo.GetIemsCount ());
				}

				[Fact]
				public async Task InsertAll_OneRowFails_StoresNone ()
				{
						await Fill ();
						// The null Name breaks NotNull, and "d" is not kept either, so the batch
						// stores all rows or none.
						Assert.Equal (0, await repo.InsertAll (new List<Item> { new Item { Name = "d" }, new Item { Name = null } }));
						Assert.Equal (3, await repo.GetIemsCount ());
				}

				[Fact]
				public async Task GetItems_GiveMatchingRowsInOrder ()
				{
						await Fill ();
						// With no ordering the rows come back in insert order. Ordering by Score
						// gives b(2) before c(3), and the raw query binds "a" to the ?.
						Assert.Equal (new [] { "c", "a", "b" }, (await repo.GetItems ()).Select (i => i.Name));
						Assert.Equal (new [] { "c", "b" }, (await repo.GetItems (i => i.Score >= 2)).Select (i => i.Name));
						Assert.Equal (new [] { "b", "c" }, (await db.GetItems<Item, int> (i => i.Score >= 2, i => i.Score)).Select (i => i.Name));
						Assert.Equal ("a", (await db.GetItems<Item> ("select * from Item where Name = ?", new object[] { "a" })).Single ().Name);
						Assert.Equal (2, await repo.Table ().Where (i => i.Score < 3).CountAsync ());
						Assert.Equal (1, await repo.GetIemsCount (i => i.Name == "b"));
				}

				[Fact]
				public async Task DeleteItemAndDeleteAll_ReturnRowsRemoved ()
				{
						var items = await Fill ();
						Assert.Equal (1, await repo.DeleteItem (items [0].ID));
						Assert.Null (await repo.GetItem (items [0].ID));
						Assert.Equal (2, await repo.DeleteAll ());
						Assert.Equal (0, await repo.GetIemsCount ());
				}

				[Fact]
				public async Task MissingTable_QueriesGiveEmptyOrNull_RawSqlAndCountsThrow ()
				{
						// This test never calls Recreate, so the Item table does not exist. The
						// database's queries give empty lists, the repository's filtered query
						// gives null, and raw SQL and counts throw SQLiteException.
						Assert.Empty (await db.GetItems<Item> ());
						Assert.Empty (await db.GetItems<Item> (i => i.Score > 0));
						Assert.Empty (await db.GetItems<Item, int> (i => i.Score > 0, i => i.Score));
						Assert.Null (await repo.GetItems (i => i.Score > 0));
						await Assert.ThrowsAsync<SQLiteException> (() => db.GetItems<Item> ("select * from Item", new object[0]));
						await Assert.ThrowsAsync<SQLiteException> (() => repo.GetIemsCount ());
						await Assert.ThrowsAsync<SQLiteException> (() => repo.GetIemsCount (i => i.Score > 0));
				}
		}
}
