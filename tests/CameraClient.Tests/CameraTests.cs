/*
 * Exercises PtpInterface against a camera at the loopback address, one feature area per test. The
 * constructor connects, starts a session and subscribes three lists to object-added,
 * object-deleted and event notifications. Dispose removes those handlers, clears property
 * callbacks and turns live view off, so each test starts from the same state. Results are checked
 * against PTP_RC_OK and against what the lists collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SybeRel.PtpInterface;
using SybeRel.PtpInterface.PtpConstants;
using Xunit;

namespace CameraClient.Tests
{
    // Each test talks to the stand-in camera (stubs/ptp) through PtpInterface, after a session.
    public class CameraTests : IDisposable
    {
        /// <summary>
        /// The cast to int lets a returned response code be compared with Assert.Equal.
        /// </summary>
        private const int Ok = (int) PtpResponseCode.PTP_RC_OK;
        /// <summary>
        /// Bulb is the ExposureTime value that the bulb checks set to enter bulb mode.
        /// </summary>
        private const uint Iso = 0x500F, FNumber = 0x5007, ExposureTime = 0x500D, Bulb = 0xFFFFFFFF;

        /// <summary>
        /// xUnit creates a new instance for each test, so these lists start empty every time.
        /// </summary>
        private readonly List<PtpObjectInfo> added = new List<PtpObjectInfo>();
        private readonly List<PtpObjectInfo> deleted = new List<PtpObjectInfo>();
        private readonly List<PtpEventType> events = new List<PtpEventType>();

        public CameraTests()
        {
            // Every test needs a connected camera with an open session, and a failed connect fails
            // here before the test body runs.
            Assert.True(PtpInterface.ConnectToServer("127.0.0.1"));
            PtpInterface.StartSession(true);
            // Dispose removes these same Add method groups, which works because delegates to the
            // same method and target compare equal.
            PtpInterface.ObjectAdded += added.Add;
            PtpInterface.ObjectDeleted += deleted.Add;
            PtpInterface.NewEvent += events.Add;
        }

        public void Dispose()
        {
            PtpInterface.ObjectAdded -= added.Add;
            PtpInterface.ObjectDeleted -= deleted.Add;
            PtpInterface.NewEvent -= events.Add;
            // The callback registry belongs to PtpInterface, not to this instance, so callbacks
            // left here would fire in later tests.
            PtpInterface.ClearPropertyCallbacks();
            // LiveViewGivesImagesOnlyWhileOn and FocusStackTakesItsShotsUntilCancelled both expect
            // live view to be off when they start.
            PtpInterface.ToggleLiveView(false);
        }

        /// <summary>
        /// ASCII decoding lets the tests search byte replies for text such as file names. Bytes
        /// above 0x7F become '?', which doesn't affect those searches.
        /// </summary>
        private static string Text(byte[] bytes)
        {
            return Encoding.ASCII.GetString(bytes);
        }

        [Fact]
        public void ConnectionAndSessionReportTheCamera()
        {
            var statuses = new List<ConnectionStatus>();
            var sessions = new List<CameraSupportType>();
            // The delegates are kept in locals so the finally block removes exactly these
            // handlers, even when an assertion throws.
            PtpInterface.ConnectionStatusChangedDelegate onStatus = statuses.Add;
            PtpInterface.SessionStartedDelegate onSession = sessions.Add;
            PtpInterface.ConnectionStatusChanged += onStatus;
            PtpInterface.SessionStarted += onSession;
            try
            {
                // A connect and a session on an interface the constructor already started must
                // each raise exactly one event, as the Assert.Single checks require.
                Assert.True(PtpInterface.ConnectToServer("localhost"));
                Assert.Equal(CameraSupportType.Supported, PtpInterface.StartSession(true));
                PtpInterface.StartEventCheckLoop();
            }
            finally
            {
                PtpInterface.ConnectionStatusChanged -= onStatus;
                PtpInterface.SessionStarted -= onSession;
            }

            Assert.Equal(ConnectionStatus.Connected, Assert.Single(statuses));
            Assert.Equal(CameraSupportType.Supported, Assert.Single(sessions));
            Assert.Equal(CameraManufacturerValues.Canon, PtpInterface.CameraManufacturer);
            Assert.Equal("Simulated Camera", PtpInterface.GetCameraName());
            Assert.NotNull(PtpInterface.GetLensName());
            Assert.Equal("SIM-0001", Text(PtpInterface.GetHardwareSerialNumber()));
            Assert.Equal(1, PtpInterface.CameraConnectionStatus());
            Assert.Equal(50, PtpInterface.BatteryPercentage(2));
            Assert.Equal(1u, PtpInterface.GetNumStorageCards());
            PtpInterface.ResetHardwareVersion();
            Assert.NotEqual(0, PtpInterface.HardwareVersion());
            Assert.NotEqual(0, PtpInterface.PlatformVersion());
        }

        [Fact]
        public void RefusedConnectionKeepsTheManufacturerAndReportsTheEventCheckError()
        {
            var errors = new List<int>();
            PtpInterface.EventCheckErrorDelegate onError = errors.Add;
            PtpInterface.EventCheckError += onError;
            try
            {
                // The .invalid top-level domain is reserved and never resolves, so this connect
                // must fail.
                Assert.False(PtpInterface.ConnectToServer("camera.invalid"));
                // Without a connection the session reports NotDetected, and the event check loop
                // started afterwards reports its error through EventCheckError.
                Assert.Equal(CameraSupportType.NotDetected, PtpInterface.StartSession(true));
                PtpInterface.StartEventCheckLoop();
            }
            finally
            {
                PtpInterface.EventCheckError -= onError;
            }

            // Only a Supported or Allowed session reads the manufacturer again.
            Assert.Equal(CameraManufacturerValues.Canon, PtpInterface.CameraManufacturer);
            Assert.Null(PtpInterface.GetCameraName());
            // Exactly one error is expected, and it carries 0x2003 rather than PTP_RC_OK.
            Assert.Equal(0x2003, Assert.Single(errors));
        }

        [Fact]
        public void PropertiesAreSetReadAndReportedToTheirCallbacks()
        {
            var changed = new List<string>();
            // The callback records the ValueName of each property it receives, in the order it
            // receives them.
            PtpPropertyCallback.PtpPropertyChangedDelegate callback = property => changed.Add(property.ValueName);
            PtpInterface.AddPropertyCallback(Iso, callback);

            // Setting ISO notifies the ISO callback once. The FNumber change reaches no callback,
            // because NotifyIfMatching compares property codes.
            Assert.Equal(Ok, PtpInterface.SetPropertyValue(Iso, 400));
            Assert.Equal(Ok, PtpInterface.SetPropertyValue(FNumber, 800));
            var iso = PtpInterface.GetProperty(Iso);

            Assert.Equal("ExposureIndex", iso.Name);
            Assert.Equal("ISO 400", iso.ValueName);
            Assert.Equal(new[] { "ISO 400" }, changed);
            Assert.Equal("ISO 1600", PtpInterface.StringForPropertyValue(iso, 1600));
            // 123 is not a named ISO value, so string.Empty is expected, the same result
            // NameOfValue gives for an unnamed value.
            Assert.Equal(string.Empty, PtpInterface.StringForPropertyValue(iso, 123));
            Assert.Equal(0x200A, PtpInterface.SetPropertyValue(0x1234, 1));
            Assert.Equal("FocusMode", PtpInterface.GetProperty(PtpInterface.GetNikonFocusModePropertyCode()).Name);

            // The first removal finds the pair by code and delegate, and the second finds nothing.
            // After that, setting ISO to 100 leaves the list at one entry.
            Assert.True(PtpInterface.RemovePropertyCallback(Iso, callback));
            Assert.False(PtpInterface.RemovePropertyCallback(Iso, callback));
            PtpInterface.SetPropertyValue(Iso, 100);
            Assert.Single(changed);
        }

        [Fact]
        public void CapturedPictureIsReadCachedAndDeleted()
        {
            // One capture must add one object and raise one event, 0x400D, which is capture
            // complete.
            Assert.Equal(Ok, PtpInterface.InitiateImageCapture());
            var picture = Assert.Single(added);
            Assert.Equal((PtpEventType) 0x400D, Assert.Single(events));

            var bytes = PtpInterface.GetObject(picture.ObjectId);
            // 0xFF 0xD8 is the JPEG start-of-image marker, and the object's file name is also
            // expected inside the bytes.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
            Assert.Contains(picture.FileName, Text(bytes));
            byte orientation;
            Assert.Contains(picture.FileName, Text(PtpInterface.GetThumbnail(picture.ObjectId, out orientation)));

            PtpInterface.SetCacheLocation("/tmp/cache");
            PtpInterface.SetCacheCustomPrefix("cam");
            PtpInterface.SetCacheSize(10);
            // The path joins location, "/", prefix, id, "_" and file name. For id 5 and A.JPG it
            // would be /tmp/cache/cam5_A.JPG.
            Assert.Equal("/tmp/cache/cam" + picture.ObjectId + "_" + picture.FileName, PtpInterface.GetObjectCachePath(picture));
            PtpInterface.SetCacheLocation("");
            // With an empty location no cache path is given.
            Assert.Null(PtpInterface.GetObjectCachePath(picture));

            // After the delete, ObjectDeleted reports the same file, and reads of the old id
            // return null.
            Assert.Equal(Ok, PtpInterface.DeleteObject(picture.ObjectId));
            Assert.Equal(picture.FileName, Assert.Single(deleted).FileName);
            Assert.Null(PtpInterface.GetObject(picture.ObjectId));
            Assert.Null(PtpInterface.GetThumbnail(picture.ObjectId, out orientation));
        }

        [Fact]
        public void FormatChecksFollowThePtpObjectFormatCodes()
        {
            Assert.True(PtpInterface.IsJpgFormat(0x3801));
            Assert.False(PtpInterface.IsRawFormat(0x3801));
            Assert.True(PtpInterface.IsRawFormat(0xB103));
            Assert.True(PtpInterface.IsMovieFormat(0x300B));
            Assert.False(PtpInterface.IsMovieFormat(0x3801));
            Assert.True(PtpInterface.IsImagePropertyRawOnly(2));
            Assert.False(PtpInterface.IsImagePropertyRawOnly(3));
        }

        [Fact]
        public void LiveViewGivesImagesOnlyWhileOn()
        {
            // Live view is off here, as Dispose leaves it, so there is no image and magnification
            // can't toggle.
            Assert.Null(PtpInterface.GetLiveViewImage());
            Assert.NotEqual(Ok, PtpInterface.ToggleMagnification());

            Assert.Equal(Ok, PtpInterface.ToggleLiveView(true));
            // SetLiveViewPosition returns uint, hence the cast. The image text is expected to
            // carry the position as percentages.
            Assert.Equal((uint) Ok, PtpInterface.SetLiveViewPosition(25, 75));
            Assert.Contains("at 25% 75%", Text(PtpInterface.GetLiveViewImage()));
            // Each toggle switches between fit and 100%, so two toggles return to fit.
            Assert.Equal(Ok, PtpInterface.ToggleMagnification());
            Assert.Equal(MagnificationLevel.Magnification_100, PtpInterface.GetMagnificationLevel());
            Assert.Equal(Ok, PtpInterface.ToggleMagnification());
            Assert.Equal(MagnificationLevel.MagnificationFit, PtpInterface.GetMagnificationLevel());

            // 0x500A is set to 1 first, so that reading Automatic afterwards shows that
            // SetStandardLiveViewFocus changed it.
            PtpInterface.SetPropertyValue(0x500A, 1);
            Assert.Equal(Ok, PtpInterface.SetStandardLiveViewFocus());
            Assert.Equal("Automatic", PtpInterface.GetProperty(0x500A).ValueName);
        }

        [Fact]
        public void MovieRecordingAndBulbAddTheirObjects()
        {
            // Recording must fail outside movie mode.
            Assert.NotEqual(Ok, PtpInterface.StartMovieRecording());
            Assert.Equal(Ok, PtpInterface.StartMovieMode());
            Assert.Equal(Ok, PtpInterface.StartMovieRecording());
            // Stopping movie mode is expected to add the movie as the single .MP4 object.
            Assert.Equal(Ok, PtpInterface.StopMovieMode());
            Assert.EndsWith(".MP4", Assert.Single(added).FileName);

            // At an ExposureTime of 40 bulb mode is off and StartBulb fails. Only the Bulb value
            // enables it.
            PtpInterface.SetPropertyValue(ExposureTime, 40);
            Assert.False(PtpInterface.IsBulbMode());
            Assert.NotEqual(Ok, PtpInterface.StartBulb());
            PtpInterface.SetPropertyValue(ExposureTime, Bulb);
            Assert.True(PtpInterface.IsBulbMode());
            Assert.Equal(Ok, PtpInterface.StartBulb());
            Assert.Equal(Ok, PtpInterface.StopBulb());
            // Resetting to 40 leaves the camera out of bulb mode for later tests. The bulb shot is
            // the second added object.
            PtpInterface.SetPropertyValue(ExposureTime, 40);
            Assert.Equal(2, added.Count);
        }

        [Fact]
        public void FocusStackTakesItsShotsUntilCancelled()
        {
            // Focus stacking counts as supported only while live view is on.
            Assert.False(PtpInterface.IsFocusStackSupported());
            PtpInterface.ToggleLiveView(true);
            Assert.True(PtpInterface.IsFocusStackSupported());
            Assert.Equal(Ok, PtpInterface.Focus());
            // A second Focus without StopFocus in between must fail.
            Assert.NotEqual(Ok, PtpInterface.Focus());
            Assert.Equal(Ok, PtpInterface.StopFocus());
            Assert.Equal(Ok, PtpInterface.DriveLens(5));

            // A full stack of 3 shots adds three objects.
            Assert.Equal(Ok, PtpInterface.DoFocusStack(3, 10));
            Assert.Equal(3, added.Count);

            // Handlers run in subscription order, so added.Add records the first shot of the
            // second stack before this handler cancels it. The count goes from 3 to 4.
            PtpInterface.ObjectAddedDelegate cancel = info => PtpInterface.CancelFocusStack();
            PtpInterface.ObjectAdded += cancel;
            PtpInterface.DoFocusStack(3, 10);
            PtpInterface.ObjectAdded -= cancel;
            Assert.Equal(4, added.Count);
        }

        [Fact]
        public void ControlMessageReplyIsCopiedFromNativeMemory()
        {
            byte[] reply;

            // The reply is expected to be 7 with its high bit set, 7 | 0x80 = 0x87, followed by
            // the bytes that were sent.
            Assert.True(PtpInterface.SendControlMessage(7, new byte[] { 1, 2, 3 }, out reply));
            Assert.Equal(new byte[] { 0x87, 1, 2, 3 }, reply);
        }

        [Fact]
        public void HistogramIsWrittenOnlyForChannelsOfOneLength()
        {
            // Deleting first, which does nothing when the file is missing, makes File.Exists below
            // reflect only this test's calls.
            var path = Path.Combine(Path.GetTempPath(), "histogram-test.ppm");
            File.Delete(path);
            var values = Enumerable.Range(0, 256).Select(i => (byte) i).ToArray();

            // A 10-byte channel beside two 256-byte ones is rejected, and no file is written.
            Assert.False(PtpInterface.GenerateRgbHistogram(values, values, new byte[10], path));
            Assert.False(File.Exists(path));
            Assert.True(PtpInterface.GenerateRgbHistogram(values, values, values, path));
            // P6 opens a binary PPM, followed by width 256, height 100 and a maximum sample value
            // of 255.
            Assert.StartsWith("P6\n256 100\n255\n", Text(File.ReadAllBytes(path)));
            File.Delete(path);
        }
    }
}
