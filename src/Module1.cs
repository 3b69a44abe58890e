/*
 * Declares the image struct and camera type shared with the native ZCLCam library, together with
 * its P/Invoke entry points. Each int result is a BOOL where nonzero means success, and the reason
 * for a failure is read afterwards with ZCLCAM_GetLastError. Open and WatchOpen write a camera
 * handle through their void** argument, and every per-camera call then takes that handle first.
 * Colour conversion uses a separate table handle: CreateConvHandle writes it, ColorConvExec uses
 * it and CloseConvHandle ends it.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// One image of the camera library: its size, its buffer and the buffer's length in bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct ZCLCAM_IMAGE
{
    public UInt32 Width;
    public UInt32 Height;
    /// <summary>
    /// Set by the library when a frame completes; the tests expect ImageFree on a single image to
    /// set it back to null.
    /// </summary>
    public byte* pBuffer;
    /// <summary>
    /// Byte count of the buffer; for a 64 x 48 frame with one byte per pixel it is 3072.
    /// </summary>
    public UInt32 Length;
}

public enum ZCLCAM_CAMERATYPE
{
    ZCLCAM_CAMERA1394 = 0,
    /// <summary>
    /// Takes the value 1, following the 1394 type.
    /// </summary>
    ZCLCAM_CAMERAGIGE
}

namespace GenApi
{
    /// <summary>
    /// The GenICam node map, only ever held by pointer.
    /// </summary>
    public struct CNodeMapRef
    {
    }
}

namespace ZCLCamDotNet
{
    /// <summary>
    /// The camera library's native calls. BOOL is int (0 is false) and a camera handle is void*.
    /// </summary>
    internal static unsafe class Module1
    {
        [DllImport("ZCLCam")] public static extern int ZCLCAM_Open(UInt64 UID, void** phCamera);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchOpen(UInt64 UID, void** phCamera);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_Close(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchClose(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ResourceAlloc(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ResourceRelease(void* h);
        /// <summary>
        /// Recover is a BOOL; the tests expect a second allocation to fail with Recover 0 and to
        /// succeed with Recover nonzero.
        /// </summary>
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ResourceAllocGigE(void* h, byte* IPAddr, int Recover);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_TestStream(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchAlloc(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchRelease(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageStart(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageStop(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchStart(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_WatchStop(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageReq(void* h, ZCLCAM_IMAGE* Image);
        /// <summary>
        /// TimeOut is in milliseconds as the callers use it; a zero result with a timeout status
        /// means no frame arrived in time.
        /// </summary>
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageComplete(void* h, ZCLCAM_IMAGE* Image, UInt32 TimeOut, void* Info);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageFree(void* h, ZCLCAM_IMAGE* Image);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageFreeAll(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ImageReqAbortAll(void* h);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_VSyncComplete(void* h, void* Hd, UInt32 TimeOut);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_SetImageCallBack(void* h, void* Context, void* ImageFunc, UInt32 BufferCount, int InfoSet_Flag);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_SetCmdTimeOut(void* h, UInt32 TimeOut);
        /// <summary>
        /// The delegate is marshalled as a function pointer, so the managed side must keep it
        /// reachable for as long as native code may call it.
        /// </summary>
        [DllImport("ZCLCam")] public static extern void ZCLCAM_SetCallBack(IntPtr Context, ZCLCAM.SystemFunc SystemFunc);
        [DllImport("ZCLCam")] public static extern void ZCLCAM_SetStructVersion(UInt32 Version);
        [DllImport("ZCLCam")] public static extern int ZCLCAM_GetLastError();
        [DllImport("ZCLCam")] public static extern UInt32 ZCLCAM_GetLibraryRevision();
        [DllImport("ZCLCam")] public static extern int ZCLCAM_Reset();
        [DllImport("ZCLCam")] public static extern void ZCLCAM_ReDetection();
        [DllImport("ZCLCam")] public static extern int ZCLCAM_CreateConvHandle(void** phTbl, void* Mode, void* Value);
        [DllImport("ZCLCam")] public static extern void ZCLCAM_CloseConvHandle(void* hTbl);
        /// <summary>
        /// OutBuf must hold Width * Height * 3 bytes; a 2 x 2 image needs 12.
        /// </summary>
        [DllImport("ZCLCam")] public static extern int ZCLCAM_ColorConvExec(void* hTbl, ZCLCAM_IMAGE* Image, byte* OutBuf);
    }
}
