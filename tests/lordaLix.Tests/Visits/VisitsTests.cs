/*
 * Each test signs a phone in against the class's shared ReplacementServer, then drives it in two
 * ways: Geo actions go through Visits.Page, and location fixes, network and GPS switches and taps
 * go through phone.Execute. The results are checked in the VISITS database, the server's request
 * log and app state. Visits.SignIn must come first, because it creates the bridge that Visits.Page
 * uses and the data directory that Visits.Db searches. Dispose runs after every test and resets
 * the process-wide sign-in state, so each test starts from a fresh phone.
 */
using System;
using System.IO;
using System.Linq;
using lordaLix.RT;
using lordaLix.Tests.SignIn;
using Xunit;

namespace lordaLix.Tests.Visits
{
    /// <summary>
    /// The jobs on the VISITS component database that the replacement server's offline app carries: app init and
    /// update, the geotrack entry at sign-in, sync on network back, location tracking, geofences, the GPS switch and
    /// Export Database; the Geo actions played through the plugin bridge as the page does.
    /// </summary>
    public class VisitsTests : IClassFixture<ReplacementServer>, IDisposable
    {
        /// <summary>
        /// Meta sent with the tracking actions; Fence differs only in its task, so AddFences and
        /// RemoveFence reach the fence task.
        /// </summary>
        const string Track = "{\"Component\":\"VISITS\",\"Task\":\"VISITTRACK\",\"Task_Type\":\"TASK\"}";
        const string Fence = "{\"Component\":\"VISITS\",\"Task\":\"VISITFENCE\",\"Task_Type\":\"TASK\"}";
        /// <summary>
        /// xUnit creates one fixture for the whole class, so Requests also holds the earlier tests'
        /// requests; tests compare counts or look for a matching entry rather than expecting an
        /// exact log.
        /// </summary>
        readonly ReplacementServer server;

        public VisitsTests(ReplacementServer server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            SignInPhone.Reset();
            // The environment variable is process-wide, so it is cleared here to keep it from
            // reaching later tests.
            Environment.SetEnvironmentVariable("LORDALIX_GPS", null);
        }

        [Fact]
        public void SignIn_StoresTheComponentDbWithItsUpdateAndTheGeotrackEntry_AndTheNextSignInRunsTheStoredActions()
        {
            var phone = Visits.SignIn(server, out string data);
            string db = Visits.Db(data);
            // Counted before the second start because the shared log already has downloads from
            // this and earlier sign-ins; the final assertion expects exactly one more.
            int downloads = server.Requests.Count(r => r.StartsWith("POST /vwserviceapi/VISITS/visit_download "));

            // A second start on the same data directory is the "next sign-in"; phone still refers
            // to the first phone, so the log check below reads the first phone's log.
            SignInPhone.Start(data, out _);

            Assert.Equal("visits_seed_1", Visits.Scalar(db, "SELECT update_id FROM db_update"));
            Assert.Equal(300.0, Visits.Scalar(db, "SELECT radius_m FROM visit WHERE visit_id = 'V2'"));
            // One row after two starts: the stored update is not applied a second time.
            Assert.Equal(1L, Visits.Count(db, "SELECT COUNT(*) FROM db_update"));
            // The geotrack entry is stored in the System.db3 file, not in visits.db.
            Assert.Equal("LOGIN_asha", Visits.Scalar(Directory.GetFiles(data, "System.db3", SearchOption.AllDirectories).Single(), "SELECT tracker_id FROM geotrack_task"));
            Assert.DoesNotContain(phone.Log, l => l.Contains("Object reference not set"));
            Assert.Equal(downloads + 1, server.Requests.Count(r => r.StartsWith("POST /vwserviceapi/VISITS/visit_download ")));
        }

