/*
 * Database maintenance: wiping every table, listing tables from the context's properties, and
 * creating the data directory before applying migrations with WAL journaling.
 */
using System;
using System.Linq;
using System.Text;
using DataStore.Constants;
using DataStore.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace DataStore.Utils;

public static class DatabaseUtils
{
    public static void WipeAllTables()
    {
        var result = new StringBuilder();

        // Sends all DELETE statements as one script in a single ExecuteSqlRaw call.
        foreach (var table in DatabaseUtils.GetAllTables())
            result.AppendLine($"DELETE FROM {table};");

        using var db = new XSightDbContext();
        db.Database.ExecuteSqlRaw(result.ToString());
    }

    /// <summary>
    /// Table names are the context's public property names ending in Raws, sorted.
    /// </summary>
    public static String[] GetAllTables() =>
        typeof(XSightDbContext).GetProperties().Select(t=>t.Name).Where(t=>t.EndsWith("Raws")).OrderBy(t => t).ToArray();

    public static void MigrateXSightDatabase()
    {
        try
        {
            if (!System.IO.Directory.Exists(Constant.PATH_BASE_DIRECTORY))
                System.IO.Directory.CreateDirectory(Constant.PATH_BASE_DIRECTORY);

            using var db = new XSightDbContext();
            db.Database.Migrate();
            // The service writes from several threads: in WAL mode a commit never waits on readers.
            db.Database.ExecuteSqlRaw("PRAGMA journal_mode=WAL;");
        }
        catch (Exception e)
        {
            // Only the message is carried over; the original exception is not attached.
            throw new XSightAgentDatabaseMigrateException(e.Message);
        }
    }

}
