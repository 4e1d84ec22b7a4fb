/*
 * Row type for the Fault table. postFaultsAsync posts its rows to the alerts server, and they are
 * deleted locally once that post succeeds.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class Fault
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }        
        public string? Vehicle { get; set; }        
        public DateTimeOffset? FaultTime { get; set; }        
        public string? FaultDetail { get; set; }        
        public string? Priority { get; set; }
        public string? UserName { get; set; }
    }
}
