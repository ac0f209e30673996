using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace DataStore.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // One row per app, connection profile kind and roaming state for one collection
            // window. time, startTime and endTime hold Unix milliseconds, and networkType stores a
            // NetworkType value as its integer.
            migrationBuilder.CreateTable(
                name: "AppDataUsageRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    networkType = table.Column<int>(type: "INTEGER", nullable: false),
                    appId = table.Column<string>(type: "TEXT", nullable: false),
                    startTime = table.Column<long>(type: "INTEGER", nullable: false),
                    endTime = table.Column<long>(type: "INTEGER", nullable: false),
                    download = table.Column<long>(type: "INTEGER", nullable: false),
                    upload = table.Column<long>(type: "INTEGER", nullable: false),
                    isRoaming = table.Column<int>(type: "INTEGER", nullable: false),
                    state = table.Column<int>(type: "INTEGER", nullable: false),
                    defaultNetworkStatus = table.Column<int>(type: "INTEGER", nullable: false),
                    metered = table.Column<int>(type: "INTEGER", nullable: false),
                    tag = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // With AUTOINCREMENT, SQLite never reuses an Id, even after rows are deleted
                    // by time, so new rows always get a higher Id than any before.
                    table.PrimaryKey("PK_AppDataUsageRaws", x => x.Id);
                });

            // This table is keyed by packageId, not Id, so it holds at most one row per package.
            // Id is neither generated nor unique here.
            migrationBuilder.CreateTable(
                name: "AppExceptionChangeRaws",
                columns: table => new
                {
                    packageId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    send = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Inserting a packageId that is already present breaks this key, so a writer
                    // has to update or replace that row.
                    table.PrimaryKey("PK_AppExceptionChangeRaws", x => x.packageId);
                });

            // This table has the same shape and keying as AppExceptionChangeRaws but is kept as a
            // separate table.
            migrationBuilder.CreateTable(
                name: "AppExceptionRaws",
                columns: table => new
                {
                    packageId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    send = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppExceptionRaws", x => x.packageId);
                });

            // There is one row per appId, so a later status change for the same app has to replace
            // the earlier row. SQLite has no boolean type, so the flag columns are INTEGER.
            migrationBuilder.CreateTable(
                name: "AppsStatusChangeRaws",
                columns: table => new
                {
                    appId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    appName = table.Column<string>(type: "TEXT", nullable: false),
                    isStoreApp = table.Column<int>(type: "INTEGER", nullable: false),
                    oldVersion = table.Column<string>(type: "TEXT", nullable: false),
                    newVersion = table.Column<string>(type: "TEXT", nullable: false),
                    isSystem = table.Column<int>(type: "INTEGER", nullable: false),
                    isBrowser = table.Column<int>(type: "INTEGER", nullable: false),
                    title = table.Column<string>(type: "TEXT", nullable: false),
                    appStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    dataStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    cacheStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    externalStorageUse = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Every column is non-null. Version, name and title text must be written as a
                    // string even when the app reports none.
                    table.PrimaryKey("PK_AppsStatusChangeRaws", x => x.appId);
                });

            // This table is keyed by appId, so it holds one storage snapshot per app rather than a
            // history.
            migrationBuilder.CreateTable(
                name: "AppStorageUseRaws",
                columns: table => new
                {
                    appId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    appName = table.Column<string>(type: "TEXT", nullable: false),
                    isStoreApp = table.Column<int>(type: "INTEGER", nullable: false),
                    appStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    dataStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    cacheStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    externalStorageUse = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_AppStorageUseRaws", x => x.appId);
                });

            // This is an append-only series of battery readings ordered by the generated Id, with
            // time as the reading's timestamp.
            migrationBuilder.CreateTable(
                name: "BatteryRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    level = table.Column<int>(type: "INTEGER", nullable: false),
                    health = table.Column<int>(type: "INTEGER", nullable: false),
                    temperature = table.Column<int>(type: "INTEGER", nullable: false),
                    plugged = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_BatteryRaws", x => x.Id);
                });

            // This table is keyed by ConfigId, so it holds one row per configuration. Payload
            // stores the configuration body as text, and Type names which kind it is.
            migrationBuilder.CreateTable(
                name: "ConfigRaws",
                columns: table => new
                {
                    ConfigId = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Time = table.Column<long>(type: "INTEGER", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Payload = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // A second config with the same ConfigId breaks this key and has to overwrite
                    // the stored row.
                    table.PrimaryKey("PK_ConfigRaws", x => x.ConfigId);
                });

            // Only a timestamp is kept for each drop, so two drops at the same moment are told
            // apart by Id alone.
            migrationBuilder.CreateTable(
                name: "DeviceDropRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DeviceDropRaws", x => x.Id);
                });

            // Each row records which app was in the foreground at time, and appId is not unique
            // across rows.
            migrationBuilder.CreateTable(
                name: "ForegroundApplicationRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    appId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ForegroundApplicationRaws", x => x.Id);
                });

            // This is the key-value store behind the global settings, such as the log level. Key
            // is the primary key, so each setting has exactly one row.
            migrationBuilder.CreateTable(
                name: "GlobalSettingsRaws",
                columns: table => new
                {
                    Key = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_GlobalSettingsRaws", x => x.Key);
                });

            // This table is keyed by executablePath rather than appId, so two installs with the
            // same appId at different paths are two rows.
            migrationBuilder.CreateTable(
                name: "InstalledAppRaws",
                columns: table => new
                {
                    executablePath = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    appId = table.Column<string>(type: "TEXT", nullable: false),
                    appName = table.Column<string>(type: "TEXT", nullable: false),
                    isStoreApp = table.Column<int>(type: "INTEGER", nullable: false),
                    version = table.Column<string>(type: "TEXT", nullable: false),
                    isSystem = table.Column<int>(type: "INTEGER", nullable: false),
                    isBrowser = table.Column<int>(type: "INTEGER", nullable: false),
                    title = table.Column<string>(type: "TEXT", nullable: false),
                    appStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    dataStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    cacheStorageUse = table.Column<long>(type: "INTEGER", nullable: false),
                    externalStorageUse = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_InstalledAppRaws", x => x.executablePath);
                });

            // This table holds the last known storage size per package, keyed by packageName. A
            // new reading for a package replaces its row.
            migrationBuilder.CreateTable(
                name: "LastAppStorageRaws",
                columns: table => new
                {
                    packageName = table.Column<string>(type: "TEXT", nullable: false),
                    Id = table.Column<int>(type: "INTEGER", nullable: false),
                    appStorage = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LastAppStorageRaws", x => x.packageName);
                });

            // lat and lon hold decimal degrees as REAL. accuracy is a float in code, but SQLite
            // stores REAL as 8 bytes, so it is narrowed back to float when read.
            migrationBuilder.CreateTable(
                name: "LocationRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    locationTime = table.Column<long>(type: "INTEGER", nullable: false),
                    startTime = table.Column<long>(type: "INTEGER", nullable: false),
                    endTime = table.Column<long>(type: "INTEGER", nullable: false),
                    provider = table.Column<string>(type: "TEXT", nullable: false),
                    lat = table.Column<double>(type: "REAL", nullable: false),
                    lon = table.Column<double>(type: "REAL", nullable: false),
                    accuracy = table.Column<float>(type: "REAL", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_LocationRaws", x => x.Id);
                });

            // total and free come from one reading taken at time. Used memory is total minus free.
            migrationBuilder.CreateTable(
                name: "RamUsageRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    total = table.Column<long>(type: "INTEGER", nullable: false),
                    free = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RamUsageRaws", x => x.Id);
                });

            // All text columns are non-null, so a missing SSID, BSSID or carrier must still be
            // written as a string.
            migrationBuilder.CreateTable(
                name: "SignalStrengthRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    wifiSignalBar = table.Column<int>(type: "INTEGER", nullable: false),
                    ssid = table.Column<string>(type: "TEXT", nullable: false),
                    cellularSignalBar = table.Column<int>(type: "INTEGER", nullable: false),
                    cellularCarrier = table.Column<string>(type: "TEXT", nullable: false),
                    cellularNetworkSpeed = table.Column<string>(type: "TEXT", nullable: false),
                    cellularIsRoaming = table.Column<int>(type: "INTEGER", nullable: false),
                    bssid = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SignalStrengthRaws", x => x.Id);
                });

            // slot and batteryId tell apart several batteries reported at the same time.
            migrationBuilder.CreateTable(
                name: "SmartBatteryRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    packageName = table.Column<string>(type: "TEXT", nullable: false),
                    slot = table.Column<int>(type: "INTEGER", nullable: false),
                    batteryId = table.Column<string>(type: "TEXT", nullable: false),
                    currentCharge = table.Column<int>(type: "INTEGER", nullable: false),
                    currentCapacity = table.Column<int>(type: "INTEGER", nullable: false),
                    cycleCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SmartBatteryRaws", x => x.Id);
                });

            // The internal and external total/free pairs are sampled together, so each row
            // describes one moment.
            migrationBuilder.CreateTable(
                name: "StorageUsageRaws",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    time = table.Column<long>(type: "INTEGER", nullable: false),
                    internalTotal = table.Column<long>(type: "INTEGER", nullable: false),
                    internalFree = table.Column<long>(type: "INTEGER", nullable: false),
                    externalTotal = table.Column<long>(type: "INTEGER", nullable: false),
                    externalFree = table.Column<long>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_StorageUsageRaws", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // No table references another, so the drop order raises no constraint error. Rolling
            // back deletes every collected row.
            migrationBuilder.DropTable(
                name: "AppDataUsageRaws");

            migrationBuilder.DropTable(
                name: "AppExceptionChangeRaws");

            migrationBuilder.DropTable(
                name: "AppExceptionRaws");

            migrationBuilder.DropTable(
                name: "AppsStatusChangeRaws");

            migrationBuilder.DropTable(
                name: "AppStorageUseRaws");

            migrationBuilder.DropTable(
                name: "BatteryRaws");

            migrationBuilder.DropTable(
                name: "ConfigRaws");

            migrationBuilder.DropTable(
                name: "DeviceDropRaws");

            migrationBuilder.DropTable(
                name: "ForegroundApplicationRaws");

            migrationBuilder.DropTable(
                name: "GlobalSettingsRaws");

            migrationBuilder.DropTable(
                name: "InstalledAppRaws");

            migrationBuilder.DropTable(
                name: "LastAppStorageRaws");

            migrationBuilder.DropTable(
                name: "LocationRaws");

            migrationBuilder.DropTable(
                name: "RamUsageRaws");

            migrationBuilder.DropTable(
                name: "SignalStrengthRaws");

            migrationBuilder.DropTable(
                name: "SmartBatteryRaws");

            migrationBuilder.DropTable(
                name: "StorageUsageRaws");
        }
    }
}
