/*
 * Runs ServerManager's requests against the in-process server replacement, the way the pages
 * would. ServerFixture starts the server once for the class, and each test instance points
 * ServerConstants at it. Answer turns each callback into a blocking wait. The tests cover sign-in,
 * refused versus unreachable servers, list order, permission levels, and uploads checked through
 * the stored file and its sidecar .json. Tests run one at a time because PointAt writes static
 * ServerConstants that every request reads, and some tests repoint them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Controls;
using DorveDex.Constants;
using DorveDex.DTO;
using DorveDex.Managers.NetworkManager;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using RalmetoServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorveDex.Tests
{
    /// <summary>
    /// Starts the server replacement on a free loopback port with an uploads folder of its own.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly WebApplication app;
        public string Address { get; }
        /// <summary>
        /// A fresh folder per fixture, so Stored sees only this run's uploads and Dispose can
        /// delete them all.
        /// </summary>
        public string Uploads { get; } = Path.Combine(Path.GetTempPath(), "ralmeto-uploads-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            // Port 0 lets the OS choose a free port, and --urls overrides the 8080 default Build
            // would otherwise set.
            app = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--uploads", Uploads });
            // Once started, app.Urls holds the address actually bound, including the chosen port.
            app.StartAsync().Wait();
            Address = new Uri(app.Urls.First()).Authority;
        }

        public void Dispose()
        {
            app.StopAsync().Wait();
            if (Directory.Exists(Uploads))
            {
                Directory.Delete(Uploads, true);
            }
        }
    }

    /// <summary>
    /// Each job's requests go through ServerManager as the pages call them.
    /// </summary>
    public class NetworkJobTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture server;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts pointed at the fixture
        /// even after another test repointed.
        /// </summary>
        public NetworkJobTests(ServerFixture server)
        {
            this.server = server;
            PointAt(server.Address);
        }

        // As LoginUserControl.LogInClick does with the address typed in.
        private static void PointAt(string address)
        {
            ServerConstants.BASE_HTTP_USER_URL = address;
            // Both constants are set because requests read the combined base URL, not the bare
            // address.
            ServerConstants.BASE_RALMETO_URL = ServerConstants.BASE_HTTP_PREFIX + ServerConstants.BASE_HTTP_USER_URL;
        }

        private static ResponseReceivedEventArgs Answer(Action<ResponseReceivedEventHandler, UserControl> launch)
        {
            var done = new TaskCompletionSource<ResponseReceivedEventArgs>();
            // TrySetResult keeps a second callback from throwing. The fresh UserControl fills
            // ServerManager's control argument.
            launch(e => done.TrySetResult(e), new UserControl());
            // Fails the test with "no answer" if no callback arrives within 30 seconds, rather
            // than hanging.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "no answer");
            return done.Task.Result;
        }

        private static UserObject SignIn(string user, string password)
        {
            var e = Answer((handler, control) => ServerManager.LaunchSignInRequest(user, password, handler, control, out _));
            // Fails the test unless sign-in produced a UserObject, so callers can read ApiToken
            // directly.
            return Assert.IsType<UserObject>(e.responseObject);
        }

        [Fact]
        public void SignIn_GivesTheUserWithTokenAndId()
        {
            int id = 0;
            var e = Answer((handler, control) => ServerManager.LaunchSignInRequest("admin", "admin", handler, control, out id));

            Assert.False(e.isError);
            // UploadUserControl relies on this match between the id from the out argument and the
            // reply's requestId.
            Assert.Equal(id, e.requestId);
            var user = Assert.IsType<UserObject>(e.responseObject);
            Assert.False(string.IsNullOrEmpty(user.ApiToken));
            Assert.Equal("1", user.UserId);
        }

        [Fact]
        public void SignIn_RefusedOrUnreachable_IsAnError()
        {
            // The server refuses with HTTP 200 and an error status: an error, but not a connection
            // error, and the message comes through as it was sent.
            var refused = Answer((handler, control) => ServerManager.LaunchSignInRequest("admin", "wrong", handler, control, out _));
            Assert.True(refused.isError);
            Assert.False(refused.isConnectionError);
            Assert.Equal("Wrong user name or password.", refused.responseObject);

            // LoginUserControl's "/v2/" retry rests on this flag.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // A port the OS just handed out and released, so the connection is refused.
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            PointAt("127.0.0.1:" + closedPort);
            var unreachable = Answer((handler, control) => ServerManager.LaunchSignInRequest("admin", "admin", handler, control, out _));
            Assert.True(unreachable.isError);
            Assert.True(unreachable.isConnectionError);
        }

        [Fact]
        public void MediaLibrary_CategoriesAndCreditsInSortOrder()
        {
            string token = SignIn("admin", "admin").ApiToken;

            var categories = Answer((handler, control) => ServerManager.LaunchMediaLibraryCategoriesRequest(token, handler, control, out _));
            Assert.Equal(new[] { "Commercials", "Images", "Audio" },
                ((List<MediaLibraryCategory>)categories.responseObject).Select(c => c.Name));

            var credits = Answer((handler, control) => ServerManager.LaunchMediaLibraryCreditListRequest(token, "1", handler, control, out _));
            Assert.Equal(new[] { "Client", "Brand", "Director" },
                ((List<MediaAttributeType>)credits.responseObject).Select(a => a.AttributeName));
        }

        [Fact]
        public void Projects_OnlyActiveOnes_AndFoldersInTreeOrder()
        {
            string token = SignIn("editor", "editor").ApiToken;

            var projects = Answer((handler, control) => ServerManager.LaunchProjectListRequest(token, handler, control, out _));
            Assert.Equal(new[] { "Summer Campaign", "Annual Report" },
                ((List<Project>)projects.responseObject).Select(p => p.ProjectName));

            // A folder whose parent is missing is left to the end at depth 0.
            var folders = Answer((handler, control) => ServerManager.LaunchProjectFolderListRequest(token, "1", handler, control, out _));
            // Folder.ToString adds four spaces per level of depth: "Raw" at depth 1 and "Day 1" at
            // depth 2.
            Assert.Equal(new[] { "Footage", "    Raw", "        Day 1", "Stills", "Orphans" },
                ((List<Folder>)folders.responseObject).Select(f => f.ToString()));
        }

        [Fact]
        public void Permissions_AdministratorAndProjectsOnly()
        {
            // Each user name is also its password. admin maps to administrator, editor to projects
            // only.
            foreach (var (user, level) in new[] { ("admin", Permissions.PERMISSION_ADMINISTRATOR), ("editor", Permissions.PERMISSION_PROJECTSONLY) })
            {
                UserObject signedIn = SignIn(user, user);
                var e = Answer((handler, control) => ServerManager.GetUserPermissionsRequest(signedIn.ApiToken, signedIn.UserId, handler, control, out _));
                Assert.False(e.isError);
                Assert.Equal(level, e.responseObject);
            }

            // A reply with an HTTP error status is an error for this request, not "no permission".
            UserObject admin = SignIn("admin", "admin");
            // No route exists under this path, so the server answers with an HTTP error status.
            PointAt(server.Address + "/missing");
            int id = 0;
            var failed = Answer((handler, control) => ServerManager.GetUserPermissionsRequest(admin.ApiToken, admin.UserId, handler, control, out id));
            Assert.True(failed.isError);
            Assert.Equal(id, failed.requestId);
        }

        private string TempFile(string name, string content)
        {
            // Sources go in a subfolder, which Dispose removes with the rest, and Stored's
            // top-level search does not match them.
            string path = Path.Combine(server.Uploads, "sources", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// The stored copy of the named file, and the fields recorded beside it.
        /// </summary>
        private (string content, JObject fields) Stored(string name)
        {
            // Store names each upload "<guid>_<name>". Single fails if the name was stored twice
            // or not at all.
            string stored = Directory.GetFiles(server.Uploads, "*_" + name).Single();
            return (File.ReadAllText(stored), JObject.Parse(File.ReadAllText(stored + ".json")));
        }

        [Fact]
        public void ProjectUpload_FileAndFieldsArrive_UnknownFolderIsRefused()
        {
            string token = SignIn("editor", "editor").ApiToken;
            string path = TempFile("clip one.mov", "project file body");
            long reported = 0;

            // The description's "&" and "=" test that query fields arrive intact. The progress
            // callback keeps the last byte count reported.
            var e = Answer((handler, control) => ServerManager.LaunchUploadProjectFileRequest(token, path, 101, "Cuts & takes=2",
                new List<string> { "summer", "beach" }, (sent, total) => reported = sent, handler, control, out _));

            Assert.False(e.isError, e.responseObject as string);
            // The final progress report must cover the whole file.
            Assert.Equal(new FileInfo(path).Length, reported);
            var (content, fields) = Stored("clip one.mov");
            Assert.Equal("project file body", content);
            Assert.Equal("101", (string)fields["folder_id"]);
            Assert.Equal("Cuts & takes=2", (string)fields["description"]);
            // Tags arrive joined by commas.
            Assert.Equal("summer,beach", (string)fields["tags"]);

            // Folder 999 is not a project category, so Store refuses it. Null description, tags
            // and progress callback are accepted.
            var refused = Answer((handler, control) => ServerManager.LaunchUploadProjectFileRequest(token, path, 999, null, null,
                null, handler, control, out _));
            Assert.True(refused.isError);
            Assert.Equal("Unknown folder 999.", refused.responseObject);
        }

        [Fact]
        public void MediaLibraryUpload_FileCreditsAndTagsArrive()
        {
            string token = SignIn("admin", "admin").ApiToken;
            string path = TempFile("spot.mp4", "media file body");
            var credits = new List<MediaAttributeType>
            {
                new MediaAttributeType { Id = "12", AttributeValue = "Acme" },
                new MediaAttributeType { Id = "11", AttributeValue = "Jane" }
            };

            var e = Answer((handler, control) => ServerManager.LaunchUploadToMediaLibraryRequest(token, path, "1", credits,
                new List<string> { "tv" }, null, handler, control, out _));

            Assert.False(e.isError, e.responseObject as string);
            var (content, fields) = Stored("spot.mp4");
            Assert.Equal("media file body", content);
            Assert.Equal("1", (string)fields["media_type_id"]);
            // Each credit arrives as a field named "credits_" plus its Id, holding its
            // AttributeValue.
            Assert.Equal("Acme", (string)fields["credits_12"]);
            Assert.Equal("Jane", (string)fields["credits_11"]);
            Assert.Equal("tv", (string)fields["tags"]);
        }
    }
}
