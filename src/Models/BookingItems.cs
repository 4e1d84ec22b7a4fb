/*
 * Row type for the BookingItems table, whose rows are fetched from the server one booking at a
 * time.
 */
using SQLite;

namespace ralmemex.Models
{
    public class BookingItems
    {
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        /// <summary>
        /// Holds a Booking.Id, and GetBookingItemsAsync requests items by that Id.
        /// </summary>
        public int BookingId { get; set; }
        public string? MachineType { get; set; }
        public string? LoadDesc { get; set; }
        public double ItemQty { get; set; }
        public double CarryLength { get; set; }
        public double CarryWidth { get; set; }
        public double CarryHeight { get; set; }
        public double CarryWeight { get; set; }
    }
}
