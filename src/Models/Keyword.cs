/*
 * Row type for the Keyword table, which admin sync replaces wholesale from the server; Id comes
 * from the server, not SQLite.
 */
using SQLite;
namespace ralmemex.Models
{
    public class Keyword
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string? KeywordName { get; set; }
        public string? KeywordDescription { get; set; }
        public double KeywordValue { get; set; }
        public string? KeywordKey { get; set; }
        public string? ExtraType { get; set; }
        public int? AccountId { get; set; }
    }
}
