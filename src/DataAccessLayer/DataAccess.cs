/*
 * Keeps app settings, cached commercials and one saved app state in SQLite. Each call opens a
 * fresh connection from the ISQLite service and disposes it on return. Every database access runs
 * under the single _DBLock, so calls from different threads are serialized. CreateTables has to
 * run before the other calls can find their tables. Station, version and analytics ID are fixed
 * values, not stored in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationLayer;
using ApplicationLayer.AppState;
using ApplicationLayer.Enums;
using ApplicationLayer.Helper;
using DataLayer;
using Xamarin.Forms;

namespace DataAccessLayer
{
	public static class DataAccess
	{
		static string STATION = "HRRTL";
		static string VERSION = "2.2";
		static object _DBLock = new object();

		public static void CreateTables()
		{
			lock (_DBLock)
			{
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				conn.CreateTable<Setting>();
				conn.CreateTable<CommercialSQLite>();
				conn.CreateTable<AppStateInstance>();
			}
		}

		internal static void Seed()
		{
			lock (_DBLock)
			{
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				// InsertOrReplace is keyed by SettingType, so a repeated Seed overwrites all four
				// settings, including a new random UserID.
				conn.InsertOrReplace(new Setting { SettingType = SettingType.UserID, Value = Guid.NewGuid().ToString() });
				conn.InsertOrReplace(new Setting { SettingType = SettingType.PlayStreamAuto, Value = false.ToString() });
				conn.InsertOrReplace(new Setting { SettingType = SettingType.LastStream, Value = string.Empty });
				conn.InsertOrReplace(new Setting { SettingType = SettingType.LastCommercialHash, Value = string.Empty });
			}
		}

		public static AppStateInstance GetAppState()
		{
			lock (_DBLock)
			{
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				var now = Time.GetUnixTimeNow();
				try
				{
					var state = conn.Table<AppStateInstance>().FirstOrDefault();
					// A state older than 300 units of Time.GetUnixTimeNow counts as stale and is
					// treated like no state at all.
					if (state == null || now - state.TimeStamp > 300)
					{
						return null;
					}

					return state;
				}
				catch (Exception)
				{
					return null;
				}
			}
		}

		public static void SaveAppState(AppStateInstance toSave)
		{
			lock (_DBLock)
			{
				// The timestamp is set on the caller's object before saving, so the caller sees it
				// changed.
				toSave.TimeStamp = Time.GetUnixTimeNow();
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				// Deleting first keeps the table at one row, so GetAppState's FirstOrDefault finds
				// the latest save.
				conn.DeleteAll<AppStateInstance>();
				conn.InsertOrReplace(toSave);
			}
		}

		public static void SetSetting(SettingType settingType, string value)
		{
			lock (_DBLock)
			{
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				conn.InsertOrReplace(new Setting { SettingType = settingType, Value = value });
			}
		}

		public static string GetSetting(SettingType settingType)
		{
			try
			{
				lock (_DBLock)
				{
					using var conn = DependencyService.Get<ISQLite>().GetConnection();
					// Get throws when no row has this key, so an unseeded setting reads as an
					// empty string, the same as a failure.
					return conn.Get<Setting>(settingType).Value;
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}

		internal static void SetCommercials(List<Commercial> commercials)
		{
			lock (_DBLock)
			{
				using var conn = DependencyService.Get<ISQLite>().GetConnection();
				// The stored list is replaced wholesale. Entries sharing a hash collapse to the
				// last one inserted.
				conn.DeleteAll<CommercialSQLite>();
				foreach (var item in commercials)
				{
					conn.InsertOrReplace(new CommercialSQLite(item));
				}
			}
		}

		public static CommercialSQLite GetCommercial(long time)
		{
			try
			{
				CommercialSQLite res = null;
				lock (_DBLock)
				{
					using var conn = DependencyService.Get<ISQLite>().GetConnection();
					// The start is inclusive and the end exclusive. A commercial from 100 to 160
					// matches times 100 and 159 but not 160.
					res = conn.Table<CommercialSQLite>().Where(x => x.startTime <= time && x.endTime > time).FirstOrDefault();
				}
				// Only a commercial whose asset file is already cached on disk is returned, and
				// its hash is then stored as LastCommercialHash. With no match res is null, and
				// File.Exists of null gives false.
				if (System.IO.File.Exists(res?.CachedAssetPath))
				{
					SetSetting(SettingType.LastCommercialHash, res.hash);
					return res;
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}


		}

		public static string GetStation()
		{
			return STATION;
		}

		public static string GetGAID()
		{
			// Unknown station codes fall back to the same ID as "hrrtl".
			return GetStation().ToLower() switch
			{
				"hrrtl" => "UA-00000000-1",
				"rch" => "UA-00000000-2",
				"rdd" => "UA-00000000-3",
				"rerz" => "UA-00000000-4",
				"rlau" => "UA-00000000-5",
				"rle" => "UA-00000000-6",
				"rzw" => "UA-00000000-7",
				"beatzz" => "UA-00000000-8",
				_ => "UA-00000000-1"
			};
		}

		public static string GetVersion()
		{
			return VERSION;
		}
	}
}
