using SQLite;
using System;
using System.Threading.Tasks;
using ralmemex.Models;

namespace ralmemex.Services
{
    public class LocalService
    {
        readonly SQLiteAsyncConnection _db;

        public LocalService(SQLiteAsyncConnection db)
        {
            _db = db;
        }

        /// <summary>
        /// Returns the first row whose Id matches, or null when no row matches; the page reads
        /// fields from the result without a null check.
        /// </summary>
        public async Task<BookingAttachments> GetAttachment(int id)
        {
            var attachment = await _db.FindAsync<BookingAttachments>(i => i.Id == id);
            return attachment;
        }

    }
}
