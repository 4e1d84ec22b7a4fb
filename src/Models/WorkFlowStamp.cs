/*
 * SQLite table row with an auto-incrementing Id, holding a postime with its poslat and poslng,
 * plus PrimaryId and WorkFlowOrder.
 */
using SQLite;
using System;

namespace ralmemex.Models
{
    public class WorkFlowStamp
    {
        [SQLite.PrimaryKey,SQLite.AutoIncrement]
        public int Id { get; set; }
        public DateTimeOffset postime { get; set; }
        public double poslat { get; set; }
        public double poslng { get; set; }
        public int PrimaryId { get; set; }
        public int WorkFlowOrder { get; set; }
    }
}
