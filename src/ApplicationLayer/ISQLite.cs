/*
 * Declares one call through which platform code hands out SQLite connections.
 */
using SQLite;

namespace ApplicationLayer
{
	public interface ISQLite
	{
		SQLiteConnection GetConnection();
	}
}
