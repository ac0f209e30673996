/*
 * Keeps the most recently seen storage figure for one package, keyed by packageName, with an Id
 * derived from that same name.
 */
using DataStore.Interfaces;
using DataStore.Utils;
using System.ComponentModel.DataAnnotations;

namespace DataStore.CookerRaws
{
    public class LastAppStorageRaw : ITableRaw
    {
        public int Id { get; set; }

        [Key]
        public string packageName { get; init; }
        public long appStorage { get; set; }


        public LastAppStorageRaw(string packageName, long appStorage)
        {
            // Id is hashed from packageName by MiscUtils.GetHashCode, matching the Key attribute.
            Id = MiscUtils.GetHashCode(packageName);
            this.packageName = packageName;
            this.appStorage = appStorage;
        }
    }
}
