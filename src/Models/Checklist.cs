/*
 * Row type for the Checklist table; LocalService filters it on ChecklistCategory and orders it by
 * Checklistpos.
 */
using SQLite;

namespace ralmemex.Models
{
    public class Checklist
    {
        [SQLite.PrimaryKey]
        public int Checklistid { get; set; }
        public string? ChecklistCategory { get; set; }
        public string? ChecklistTitle { get; set; }
        
        public int Checklistpos { get; set; }
    }
}
