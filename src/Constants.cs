/*
 * Names the SQLite database file and builds its path in the app data folder.
 */
namespace ralmemex
{
    public static class Constants
    {
        public const string DatabaseFilename = "ralmemex.db3";

        public static string DatabasePath => Path.Combine(FileSystem.AppDataDirectory, DatabaseFilename);
    }
}
