/*
 * Tests the shared basics library against a local Backend and the file system: HTTP gets with M2M
 * bearer auth, the user account lookup, the JSON and file helpers, a periodic task and the webview
 * message dispatcher. Tests that call the backend set the static M2M.AuthConfig first, because the
 * static HttpBase and Auth helpers work from it. Each Backend lives only inside its using block.
 * Effects that arrive later are waited for with WaitFor, which returns after ten seconds without
 * failing, so a timeout shows up in the next assertion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TalteNex.Basics.auth;
using TalteNex.Basics.http;
using TalteNex.Basics.io;
using TalteNex.Basics.tasks;
using TalteNex.Basics.webview.communication;
using Xunit;

namespace CalviRen.Tests
{
    public class BasicsTests
    {
        /// <summary>
        /// Sent as the scope in every AuthConfig, and read back as the account's only role in the
        /// SetUserAccount test.
        /// </summary>
        private const string SCOPES = "galnerel_product_data_read";

        /// <summary>
        /// Checks the condition before each 20 ms sleep, so a condition that already holds returns
        /// at once. After ten seconds it stops polling and does not throw.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition() && watch.Elapsed.TotalSeconds < 10) Thread.Sleep(20);
        }

        [Fact]
        public async Task HttpBase_answers_data_or_the_backend_error_and_M2M_refuses_a_wrong_secret()
        {
            using (Backend backend = new Backend())
            {
                backend.SetProducts(("RL 60", 100, new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc)));
                // Set before any request, since HttpBase.Get gets its token through this static
                // configuration. Nothing in these tests resets it.
                M2M.AuthConfig = new AuthConfig(backend.Url, null, Backend.ClientId, Backend.ClientSecret, SCOPES, null);

                // A relative route. Data is the JSON array the backend returns, here the one
                // product set above.
                HttpResponse<JArray> answer = await HttpBase.Get<JArray>("galnerel/product-data/timestamps");
                Assert.Equal(200, answer.StatusCode);
                Assert.Equal("RL 60", (string)answer.Data[0]["article"]);

                // An unknown route does not throw. The status code and the backend's error text
                // come back on the response, and Data stays null.
                HttpResponse<JArray> error = await HttpBase.Get<JArray>("galnerel/no-such-route");
                Assert.Null(error.Data);
                Assert.Equal((404, "Cannot GET /galnerel/no-such-route"), (error.StatusCode, error.Message));

                // The null-conditional covers both a null DTO and a DTO without access_token, so
                // either way of refusing passes.
                AccessTokenDto refused = await M2M.GetBearerToken(new AuthConfig(backend.Url, null, Backend.ClientId, "wrong", SCOPES, null));
                Assert.Null(refused?.access_token);
            }
        }

        [Fact]
        public async Task SetUserAccount_fills_the_user_account()
        {
            using (Backend backend = new Backend())
            {
                M2M.AuthConfig = new AuthConfig(backend.Url, null, Backend.ClientId, Backend.ClientSecret, SCOPES, null);
                // A token is fetched first and the account is cleared, so the assertions can only
                // pass on what SetUserAccount fills in.
                await Auth.AquireAccessToken();
                Auth.UserAccount = null;

                await Auth.SetUserAccount();
                // Polled as well as awaited, so the test also passes if the account is filled
                // after the awaited task completes.
                WaitFor(() => Auth.UserAccount != null);

                Assert.NotNull(Auth.UserAccount);
                // With a client-credentials token, the account's first name is the client id and
                // its roles are the granted scopes.
                Assert.Equal(Backend.ClientId, Auth.UserAccount.FirstName);
                Assert.Equal(new[] { SCOPES }, Auth.UserAccount.Roles);
            }
        }

        /// <summary>
        /// Pascal-case properties, so the written file shows whether JsonIO turns the names into
        /// camel case.
        /// </summary>
        private class Sample
        {
            public string ApiHost { get; set; }
            public int RetryCount { get; set; }
        }

        [Fact]
        public void JsonIO_writes_camel_case_and_reads_it_back_and_takes_value_types_and_strings()
        {
            string file = Path.Combine(AddIn.NewFolder(), "sample.json");
            JsonIO.WriteJsonFile(new Sample { ApiHost = "http://host", RetryCount = 3 }, file);
            string json = File.ReadAllText(file);
            // The space after the colon in the expected text checks that the output is indented as
            // well as camel-cased.
            Assert.Contains("\"apiHost\": \"http://host\"", json);
            Assert.Contains("\"retryCount\": 3", json);
            Sample back = JsonIO.ReadJsonFile<Sample>(file);
            Assert.Equal(("http://host", 3), (back.ApiHost, back.RetryCount));

            // Value types round-trip through JSON text: 42 stays 42, and an enum is read from its
            // number, so 1 gives Monday.
            Assert.Equal("42", JsonIO.Stringify(42));
            Assert.Equal(42, JsonIO.DeserializeObject<int>("42"));
            Assert.True(JsonIO.DeserializeObject<bool>(JsonIO.Stringify(true)));
            Assert.Equal(DayOfWeek.Monday, JsonIO.DeserializeObject<DayOfWeek>("1"));
            Assert.Equal(42, JsonIO.DeserializeObject<int?>("42"));
            Guid id = Guid.NewGuid();
            Assert.Equal(id, JsonIO.DeserializeObject<Guid>(JsonIO.Stringify(id)));
            Assert.Equal("plain text", JsonIO.DeserializeObject<string>("plain text")); // taken as it is, not parsed
            // Stringify quotes a string, while DeserializeObject takes a string as it is, so for
            // strings the two are not inverses.
            Assert.Equal("\"plain text\"", JsonIO.Stringify("plain text"));
        }

        [Fact]
        public void FileIO_copies_renames_and_deletes()
        {
            string folder = AddIn.NewFolder();
            string source = Path.Combine(folder, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

            // The copy is recursive: the nested sub folder arrives with b.txt.
            FileIO.CopyDirectory(source, Path.Combine(folder, "target"));
            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "target", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(folder, "target", "sub", "b.txt")));

            // The third argument names the copy, and the full target path is returned.
            string copy = FileIO.CopyFile(Path.Combine(source, "a.txt"), Path.Combine(folder, "target"), "b.txt");
            Assert.Equal(Path.Combine(folder, "target", "b.txt"), copy);
            Assert.Equal("a", File.ReadAllText(copy));
            File.WriteAllText(copy, "old");
            FileIO.CopyFile(Path.Combine(source, "a.txt"), Path.Combine(folder, "target"), "b.txt"); // overwrites
            Assert.Equal("a", File.ReadAllText(copy));

            FileIO.RenameFile(copy, "renamed"); // keeps the extension
            Assert.False(File.Exists(copy));
            Assert.Equal("a", File.ReadAllText(Path.Combine(folder, "target", "renamed.txt")));
            string relative = Path.Combine(Path.GetFileName(folder), "sub"); // relative to the working directory, with a folder
            Directory.CreateDirectory(relative);
            File.WriteAllText(Path.Combine(relative, "c.txt"), "c");
            // The relative folder lies under the working directory rather than under folder, so
            // finally removes it even if an assertion fails.
            try
            {
                FileIO.RenameFile(Path.Combine(relative, "c.txt"), "d");
                Assert.Equal("c", File.ReadAllText(Path.Combine(relative, "d.txt")));
            }
            finally { Directory.Delete(Path.GetFileName(folder), true); }

            string readOnly = Path.Combine(folder, "target", "a.txt");
            // The file is made read-only to show that DeleteFile still removes it.
            new FileInfo(readOnly).IsReadOnly = true;
            FileIO.DeleteFile(readOnly);
            Assert.False(File.Exists(readOnly));
            FileIO.DeleteFile(readOnly); // gone already: nothing to do
        }

        [Fact]
        public void PeriodicTask_runs_repeatedly_until_stopped()
        {
            int runs = 0;
            // Interlocked and Volatile are used because the action may run on another thread than
            // the test.
            PeriodicTask task = new PeriodicTask(TimeSpan.FromMilliseconds(10), () => { Interlocked.Increment(ref runs); return Task.CompletedTask; });
            task.Start();
            WaitFor(() => Volatile.Read(ref runs) >= 3);
            task.Stop();
            // The pause after Stop lets a run already under way finish before the count is taken.
            // The longer pause then shows that no further run starts.
            Thread.Sleep(100);
            int stopped = Volatile.Read(ref runs);
            Thread.Sleep(200);

            Assert.True(stopped >= 3);
            Assert.Equal(stopped, Volatile.Read(ref runs));
        }

        [Fact]
        public async Task CommunicationCentral_answers_ping_and_unknown_actions()
        {
            CommunicationCentral central = new CommunicationCentral();

            // Assert.Single also checks that React answers with exactly one message. The reply
            // reuses the incoming id.
            OutgoingMessage pong = Assert.Single(await central.React(new IncomingMessage { Id = "1", Action = "Ping" }));
            Assert.Equal(("Ping", "1"), (pong.Action, pong.Id));
            Assert.Equal("Pong", (string)JObject.FromObject(pong.Payload)["Message"]);

            OutgoingMessage unknown = Assert.Single(await central.React(new IncomingMessage { Id = "2", Action = "Fly" }));
            Assert.Equal(("UnknownActionError", "2"), (unknown.Action, unknown.Id));
            // An unknown action is answered rather than thrown: the exception travels as the
            // payload, under UnknownActionError.
            Assert.IsAssignableFrom<Exception>(unknown.Payload);
        }
    }
}
