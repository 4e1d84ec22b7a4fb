/*
 * Row type for the ChecklistData table, where SQLite assigns Id on insert because of
 * AutoIncrement.
 */
using SQLite;

namespace ralmemex.Models
{
    public class ChecklistData
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }
        public string? ChecklistStatus { get; set; }
        public int ChecklistId { get; set; }
        public string? UserId { get; set; }
        public string? PrestartId { get; set; }
    }
}
