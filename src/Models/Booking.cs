/*
 * Row type for the Booking table. Booking sync fills it from the server's booking list for the
 * user and later posts it back whole.
 */
using SQLite;

namespace ralmemex.Models
{
    public class Booking
    {
        /// <summary>
        /// Id is not auto-incremented, so it comes from the server. Inserting a row whose Id
        /// already exists fails, which is why bookings are cleared before a refetch.
        /// </summary>
        [SQLite.PrimaryKey]
        public int Id { get; set; }
        public int BookingStatusOrder { get; set; }
        public string? BookingColour { get; set; }
        public string? BookingTextColour { get; set; }
        public string? BookingStatus { get; set; }
        public string? BookingDriverStatus { get; set; }
        public string? MAUIBookingDetail { get; set; }
        public string? CompletionNotes { get; set; }
        public string? Vehicle { get; set; }
        public string? Trailer { get; set; }
        public string? Dolly { get; set; }
        public string? DelayTo { get; set; }
        public string? DelayToReason { get; set; }
        public string? DelayFrom { get; set; }
        public string? DelayFromReason { get; set; }
        /// <summary>
        /// GetAllBookings keeps only rows where this is exactly "yes".
        /// </summary>
        public string? WithDriver { get; set; }
        public string? BookingOpenClosed { get; set; }
        public string? LoadConfirmation { get; set; }
        public string? BookingPickupPhone { get; set; }
        public string? BookingDropoffPhone { get; set; }
    }
}
