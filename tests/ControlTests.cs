/*
 * Runs the control in a Windows Forms host against the stub cameras. Each test gets a fresh
 * temporary folder, named in EDSDK_CAMERAS, where Picture writes PNG files that the stub lists as
 * cameras. Tests act through the control's public script methods and, via reflection, through its
 * private fields and event handlers. Until pumps the message loop so that events posted to the UI
 * thread and frames from the live view thread arrive. Colors are compared with a tolerance of 4
 * per channel because photos pass through JPEG.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CanonSDKTutorial;
using EDSDKLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Drives the control as the hosting page does, on cameras that are pictures in a folder.</summary>
    public class ControlTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance, so tests never see each other's cameras.
        /// </summary>
        private readonly string cameras = Path.Combine(Path.GetTempPath(), "cameras-" + Guid.NewGuid());
        private readonly Form form = new Form();

        public ControlTests()
        {
            Directory.CreateDirectory(cameras);
            // The variable is process-wide and the stub rereads it on every call, which is why
            // parallel test runs are disabled for the assembly.
            Environment.SetEnvironmentVariable("EDSDK_CAMERAS", cameras);
            // the host's UI thread, where the camera-added event arrives
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public void Dispose()
        {
            form.Dispose();
            // Deletes the folder with any pictures left in it; photo folders are removed by the
            // tests themselves.
            Directory.Delete(cameras, true);
        }

        private void Picture(string name, int w, int h, Color left, Color right)
        {
            using (Bitmap b = new Bitmap(w, h))
            using (Graphics g = Graphics.FromImage(b))
            using (FileStream f = File.Create(Path.Combine(cameras, name)))
            {
                // Left half in one color, right half in the other; w - w / 2 covers the odd pixel,
                // e.g. w = 5 splits into 2 and 3.
                g.FillRectangle(new SolidBrush(left), 0, 0, w / 2, h);
                g.FillRectangle(new SolidBrush(right), w / 2, 0, w - w / 2, h);
                b.Save(f, ImageFormat.Png);
            }
        }

        private CanonSDKUserControl Show()
        {
            CanonSDKUserControl control = new CanonSDKUserControl();
            form.Controls.Add(control);
            form.Show();
            return control;
        }

        private static T Part<T>(CanonSDKUserControl control, string name)
        {
            // Reads a private instance field by name; a wrong name makes GetField return null, and
            // the call then throws.
            return (T)typeof(CanonSDKUserControl).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control);
        }

        private static void Call(CanonSDKUserControl control, string handler, params object[] args)
        {
            // Invokes a private handler directly, as a click or drag would, without real input.
            typeof(CanonSDKUserControl).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, args);
        }

        private static void Until(Func<bool> done)
        {
            // Polls every 20 ms for up to 10 seconds, pumping messages so that posted callbacks
            // run; the final assertion fails the test on timeout.
            for (DateTime end = DateTime.Now.AddSeconds(10); !done() && DateTime.Now < end; Thread.Sleep(20))
                Application.DoEvents();
            Assert.True(done());
        }

        private static void Near(Color expected, Color actual)
        {
            // Each channel may differ by up to 4 from the expected value, e.g. an expected 100
            // accepts 96 to 104.
            Assert.InRange(actual.R, expected.R - 4, expected.R + 4);
            Assert.InRange(actual.G, expected.G - 4, expected.G + 4);
            Assert.InRange(actual.B, expected.B - 4, expected.B + 4);
        }

        private static Bitmap Load(string path)
        {
            // Reads the bytes first, so the Bitmap does not lock the file and the file can be
            // deleted.
            return new Bitmap(new MemoryStream(File.ReadAllBytes(path)));
        }

        [Fact]
        public void SafetyAnswersScriptingAndInitializingInterfaces()
        {
            IObjectSafety safety = Show();
            Guid dispatch = new Guid("00020400-0000-0000-c000-000000000046");
            Guid propertyBag = new Guid("37d84f60-42cb-11ce-8135-00aa004bb851");
            Guid unknown = Guid.NewGuid();
            int supported = 0, enabled = 0;
            // For IDispatch the supported options are 3 and the enabled ones 1; for
            // IPersistPropertyBag the enabled ones are 2. Bit 1 is safe for scripting and bit 2
            // safe for initializing.
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref dispatch, ref supported, ref enabled));
            Assert.Equal(3, supported);
            Assert.Equal(1, enabled);
            Assert.Equal(0, safety.GetInterfaceSafetyOptions(ref propertyBag, ref supported, ref enabled));
            Assert.Equal(2, enabled);
            // An interface the control doesn't know gets E_NOINTERFACE.
            Assert.Equal(unchecked((int)0x80004002), safety.GetInterfaceSafetyOptions(ref unknown, ref supported, ref enabled));
            Assert.Equal(0, safety.SetInterfaceSafetyOptions(ref dispatch, 1, 1));
            // Enabling only bit 1 on IDispatch succeeds; asking for bit 2 there gets E_FAIL.
            Assert.Equal(unchecked((int)0x80004005), safety.SetInterfaceSafetyOptions(ref dispatch, 3, 2));
        }

        [Fact]
        public void StartAddsTenItemsFromThreads()
        {
            CanonSDKUserControl control = Show();
            control.Start("item");
            // Waits, pumping messages, until the list holds 10 items.
            Until(() => ((ListBox)control.GetList()).Items.Count == 10);
        }

        [Fact]
        public void CameraListFollowsTheCameras()
        {
            Picture("EOS A.png", 64, 48, Color.Red, Color.Red);
            Picture("EOS B.png", 64, 48, Color.Blue, Color.Blue);
            CanonSDKUserControl control = Show();
            ListBox list = (ListBox)control.GetList();
            // Camera names come back as one quoted, comma-joined string in file name order, and
            // the first camera is selected.
            Assert.Equal("\"EOS A,EOS B\"", control.GetListItems());
            Assert.Equal(0, list.SelectedIndex);

            Picture("EOS C.png", 64, 48, Color.Green, Color.Green);
            // A new picture file makes the stub post the camera-added event to this UI thread, and
            // the list grows without an explicit refresh.
            Until(() => list.Items.Count == 3);

            File.Delete(Path.Combine(cameras, "EOS A.png"));
            // The stub watches only for created files, so a deletion raises no event and the
            // refresh button is clicked to reread the list.
            Part<Button>(control, "RefreshCam").PerformClick();
            Assert.Equal("\"EOS B,EOS C\"", control.GetListItems());

            // With no camera folder the list is empty, shown as a quoted empty string, and
            // OpenSession returns an empty string instead of throwing.
            Environment.SetEnvironmentVariable("EDSDK_CAMERAS", null);
            control.RefreshCamera();
            Assert.Equal("\"\"", control.GetListItems());
            Assert.Equal("", control.OpenSession());
        }

        [Fact]
        public void SessionSetsTheCameraAndReadsSettings()
        {
            Picture("EOS A.png", 64, 48, Color.Red, Color.Red);
            CanonSDKUserControl control = Show();
            // Before OpenSession there is no session, so GetSetting reads 0. Afterwards
            // PropID_SaveTo reads Host, although the stub starts it at Camera, so opening the
            // session sets it.
            Assert.Equal(0u, control.CameraHandler.GetSetting(EDSDK.PropID_SaveTo));
            Assert.Equal("Done", control.OpenSession());
            Assert.Equal((uint)EDSDK.EdsSaveTo.Host, control.CameraHandler.GetSetting(EDSDK.PropID_SaveTo));
            // An unknown property is an SDK error, thrown as a plain Exception by Check.
            Assert.Throws<Exception>(() => control.CameraHandler.GetSetting(0xFFFF));
            control.CloseSession();
            Assert.Equal(0u, control.CameraHandler.GetSetting(EDSDK.PropID_SaveTo));
        }

        [Fact]
        public void DisposeReleasesTheCamera()
        {
            Picture("EOS A.png", 64, 48, Color.Red, Color.Red);
            CanonSDKUserControl control = Show();
            Assert.Equal("true", control.dispose());
            control = Show();
            control.OpenSession();
            control.LiveViewButton();
            // dispose succeeds both without and with an open session and running live view, and
            // afterwards both flags are cleared.
            Assert.Equal("true", control.dispose());
            Assert.False(control.CameraHandler.IsLiveViewOn);
            Assert.False(control.CameraHandler.CameraSessionOpen);
        }

        [Fact]
        public void LiveViewShowsHoldsAndClearsFrames()
        {
            Picture("EOS A.png", 1920, 1280, Color.Red, Color.Blue);
            CanonSDKUserControl control = Show();
            PictureBox picture = Part<PictureBox>(control, "picture");
            control.OpenSession();
            // The stub draws live view frames at 960x640 whatever the picture's size; pixel (100,
            // 320) lies in the red left half.
            Assert.Equal("Live View is available", control.LiveViewButton());
            Until(() => picture.Image != null);
            Assert.Equal(new Size(960, 640), picture.Image.Size);
            Near(Color.Red, ((Bitmap)picture.Image).GetPixel(100, 320));

            // The first call pauses and returns true. After a short settle, the same Image object
            // stays shown for 300 ms, and the second call returns false.
            Assert.True(control.LiveViewPause());
            Thread.Sleep(100);
            Image held = picture.Image;
            Thread.Sleep(300);
            Assert.Same(held, picture.Image);
            Assert.False(control.LiveViewPause());

            // A second LiveViewButton turns live view off, and the frame thread's final null frame
            // clears the picture.
            Assert.Equal("Live view not availabe", control.LiveViewButton());
            Until(() => picture.Image == null);
        }

        [Fact]
        public void PhotoIsSavedWholeAndHandedOnAsBase64()
        {
            Picture("EOS A.png", 1920, 1280, Color.Red, Color.Blue);
            CanonSDKUserControl control = Show();
            control.OpenSession();
            // TakePhotoButton returns the saved file's path; with no frame dragged, the photo
            // keeps the picture's full 1920x1280 size.
            string file = control.TakePhotoButton("photos-" + Guid.NewGuid(), "a.jpg");
            using (Bitmap photo = Load(file))
            using (Bitmap page = new Bitmap(new MemoryStream(Convert.FromBase64String(control.getImageBase()))))
            {
                Assert.Equal(new Size(1920, 1280), photo.Size);
                Near(Color.Red, photo.GetPixel(100, 640));
                Near(Color.Blue, photo.GetPixel(1800, 640));
                Assert.Equal(photo.Size, page.Size);
                // getImageBase gives the saved JPEG as Base64, so its pixels match the file's
                // exactly.
                Assert.Equal(photo.GetPixel(1800, 640), page.GetPixel(1800, 640));
            }
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void PhotoIsCroppedToTheDraggedFrame()
        {
            Picture("EOS A.png", 1920, 1280, Color.Red, Color.Blue);
            CanonSDKUserControl control = Show();
            control.OpenSession();
            control.LiveViewButton();
            // Waiting for W = 960 makes sure a frame has arrived, since the crop scales by W and
            // H.
            Until(() => control.CameraHandler.W == 960);
            // dragged far right and down: the frame stops at the live view's edges
            PictureBox frame = Part<PictureBox>(control, "imageBack");
            // MouseDown at (-5000, -5000) followed by two moves to (0, 0) only needs to leave
            // width and heigth positive for the crop to apply.
            Call(control, "imageBack_MouseDown", frame, new MouseEventArgs(MouseButtons.Left, 1, -5000, -5000, 0));
            Call(control, "imageBack_MouseMove", frame, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            Call(control, "imageBack_MouseMove", frame, new MouseEventArgs(MouseButtons.Left, 0, 0, 0, 0));
            SDKHandler h = control.CameraHandler;
            Assert.True(h.width > 0 && h.heigth > 0);

            string file = control.TakePhotoButton("photos-" + Guid.NewGuid(), "crop.jpg");
            using (Bitmap photo = Load(file))
            {
                // The photo size follows DownloadImage's scaling, e.g. a 480x320 frame on 960x640
                // live view gives 960x640. Its top-left pixel is blue, so the frame starts in the
                // right half.
                Assert.Equal(new Size(h.width * 1920 / h.W, h.heigth * 1280 / h.H), photo.Size);
                Near(Color.Blue, photo.GetPixel(0, 0));
            }
            Directory.Delete(Path.GetDirectoryName(file), true);
        }

        [Fact]
        public void PhotosStayInTheDefaultFolder()
        {
            Picture("EOS A.png", 64, 48, Color.Red, Color.Red);
            CanonSDKUserControl control = Show();
            control.OpenSession();
            string name = "photo-" + Guid.NewGuid() + ".jpg";
            // The temporary folder's full path is refused: the call returns an empty string and
            // writes no file there.
            Assert.Equal("", control.TakePhotoButton(Path.GetTempPath(), name));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), name)));
            foreach (string photo in new[] { name, "2" + name })
            {
                // With an empty folder the photo goes to HighResPicFolder under My Pictures with
                // the given name; both names are checked and then deleted.
                control.TakePhotoButton("", photo);
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "HighResPicFolder", photo);
                Assert.True(File.Exists(file));
                File.Delete(file);
            }
        }

        [Fact]
        public void TrackbarRerendersThePhotoFromItsUntouchedCopy()
        {
            Color grey = Color.FromArgb(100, 100, 100);
            Picture("EOS A.png", 300, 200, grey, grey);
            CanonSDKUserControl control = Show();
            // Before any photo exists there is nothing to recolor, and the call must not throw.
            control.almeviaColor("100,100", "255,255,255", 200);
            control.OpenSession();
            string file = control.TakePhotoButton("photos-" + Guid.NewGuid(), "grey.jpg");

            TrackBar trackbar = Part<TrackBar>(control, "colorAdjustment");
            // Grey 100 scaled for brightness 200 reads about 200 in the saved file, and the label
            // shows the trackbar's value.
            trackbar.Value = 200;
            Call(control, "colorAdjustment_Scroll", trackbar, EventArgs.Empty);
            Assert.Equal("200", Part<Label>(control, "colorValue").Text);
            using (Bitmap photo = Load(file)) Near(Color.FromArgb(200, 200, 200), photo.GetPixel(150, 100));

            // A second call starts again from the unrecolored photo, so 100 becomes 50 rather than
            // the earlier 200 scaled down, in both the file and the Base64 copy.
            control.almeviaColor("100,100", "255,255,255", 50);
            using (Bitmap photo = Load(file)) Near(Color.FromArgb(50, 50, 50), photo.GetPixel(150, 100));
            using (Bitmap page = new Bitmap(new MemoryStream(Convert.FromBase64String(control.getImageBase()))))
                Near(Color.FromArgb(50, 50, 50), page.GetPixel(150, 100));
            Directory.Delete(Path.GetDirectoryName(file), true);
        }
    }
}
