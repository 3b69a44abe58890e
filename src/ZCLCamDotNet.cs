/*
 * Wraps a native camera library in managed classes. ZCLCAM owns an unmanaged camera handle and
 * exposes each native operation as a method. Each method returns false when no handle is open;
 * otherwise it turns the native integer result into a bool, with nonzero meaning success.
 * ZCLCAM_WATCH overrides the allocate, release, start and stop methods to call the Watch variants
 * of those native functions, while the freeing, request and completion calls stay shared. Closing
 * picks the native close routine from m_Watch_Flag and then clears the handle, so every
 * handle-checking method reports false afterwards, while ZCLCOMV holds a separate native
 * conversion handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace ZCLCamDotNet
{
    public partial class ZCLCAM : IDisposable
    {
        /// <summary>
        /// Native camera handle, where null means no camera is open. Most instance methods test it
        /// first and return false without calling native code, and CloseCamera resets it to null.
        /// </summary>
        protected unsafe void* m_hCamera;
        /// <summary>
        /// Node map pointer, cleared together with the handle on close; nothing in this class
        /// dereferences it.
        /// </summary>
        protected unsafe GenApi.CNodeMapRef* m_pNodeMap;
        /// <summary>
        /// Decides whether ZCLCAM_WatchClose or ZCLCAM_Close runs on close. It is set from the
        /// constructor argument, independently of which subclass is built.
        /// </summary>
        protected Boolean m_Watch_Flag;
        protected global::ZCLCAM_CAMERATYPE m_CameraType;
        /// <summary>
        /// Held as a boxed value, so CloseCamera can drop it by assigning null.
        /// </summary>
        protected ValueType m_ImageInfo;
        /// <summary>
        /// Handle to this object, taken in the constructor; while allocated it keeps the object
        /// reachable by the garbage collector until CloseCamera frees it.
        /// </summary>
        protected GCHandle m_ParamCB;
        protected ZCLCAM.ImageFunc m_ImageCb;
        protected IntPtr m_ImageContext;

        /// <summary>
        /// Static, so a single delegate is shared by all instances.
        /// </summary>
        public static ZCLCAM.SystemFunc m_SystemCb;

        /// <summary>
        /// Protected, so instances are created through subclasses.
        /// </summary>
        protected unsafe ZCLCAM([MarshalAs(UnmanagedType.U1)] bool Watch_Flag)
        {
            m_hCamera = null;
            m_pNodeMap = null;
            m_Watch_Flag = false;
            m_CameraType = new global::ZCLCAM_CAMERATYPE();
            // A normal, unpinned GCHandle that roots the object until it is freed.
            this.m_ParamCB = GCHandle.Alloc(this);
            // This assignment replaces the false written above, so the flag always ends up equal
            // to Watch_Flag.
            this.m_Watch_Flag = Watch_Flag;
        }

        private void DisposeCamera()
        {
            this.CloseCamera();
        }

        /// <summary>
        /// Releases in order: the native handle, then the GCHandle, then the cached image info.
        /// Each step checks its own state first, so a second call skips the native close and skips
        /// Free, which would throw InvalidOperationException on an unallocated handle.
        /// </summary>
        private unsafe void CloseCamera()
        {
            void* Handle = this.m_hCamera;
            if (Handle != null)
            {
                // For example, a ZCLCAM_WATCH built with Watch_Flag true goes through
                // ZCLCAM_WatchClose, while one built with false uses ZCLCAM_Close even though it
                // is a watch subclass.
                if (this.m_Watch_Flag)
                {
                    Module1.ZCLCAM_WatchClose(Handle);
                }
                else
                {
                    Module1.ZCLCAM_Close(Handle);
                }
                // Nulling both pointers makes later calls to the handle-checking methods return
                // false instead of passing a closed handle to native code.
                this.m_hCamera = null;
                this.m_pNodeMap = null;
            }
            if (this.m_ParamCB.IsAllocated)
            {
                this.m_ParamCB.Free();
            }
            this.m_ImageInfo = null;
        }

        /// <summary>
        /// Virtual so that ZCLCAM_WATCH can route it to ZCLCAM_WatchAlloc. Like the methods below,
        /// it returns false both when no handle is open and when the native call returns 0. Only
        /// the second case involves the native library, so GetLastError relates only to that case.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool ResourceAlloc()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            // A native return of 1, or any other nonzero value, gives true; only 0 gives false.
            if (Module1.ZCLCAM_ResourceAlloc(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Virtual counterpart of ResourceAlloc; the watch subclass maps it to ZCLCAM_WatchRelease.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool ResourceRelease()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ResourceRelease(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Virtual so the watch subclass can start through ZCLCAM_WatchStart instead of
        /// ZCLCAM_ImageStart.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool ImageStart()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageStart(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool ImageStop()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageStop(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// This parameterless overload frees all image buffers through ZCLCAM_ImageFreeAll; the
        /// overload below frees a single one.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ImageFree()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageFreeAll(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Image is cast to a ZCLCAM_IMAGE pointer with no checks, so it has to point at such a
        /// native structure.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ImageFree(IntPtr Image)
        {
            if (this.m_hCamera == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageFree(this.m_hCamera, (ZCLCAM_IMAGE*)Image) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ImageReq(IntPtr Image)
        {
            if (this.m_hCamera == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageReq(this.m_hCamera, (ZCLCAM_IMAGE*)Image) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Timeout is passed through unchanged, and the fourth native argument is always null here.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ImageComplete(IntPtr Image, UInt32 Timeout)
        {
            if (this.m_hCamera == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageComplete(this.m_hCamera, (ZCLCAM_IMAGE*)Image, Timeout, null) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ImageReqAbortAll()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ImageReqAbortAll(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Hd is handed over as a raw pointer via IntPtr.ToPointer.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool VSyncComplete(IntPtr Hd, UInt32 TimeOut)
        {
            if (this.m_hCamera == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_VSyncComplete(this.m_hCamera, Hd.ToPointer(), TimeOut) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Registers with null pointers and zero values, so this method hands neither m_ImageCb nor
        /// m_ImageContext to native code.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetImageCallBack()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_SetImageCallBack(Handle, null, null, 0U, 0) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool TestStreamGigE()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_TestStream(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Recover becomes 1 or 0 for the native call, and the second native argument is always
        /// null.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ResourceAllocGigE([MarshalAs(UnmanagedType.U1)] bool Recover)
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_ResourceAllocGigE(Handle, null, Recover ? 1 : 0) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetCmdTimeOut(UInt32 TimeOut)
        {
            Boolean Result;
            if (Module1.ZCLCAM_SetCmdTimeOut(this.m_hCamera, TimeOut) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Only the value 10106 is forwarded to the native library; any other value is ignored, and
        /// nothing reports that.
        /// </summary>
        public static void SetStructVersion(int Version)
        {
            if (Version == 10106)
            {
                Module1.ZCLCAM_SetStructVersion(10106U);
            }
        }

        /// <summary>
        /// Casts the native error code straight to STATUS_RTNCODE, so a code with no named member
        /// still comes back as its number.
        /// </summary>
        public static STATUS_RTNCODE GetLastError()
        {
            return (STATUS_RTNCODE)Module1.ZCLCAM_GetLastError();
        }

        public static UInt32 GetLibraryRevision()
        {
            return Module1.ZCLCAM_GetLibraryRevision();
        }

        /// <summary>
        /// Static and needs no camera instance; a 0 from ZCLCAM_Reset gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool Reset()
        {
            Boolean Result;
            if (Module1.ZCLCAM_Reset() == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        public static void ReDetection()
        {
            Module1.ZCLCAM_ReDetection();
        }

        /// <summary>
        /// Both branches run CloseCamera, so the native close happens the same way whether it comes
        /// from Dispose() or from a call with Disposing false.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                this.CloseCamera();
            }
            else
            {
                this.CloseCamera();
            }
        }

        /// <summary>
        /// Public entry of the dispose pattern; SuppressFinalize tells the runtime not to run a
        /// finalizer for this object afterwards.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Image delivery signature, carrying the camera object, buffer pointer and length, image
        /// size, frame info and a caller context.
        /// </summary>
        public delegate void ImageFunc(ZCLCAM h_Camera, IntPtr pBuf, UInt32 Length, UInt32 Width, UInt32 Height, ZCLCAM_IMAGEDATAINFO Info, IntPtr Context);

        /// <summary>
        /// Status notification signature with a caller context; it is the type of the static
        /// m_SystemCb.
        /// </summary>
        public delegate void SystemFunc(STATUS_SYSTEMCODE Status, IntPtr Context);
    }

    public partial class ZCLCAM_WATCH : ZCLCAM
    {
        /// <summary>
        /// Passes the flag through unchanged; m_Watch_Flag, not the subclass type, still decides
        /// which close routine runs.
        /// </summary>
        protected ZCLCAM_WATCH([MarshalAs(UnmanagedType.U1)] bool Watch_Flag) : base(Watch_Flag)
        {
        }

        private void DisposeWatch()
        {
        }

        /// <summary>
        /// Same null check and 0-to-false mapping as the base, but it calls ZCLCAM_WatchAlloc.
        /// Because ResourceAlloc is virtual, code holding a ZCLCAM reference to a watch object
        /// reaches this version.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool ResourceAlloc()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_WatchAlloc(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Pairs with the override above through ZCLCAM_WatchRelease.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool ResourceRelease()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_WatchRelease(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// The start and stop overrides use ZCLCAM_WatchStart and ZCLCAM_WatchStop. ImageFree,
        /// ImageReq and ImageComplete are not virtual and keep the base native calls.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool ImageStart()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_WatchStart(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override unsafe bool ImageStop()
        {
            void* Handle = this.m_hCamera;
            if (Handle == null)
            {
                return false;
            }
            Boolean Result;
            if (Module1.ZCLCAM_WatchStop(Handle) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Forwards the same Disposing value to the base, which closes the camera in either case.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Adds only constructors and a Dispose override that forwards to the base; all camera
    /// operations are inherited from ZCLCAM.
    /// </summary>
    public class ZCLCAM_GIGE : ZCLCAM
    {
        public ZCLCAM_GIGE(UInt64 UID) : base(UID)
        {
        }

        public ZCLCAM_GIGE()
        {
        }

        private void DisposeGigE()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Inherits the Watch overrides of ZCLCAM_WATCH and forwards disposal to it.
    /// </summary>
    public class ZCLCAM_WATCHGIGE : ZCLCAM_WATCH
    {
        public ZCLCAM_WATCHGIGE(UInt64 UID) : base(UID)
        {
        }

        public ZCLCAM_WATCHGIGE()
        {
        }

        private void DisposeWatchGigE()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                base.Dispose(true);
            }
            else
            {
                base.Dispose(false);
            }
        }
    }

    /// <summary>
    /// Wraps one native conversion handle with its own dispose pattern, separate from any camera
    /// handle.
    /// </summary>
    public class ZCLCOMV : IDisposable
    {
        /// <summary>
        /// Conversion handle, null if creation wrote nothing or after CloseConv has run.
        /// </summary>
        protected unsafe void* m_hTbl;

        public unsafe ZCLCOMV()
        {
            void* Tbl = null;
            // The native return value is ignored; because Tbl starts as null, m_hTbl stays null
            // unless the native call writes a handle.
            Module1.ZCLCAM_CreateConvHandle(&Tbl, null, null);
            this.m_hTbl = Tbl;
        }

        private unsafe void CloseConv()
        {
            void* Tbl = this.m_hTbl;
            if (Tbl != null)
            {
                // Clearing the handle makes a later close skip the native call, as CloseCamera does.
                Module1.ZCLCAM_CloseConvHandle(Tbl);
                this.m_hTbl = null;
            }
        }

        /// <summary>
        /// Image is cast to a ZCLCAM_IMAGE pointer and OutBuf to a byte pointer, and no buffer size
        /// is passed with OutBuf. A native return of 0 gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool ConvExec(IntPtr Image, IntPtr OutBuf)
        {
            Boolean Result;
            if (Module1.ZCLCAM_ColorConvExec(this.m_hTbl, (ZCLCAM_IMAGE*)Image, (byte*)OutBuf) == 0)
            {
                Result = false;
            }
            else
            {
                Result = true;
            }
            Boolean Success = Result;
            return Success;
        }

        /// <summary>
        /// Only the Disposing true path closes the handle; with false nothing is released here,
        /// unlike ZCLCAM.Dispose.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            if (Disposing)
            {
                this.CloseConv();
            }
        }

        /// <summary>
        /// Same sequence as ZCLCAM.Dispose(): release through Dispose(true), then suppress
        /// finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
