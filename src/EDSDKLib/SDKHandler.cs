/*
 * Wraps the EDSDK calls for one host. The constructor initializes the SDK and registers for camera
 * arrivals, GetCameraList enumerates the cameras, and OpenSession binds one of them as MainCamera
 * and hooks its object events. Settings, live view and photos then all go through MainCamera;
 * while no session is open they do nothing or read 0. Live view runs on its own background thread,
 * which polls for frames until IsLiveViewOn or CameraSessionOpen turns false and records each
 * frame's size in W and H. A photo is requested by TakePhoto and arrives through the object event;
 * it is then cropped to the selection frame (scaled from live view pixels to photo pixels), saved
 * as JPEG and kept for reColor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace EDSDKLib
{
    /// <summary>
    /// Drives the cameras through the EDSDK: camera list, session, settings, live view and photos.
    /// </summary>
    public class SDKHandler : IDisposable
    {
        public delegate void CameraAddedHandler();
        public delegate void ProgressHandler(int Progress);
        public delegate void ImageUpdate(Image img);
        public delegate void FloatUpdate(float Value);

        public event CameraAddedHandler CameraAdded;
        public event ProgressHandler ProgressChanged;
        public event ImageUpdate LiveViewUpdated;
        public event FloatUpdate FrameRateUpdated;

        public Camera MainCamera { get; private set; }
        public bool CameraSessionOpen { get; private set; }
        public bool IsLiveViewOn { get; private set; }
        public bool IsEvfFilming { get; private set; }
        /// <summary>
        /// Read by the frame thread on each pass: while true, frames are still downloaded but not
        /// handed on, so the shown picture stays as it was.
        /// </summary>
        public bool PauseLiveView;
        /// <summary>The whole path of the next photo's file.</summary>
        public string ImageSaveDirectory;
        /// <summary>The last photo's file, as Base64.</summary>
        public string BaseImage;
        /// <summary>The selection frame, in live view pixels.</summary>
        public int x, y, width, heigth;
        /// <summary>The size of the live view frames.</summary>
        public int W, H;

        /// <summary>
        /// The last downloaded photo after cropping. reColor always starts from it, so repeated
        /// recolors don't compound, and each new photo disposes the previous one.
        /// </summary>
        private Bitmap Photo;
        /// <summary>
        /// Held in fields so the delegates live as long as this handler: a delegate handed to
        /// native code and referenced nowhere else may be collected while the SDK can still call
        /// it.
        /// </summary>
        private EDSDK.EdsCameraAddedHandler SDKCameraAddedEvent;
        private EDSDK.EdsObjectEventHandler SDKObjectEvent;

        public SDKHandler()
        {
            Check(EDSDK.EdsInitializeSDK());
            SDKCameraAddedEvent = new EDSDK.EdsCameraAddedHandler(Camera_SDKCameraAdded);
            SDKObjectEvent = new EDSDK.EdsObjectEventHandler(Camera_SDKObjectEvent);
            // Camera arrivals are reported from here on, before any camera has been listed.
            Check(EDSDK.EdsSetCameraAddedHandler(SDKCameraAddedEvent, IntPtr.Zero));
        }

        /// <summary>Throws on an EDSDK error code.</summary>
        internal static void Check(uint err)
        {
            // Any code but EDS_ERR_OK becomes a plain Exception, e.g. 0x61 gives "SDK Error:
            // 0x61"; nothing in this class catches it, so it reaches the caller of the public
            // method.
            if (err != EDSDK.EDS_ERR_OK) throw new Exception("SDK Error: 0x" + err.ToString("X"));
        }

        private uint Camera_SDKCameraAdded(IntPtr inContext)
        {
            // Carries no camera data, so a subscriber has to call GetCameraList again to see the
            // new camera.
            if (CameraAdded != null) CameraAdded();
            return EDSDK.EDS_ERR_OK;
        }

        private uint Camera_SDKObjectEvent(uint inEvent, IntPtr inRef, IntPtr inContext)
        {
            // Only transfer requests are acted on; every other object event is acknowledged and
            // ignored.
            if (inEvent == EDSDK.ObjectEvent_DirItemRequestTransfer) DownloadImage(inRef);
            return EDSDK.EDS_ERR_OK;
        }

        public List<Camera> GetCameraList()
        {
            IntPtr camlist;
            int count;
            Check(EDSDK.EdsGetCameraList(out camlist));
            Check(EDSDK.EdsGetChildCount(camlist, out count));
            List<Camera> cameras = new List<Camera>();
            for (int i = 0; i < count; i++)
            {
                IntPtr cptr;
                Check(EDSDK.EdsGetChildAtIndex(camlist, i, out cptr));
                cameras.Add(new Camera(cptr));
            }
            // The list reference is released once its children are taken; the child references
            // live on inside the Camera objects.
            EDSDK.EdsRelease(camlist);
            return cameras;
        }

        public void OpenSession(Camera NewCamera)
        {
            // Closes any session already open, so at most one camera is bound at a time.
            // MainCamera is replaced before the new session opens, so a failing open leaves it set
            // with CameraSessionOpen still false.
            CloseSession();
            MainCamera = NewCamera;
            Check(EDSDK.EdsOpenSession(MainCamera.Ref));
            // ObjectEvent_All routes every object event of this camera to Camera_SDKObjectEvent,
            // which is how photos arrive.
            Check(EDSDK.EdsSetObjectEventHandler(MainCamera.Ref, EDSDK.ObjectEvent_All, SDKObjectEvent, IntPtr.Zero));
            CameraSessionOpen = true;
        }

        public void CloseSession()
        {
            if (!CameraSessionOpen) return;
            // The flag is cleared before the close call, so even if that call throws, the handler
            // counts as closed and the frame thread leaves its loop.
            CameraSessionOpen = false;
            Check(EDSDK.EdsCloseSession(MainCamera.Ref));
        }

        public uint GetSetting(uint PropID)
        {
            uint value = 0;
            // Without a session the answer is 0, not an error; with one, an unknown property
            // throws through Check.
            if (CameraSessionOpen) Check(EDSDK.EdsGetPropertyData(MainCamera.Ref, PropID, 0, out value));
            return value;
        }

        public void SetSetting(uint PropID, uint Value)
        {
            // Does nothing while no session is open; the value is always passed as a 4-byte uint.
            if (CameraSessionOpen) Check(EDSDK.EdsSetPropertyData(MainCamera.Ref, PropID, 0, Marshal.SizeOf(typeof(uint)), Value));
        }

        /// <summary>Tells the camera how much room the host has for photos saved to it.</summary>
        public void SetCapacity(int BytesPerSector, int NumberOfFreeClusters)
        {
            EDSDK.EdsCapacity capacity = new EDSDK.EdsCapacity { BytesPerSector = BytesPerSector, NumberOfFreeClusters = NumberOfFreeClusters, Reset = 1 };
            // Nothing is sent while no session is open.
            if (CameraSessionOpen) Check(EDSDK.EdsSetCapacity(MainCamera.Ref, capacity));
        }

        public void StartLiveView()
        {
            // Output is switched to the PC before the flag and the thread, so the first polls can
            // already find frames. Without a session the switch is skipped and the thread ends at
            // once, because CameraSessionOpen is false.
            SetSetting(EDSDK.PropID_Evf_OutputDevice, EDSDK.EvfOutputDevice_PC);
            IsLiveViewOn = true;
            // A background thread, so it never keeps the process alive. It is not joined anywhere:
            // StopLiveView, LV_Stop and Dispose only clear the flag it polls.
            new Thread(DownloadEvf) { IsBackground = true }.Start();
        }

        public void StopLiveView()
        {
            // Clearing the flag ends the frame loop at its next check; output then goes back to
            // EvfOutputDevice_TFT.
            IsLiveViewOn = false;
            SetSetting(EDSDK.PropID_Evf_OutputDevice, EDSDK.EvfOutputDevice_TFT);
        }

        /// <summary>Stops the frames and turns the live view output off.</summary>
        public void LV_Stop()
        {
            IsLiveViewOn = false;
            // Unlike StopLiveView, output is set to 0, which is neither TFT nor PC.
            SetSetting(EDSDK.PropID_Evf_OutputDevice, 0);
        }

        private void DownloadEvf()
        {
            Stopwatch watch = Stopwatch.StartNew();
            int frames = 0;
            while (IsLiveViewOn && CameraSessionOpen)
            {
                IntPtr stream, evfImage;
                Check(EDSDK.EdsCreateMemoryStream(0, out stream));
                Check(EDSDK.EdsCreateEvfImageRef(stream, out evfImage));
                // A failing download is not thrown. The frame is skipped and the loop tries again,
                // which covers a camera that has no frame ready yet.
                uint err = EDSDK.EdsDownloadEvfImage(MainCamera.Ref, evfImage);
                // IsLiveViewOn is checked again because it may have been cleared during the
                // download; while PauseLiveView is set, the frame is fetched but dropped.
                if (err == EDSDK.EDS_ERR_OK && !PauseLiveView && IsLiveViewOn)
                {
                    Image frame = Image.FromStream(new MemoryStream(ReadStream(stream)));
                    // W and H keep the latest frame size; DownloadImage scales the selection frame
                    // by them.
                    W = frame.Width;
                    H = frame.Height;
                    // Raised on this background thread, so a handler that touches controls has to
                    // marshal to the UI thread.
                    if (LiveViewUpdated != null) LiveViewUpdated(frame);
                    frames++;
                }
                EDSDK.EdsRelease(evfImage);
                EDSDK.EdsRelease(stream);
                // About once a second the rate is reported, e.g. 29 frames in 1015 ms gives 29 *
                // 1000 / 1015 ≈ 28.6, and the count starts over.
                if (watch.ElapsedMilliseconds >= 1000)
                {
                    if (FrameRateUpdated != null) FrameRateUpdated(frames * 1000f / watch.ElapsedMilliseconds);
                    frames = 0;
                    watch.Restart();
                }
            }
            // lets the control clear its picture
            if (LiveViewUpdated != null) LiveViewUpdated(null);
        }

        private static byte[] ReadStream(IntPtr stream)
        {
            IntPtr pointer;
            ulong length;
            Check(EDSDK.EdsGetPointer(stream, out pointer));
            Check(EDSDK.EdsGetLength(stream, out length));
            // The stream's whole content is copied into a managed array, so the stream can be
            // released right after.
            byte[] data = new byte[length];
            Marshal.Copy(pointer, data, 0, data.Length);
            return data;
        }

        public void TakePhoto()
        {
            // Only asks for the shot; the photo itself comes back through Camera_SDKObjectEvent
            // and DownloadImage.
            if (CameraSessionOpen) Check(EDSDK.EdsSendCommand(MainCamera.Ref, EDSDK.CameraCommand_TakePicture, 0));
        }

        /// <summary>Downloads a photo from the camera, crops it to the selection frame and saves it.</summary>
        private void DownloadImage(IntPtr ObjectPointer)
        {
            EDSDK.EdsDirectoryItemInfo info;
            IntPtr stream;
            Check(EDSDK.EdsGetDirectoryItemInfo(ObjectPointer, out info));
            Check(EDSDK.EdsCreateMemoryStream(info.Size, out stream));
            // The item's full size is downloaded in one call, then the camera is told that the
            // transfer is complete.
            Check(EDSDK.EdsDownload(ObjectPointer, info.Size, stream));
            Check(EDSDK.EdsDownloadComplete(ObjectPointer));
            byte[] data = ReadStream(stream);
            EDSDK.EdsRelease(stream);
            EDSDK.EdsRelease(ObjectPointer);
            // Progress is only reported as 100, once the data is in memory.
            if (ProgressChanged != null) ProgressChanged(100);

            using (Bitmap photo = new Bitmap(new MemoryStream(data)))
            {
                Rectangle area = new Rectangle(0, 0, photo.Width, photo.Height);
                //until the frame has been moved the whole photo is kept
                if (width > 0 && heigth > 0)
                {
                    // Frame coordinates in live view pixels are scaled to photo pixels. For
                    // example, with W,H = 960,640 and a 1920x1280 photo, x,y,width,heigth =
                    // 100,50,200,100 become 200,100,400,200; integer division truncates.
                    area = new Rectangle(x * photo.Width / W, y * photo.Height / H, width * photo.Width / W, heigth * photo.Height / H);
                }
                if (Photo != null) Photo.Dispose();
                // Cloned to 24 bpp, so the copy kept in Photo outlives the decoded bitmap that the
                // using block disposes.
                Photo = photo.Clone(area, PixelFormat.Format24bppRgb);
            }
            Save(Photo);
        }

        /// <summary>Saves the image as JPEG at ImageSaveDirectory and keeps its bytes as Base64.</summary>
        private void Save(Image image)
        {
            // ImageSaveDirectory holds a file path, so only its parent folder is created.
            Directory.CreateDirectory(Path.GetDirectoryName(ImageSaveDirectory));
            using (FileStream file = File.Create(ImageSaveDirectory))
            {
                image.Save(file, ImageFormat.Jpeg);
            }
            // Read back from the file, so BaseImage holds exactly the saved JPEG bytes rather than
            // the in-memory image.
            BaseImage = Convert.ToBase64String(File.ReadAllBytes(ImageSaveDirectory));
        }

        /// <summary>
        /// Re-renders the last photo from its untouched copy so that the point at coords shows color
        /// at the brightness value (0 to 255).
        /// </summary>
        public void reColor(string coords, string color, int value)
        {
            if (Photo == null) return;
            // Both strings are comma lists parsed with int.Parse, e.g. "100,100" and
            // "255,255,255"; malformed input throws.
            int[] point = coords.Split(',').Select(int.Parse).ToArray();
            int[] target = color.Split(',').Select(int.Parse).ToArray();
            // The point is clamped to the last column and row, so a point past the edge reads the
            // border pixel.
            Color reference = Photo.GetPixel(Math.Min(point[0], Photo.Width - 1), Math.Min(point[1], Photo.Height - 1));
            int[] current = { reference.R, reference.G, reference.B };
            ColorMatrix matrix = new ColorMatrix();
            for (int c = 0; c < 3; c++)
            {
                // Each channel gets its own scale so that the reference pixel lands on target *
                // value / 255. For example, grey 100 with target 255 and value 200 gives (255 *
                // 200 / 255) / 100 = 2, turning 100 into 200. Math.Max keeps a black channel from
                // dividing by 0.
                matrix[c, c] = (target[c] * value / 255f) / Math.Max(current[c], 1);
            }
            using (ImageAttributes attributes = new ImageAttributes())
            using (Bitmap result = new Bitmap(Photo.Width, Photo.Height))
            using (Graphics g = Graphics.FromImage(result))
            {
                attributes.SetColorMatrix(matrix);
                // Drawn from Photo into a new bitmap, which is saved. Photo itself is not
                // replaced, so each call starts again from the unrecolored photo.
                g.DrawImage(Photo, new Rectangle(0, 0, Photo.Width, Photo.Height), 0, 0, Photo.Width, Photo.Height, GraphicsUnit.Pixel, attributes);
                Save(result);
            }
        }

        public void Dispose()
        {
            // The frame thread's flag is cleared first so its loop stops; then the session closes
            // and the SDK terminates.
            IsLiveViewOn = false;
            CloseSession();
            EDSDK.EdsTerminateSDK();
        }
    }
}