        [Fact]
        public void NetworkBack_UploadsTheQueuedPoint_ConfirmsAndPurgesIt()
        {
            var phone = Visits.SignIn(server, out string data);
            string db = Visits.Db(data);
            // Start, one fix, stop: this leaves exactly one SYNC point to be synced.
            Visits.Page(phone, "Geo", "StartTracking", Track, "{\"tracker_id\":\"SYNC\"}");
            phone.Execute("fix 12.9751,77.6061");
            Visits.Page(phone, "Geo", "StopAllTracking", Track, "{}");

            // Switching the network off and on is what triggers the sync.
            phone.Execute("network off");
            phone.Execute("network on");
            // After the upload no row may keep status '1'. The loop then waits up to 5 s per pass
            // for every row to reach '3', toggling the network again between passes, at most three
            // times.
            Assert.True(Visits.Until(phone, () => Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE status = '1'") == 0));
            // The sync thread confirms on every third pass.
            for (int pass = 0; pass < 3 && !Visits.Until(phone, () => Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE status <> '3'") == 0, 5); pass++)
            {
                phone.Execute("network off");
                phone.Execute("network on");
            }

            // Checked again because the loop can also end after three failed passes.
            Assert.Equal(0L, Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE status <> '3'"));
            Assert.Contains(server.Requests, r => r.StartsWith("POST /vwserviceapi/VISITS/visit_upload -> 200"));
            Assert.Contains(server.Requests, r => r.StartsWith("POST /vwserviceapi/VISITS/visit_confirm -> 200"));
            // Purged: no SYNC point with a latitude is left.
            Assert.Equal(0L, Visits.Count(db, "SELECT COUNT(*) FROM visit_track WHERE tracker_id = 'SYNC' AND lat IS NOT NULL"));
        }

        [Fact]
        public void NetworkBack_UploadRefused_KeepsTheRowWithItsError()
        {
            // This server is separate from the fixture; its services.json has no visit_upload
            // entry, and the using block disposes it.
            using (var refusing = ReplacementServer.With((file, json) =>
            {
                if (file == "services.json")
                    ((Newtonsoft.Json.Linq.JArray)json["services"]).Where(s => (string)s["service"] == "visit_upload").ToList().ForEach(s => s.Remove());
            }))
            {
                var phone = Visits.SignIn(refusing, out string data);
                string db = Visits.Db(data);
                Visits.Page(phone, "Geo", "StartTracking", Track, "{\"tracker_id\":\"FAIL\"}");
                phone.Execute("fix 12.9751,77.6061");
                Visits.Page(phone, "Geo", "StopAllTracking", Track, "{}");

                phone.Execute("network off");
                phone.Execute("network on");

                Assert.True(Visits.Until(phone, () => Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE upl_ex LIKE 'Error While File Uploading On Sync%'") > 0));
                // The upload request is logged with HTTP 200 even though the row records an error,
                // so the error is found from the answer's content and not from the status code.
                Assert.Contains(refusing.Requests, r => r.StartsWith("POST /vwserviceapi/VISITS/visit_upload -> 200"));
                // Neither '3' nor '2' is reached: the row stays unsynced.
                Assert.Equal(0L, Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE status = '3'"));
                Assert.Equal(0L, Visits.Count(db, "SELECT COUNT(*) FROM sync_status WHERE status = '2'"));

                // Another network toggle must send a further upload, which shows the kept row is
                // retried.
                int sent = refusing.Requests.Count(r => r.StartsWith("POST /vwserviceapi/VISITS/visit_upload"));
                phone.Execute("network off");
                phone.Execute("network on");
                Assert.True(Visits.Until(phone, () => refusing.Requests.Count(r => r.StartsWith("POST /vwserviceapi/VISITS/visit_upload")) > sent));
            }
        }

        [Fact]
        public void StartTracking_TwoFixesWriteTwoPoints_StopTrackingEndsIt()
        {
            var phone = Visits.SignIn(server, out string data);
            string db = Visits.Db(data);
            // Ends any tracking already running, so only the TWO tracker's rows are counted.
            Visits.Page(phone, "Geo", "StopAllTracking", Track, "{}");

            string started = Visits.Page(phone, "Geo", "StartTracking", Track, "{\"tracker_id\":\"TWO\"}");
            phone.Execute("fix 12.9760,77.6070");
            string stopped = Visits.Page(phone, "Geo", "StopTracking", Track, "{}");
            // This fix arrives after StopTracking; its latitude 12.977 must not appear in the
            // table.
            phone.Execute("fix 12.9770,77.6080");

            Assert.Contains("\"StatusName\":\"OK\"", started);
            Assert.Contains("\"StatusName\":\"OK\"", stopped);
            // Two rows are expected although only one fix arrives while the tracker runs.
            Assert.Equal(2L, Visits.Count(db, "SELECT COUNT(*) FROM visit_track WHERE tracker_id = 'TWO'"));
            Assert.Equal(0L, Visits.Count(db, "SELECT COUNT(*) FROM visit_track WHERE tracker_id = 'TWO' AND lat = 12.977"));
        }

        [Fact]
        public void GetLocationTime_AnswersTheFixTime()
        {
            var phone = Visits.SignIn(server, out _);

            string answer = Visits.Page(phone, "Geo", "GetLocationTime", Track, "{\"prov\":\"gps\"}");
            // The data is a bare JSON string rather than an object, so no provider is given and
            // the default path answers.
            string byDefault = Visits.Page(phone, "Geo", "GetLocationTime", Track, "\"\"");

            // The time must be a UTC timestamp to the second, ending in Z.
            Assert.Matches("\"StatusName\":\"OK\",\"Data\":\\{\"locutctime\":\"\\d{4}-\\d\\d-\\d\\dT\\d\\d:\\d\\d:\\d\\dZ\"\\}", answer);
            Assert.Contains("\"StatusName\":\"OK\",\"Data\":{\"locutctime\":", byDefault);
        }

        [Fact]
        public void AddFences_EnterAndExitRunTheFenceTasks_RemoveFenceStopsOne()
        {
            var phone = Visits.SignIn(server, out string data);
            string db = Visits.Db(data);

            // Plan P1 is expected to create both fences, V1 and V2, in that order.
            string added = Visits.Page(phone, "Geo", "AddFences", Fence, "{\"_hseg\":{\"plan_id\":\"P1\"}}");
            // The two fixes are expected to log an enter and then an exit for V1.
            phone.Execute("fix 12.9751,77.6061");
            phone.Execute("fix 12.9700,77.5900");
            string removed = Visits.Page(phone, "Geo", "RemoveFence", Fence, "{\"fence_prop_task_data\":{\"_hseg\":{\"visit_id\":\"V2\"}}}");

            Assert.Contains("\"StatusName\":\"OK\",\"Data\":{\"created_fence_ids\":[\"V1\",\"V2\"]}", added);
            // Until keeps pumping the phone, because the fence log rows can appear only on later
            // pumps.
            Assert.True(Visits.Until(phone, () => Visits.Count(db, "SELECT COUNT(*) FROM visit_fence_log WHERE visit_id = 'V1'") == 2));
            // Ordered by rowid, so this checks the order of the events and not only their number.
            Assert.Equal("enter,exit", Visits.Scalar(db, "SELECT group_concat(event) FROM (SELECT event FROM visit_fence_log ORDER BY rowid)"));
            Assert.Contains("\"StatusName\":\"OK\"", removed);
            Assert.Equal("removed", Visits.Scalar(db, "SELECT fence_state FROM visit WHERE visit_id = 'V2'"));
            // The implementation's Regions dictionary is checked too, so the removal reaches the
            // live geofences as well as the database.
            Assert.False(((Geofence.Plugin.GeofenceImplementation)Geofence.Plugin.CrossGeofence.Current).Regions.ContainsKey("V2"));
        }

        [Theory]
        [InlineData("NOPE", "VISITFENCE", "\"StatusName\":\"APP_HANDLED_EX\"", "No Database found!")]
        [InlineData("VISITS", "NOSUCH", "\"StatusName\":\"OK\"", "\"created_fence_ids\":[]")]
        public void AddFences_NoDatabaseOrUnknownTask_AnswersAsTheExecutorDecides(string component, string task, string status, string data)
        {
            var phone = Visits.SignIn(server, out _);

            // An unknown component has no database and gets APP_HANDLED_EX; a known component with
            // an unknown task gets OK with an empty id list.
            string answer = Visits.Page(phone, "Geo", "AddFences", "{\"Component\":\"" + component + "\",\"Task\":\"" + task + "\",\"Task_Type\":\"TASK\"}", "{\"_hseg\":{\"plan_id\":\"P1\"}}");

            Assert.Contains(status, answer);
            Assert.Contains(data, answer);
        }

        [Fact]
        public void GpsOffThenOn_TheProviderReceiverRearmsAndRestartsTheStoredTrackers()
        {
            var phone = Visits.SignIn(server, out _);
            // Gives the phone a location fix before GPS is switched off.
            phone.Execute("fix 12.9751,77.6061");

            phone.Execute("gps off");
            // Read while GPS is off, because switching it back on clears the flag.
            bool armed = AppManager.Gps_location_first;
            phone.Execute("gps on");

            Assert.True(armed);
            Assert.False(AppManager.Gps_location_first);
            // Set after GPS returns: the stored trackers have been restarted.
            Assert.True(AppManager.Is_GeoTracker_running);
        }

        [Fact]
        public void ExportDatabase_WritesTheComponentDbAsCsvAndSharesIt()
        {
            var phone = Visits.SignIn(server, out _);
            // Opens the menu first so that the DBExportStack tap target is on screen.
            phone.Execute("menu");

            string screen = phone.Execute("tap DBExportStack");

            // The share step shows up on screen as a chooser intent.
            Assert.Contains("(intent: android.intent.action.CHOOSER", screen);
            Assert.DoesNotContain("busy", screen);
            // The CSV holds a "visit" section: the table name on its own line and then its header.
            // Carriage returns are removed so the check works with either line ending.
            Assert.Contains("\nvisit\nvisit_id,plan_id,place,phone,center_lat,center_lng,radius_m,fence_state\n", File.ReadAllText(AppManager.CSVFilePath).Replace("\r", ""));
        }
    }
}
