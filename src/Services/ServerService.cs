/*
 * Moves data between the local SQLite tables and the portal's web API. Each sync method except
 * admin sync first needs a stored profile with a UserId and checks for internet access. It then
 * posts local rows, clears the matching tables only if the post succeeded, and downloads fresh
 * rows. Downloads are inserted through a second connection to the same database file, while reads,
 * clears and error logging go through LocalService. Results come back as the strings "Success" or
 * "Error" rather than exceptions, and most failures are written to the Error table.
 */
using ralmemex.Models;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Net;
using System.Text;
namespace ralmemex.Services
{
    public class ServerService
    {

        /// <summary>
        /// Second connection to the same file, used for bulk inserts of downloaded rows.
        /// </summary>
        private readonly SQLiteConnection _db;
        /// <summary>
        /// Read from an environment variable once, when the class is first used, and falls back to
        /// the default host.
        /// </summary>
        private static string BaseUrl = Environment.GetEnvironmentVariable("RALMEMEX_PORTAL_URL") ?? "https://portal.example";
        private static string FaultBaseUrl = Environment.GetEnvironmentVariable("RALMEMEX_ALERTS_URL") ?? "https://alerts.portal.example";
        /// <summary>
        /// Static, so every constructor call replaces both clients, and all instances share
        /// whichever were created last.
        /// </summary>
        private static HttpClient client;
        private static HttpClient clientFaults;
        private readonly LocalService localDataService;
        NetworkAccess accessType = Connectivity.Current.NetworkAccess;
        public ServerService(LocalService localservice)
        {
            localDataService = localservice; 
            _db = new SQLiteConnection(Constants.DatabasePath);
            client = new HttpClient();
            client.BaseAddress = new Uri(BaseUrl);
            clientFaults = new HttpClient();
            clientFaults.BaseAddress = new Uri(FaultBaseUrl);
        }

