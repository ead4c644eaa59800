/*
 * Exercises the add-in's backend-facing services against a disposable Backend whose products and
 * family files each test seeds first. Each test seeds the Backend, calls Config.Setup, then runs a
 * service, command or event handler and checks the product model, the local GARSATRO data folder
 * or static results. The tests share static state: Config's product model and document, the
 * ShowTimestamps handler's static fields and the folder from AddIn.DataPath. So each test resets
 * or restores what it changes. Work that ends in the background is awaited by polling for up to
 * ten seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalviRen.auth;
using CalviRen.commands;
using CalviRen.dtos;
using CalviRen.externalEventHandler;
using CalviRen.garsatroProductModel;
using CalviRen.http;
using CalviRen.sharedParameter;
using CalviRen_UI.utils;
using TalteNex.Basics.auth;
using Xunit;

namespace CalviRen.Tests
{
    public class BackendTests
    {
        private const string FAMILIES = "RevitFamilies/2023/GARSATRO/";
        private static readonly DateTime March1 = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Article names in the model's order, so the array assertions also check that loading
        /// keeps the order in which the Backend was seeded.
        /// </summary>
        private static string[] Articles(ICableTrayProductModel model) => model.Collection.Products.Select(p => p.article).ToArray();

        [Fact]
        public async Task StartUp_loads_the_products_and_syncs_the_family_files()
        {
            string local = AddIn.DataPath("GARSATRO");
            bool existed = Directory.Exists(local);
            // Files this test can create locally; when the folder already existed, only these are
            // deleted in the finally block, so other files there survive.
            string[] mine = { "RB 60.rfa", Path.Combine("sub", "KR 60.rfa"), "Types.csv", "notes.txt" };
            using (Backend backend = new Backend())
            {
                try
                {
                    backend.SetProducts(("RL 60", 100, March1), ("RL 110", 200, March1));
                    // SetFile returns the path of the Backend's copy of the file, which is deleted
                    // further down to take RB 60 off the Backend.
                    string removed = backend.SetFile(FAMILIES + "RB 60.rfa", "rb 60");
                    backend.SetFile(FAMILIES + "sub/KR 60.rfa", "kr 60");
                    backend.SetFile(FAMILIES + "Types.csv", "a;b");

                    Config.Setup();
                    await DataService.LoadDataFromTableStorage();
                    Assert.Equal(new[] { "RL 60", "RL 110" }, Articles(Config.ProductModel));
                    // The second tuple value becomes the width: RL 110 was seeded with 200, so the
                    // product at index 1 must carry 200.
                    Assert.Equal(200, Config.ProductModel.Collection.Products[1].width);

                    await GalnerelService.SyncGARSATROFiles();
                    Assert.Equal("rb 60", File.ReadAllText(Path.Combine(local, "RB 60.rfa")));
                    Assert.Equal("kr 60", File.ReadAllText(Path.Combine(local, "sub", "KR 60.rfa")));
                    Assert.Equal("a;b", File.ReadAllText(Path.Combine(local, "Types.csv")));

                    File.WriteAllText(Path.Combine(local, "notes.txt"), "not a family file"); // neither .rfa nor .csv
                    File.Delete(removed);
                    await GalnerelService.SyncGARSATROFiles();
                    // After RB 60 left the Backend, the second sync removes its local copy but
                    // keeps KR 60 and Types.csv, which are still served, and keeps notes.txt too.
                    Assert.False(File.Exists(Path.Combine(local, "RB 60.rfa")));
                    Assert.True(File.Exists(Path.Combine(local, "sub", "KR 60.rfa")));
                    Assert.True(File.Exists(Path.Combine(local, "Types.csv")));
                    Assert.True(File.Exists(Path.Combine(local, "notes.txt")));
                }
                finally
                {
                    // The whole folder is removed only when this test created it, so existing
                    // local data is left in place.
                    if (!existed && Directory.Exists(local)) Directory.Delete(local, true);
                    else foreach (string file in mine) File.Delete(Path.Combine(local, file));
                }
            }
        }

        [Fact]
        public void ApiTest_command_syncs_the_family_files_from_the_backend_in_the_settings()
        {
            string local = AddIn.DataPath("GARSATRO"), file = Path.Combine(local, "RB 60.rfa");
            bool existed = Directory.Exists(local);
            using (Backend backend = new Backend())
            {
                try
                {
                    backend.SetFile(FAMILIES + "RB 60.rfa", "rb 60");
                    string message = "";
                    // Running the command must succeed and point M2M.AuthConfig.ApiHost at this
                    // Backend; the file download it starts is still running when Execute returns,
                    // hence the wait below.
                    Assert.Equal(Result.Succeeded, new CmdApiTest().Execute(new ExternalCommandData(new Project().UiApp), ref message, new ElementSet()));
                    Assert.Equal(backend.Url, M2M.AuthConfig.ApiHost);

                    Stopwatch watch = Stopwatch.StartNew();
                    // Polls every 50 ms until the file exists and holds at least 5 bytes, the
                    // length of "rb 60", so a half-written file is not read; after 10 seconds it
                    // stops and lets the next assertion fail.
                    while ((!File.Exists(file) || new FileInfo(file).Length < 5) && watch.Elapsed.TotalSeconds < 10)
                        Thread.Sleep(50);
                    Assert.Equal("rb 60", File.ReadAllText(file));
                }
                finally
                {
                    if (!existed && Directory.Exists(local)) Directory.Delete(local, true);
                    else File.Delete(file);
                }
            }
        }

        [Fact]
        public async Task StartUp_with_a_refused_client_keeps_the_product_model()
        {
            // With a wrong client secret in the settings, loading must throw and must not replace
            // the product model.
            using (new Backend(clientSecretInSettings: "wrong"))
            {
                Config.Setup();
                CableTrayProductModel before = new CableTrayProductModel();
                Config.ProductModel = before;
                Exception e = await Assert.ThrowsAsync<Exception>(DataService.LoadDataFromTableStorage);
                Assert.Equal("Data invalid. Cannot load GALNEREL UI.", e.Message);
                // Same reference, not merely equal content: a refused load must not swap in a new
                // or emptied model.
                Assert.Same(before, Config.ProductModel);
            }
        }

        [Fact]
        public void ShowTimestamps_fetches_the_product_timestamps_and_the_family_files()
        {
            using (Backend backend = new Backend())
            {
                backend.SetProducts(("RL 60", 100, March1), ("RL 110", 200, March1.AddDays(1)));
                backend.SetFile(FAMILIES + "RB 60.rfa", "rb 60");
                backend.SetFile(FAMILIES + "sub/KR 60.rfa", "kr 60");
                Config.Setup();
                // Both static results are cleared first, so the poll below ends only on values
                // this Execute call produced.
                ExternalEventHandler_ShowTimestamps.DataTimestamps = null;
                ExternalEventHandler_ShowTimestamps.FileMetadata = null;

                new ExternalEventHandler_ShowTimestamps().Execute(new Project().UiApp);

                Stopwatch watch = Stopwatch.StartNew();
                while ((ExternalEventHandler_ShowTimestamps.DataTimestamps == null || ExternalEventHandler_ShowTimestamps.FileMetadata == null) && watch.Elapsed.TotalSeconds < 10)
                    Thread.Sleep(50);

                ArticleModificationTimestamp[] timestamps = ExternalEventHandler_ShowTimestamps.DataTimestamps;
                Assert.NotNull(timestamps);
                Assert.Equal(new[] { "RL 60", "RL 110" }, timestamps.Select(t => t.Article));
                // Compared in UTC because the returned timestamps may come back in another
                // DateTimeKind; RL 110 was seeded one day after RL 60.
                Assert.Equal(new[] { March1, March1.AddDays(1) }, timestamps.Select(t => t.Timestamp.ToUniversalTime()));
                Assert.NotNull(ExternalEventHandler_ShowTimestamps.FileMetadata);
                // Names are relative to the family folder with forward slashes and are sorted, so
                // the check does not depend on the order of the fetch.
                Assert.Equal(new[] { "RB 60.rfa", "sub/KR 60.rfa" }, ExternalEventHandler_ShowTimestamps.FileMetadata.Select(f => f.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public async Task Document_open_reports_outdated_data_and_reloads_the_products()
        {
            using (Backend backend = new Backend())
            {
                try
                {
                    // RL 60 changed 30 minutes before the fixed timestamp and RL 110 30 minutes
                    // after it, which is what the LastDataSync values below are compared against.
                    backend.SetProducts(("RL 60", 100, March1.AddMinutes(-30)), ("RL 110", 200, March1.AddMinutes(30)));
                    Config.Setup();
                    Config.ProductModel = new CableTrayProductModel();
                    Project project = new Project();
                    ProjectInfoService.CreateProjectInfoParameter(project.Doc, "LastDataSync");
                    ProjectInfoService.SetDocumentMetadata(project.Doc, "LastDataSync", March1.ToString(), ParameterIO.ParameterValueType.STRING);
                    Config.Document = project.Doc;

                    // The last sync is set to the fixed timestamp, earlier than RL 110's change at
                    // +30 min, so the data counts as outdated and the products reload into the
                    // empty model.
                    Assert.True(await GalnerelService.CheckWhetherLocalDataIsOutdated());
                    Assert.Equal(new[] { "RL 60", "RL 110" }, Articles(Config.ProductModel));

                    ProjectInfoService.SetDocumentMetadata(project.Doc, "LastDataSync", March1.AddHours(1).ToString(), ParameterIO.ParameterValueType.STRING);
                    // One hour after the fixed timestamp both changes are older than the last
                    // sync, so nothing is outdated.
                    Assert.False(await GalnerelService.CheckWhetherLocalDataIsOutdated());

                    Config.Document = new Project().Doc;
                    // A fresh document has no LastDataSync parameter, and the check then also
                    // reports false.
                    Assert.False(await GalnerelService.CheckWhetherLocalDataIsOutdated());
                }
                finally
                {
                    // Clearing the static document keeps later tests from working on this test's
                    // project.
                    Config.Document = null;
                }
            }
        }
    }
}
