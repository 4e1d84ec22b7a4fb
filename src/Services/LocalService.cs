/*
 * Wraps one synchronous SQLite connection to the app database and offers typed reads, inserts,
 * updates and bulk deletes over the model tables. The constructor opens the connection and creates
 * any missing tables, so every method assumes the schema exists. Methods that return Task await no
 * I/O and run synchronously, so the task they return is already complete. ServerService uses the
 * Get methods to collect rows to post, and the Clear methods to empty tables before refilling them
 * from the server.
 */
using ralmemex.Models;
using SQLite;
namespace ralmemex.Services
{
    public partial class LocalService
    {
        /// <summary>
        /// Opened once in the constructor and shared by every method.
        /// </summary>
        private readonly SQLiteConnection _db;

        public LocalService() : this(new SQLiteAsyncConnection(Constants.DatabasePath))
        {
            _db = new SQLiteConnection(Constants.DatabasePath);
            // CreateTables only adds tables that are missing, so existing rows survive a restart.
            // Each table is named after its class, and the DELETE statements below rely on those
            // names.
            _db.CreateTables(CreateFlags.None, typeof(Asset), typeof(Booking), typeof(BookingAttachments), typeof(BookingItems), typeof(Checklist),
                typeof(ChecklistData), typeof(Error), typeof(Fault), typeof(Keyword), typeof(Prestart), typeof(Profile), typeof(Signature),
                typeof(StampHours), typeof(StampHoursLog), typeof(WorkFlow), typeof(WorkFlowStamp));
        }
        #region Bookings
        public async Task<IEnumerable<Booking>> GetAllBookings()
        {
            // The comparison runs in SQLite and is case-sensitive, so "Yes" is excluded.
            return _db.Table<Booking>().Where(x => x.WithDriver == "yes").ToList();
        }
        public async Task<IEnumerable<Booking>> GetAllBookingsServer()
        {
            // Every booking, whatever its WithDriver value; this is the set postBookingsAsync
            // uploads.
            return _db.Table<Booking>().ToList();
        }
        #endregion

        #region Fault
        public async Task<IEnumerable<Fault>> GetAllFaults()
        {
            return _db.Table<Fault>().ToList();
        }
        #endregion

        #region
        public async Task<IEnumerable<StampHours>> GetAllStampHours()
        {
            // SQLite sorts nulls lowest, so rows with a null WorkDate come last in this descending
            // order.
            return _db.Table<StampHours>().OrderByDescending(x => x.WorkDate).ToList();
        }
        public async Task<IEnumerable<StampHoursLog>> GetAllStampHoursLog()
        {
            return _db.Table<StampHoursLog>().OrderByDescending(x => x.start).ToList();
        }
        #endregion

        #region Checklist
        public async Task<IEnumerable<Checklist>> GetAllChecklist(string category)
        {
            // Matches the category exactly and orders by Checklistpos.
            return _db.Table<Checklist>().Where(x => x.ChecklistCategory == category).OrderBy(x => x.Checklistpos).ToList();
        }

        public async Task<WorkFlow> GetWorkflow(int id)
        {
            // Returns null when no row has this id.
            return _db.Table<WorkFlow>().Where(x => x.id == id).FirstOrDefault();
        }
        public async Task<int>GetAsset()
        {
            // Returns the number of Vehicle assets; the ordering has no effect on the count.
            return _db.Table<Asset>().Where(x => x.AssetType == "Vehicle").OrderBy(x=>x.DisplayOrder).Count();
        }
        public async Task<IEnumerable<Checklist>> GetAllchecklist()
        {
            return _db.Table<Checklist>().OrderBy(x => x.Checklistpos).ToList();
        }
        #endregion

        #region Asset
        public async Task<IEnumerable<Asset>> GetAllAsset()
        {
            // A null DisplayOrder sorts first in ascending order.
            return _db.Table<Asset>().OrderBy(x => x.DisplayOrder).ToList();
        }
        public async Task<IEnumerable<Asset>> GetAssetVehicles()
        {
            return _db.Table<Asset>().Where(x => x.AssetType == "Vehicle").OrderBy(x => x.DisplayOrder).ToList();
        }
        public async Task<IEnumerable<Asset>> GetAssetTrailers()
        {
            return _db.Table<Asset>().Where(x => x.AssetType == "Trailer").OrderBy(x => x.DisplayOrder).ToList();
        }
        public async Task<IEnumerable<Asset>> GetAssetDollys()
        {
            return _db.Table<Asset>().Where(x => x.AssetType == "Dolly").OrderBy(x => x.DisplayOrder).ToList();
        }
        #endregion

