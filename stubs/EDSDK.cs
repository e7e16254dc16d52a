// Stand-in for the camera maker's EDSDK wrapper class, its native library and the camera behind it,
// which can't be had here. Only the constants, structs, delegates and functions that SDKHandler, Camera
// and the control call. Its cameras are the pictures in the folder named by the environment variable
// EDSDK_CAMERAS: one camera a picture file, its name without extension the camera's description,
// the picture what its sensor sees.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace EDSDKLib
{
    public class EDSDK
    {
        public const uint EDS_ERR_OK = 0x00000000;
        public const uint EDS_ERR_INVALID_HANDLE = 0x00000061;
        public const uint EDS_ERR_PROPERTIES_UNAVAILABLE = 0x00000050;
        public const uint EDS_ERR_OBJECT_NOTREADY = 0x0000A102;

        public const uint PropID_SaveTo = 0x0000000b;
        public const uint PropID_ColorTemperature = 0x00000107;
        public const uint PropID_Evf_OutputDevice = 0x00000500;
        public const uint EvfOutputDevice_TFT = 1;
        public const uint EvfOutputDevice_PC = 2;

        public const uint CameraCommand_TakePicture = 0x00000000;
        public const uint ObjectEvent_All = 0x00000200;
        public const uint ObjectEvent_DirItemRequestTransfer = 0x00000208;

        public enum EdsSaveTo : uint { Camera = 1, Host = 2 }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsDeviceInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string szDeviceDescription;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsCapacity
        {
            public int NumberOfFreeClusters;
            public int BytesPerSector;
            public int Reset;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct EdsDirectoryItemInfo
        {
            public ulong Size;
        }

        public delegate uint EdsCameraAddedHandler(IntPtr inContext);
        public delegate uint EdsObjectEventHandler(uint inEvent, IntPtr inRef, IntPtr inContext);

        private class Cam
        {
            public string Path;
            public Dictionary<uint, uint> Props = new Dictionary<uint, uint>
            {
                { PropID_SaveTo, (uint)EdsSaveTo.Camera },
                { PropID_ColorTemperature, 5200 },
                { PropID_Evf_OutputDevice, EvfOutputDevice_TFT },
            };
            public EdsObjectEventHandler Handler;
            public IntPtr Context;
        }

        private class Item { public byte[] Data; }
        private class EvfImage { public IntPtr Stream; }

        private static readonly Dictionary<IntPtr, object> Objects = new Dictionary<IntPtr, object>();
        private static readonly Dictionary<string, Cam> Cameras = new Dictionary<string, Cam>();
        private static readonly Dictionary<IntPtr, IntPtr> Pointers = new Dictionary<IntPtr, IntPtr>();
        private static readonly string[] Pictures = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        private static int LastRef;
        private static FileSystemWatcher Watcher;

        private static IntPtr Add(object o)
        {
            lock (Objects) { IntPtr r = new IntPtr(++LastRef); Objects[r] = o; return r; }
        }

        private static T Get<T>(IntPtr r) where T : class
        {
            lock (Objects) { object o; Objects.TryGetValue(r, out o); return o as T; }
        }

        private static uint Valid<T>(IntPtr r) where T : class
        {
            return Get<T>(r) == null ? EDS_ERR_INVALID_HANDLE : EDS_ERR_OK;
        }

        private static string Folder { get { return Environment.GetEnvironmentVariable("EDSDK_CAMERAS"); } }

        /// <summary>What the camera's sensor sees, drawn at the given size (its own when empty), as JPEG.</summary>
        private static byte[] Shoot(Cam c, Size size)
        {
            using (Bitmap seen = new Bitmap(new MemoryStream(File.ReadAllBytes(c.Path))))
            using (Bitmap frame = new Bitmap(seen, size.IsEmpty ? seen.Size : size))
            using (MemoryStream jpeg = new MemoryStream())
            {
                frame.Save(jpeg, ImageFormat.Jpeg);
                return jpeg.ToArray();
            }
        }

        /// <summary>
        /// Does nothing in this stub and always succeeds, unlike the EDSDK, which loads and
        /// initializes its library here.
        /// </summary>
        public static uint EdsInitializeSDK() { return EDS_ERR_OK; }

        public static uint EdsTerminateSDK()
        {
            if (Watcher != null) { Watcher.Dispose(); Watcher = null; }
            return EDS_ERR_OK;
        }

        public static uint EdsSetCameraAddedHandler(EdsCameraAddedHandler inCameraAddedHandler, IntPtr inContext)
        {
            if (Watcher != null) Watcher.Dispose();
            Watcher = null;
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder)) return EDS_ERR_OK;
            // the real SDK delivers its events through the messages of the thread that registered the handler
            SynchronizationContext ui = SynchronizationContext.Current ?? new SynchronizationContext();
            Watcher = new FileSystemWatcher(Folder);
            Watcher.Created += (s, e) =>
            {
                if (Pictures.Contains(Path.GetExtension(e.FullPath).ToLowerInvariant()))
                    ui.Post(_ => inCameraAddedHandler(inContext), null);
            };
            Watcher.EnableRaisingEvents = true;
            return EDS_ERR_OK;
        }

        public static uint EdsGetCameraList(out IntPtr outCameraListRef)
        {
            List<IntPtr> list = new List<IntPtr>();
            if (!string.IsNullOrEmpty(Folder) && Directory.Exists(Folder))
            {
                foreach (string f in Directory.GetFiles(Folder).Where(f => Pictures.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f))
                {
                    lock (Cameras) { if (!Cameras.ContainsKey(f)) Cameras[f] = new Cam { Path = f }; }
                    list.Add(Add(Cameras[f]));
                }
            }
            outCameraListRef = Add(list);
            return EDS_ERR_OK;
        }

        public static uint EdsGetChildCount(IntPtr inRef, out int outCount)
        {
            List<IntPtr> list = Get<List<IntPtr>>(inRef);
            outCount = list == null ? 0 : list.Count;
            return Valid<List<IntPtr>>(inRef);
        }

        public static uint EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef)
        {
            List<IntPtr> list = Get<List<IntPtr>>(inRef);
            outRef = list == null ? IntPtr.Zero : list[inIndex];
            return Valid<List<IntPtr>>(inRef);
        }

        public static uint EdsGetDeviceInfo(IntPtr inCameraRef, out EdsDeviceInfo outDeviceInfo)
        {
            Cam c = Get<Cam>(inCameraRef);
            outDeviceInfo = new EdsDeviceInfo { szDeviceDescription = c == null ? null : Path.GetFileNameWithoutExtension(c.Path) };
            return Valid<Cam>(inCameraRef);
        }

        public static uint EdsOpenSession(IntPtr inCameraRef)
        {
            // Only checks the handle in this stub, unlike the EDSDK, which opens a connection to
            // the camera.
            return Valid<Cam>(inCameraRef);
        }

        public static uint EdsCloseSession(IntPtr inCameraRef)
        {
            // Only checks the handle in this stub, unlike the EDSDK, which ends the connection to
            // the camera.
            return Valid<Cam>(inCameraRef);
        }

        public static uint EdsSetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, int inPropertySize, object inPropertyData)
        {
            Cam c = Get<Cam>(inRef);
            if (c == null) return EDS_ERR_INVALID_HANDLE;
            lock (c.Props)
            {
                if (!c.Props.ContainsKey(inPropertyID)) return EDS_ERR_PROPERTIES_UNAVAILABLE;
                c.Props[inPropertyID] = Convert.ToUInt32(inPropertyData);
            }
            return EDS_ERR_OK;
        }

        public static uint EdsGetPropertyData(IntPtr inRef, uint inPropertyID, int inParam, out uint outPropertyData)
        {
            outPropertyData = 0;
            Cam c = Get<Cam>(inRef);
            if (c == null) return EDS_ERR_INVALID_HANDLE;
            lock (c.Props) { return c.Props.TryGetValue(inPropertyID, out outPropertyData) ? EDS_ERR_OK : EDS_ERR_PROPERTIES_UNAVAILABLE; }
        }

        public static uint EdsSetCapacity(IntPtr inCameraRef, EdsCapacity inCapacity)
        {
            // The capacity is ignored in this stub; the EDSDK passes it on to the camera as the
            // host's free space.
            return Valid<Cam>(inCameraRef);
        }

        public static uint EdsSetObjectEventHandler(IntPtr inCameraRef, uint inEvent, EdsObjectEventHandler inObjectEventHandler, IntPtr inContext)
        {
            Cam c = Get<Cam>(inCameraRef);
            if (c == null) return EDS_ERR_INVALID_HANDLE;
            c.Handler = inObjectEventHandler;
            c.Context = inContext;
            return EDS_ERR_OK;
        }

        public static uint EdsSendCommand(IntPtr inCameraRef, uint inCommand, int inParam)
        {
            Cam c = Get<Cam>(inCameraRef);
            if (c == null || inCommand != CameraCommand_TakePicture) return EDS_ERR_INVALID_HANDLE;
            uint saveTo;
            lock (c.Props) saveTo = c.Props[PropID_SaveTo];
            // a photo saved to the camera alone stays on its card
            if ((saveTo & (uint)EdsSaveTo.Host) != 0 && c.Handler != null)
            {
                IntPtr item = Add(new Item { Data = Shoot(c, Size.Empty) });
                c.Handler(ObjectEvent_DirItemRequestTransfer, item, c.Context);
            }
            return EDS_ERR_OK;
        }

        public static uint EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out EdsDirectoryItemInfo outDirItemInfo)
        {
            Item i = Get<Item>(inDirItemRef);
            outDirItemInfo = i == null ? new EdsDirectoryItemInfo() : new EdsDirectoryItemInfo { Size = (ulong)i.Data.Length };
            return Valid<Item>(inDirItemRef);
        }

        public static uint EdsCreateMemoryStream(ulong inBufferSize, out IntPtr outStream)
        {
            outStream = Add(new MemoryStream((int)inBufferSize));
            return EDS_ERR_OK;
        }

        public static uint EdsDownload(IntPtr inDirItemRef, ulong inReadSize, IntPtr outStream)
        {
            Item i = Get<Item>(inDirItemRef);
            MemoryStream s = Get<MemoryStream>(outStream);
            if (i == null || s == null) return EDS_ERR_INVALID_HANDLE;
            s.Write(i.Data, 0, (int)Math.Min(inReadSize, (ulong)i.Data.Length));
            return EDS_ERR_OK;
        }

        public static uint EdsDownloadComplete(IntPtr inDirItemRef)
        {
            // Only checks the handle in this stub, unlike the EDSDK, which tells the camera that
            // the transfer has finished.
            return Valid<Item>(inDirItemRef);
        }

        public static uint EdsCreateEvfImageRef(IntPtr inStreamRef, out IntPtr outEvfImageRef)
        {
            outEvfImageRef = Add(new EvfImage { Stream = inStreamRef });
            return Valid<MemoryStream>(inStreamRef);
        }

        public static uint EdsDownloadEvfImage(IntPtr inCameraRef, IntPtr inEvfImageRef)
        {
            Cam c = Get<Cam>(inCameraRef);
            EvfImage evf = Get<EvfImage>(inEvfImageRef);
            if (c == null || evf == null) return EDS_ERR_INVALID_HANDLE;
            Thread.Sleep(33); // the camera sends about 30 frames a second
            lock (c.Props) { if ((c.Props[PropID_Evf_OutputDevice] & EvfOutputDevice_PC) == 0) return EDS_ERR_OBJECT_NOTREADY; }
            byte[] frame = Shoot(c, new Size(960, 640));
            MemoryStream s = Get<MemoryStream>(evf.Stream);
            s.SetLength(0);
            s.Write(frame, 0, frame.Length);
            return EDS_ERR_OK;
        }

        public static uint EdsGetPointer(IntPtr inStreamRef, out IntPtr outPointer)
        {
            outPointer = IntPtr.Zero;
            MemoryStream s = Get<MemoryStream>(inStreamRef);
            if (s == null) return EDS_ERR_INVALID_HANDLE;
            lock (Pointers)
            {
                if (Pointers.TryGetValue(inStreamRef, out outPointer)) Marshal.FreeHGlobal(outPointer);
                outPointer = Pointers[inStreamRef] = Marshal.AllocHGlobal((int)Math.Max(1, s.Length));
            }
            Marshal.Copy(s.ToArray(), 0, outPointer, (int)s.Length);
            return EDS_ERR_OK;
        }

        public static uint EdsGetLength(IntPtr inStreamRef, out ulong outLength)
        {
            MemoryStream s = Get<MemoryStream>(inStreamRef);
            outLength = s == null ? 0 : (ulong)s.Length;
            return Valid<MemoryStream>(inStreamRef);
        }

        public static uint EdsRelease(IntPtr inRef)
        {
            lock (Objects) { if (!Objects.Remove(inRef)) return EDS_ERR_INVALID_HANDLE; }
            lock (Pointers)
            {
                IntPtr p;
                if (Pointers.TryGetValue(inRef, out p)) { Marshal.FreeHGlobal(p); Pointers.Remove(inRef); }
            }
            return EDS_ERR_OK;
        }
    }
}
