/*
 * Row type for the Asset table; LocalService filters it by AssetType and sorts it on DisplayOrder.
 */
using SQLite;

namespace ralmemex.Models
{
    public class Asset
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string? FleetNo { get; set; }
        public string? AssetType { get; set; }
        public int? DisplayOrder { get; set; }
    }
}
