/*
 * Stores a signature with its signer name and date, a type, a parent id and three text encodings;
 * ClearBookings empties this table along with bookings.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class Signature
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }
        public string? SigType { get; set; }
        public int SigParentId { get; set; }
        public string? SigName { get; set; }
        public DateTimeOffset SigDate { get; set; }
        public string? Svgbase64 { get; set; }
        public string? Base30 { get; set; }
        public string? XFString { get; set; }
    }
}
