/*
 * Describes a key/value settings row whose key is fixed once it is built, while its value can be
 * replaced later.
 */
using System.ComponentModel.DataAnnotations;
using DataStore.Interfaces;
using DataStore.Utils;

namespace DataStore.GlobalSettingsRaws
{
    public class GlobalSettingsRaw : ITableRaw
    {
        public int Id { get; set; }

        [Key]
        public string Key { get; init; }

        public string Value { get; set; }

        public GlobalSettingsRaw(string key, string value)
        {
            // Id is computed from the key, not supplied by the caller.
            Id = MiscUtils.GetHashCode(key);
            Key = key;
            Value = value;
        }
    }
}
