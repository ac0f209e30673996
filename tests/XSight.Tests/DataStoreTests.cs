using DataStore;
using DataStore.CollectorRaws;
using DataStore.Constants;
using DataStore.GlobalSettingsRaws;
using DataStore.Utils;
using Microsoft.EntityFrameworkCore;

namespace XSight.Tests;

/// <summary>
/// Tests in this collection run one at a time, since they share the database and, in one case, the
/// process-wide working directory.
/// </summary>
[Collection("Database")]
public class DataStoreTests
{
    /// <summary>
    /// xUnit builds a new instance per test, so the database is migrated before every test.
    /// </summary>
    public DataStoreTests() => DatabaseUtils.MigrateXSightDatabase();

    [Fact]
    public void MigrationCreatesEveryTableOfTheContext()
    {
        using var db = new XSightDbContext();
        // EF Core maps a scalar query result from a column named Value, hence the alias.
        var tables = db.Database.SqlQueryRaw<string>("SELECT name AS Value FROM sqlite_master WHERE type = 'table'").ToList();
        var modelTables = db.Model.GetEntityTypes().Select(e => e.GetTableName()).ToList();

        Assert.NotEmpty(modelTables);
        Assert.All(modelTables, t => Assert.Contains(t, tables));
        // Tables outside the model must exist as well.
        Assert.All(DatabaseUtils.GetAllTables(), t => Assert.Contains(t, tables));
        Assert.Empty(db.Database.GetPendingMigrations());
        // Together with the line above, this means the migrations are fully applied and match the
        // current model.
        Assert.False(db.Database.HasPendingModelChanges());
    }

    [Fact]
    public void GlobalSettingsPutThenGet()
    {
        const string key = "test.globalSetting";
        // Each step uses a fresh context, so every Get reads the stored row and not an entity
        // tracked in memory.
        using (var db = new XSightDbContext())
            db.GlobalSettingsRaws.Put(key, "first");
        using (var db = new XSightDbContext())
        {
            Assert.Equal("first", db.GlobalSettingsRaws.Get(key));
            db.GlobalSettingsRaws.Put(key, "second");
        }
        using (var db = new XSightDbContext())
        {
            Assert.Equal("second", db.GlobalSettingsRaws.Get(key));
            // An absent key returns the supplied fallback.
            Assert.Equal("fallback", db.GlobalSettingsRaws.Get("test.absent", "fallback"));
        }
    }

    [Fact]
    public void CollectorRawQueries()
    {
        using (var db = new XSightDbContext())
        {
            // The shared database may still hold rows from earlier runs, so it is emptied first.
            db.ForegroundApplicationRaws.DeleteAll();
            db.ForegroundApplicationRaws.Insert(new[] { 100L, 200L, 300L }.Select(t => new ForegroundApplicationRaw(t, "app" + t)));
        }
        using (var db = new XSightDbContext())
        {
            var raws = db.ForegroundApplicationRaws;
            // The range (100, 300] gives 200 and 300: the lower bound is exclusive and the upper
            // inclusive.
            Assert.Equal(new[] { 200L, 300L }, raws.GetByTime(100, 300).Select(r => r.time).OrderBy(t => t));
            // GetRawBefore is strictly before, GetRawBeforeOrAt includes the given time, and
            // nothing before the earliest row gives null.
            Assert.Equal(100, raws.GetRawBefore(200).time);
            Assert.Equal(200, raws.GetRawBeforeOrAt(200).time);
            Assert.Null(raws.GetRawBefore(100));

            // Reusing the stored Id makes InsertOrReplace overwrite the row at 200, while 400 is
            // added.
            var replaced = new ForegroundApplicationRaw(200, "replaced") { Id = raws.GetRawBeforeOrAt(200).Id };
            raws.InsertOrReplace(new[] { replaced, new ForegroundApplicationRaw(400, "app400") });
        }
        using (var db = new XSightDbContext())
        {
            // A failing command throws and names no stored value.
            var id = db.ForegroundApplicationRaws.First(r => r.time == 200).Id;
            var duplicate = new ForegroundApplicationRaw(500, "app500") { Id = id };
            Assert.DoesNotContain($"Id: {id}", Assert.Throws<InvalidOperationException>(() => db.ForegroundApplicationRaws.Insert(duplicate)).Message);
            db.ChangeTracker.Clear();
        }
        using (var db = new XSightDbContext())
        {
            Assert.Equal(new[] { "app100", "replaced", "app300", "app400" },
                db.ForegroundApplicationRaws.GetAll().OrderBy(r => r.time).Select(r => r.appId));

            // Same bounds as GetByTime: 200 and 300 go, 100 stays.
            db.ForegroundApplicationRaws.DeleteByTime(100, 300);
            Assert.Equal(new[] { 100L, 400L }, db.ForegroundApplicationRaws.GetAll().Select(r => r.time).OrderBy(t => t));
            db.ForegroundApplicationRaws.DeleteAll();
        }
    }

