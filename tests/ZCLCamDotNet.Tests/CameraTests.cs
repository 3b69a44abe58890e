/*
 * Exercises the wrapper classes end to end against the native library, checking both each call's
 * result and the status that ZCLCAM.GetLastError reports. The tests cover exclusive control opens,
 * watch mode, unknown UIDs, frame capture with a known pixel pattern, the order rules of a stream,
 * Bayer-to-BGR conversion and the system callback on reset. Because xUnit runs the tests of one
 * class serially, no two tests touch a camera at the same time.
 */
using System;
using Xunit;
using ZCLCamDotNet;

namespace ZCLCamDotNet.Tests
{
    /// <summary>
    /// One class, so that the tests run one after another: the stand-in's cameras are process-wide.
    /// </summary>
    public class CameraTests
    {
        [Fact]
        public void OpenForControlIsExclusiveUntilDisposed()
        {
            // The parameterless constructor reaches the same camera as UID 101, since the later
            // open of 101 is refused as already opened.
            using (ZCLCAM_GIGE First = new ZCLCAM_GIGE())
            {
                Assert.True(First.ResourceAllocGigE(false));
                using (ZCLCAM_GIGE Again = new ZCLCAM_GIGE(101))
                {
                    Assert.False(Again.ResourceAllocGigE(false));
                    Assert.Equal(STATUS_RTNCODE.STATUSZCL_OPENED, ZCLCAM.GetLastError());
                }
                // Disposing early frees the camera for Reopened; the using then disposes First a
                // second time, which must be harmless.
                First.Dispose();
            }
            using (ZCLCAM_GIGE Reopened = new ZCLCAM_GIGE(101))
            {
                Assert.True(Reopened.ResourceAllocGigE(false));
            }
        }

        [Fact]
        public void WatchModeRunsBesideControlThroughTheWatchCalls()
        {
            // An open control handle on 102 does not block a watch handle on the same UID.
            using (ZCLCAM_GIGE Control = new ZCLCAM_GIGE(102))
            using (ZCLCAM_WATCHGIGE Watch = new ZCLCAM_WATCHGIGE(102))
            {
                Assert.True(Watch.ResourceAlloc());
                Assert.True(Watch.ImageStart());
                Assert.True(Watch.ImageStop());
                Assert.True(Watch.ResourceRelease());
            }
        }

        [Fact]
        public void UnknownUidLeavesEveryCallFalse()
        {
            // Construction with an unknown UID does not throw; the failure shows only when the
            // calls return false.
            using (ZCLCAM_GIGE Camera = new ZCLCAM_GIGE(7))
            {
                Assert.False(Camera.ResourceAllocGigE(false));
                Assert.False(Camera.ImageStart());
                Assert.Equal(STATUS_RTNCODE.STATUSZCL_CANNOT_FOUND, ZCLCAM.GetLastError());
            }
        }

        [Fact]
        public unsafe void CaptureReturnsSuccessiveFrames()
        {
            ZCLCAM_IMAGE Image = new ZCLCAM_IMAGE();
            IntPtr pImage = (IntPtr)(&Image);
            using (ZCLCAM_GIGE Camera = new ZCLCAM_GIGE(101))
            {
                Assert.True(Camera.ResourceAllocGigE(false));
                Assert.True(Camera.ImageStart());
                for (Int32 Frame = 0; Frame < 2; Frame++)
                {
                    Assert.True(Camera.ImageReq(pImage));
                    Assert.True(Camera.ImageComplete(pImage, 1000U));
                    // The frames are 64 x 48 with one byte per pixel.
                    Assert.Equal(64U * 48U, Image.Length);
                    // Each pixel holds Frame + x + y, so at x = 10, y = 20 in frame 1 it is 31.
                    Assert.Equal(Frame, Image.pBuffer[0]);
                    Assert.Equal(Frame + 10 + 20, Image.pBuffer[20 * 64 + 10]);
                    Assert.Equal(Frame + 63 + 47, Image.pBuffer[47 * 64 + 63]);
                }
                // Freeing one image nulls its pointer; the parameterless overload then frees all
                // images.
                Assert.True(Camera.ImageFree(pImage));
                Assert.True(Image.pBuffer == null);
                Assert.True(Camera.ImageFree());
            }
        }

