/*
 * Gathers the shared defaults, filesystem paths, connection strings, formats and file names.
 * Several static readonly paths are built from others and from consts, forming a chain from the
 * common application data folder down to the log files and the database.
 */
namespace DataStore.Constants
{
    public static class Constant
    {
        public const int DEFAULTS_INT = 0;
        public const long DEFAULTS_LONG = 0;
        public const string DEFAULTS_STR = "";
        /// <summary>
        /// The common application data folder is resolved once, when the class is first used, and
        /// every base, log and database path below depends on it.
        /// </summary>
        public static readonly string PATH_PROGRAM_DATA = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        public static readonly string PATH_PROGRAM_FILES_X86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        public static readonly string PATH_PROGRAM_FILES = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        public static readonly string PATH_XSIGHT_PATH = Path.Combine("DRATAVO", "XSight");
        /// <summary>
        /// Static readonly initializers run in textual order. Moving a field above one it combines
        /// would leave that input null, and Path.Combine throws on null. The consts are exempt
        /// because they are compile-time values.
        /// </summary>
        public static readonly string PATH_BASE_DIRECTORY = Path.Combine(PATH_PROGRAM_DATA, PATH_XSIGHT_PATH);
        public static readonly string PATH_LOG = Path.Combine(PATH_BASE_DIRECTORY, MISC_LOG_DIR);
        public static readonly string PATH_LOG_UI = Path.Combine(PATH_LOG, MISC_LOG_FILENAME_UI);
        public static readonly string PATH_LOG_NOTIFY_ICON_APP = Path.Combine(PATH_LOG, MISC_NOTIFY_ICON_APP);
        public static readonly string PATH_LOG_SERVICE = Path.Combine(PATH_LOG, MISC_LOG_FILENAME_SERVICE);
        /// <summary>
        /// Built under the 32-bit Program Files folder, not PATH_PROGRAM_FILES.
        /// </summary>
        public static readonly string PATH_MOBI_CONTROL = Path.Combine(PATH_PROGRAM_FILES_X86, MISC_DRATAVO, MISC_MOBI_CONTROL);
        public static readonly string PATH_PDB_FILE = Path.Combine(PATH_MOBI_CONTROL, MISC_PDB);
        /// <summary>
        /// Resolves to CommonApplicationData\DRATAVO\XSight\XSightDB.db.
        /// </summary>
        public static readonly string DATABASE_PATH = Path.Combine(PATH_BASE_DIRECTORY, MISC_XSIGHT_DB);
        /// <summary>
        /// Pooling=True lets connections to the on-disk database be reused.
        /// </summary>
        public static readonly string DATABASE_CONN_STR_PRODUCTION = $"DataSource={DATABASE_PATH};Pooling=True";
        /// <summary>
        /// A computed property, so it reads DB_NAME on every access. With Mode=Memory and
        /// Cache=Shared, connections using the same name share one in-memory database.
        /// </summary>
        public static string DATABASE_CONN_STR_TEST => $"DataSource={DB_NAME};Mode=Memory;Cache=Shared";
        /// <summary>
        /// Settable so different runs can each point the test connection string at their own
        /// database name.
        /// </summary>
        public static string DB_NAME { get; set; } = "TestDatabase";
        /// <summary>
        /// Uses spaces and colons for log lines, while MISC_DATE_FORMAT below swaps them for
        /// underscores and hyphens so the result can go in a file name.
        /// </summary>
        public const string LOG_DATE_FORMAT = "dd-MM-yyyy HH:mm:ss.fff";
        public const string MISC_DATE_FORMAT = "dd-MM-yyyy_HH-mm-ss.fff";
        public const string MISC_LOG_DIR = "Logs";
        public const string MISC_LOG_FILENAME_SERVICE = "XSightServiceLog_.txt";
        public const string MISC_LOG_FILENAME_UI = "XSightUILog_.txt";
        public const string MISC_LOG_TEMPLATE = "{0}: {1}";
        public const string MISC_DRATAVO = "DRATAVO";
        public const string MISC_XSIGHT = "XSight";
        /// <summary>
        /// A constant interpolated string built from MISC_XSIGHT, so renaming that const renames
        /// the database file.
        /// </summary>
        public const string MISC_XSIGHT_DB = $"{MISC_XSIGHT}DB.db";
        public const string MISC_MOBI_CONTROL = "MobiControl";
        public const string MISC_PDB = "pdb.ini";
        public const string MISC_NOTIFY_ICON_APP = "XSightNotifyIconLog_.txt";
        public const string SFTP_HOST = "sftp.support.example";
        public const string SFTP_PASSWORD = "";
        public const string SFTP_USERNAME = "<SFTP_USERNAME>";
        public static readonly string SFTP_HOME = Path.Combine(MISC_XSIGHT, "Windows");
    }
}
