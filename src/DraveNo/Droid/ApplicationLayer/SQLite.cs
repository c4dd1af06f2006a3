/*
 * Android SQLite provider for DependencyService: each GetConnection call opens a new connection to
 * DraveNo.db3 in the personal folder, creating the file when it is missing.
 */
using System;
using System.IO;
using DraveNo.Droid.ApplicationLayer;
using SQLite;
using Xamarin.Forms;

[assembly: Dependency(typeof(SQLite_Android))]
namespace DraveNo.Droid.ApplicationLayer
{
	public class SQLite_Android : global::ApplicationLayer.ISQLite
	{
		public SQLiteConnection GetConnection()
		{
			var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DraveNo.db3");
			return new SQLiteConnection(path);
		}
	}
}