        [Fact]
        public unsafe void StreamRules()
        {
            ZCLCAM_IMAGE Image = new ZCLCAM_IMAGE();
            IntPtr pImage = (IntPtr)(&Image);
            using (ZCLCAM_GIGE Camera = new ZCLCAM_GIGE(101))
            {
                // TestStreamGigE succeeds only after resources are allocated.
                Assert.False(Camera.TestStreamGigE());
                Assert.True(Camera.ResourceAllocGigE(false));
                Assert.True(Camera.TestStreamGigE());
                // A second allocation fails with RESOURCE_ERROR unless the recover flag is set.
                Assert.False(Camera.ResourceAllocGigE(false));
                Assert.Equal(STATUS_RTNCODE.STATUSZCL_RESOURCE_ERROR, ZCLCAM.GetLastError());
                Assert.True(Camera.ResourceAllocGigE(true));

                Assert.True(Camera.ImageReq(pImage));
                // A request made before ImageStart cannot complete, so a 10 ms wait ends with
                // REQUEST_TIMEOUT.
                Assert.False(Camera.ImageComplete(pImage, 10U));
                Assert.Equal(STATUS_RTNCODE.STATUSZCL_REQUEST_TIMEOUT, ZCLCAM.GetLastError());
                Assert.True(Camera.ImageStart());
                Assert.True(Camera.ImageReqAbortAll());
                // Aborting all requests makes the pending wait fail with REQUEST_ERROR instead of
                // a timeout.
                Assert.False(Camera.ImageComplete(pImage, 10U));
                Assert.Equal(STATUS_RTNCODE.STATUSZCL_REQUEST_ERROR, ZCLCAM.GetLastError());

                Assert.True(Camera.VSyncComplete(IntPtr.Zero, 10U));
                Assert.True(Camera.ImageStop());
                // VSyncComplete succeeds only while the stream runs.
                Assert.False(Camera.VSyncComplete(IntPtr.Zero, 10U));
                Assert.True(Camera.SetImageCallBack());
                // A command timeout of 0 is rejected with PARAMETER_ERROR.
                Assert.False(Camera.SetCmdTimeOut(0U));
                Assert.Equal(STATUS_RTNCODE.STATUSZCL_PARAMETER_ERROR, ZCLCAM.GetLastError());
            }
        }

        [Fact]
        public unsafe void ConversionGivesEachCellItsBgr()
        {
            // R G / G B
            byte* Bayer = stackalloc byte[] { 9, 50, 70, 200 };
            // The expected output is 200, 60, 9 for every cell: B = 200, G = (50 + 70) / 2 = 60
            // and R = 9.
            byte* Bgr = stackalloc byte[12];
            ZCLCAM_IMAGE Image = new ZCLCAM_IMAGE();
            Image.Width = 2;
            Image.Height = 2;
            Image.pBuffer = Bayer;
            Image.Length = 4;
            using (ZCLCOMV Conv = new ZCLCOMV())
            {
                Assert.True(Conv.ConvExec((IntPtr)(&Image), (IntPtr)Bgr));
                Assert.Equal(new byte[] { 200, 60, 9, 200, 60, 9, 200, 60, 9, 200, 60, 9 }, new Span<byte>(Bgr, 12).ToArray());
                Image.Width = 1;
                // A 1 x 2 image is refused.
                Assert.False(Conv.ConvExec((IntPtr)(&Image), (IntPtr)Bgr));
                Conv.Dispose();
            }
        }

        [Fact]
        public void ResetReachesTheSystemCallbackAndStopsStreams()
        {
            STATUS_SYSTEMCODE Received = 0;
            // The handler is static, so the test records the status through a captured local.
            ZCLCAM.m_SystemCb = (Status, Context) => Received = Status;
            try
            {
                using (ZCLCAM_GIGE Camera = new ZCLCAM_GIGE(101))
                {
                    Assert.True(Camera.ResourceAllocGigE(false));
                    Assert.True(Camera.ImageStart());
                    // The callback has already run when Reset returns, and the reset leaves the
                    // stream stopped, so ImageStop then fails with NOTSTART_ERROR.
                    Assert.True(ZCLCAM.Reset());
                    Assert.Equal(STATUS_SYSTEMCODE.STATUSZCL_BUSRESET, Received);
                    Assert.False(Camera.ImageStop());
                    Assert.Equal(STATUS_RTNCODE.STATUSZCL_NOTSTART_ERROR, ZCLCAM.GetLastError());
                }
            }
            finally
            {
                // Clearing the static handler keeps later tests from calling into this test's
                // lambda.
                ZCLCAM.m_SystemCb = null;
            }
        }
    }
}
