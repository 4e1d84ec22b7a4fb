/*
 * Row type for the local user profile. LocalService reads only the first row, and ServerService's
 * sync methods need its UserId before they send or fetch anything.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class Profile
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }
        public string? UserName { get; set; }
        public string? UserId { get; set; }
        public string? UserStatus { get; set; }
        public DateTimeOffset? WorkStarted { get; set; }
        public DateTimeOffset? WorkStartedBreak { get; set; }
        public DateTimeOffset? NextBreak { get; set; }
        public DateTimeOffset? BreakLength { get; set; }        
        public string? WorkStatus { get; set; }
        public double BreakLat { get; set; }
        public double BreakLng { get; set; }
        public double RunningBreak { get; set; }
        public string? PrestartId { get; set; }
    }
}