        #region Error
        public void LogError(string ErrorDetail)

        {
            // DateTime.Now converts implicitly to a DateTimeOffset carrying the device's local
            // offset; AutoIncrement fills in Id.
            var error = new Error() { ErrorDetail = ErrorDetail, ErrorDate = DateTime.Now };
            _db.Insert(error);
        }
        #endregion

        #region Profile
        public async Task<int> InsertProfile(string UserName, string UserId)
        {
            var profile = new Profile()
            {
                UserName = UserName,
                UserId = UserId,

            };
            return  _db.Insert(profile);
        }
        public async Task<int> UpdateProfile(string UserName, string UserId)
        {
            // Needs an existing profile: with none, GetProfile returns null and the next line
            // throws NullReferenceException.
            var profile = await GetProfile();
            profile.UserName = UserName;
            profile.UserId = UserId;
            // Update matches on the profile's Id, so only that row changes.
            return _db.Update(profile);
        }
        public async Task<Profile> GetProfile()
        {
            // Takes the first row with no ordering, or returns null when the table is empty.
            return _db.Table<Profile>().FirstOrDefault();
        }
        public int UpdateProfile(Profile obj)
        {
            return _db.Update(obj);
        }
        #endregion

        #region Insert

        public async Task<int> InsertAllBookings(List<Booking> bookinglist)
        {
            // All rows go in one transaction. If any Id already exists, the insert throws and none
            // of the rows are kept.
            return _db.InsertAll(bookinglist,true);
        }
        public async Task<int> InsertSignature(Signature obj)
        {
            return _db.Insert(obj);
        }

        public int InsertBooking(Booking obj)
        {
            // Booking Id is not auto-incremented, so obj must carry an Id that is not already
            // stored.
            return _db.Insert(obj);
        }
        #endregion
        #region Update
        public int UpdateBooking(Booking obj)
        {
            // Matches on Id and returns 0 when no row has that Id.
            return _db.Update(obj);
        }
        #endregion

        #region Delete
        public int DeleteBooking(Booking obj)
        {
            return _db.Delete(obj);
        }
        #endregion

        #region Clear 

        public string ClearFaults()
        {
            // syncFaultsAsync calls this only after the faults were posted.
            _db.Execute("DELETE FROM Fault");
            return "Success";

        }
        public string ClearWorkHours()
        {
            // SQLite table names are case-insensitive, so "Stamphours" matches the StampHours
            // table.
            _db.Execute("DELETE FROM Stamphours");
            _db.Execute("DELETE FROM StamphoursLog");
            return "Success";

        }
        public string ClearBookings()
        {
            // Bookings, their items and signatures are cleared together before GetBookingsAsync
            // refills Booking.
            _db.Execute("DELETE FROM Booking");
            _db.Execute("DELETE FROM BookingItems");
            _db.Execute("DELETE FROM Signature");
            return "Success";

        }
        public string ClearAdmin()
        {
            // Empties the server-supplied reference tables before syncAdminAsync refetches them;
            // the local Error log is emptied here too.
            _db.Execute("DELETE FROM Asset");
            _db.Execute("DELETE FROM Checklist");
            _db.Execute("DELETE FROM Error");
            _db.Execute("DELETE FROM Keyword");
            _db.Execute("DELETE FROM WorkFlow");
            return "Success";

        }
        public string ClearTableData()
        {
            // Covers every table the other Clear methods empty, plus ChecklistData, Profile and
            // WorkFlowStamp. Once Profile is gone, the sync methods return "Error" until a profile
            // is inserted again.
            _db.Execute("DELETE FROM Asset");
            _db.Execute("DELETE FROM Booking");
            _db.Execute("DELETE FROM BookingItems");
            _db.Execute("DELETE FROM ChecklistData");
            _db.Execute("DELETE FROM Checklist");
            _db.Execute("DELETE FROM Error");
            _db.Execute("DELETE FROM Fault");
            _db.Execute("DELETE FROM Keyword");
            _db.Execute("DELETE FROM Profile");
            _db.Execute("DELETE FROM Signature");
            _db.Execute("DELETE FROM Stamphours");
            _db.Execute("DELETE FROM WorkFlow");
            _db.Execute("DELETE FROM WorkFlowStamp");
            _db.Execute("DELETE FROM StamphoursLog");
            return "Success";

        }
        #endregion
    }
}
