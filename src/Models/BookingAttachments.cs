/*
 * Maps one attachment row in a SQLite table: descriptive text, file location, an optional parent
 * booking id, the raw bytes in AttachedImage, and two display-order values.
 */
using SQLite;

namespace ralmemex.Models
{
    public class BookingAttachments
    {
        /// <summary>
        /// Without AutoIncrement, Id is not generated on insert.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } //unique id number
        public string Title {  get; set; }
        public string Detail { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public int? ParentId { get; set; } // Foreign key reference to Booking
        public byte[] AttachedImage { get; set; }
        public int OrderDisplay { get; set; }
        public int AttachOrderDisplay { get; set; }
    }
}
