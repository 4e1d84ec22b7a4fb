/*
 * Row type for locally recorded work stamps. LocalService lists them newest WorkDate first, and
 * work sync posts them to the server and then deletes them.
 */
using SQLite;
namespace ralmemex.Models
{
    public class StampHours
    {
        [SQLite.PrimaryKey, SQLite.AutoIncrement]
        public int Id { get; set; }
        public DateTime? WorkDate { get; set; }
        public string? WorkVehicle { get; set; }
        public string? WorkType { get; set; }        
        public string? UserId { get; set; }
        public double? poslat { get; set; }
        public double? poslng { get; set; }        
    }

}
