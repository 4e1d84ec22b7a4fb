/*
 * Fetches attachment rows through an async SQLite connection passed into the constructor.
 */
using SQLite;
using System;
using System.Threading.Tasks;
using ralmemex.Models;

namespace ralmemex.Services
{
    public partial class LocalService
    {
        readonly SQLiteAsyncConnection _asyncDb;

        public LocalService(SQLiteAsyncConnection db)
        {
            _asyncDb = db;
        }

        public async Task<BookingAttachments> GetAttachment(int id)
        {
            // FindAsync returns null when no row has this Id.
            var attachment = await _asyncDb.FindAsync<BookingAttachments>(i => i.Id == id);
            return attachment;
        }

    }
}
