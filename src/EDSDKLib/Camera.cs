using System;

namespace EDSDKLib
{
    /// <summary>
    /// A camera that the SDK lists, with its device information.
    /// </summary>
    public class Camera
    {
        public IntPtr Ref;
        public EDSDK.EdsDeviceInfo Info;

        public Camera(IntPtr Reference)
        {
            this.Ref = Reference;
            SDKHandler.Check(EDSDK.EdsGetDeviceInfo(Reference, out Info));
        }
    }
}
