/*
 * Links a cable to a transit by their ids, stored as a row of the CableTransits table.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.Serialization;

namespace CS.BusinessLayer.Model
{
    [DataContract]
    [Table("CableTransits")]
    public class CableTransit : DatabaseEntity
    {
        public long CableId { get; set; }
        public long TransitId { get; set; }
    }
}
