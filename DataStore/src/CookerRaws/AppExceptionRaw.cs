/*
 * Describes a table row keyed by a package id, with an integer send value that can still be set
 * after construction.
 */
using System.ComponentModel.DataAnnotations;
using DataStore.Interfaces;
using DataStore.Utils;

namespace DataStore.CookerRaws
{
    public class AppExceptionRaw: ITableRaw
    {
        public int Id { get; set; }

        [Key]
        public string packageId{ get; init;} = null!;
        public int send{ get; set;}

        public AppExceptionRaw(string packageId, int send) 
        {
            // Id is derived from packageId here rather than taken from the caller.
            Id = MiscUtils.GetHashCode(packageId);
            this.packageId = packageId;
            this.send = send;
        }
    }
}
