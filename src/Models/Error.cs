/*
 * Row type for the Error table that LocalService.LogError appends to; SQLite assigns its Id.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class Error
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public string? ErrorDetail { get; set; }
        public DateTimeOffset ErrorDate { get; set; }
    }
}
