/*
 * Checks rules that need no server. StorageTests covers the session saved in isolated storage;
 * RuleTests covers error classification in DTOFactory, the permission mapping, the decoding
 * options, ffprobe parsing, bitrates, time conversion and file-name helpers. WithDecimalComma runs
 * parsing checks under a culture with a comma decimal separator, to show the results don't depend
 * on the system's culture.
 */
using System;
using System.Globalization;
using System.Linq;
using DorveDex.Constants;
using DorveDex.DTO;
using DorveDex.Managers.NetworkManager;
using DorveDex.Utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorveDex.Tests
{
    /// <summary>
    /// The stored session; the storage is reset before and after each test.
    /// </summary>
    public class StorageTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the storage is cleared before each test
        /// and again on Dispose after it.
        /// </summary>
        public StorageTests()
        {
            IsolatedStorageUtils.ClearIsolatedStorage();
        }

        public void Dispose()
        {
            IsolatedStorageUtils.ClearIsolatedStorage();
        }

        [Fact]
        public void UserObject_RoundTrips_PartialSessionIsNull_ClearForgetsIt()
        {
            IsolatedStorageUtils.SaveUserObject(new UserObject { UserName = "admin", RalmetoUrl = "media.local", ApiToken = "t0k", UserId = "1" });
            UserObject restored = IsolatedStorageUtils.GetUserObject();
            // All four fields of the session must come back unchanged.
            Assert.Equal(new[] { "admin", "media.local", "t0k", "1" },
                new[] { restored.UserName, restored.RalmetoUrl, restored.ApiToken, restored.UserId });

            IsolatedStorageUtils.ClearIsolatedStorage();
            Assert.Null(IsolatedStorageUtils.GetUserObject());

            // A session with only the user name stored under "UserName62" reads back as null, not
            // as a partial user.
            IsolatedStorageUtils.EncryptAndSaveString("UserName62", "admin");
            Assert.Null(IsolatedStorageUtils.GetUserObject());

            // A sign-in reply without a user id leaves UserId null, which is stored as a JSON null.
            IsolatedStorageUtils.SaveUserObject(new UserObject { UserName = "admin", RalmetoUrl = "media.local", ApiToken = "t0k" });
            // The stored JSON null makes the whole session read back as null.
            Assert.Null(IsolatedStorageUtils.GetUserObject());
        }
    }

    public class RuleTests
    {
        /// <summary>
        /// Runs the action under a culture whose decimal separator is a comma and group separator a dot.
        /// </summary>
        private static void WithDecimalComma(Action action)
        {
            // Restored in finally, so a failing assertion doesn't leave the comma culture for
            // later tests.
            CultureInfo saved = CultureInfo.CurrentCulture;
            // InvariantCulture is read-only, so a writable clone is changed instead.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = ".";
            CultureInfo.CurrentCulture = culture;
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = saved;
            }
        }

        [Fact]
        public void DTOFactory_ReplyWithoutRootIsConnectionError_UnknownWorkerIsError()
        {
            // Text without a "root" object is treated as a connection error.
            var noRoot = DTOFactory.createObjectFromString(new ResponseReceivedEventArgs { workerType = 1, responseObject = "Cannot connect" });
            Assert.True(noRoot.isError);
            Assert.True(noRoot.isConnectionError);

            // Valid JSON for an unknown worker type is an error, but not a connection error.
            var unknown = DTOFactory.createObjectFromString(new ResponseReceivedEventArgs { workerType = 42, responseObject = "{\"root\":{}}" });
            Assert.True(unknown.isError);
            Assert.False(unknown.isConnectionError);
        }

        [Fact]
        public void Permissions_MediaOnly_Neither_AndNoApiPermissions()
        {
            // bool.ToString gives "True" or "False", lowercased here into JSON literals.
            Func<bool, bool, int> level = (projects, media) => Permissions.GetPermissionByServerResponse(JObject.Parse(
                "{\"api_permissions\":{\"tables\":[{\"table\":\"projects\",\"access\":" + projects.ToString().ToLower()
                + "},{\"table\":\"media\",\"access\":" + media.ToString().ToLower() + "}]}}"));
            Assert.Equal(Permissions.PERMISSION_MEDIALIBONLY, level(false, true));
            Assert.Equal(Permissions.PERMISSION_NOPERMISSION, level(false, false));
            // A reply with no api_permissions at all gives no permission.
            Assert.Equal(Permissions.PERMISSION_NOPERMISSION, Permissions.GetPermissionByServerResponse(JObject.Parse("{\"userid\":\"1\"}")));
        }

        private static string[] Options(double width, double height, bool doNotEncode)
        {
            return ffmpegConstants.GetDecodingOptionsByWH(width, height, doNotEncode).Select(o => o.ToString()).ToArray();
        }

        [Fact]
        public void DecodingOptions_ByRatio_DoNotEncodeLast()
        {
            // A 16:9 source gives six 16:9 sizes from its own width down to 640x360.
            Assert.Equal(new[] { "1280x720", "1024x576", "960x540", "896x504", "768x432", "640x360" }, Options(1280, 720, false));
            // A portrait source gets the same sizes with width and height swapped.
            Assert.Equal(new[] { "720x1280", "576x1024", "540x960", "504x896", "432x768", "360x640" }, Options(720, 1280, false));
            Assert.Equal(new[] { "1280x960", "1024x768", "960x720", "800x600", "720x540", "640x480" }, Options(1280, 960, false));
            // A 5:4 source gives 1000x800, 750x600 and 500x400, scales 1, 0.75 and 0.5. With the
            // flag set, "Do not encode" comes last.
            Assert.Equal(new[] { "1000x800", "750x600", "500x400", "Do not encode" }, Options(1000, 800, true));
        }

        [Fact]
        public void VideoDetail_VideoStillImageAndAudioOnly()
        {
            bool isVideo;
            // The audio stream comes first. Width and height come from the video stream, and the
            // duration from format (12.5), not from the stream (3.0).
            var video = new VideoDetail("{\"streams\":[{\"codec_type\":\"audio\"},{\"codec_type\":\"video\",\"width\":1920,\"height\":1080,\"duration\":\"3.0\"}],\"format\":{\"duration\":\"12.5\"}}", out isVideo);
            Assert.True(isVideo);
            Assert.Equal(new[] { 1920.0, 1080.0, 12.5 }, new[] { video.VideoWidth, video.VideoHeight, video.VideoDuration });

            // A video stream lasting 0.04 s counts as a still image, not a video.
            new VideoDetail("{\"streams\":[{\"codec_type\":\"video\",\"width\":640,\"height\":480}],\"format\":{\"duration\":\"0.04\"}}", out isVideo);
            Assert.False(isVideo);

            // Audio alone is not a video.
            new VideoDetail("{\"streams\":[{\"codec_type\":\"audio\"}],\"format\":{\"duration\":\"200\"}}", out isVideo);
            Assert.False(isVideo);

            // ffprobe always writes a dot, whatever the system's culture.
            WithDecimalComma(() => Assert.Equal(12.5, new VideoDetail("{\"streams\":[{\"codec_type\":\"video\",\"duration\":\"12.5\"}]}", out isVideo).VideoDuration));
        }

        [Fact]
        public void Bitrates_FromTableRowsThenSizeBands()
        {
            // The empty string is accepted as ffprobe output; only the desired size is set.
            Func<double, double, string> bitrates = (w, h) => new VideoDetail("", out _) { DesiredWidth = w, DesiredHeight = h }.getBitrates();
            // 1280x720 and 800x600 have rows of their own. The other sizes fall into bands, e.g.
            // 2000x1200 gets 3500k. In each case minrate and bufsize equal the -b:v value.
            Assert.Equal("-b:v 2000k -minrate 2000k -maxrate 3200k -bufsize 2000k", bitrates(1280, 720));
            Assert.Equal("-b:v 1400k -minrate 1400k -maxrate 2200k -bufsize 1400k", bitrates(800, 600));
            Assert.Equal("-b:v 3500k -minrate 3500k -maxrate 5000k -bufsize 3500k", bitrates(2000, 1200));
            Assert.Equal("-b:v 2200k -minrate 2200k -maxrate 3500k -bufsize 2200k", bitrates(1000, 1250));
            Assert.Equal("-b:v 1800k -minrate 1800k -maxrate 2500k -bufsize 1800k", bitrates(1000, 800));
            Assert.Equal("-b:v 1500k -minrate 1500k -maxrate 2000k -bufsize 1500k", bitrates(500, 400));
        }

        [Fact]
        public void ConvertStringToMillisec_HoursMinutesSeconds_BadInput()
        {
            // 1 h + 2 min + 3.5 s = 3,600,000 + 120,000 + 3,500 = 3,723,500 ms.
            Assert.Equal(3723500, DateUtils.ConvertStringToMillisec("01:02:03.5"));
            // Two parts are read as minutes and seconds: 1 min 2 s = 62,000 ms.
            Assert.Equal(62000, DateUtils.ConvertStringToMillisec("01:02"));
            Assert.Equal(7000, DateUtils.ConvertStringToMillisec("7"));
            // Text that is not a time gives -1.
            Assert.Equal(-1, DateUtils.ConvertStringToMillisec("N/A"));
            // ffmpeg's times always use a dot, whatever the system's culture.
            WithDecimalComma(() => Assert.Equal(3723500, DateUtils.ConvertStringToMillisec("01:02:03.5")));
        }

        [Fact]
        public void FileToUpload_NameHelpers()
        {
            var file = new FileToUpload { FilePath = "C:\\Videos\\summer.cut.mov" };
            Assert.Equal("summer.cut.mov", file.GetFileName());
            // Only the last extension is removed.
            Assert.Equal("summer.cut", file.GetFileNameWithoutExtension());
            // A name without an extension is returned unchanged.
            Assert.Equal("README", new FileToUpload { FilePath = "C:\\Docs\\README" }.GetFileNameWithoutExtension());
        }
    }
}
