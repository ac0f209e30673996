/*
 * Describes a table row that pairs a package id, used as the key, with an integer send value.
 */
using System.ComponentModel.DataAnnotations;
using DataStore.Interfaces;
using DataStore.Utils;

namespace DataStore.CookerRaws
{
    public class AppExceptionChangeRaw: ITableRaw
    {
        public int Id { get; set; }

        [Key]
        public string packageId{ get; init;} = null!;
        public int send{ get; set;}

        public AppExceptionChangeRaw(string packageId, int send) 
        {
            // Id is computed from packageId and is never passed in by the caller.
            Id = MiscUtils.GetHashCode(packageId);
            this.packageId = packageId;
            this.send = send;
        }
    }
}
