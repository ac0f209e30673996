/*
 * Stores configuration payloads, each keyed by its config id and tagged with a type and a time.
 * Extension queries filter such rows by type or gather their distinct ids and types, and each one
 * returns materialized results rather than a query.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.Generic;
using DataStore.Interfaces;
using DataStore.Utils;

namespace DataStore.GlobalSettingsRaws
{
    public class ConfigRaw : ITableRaw
    {
        public int Id { get; init; }
        public long Time { get; init; }

        [Key]
        public string ConfigId { get; init; }
        public string Type { get; init; }
        public string Payload { get; init; }

        public ConfigRaw(long time, string configId, string type, string payload)
        {
            Id = MiscUtils.GetHashCode(configId);
            Time = time;
            ConfigId = configId;
            Type = type;
            Payload = payload;
        }
    }

    public static class ConfigDbExtension
    {
        public static ConfigRaw GetLatestForType(this IQueryable<ConfigRaw> t, string type)
        {
            // Sorts rows newest first and then takes the first row of the requested type, so the
            // result is the latest row of that type, or null when there is none.
            return t.OrderByDescending(it => it.Time).FirstOrDefault(it => it.Type == type);
        }

        public static List<ConfigRaw> GetAllForType(this IQueryable<ConfigRaw> t, string type)
        {
            return t.Where(it => it.Type == type).ToList();
        }

        public static List<string> GetConfigIds(this IQueryable<ConfigRaw> t)
        {
            // Duplicate ids are removed through a set before the list is built.
            return t.Select(it => it.ConfigId).ToHashSet().ToList();
        }
        
        public static HashSet<string> GetConfigTypes(this IQueryable<ConfigRaw> t)
        {
            return t.Select(it => it.Type).ToHashSet();
        }
    }
}