        public async Task<string> syncFaultsAsync()
        {
            string returnresult = "Error";
            var profile = await localDataService.GetProfile();
            // With no profile or no UserId the method returns "Error". Offline it returns
            // "Success" without sending anything, so the faults stay stored for the next online
            // sync.
            if (profile != null)
            {
                var UserId = profile.UserId;
                if (UserId != null)
                {
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        // If the post fails, the faults stay in the table and are sent again on
                        // the next sync.
                        if (await postFaultsAsync() != "Success") return returnresult;
                        // Faults are not downloaded back, so the table stays empty after a
                        // successful sync.
                        localDataService.ClearFaults();
                    }
                    returnresult = "Success";
                }
            }
            return returnresult;
        }
        public async Task<string> syncWorkDataAsync()
        {
            string returnresult = "Error";
            try
            {
                var profile = await localDataService.GetProfile();
                if (profile != null)
                {
                    var UserId = profile.UserId;
                    if (UserId != null)
                    {
                        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                        {
                            // ClearWorkHours also empties StampHoursLog, which GetStampHoursAsync
                            // then refills for this user.
                            if (await postStampHoursAsync() != "Success") return returnresult;
                            localDataService.ClearWorkHours();
                            // This call's result is ignored, so a failed download still returns
                            // "Success" with an empty log.
                            await GetStampHoursAsync(UserId);
                        }
                        returnresult = "Success";
                    }
                }
                return returnresult;
            }
            catch (Exception ex)
            {
                // Exceptions are written only to the console, not to the Error table, and "Error"
                // is returned.
                Console.WriteLine("error: syncWorkDataAsync");

            }
            return returnresult;
        }
        public async Task<string> syncBookingDataAsync()
        {
            string returnresult = "Error";
            var profile = await localDataService.GetProfile();
            if (profile != null)
            {
                var UserId = profile.UserId;
                if (UserId != null)
                {
                    if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
                    {
                        // All bookings are posted, not only the driver's ones. Clearing waits for
                        // a successful post because Booking Ids are server keys, and the refill
                        // would collide with any rows left behind.
                        if (await postBookingsAsync() != "Success") return returnresult;
                        localDataService.ClearBookings();
                        // This call's result is ignored, so a failed download still reports
                        // "Success" with an empty Booking table.
                        await GetBookingsAsync(UserId);
                    }
                    returnresult = "Success";
                }
            }

            return returnresult;
        }
        public async Task<string> syncAdminAsync()
        {
            // There is no profile check here. Offline, the method returns "Success" and keeps the
            // current reference data.
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                // Clearing first is needed because these tables key on server Ids, and InsertAll
                // throws on a duplicate.
                localDataService.ClearAdmin();
                // Each download logs its own failure, but the results are ignored, so a partial
                // refresh still returns "Success".
                await GetAssetsAsync();
                await GetWorkflowAsync();
                await GetChecklistAsync();
                await GetKeywordsAsync();
            }
            return "Success";
        }
        public async Task<string> postBookingsAsync()
        {
            string returnresult = "Error";
            try
            {
                var bookings = await localDataService.GetAllBookingsServer();
                // An empty table counts as success, and no request is made.
                if (bookings.Count() > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(bookings), Encoding.UTF8, "application/json");
                    // The whole table is sent as one JSON array. The leading slash resolves the
                    // path from the root of BaseUrl.
                    var response = await client.PostAsync("/api/MAUIBookings", content);

                    // A failed status is logged and returns "Error", so the caller keeps the local
                    // bookings.
                    if (!response.IsSuccessStatusCode)
                    {
                        localDataService.LogError("Error: PostAllBookings");
                        return returnresult;
                    }
                }
                returnresult = "Success";
            }
            catch (Exception)
            {
            }
            // Exceptions such as network failures are swallowed, and the method returns "Error".
            return returnresult;
        }
        public async Task<string> postStampHoursAsync()
        {
            string returnresult = "Error";
            try
            {
                var stamphours = await localDataService.GetAllStampHours();

                // Same contract as postBookingsAsync: an empty table means success, a failed
                // status is logged, and an exception yields "Error".
                if (stamphours.Count() > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(stamphours), Encoding.UTF8, "application/json");
                    var response = await client.PostAsync("/api/MAUIStampHours", content);

                    if (!response.IsSuccessStatusCode)
                    {
                        localDataService.LogError("Error: PostAllStamphours");
                        return returnresult = "Error";
                    }
                }
                returnresult = "Success";
            }
            catch (Exception e)
            {
                returnresult = "Error";
            }
            return returnresult;
        }
        public async Task<string> postFaultsAsync()
        {
            string returnresult = "Error";
            try
            {
                var faults = await localDataService.GetAllFaults();
                if (faults.Count() > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(faults), Encoding.UTF8, "application/json");
                    // Faults go to the separate alerts host through clientFaults.
                    var response = await clientFaults.PostAsync("/api/MAUIAlerts", content);

                    if (!response.IsSuccessStatusCode)
                    {

                        localDataService.LogError("Error: GetAllFaults");
                        return returnresult;
                    }
                }
                returnresult = "Success";
            }
            catch (Exception)
            {
            }
            return returnresult;
        }
        public async Task<string> GetBookingsAsync(string UserId)
        {
            string returnresult = "Error";
            try
            {
                // GetStringAsync throws on a failed status, so any HTTP, parse or insert failure
                // lands in the catch and is logged.
                var content = await client.GetStringAsync("/api/MAUIBookings/" + UserId);
                List<Booking> booking = JsonConvert.DeserializeObject<List<Booking>>(content);
                // Inserted in one transaction, so a single Id already in Booking makes the whole
                // batch fail; syncBookingDataAsync clears the table first for this reason.
                _db.InsertAll(booking, true);
                return returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                return returnresult;
            }

        }
        public async Task<string> GetBookingItemsAsync(string UserId)
        {
            string returnresult = "Error";
            // Requests items only for bookings whose WithDriver is "yes", one call per booking.
            var bookings = await localDataService.GetAllBookings();
            foreach (var booking in bookings)
            {
                try
                {
                    var content = await client.GetStringAsync("/api/MAUIBookingItems/" + booking.Id.ToString());
                    List<BookingItems> bookingitems = JsonConvert.DeserializeObject<List<BookingItems>>(content);
                    _db.InsertAll(bookingitems, true);
                    // The result reflects only the last booking. If booking 1 fails and booking 2
                    // loads, the method returns "Success"; with no bookings it stays "Error".
                    returnresult = "Success";
                }
                catch (Exception e)
                {
                    // A failure for one booking is logged, and the loop carries on with the next.
                    localDataService.LogError(e.Message);
                    returnresult = "Error";
                }
            }
            return returnresult;
        }
        public async Task<string> GetStampHoursAsync(string UserId)
        {
            string returnresult = "Error";
            try
            {
                var content = await client.GetStringAsync("/api/MAUIStampHours/" + UserId);
                // The reply is read as StampHoursLog rows, not StampHours, so downloads fill the
                // log table.
                List<StampHoursLog> wrklog = JsonConvert.DeserializeObject<List<StampHoursLog>>(content);
                _db.InsertAll(wrklog, true);
                returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                returnresult = "Error";
            }
            return returnresult;
        }
        public async Task<string> GetAssetsAsync()
        {
            string returnresult = "Error";
            try
            {
                // Assets, workflows, checklists and keywords are each downloaded whole, with no
                // user filter. A duplicate Id makes InsertAll throw, and that error is logged.
                var content = await client.GetStringAsync("/api/MAUIAssets");
                List<Asset> assets = JsonConvert.DeserializeObject<List<Asset>>(content);
                _db.InsertAll(assets, true);
                returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                returnresult = "Error";
            }
            return returnresult;
        }
        public async Task<string> GetWorkflowAsync()
        {
            string returnresult = "Error";
            try
            {
                var content = await client.GetStringAsync("/api/MAUIWorkFlows");
                List<WorkFlow> workflow = JsonConvert.DeserializeObject<List<WorkFlow>>(content);
                _db.InsertAll(workflow, true);
                returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                returnresult = "Error";
            }
            return returnresult;
        }
        public async Task<string> GetChecklistAsync()
        {
            string returnresult = "Error";
            try
            {
                var content = await client.GetStringAsync("/api/MAUIChecklists");
                List<Checklist> checklist = JsonConvert.DeserializeObject<List<Checklist>>(content);
                _db.InsertAll(checklist, true);
                returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                returnresult = "Error";
            }
            return returnresult;
        }
        public async Task<string> GetKeywordsAsync()
        {
            string returnresult = "Error";
            try
            {
                var content = await client.GetStringAsync("/api/MAUIKeywords");
                List<Keyword> keywords = JsonConvert.DeserializeObject<List<Keyword>>(content);
                _db.InsertAll(keywords, true);
                return returnresult = "Success";
            }
            catch (Exception e)
            {
                localDataService.LogError(e.Message);
                return returnresult;
            }
        }
        public async Task<ReturnLoginUser> Login(string username, string password)
        {
            try
            {
                var loginUser = new LoginUser()
                {
                    UserName = username,
                    Password = password,
                };
                // The credentials are posted as a JSON LoginUser body.
                var content = new StringContent(JsonConvert.SerializeObject(loginUser), Encoding.UTF8, "application/json");
                var response = await client.PostAsync("/api/MAUIPeople", content);

                // A failed status is logged but does not end the method. The body is still parsed,
                // and a second Fail entry follows if its LoginStatus is not "Success".
                if (!response.IsSuccessStatusCode)
                {
                    localDataService.LogError("Fail: User " + username + " login " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                }

                // An empty body deserializes to null, so reading LoginStatus throws and the catch
                // builds a Fail result.
                var loginresult = JsonConvert.DeserializeObject<ReturnLoginUser>(response.Content.ReadAsStringAsync().Result);
                ReturnLoginUser returndata = new ReturnLoginUser();

                // Only the exact string "Success" counts. Any other status becomes "Fail", though
                // the name and id from the reply are still copied.
                if (loginresult.LoginStatus == "Success")
                {
                    returndata.UserName = loginresult.UserName;
                    returndata.UserId = loginresult.UserId;
                    returndata.LoginStatus = "Success";
                    // Successful logins are also recorded through LogError, with the time
                    // formatted as dd/MM/yyyy HH:mm.
                    localDataService.LogError("Success: User " + username + " login " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                }
                else
                {
                    returndata.UserName = loginresult.UserName;
                    returndata.UserId = loginresult.UserId;
                    returndata.LoginStatus = "Fail";
                    localDataService.LogError("Fail: User " + username + " login " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                }

                return returndata;
            }
            catch (Exception)
            {
                // Any exception yields a Fail result whose name and id are both the literal "No
                // Name".
                ReturnLoginUser returndata = new ReturnLoginUser();
                returndata.UserName = "No Name";
                returndata.UserId = "No Name";
                returndata.LoginStatus = "Fail";
                localDataService.LogError("Fail: User " + username + " login " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"));
                return returndata;
            }

        }
       

    }
}