    [Fact]
    public void SetLogLevelStoresAndAppliesTheLevel()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        Log.Init(Path.Combine(folder, "log.txt"));
        try
        {
            Log.SetLogLevel("warning");
            Log.D("Test", "hidden debug line");
            Log.W("Test", "shown warning line");
            // Flushed before the file is read, so both lines have been written.
            Log.CloseAndFlush();

            // The lowercase "warning" is stored as "Warning".
            Assert.Equal("Warning", Setting(GlobalSettingsKeys.LOG_LEVEL));
            // The file is found by listing the folder, which must hold exactly one file.
            var text = File.ReadAllText(Directory.GetFiles(folder).Single());
            Assert.Contains("Test: shown warning line", text);
            Assert.DoesNotContain("hidden debug line", text);
        }
        finally
        {
            // Restores Debug so later tests log at the usual level.
            Log.SetLogLevel("Debug");
            Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// PATH_PDB_FILE is relative off Windows, so the test runs in a temporary working folder
    /// (process-wide, hence this serial collection).
    /// </summary>
    [Fact]
    public async Task McUtilsReadsPdbIniAndWatchesEnrolment()
    {
        var previous = Directory.GetCurrentDirectory();
        var folder = Directory.CreateTempSubdirectory().FullName;
        Directory.SetCurrentDirectory(folder);
        try
        {
            Assert.False(McUtils.IsMobiControlEnrolled());
            Assert.Empty(McUtils.GetPdbValues());

            Directory.CreateDirectory(Constant.PATH_MOBI_CONTROL);
            // The watcher must exist before the file is written, or Created would not fire.
            using var watcher = McUtils.SetupMC();
            var enrolled = new TaskCompletionSource();
            watcher.Created += (_, _) => enrolled.TrySetResult();
            // Covers a comment line, a blank line, spaces around '=' and a value that itself
            // contains '='.
            File.WriteAllText(Constant.PATH_PDB_FILE,
                "; agent settings\n[Device]\nDeviceID = DEV-1\nDeviceName=Test Device\n\n[XSight]\nserveraddresses=127.0.0.1:5493\nToken=a=b\n");

            await enrolled.Task.WaitAsync(TimeSpan.FromSeconds(5));
            Assert.True(McUtils.IsMobiControlEnrolled());
            Assert.Equal("DEV-1", McUtils.GetDeviceId());
            Assert.Equal("Test Device", McUtils.GetDeviceName());
            var values = McUtils.GetPdbValues();
            // Keys are "Section.key" with the file's case. A value is split at the first '=' only,
            // so "Token=a=b" gives "a=b".
            Assert.Equal("127.0.0.1:5493", values["XSight.serveraddresses"]);
            Assert.Equal("a=b", values["XSight.Token"]);
        }
        finally
        {
            // The working directory is restored before its temporary folder is deleted.
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(folder, true);
        }
    }
}
