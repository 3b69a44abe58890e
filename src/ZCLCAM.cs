/*
 * Wraps a native camera library. The static constructor registers one system-event callback that
 * forwards bus-reset and power-up notices to whatever delegate m_SystemCb holds. The instance
 * constructors open a camera by UID through either the normal or the watch-mode open call, chosen
 * by m_Watch_Flag. ZCLCAM_WATCH passes true to its chained constructor, where ZCLCAM passes false.
 */
using System;

namespace ZCLCamDotNet
{
    public enum STATUS_RTNCODE
    {
        STATUSZCL_NO_ERROR = 0,
        STATUSZCL_PARAMETER_ERROR = 1,
        STATUSZCL_OPENED = 4,
        STATUSZCL_CANNOT_FOUND = 5,
        STATUSZCL_NO_OPEN = 6,
        STATUSZCL_RESOURCE_ERROR = 15,
        STATUSZCL_NOTRESOURCE_ERROR = 16,
        STATUSZCL_STARTED_ERROR = 18,
        STATUSZCL_NOTSTART_ERROR = 19,
        STATUSZCL_REQUEST_ERROR = 20,
        STATUSZCL_REQUEST_TIMEOUT = 21
    }

    public enum STATUS_SYSTEMCODE
    {
        STATUSZCL_BUSRESET = 1,
        /// <summary>
        /// Takes the implicit value 2, one past STATUSZCL_BUSRESET.
        /// </summary>
        STATUSZCL_POWERUP
    }

    public struct ZCLCAM_IMAGEDATAINFO
    {
    }

    public partial class ZCLCAM
    {
        /// <summary>
        /// The one callback registered with the library, kept here so that it stays alive.
        /// </summary>
        private static ZCLCAM.SystemFunc s_SystemFunc;

        static ZCLCAM()
        {
            ZCLCAM.s_SystemFunc = new ZCLCAM.SystemFunc(ZCLCAM.OnSystem);
            Module1.ZCLCAM_SetCallBack(IntPtr.Zero, ZCLCAM.s_SystemFunc);
        }

        private static void OnSystem(STATUS_SYSTEMCODE Status, IntPtr Context)
        {
            // Reading the field once into a local means a change to m_SystemCb between the null
            // check and the call cannot make the call hit null.
            ZCLCAM.SystemFunc Callback = ZCLCAM.m_SystemCb;
            if (Callback != null)
            {
                Callback(Status, Context);
            }
        }

        /// <summary>
        /// Opens the first camera found.
        /// </summary>
        protected ZCLCAM() : this(0UL)
        {
        }

        /// <summary>
        /// On failure m_hCamera stays null and GetLastError says why.
        /// </summary>
        protected ZCLCAM(UInt64 UID) : this(false)
        {
            this.OpenCamera(UID);
        }

        protected unsafe void OpenCamera(UInt64 UID)
        {
            void* Handle = null;
            Int32 Opened;
            if (this.m_Watch_Flag)
            {
                Opened = Module1.ZCLCAM_WatchOpen(UID, &Handle);
            }
            else
            {
                Opened = Module1.ZCLCAM_Open(UID, &Handle);
            }
            // A nonzero result counts as success, and only then is the handle stored.
            if (Opened != 0)
            {
                this.m_hCamera = Handle;
            }
        }
    }

    public partial class ZCLCAM_WATCH
    {
        /// <summary>
        /// Opens the first camera found, in watch mode.
        /// </summary>
        protected ZCLCAM_WATCH() : this(0UL)
        {
        }

        protected ZCLCAM_WATCH(UInt64 UID) : this(true)
        {
            // The chained constructor runs before this call, so whatever it sets is in place when
            // OpenCamera checks m_Watch_Flag.
            this.OpenCamera(UID);
        }
    }
}
