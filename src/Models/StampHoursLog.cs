/*
 * Row type for the work-hours log downloaded from the server per user; Id comes from the server,
 * and rows are listed newest start first.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class StampHoursLog
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public string? resourceId { get; set; }
        public DateTime start { get; set; }
        public DateTime end { get; set; }
        public string color { get; set; }
        public string title { get; set; }
        public string tooltip { get; set; }

    }
}
