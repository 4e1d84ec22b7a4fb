/*
 * Row type for prestart records, each with a user, a vehicle and a PrestartId string (a field that
 * ChecklistData and Profile also carry); SQLite assigns Id on insert.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class Prestart
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }
        public string? UserName { get; set; }
        public string? UserId { get; set; }
        public DateTimeOffset? PretartCreated { get; set; }
        public string? PrestartId { get; set; }
        public string? Vehicle { get; set; }
        public string? PrestartType { get; set; }
    }
}
