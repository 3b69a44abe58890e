/*
 * Captures a number of frames from one GigE camera, converts each to BGR and prints its size and
 * its first and last pixel. The camera and the converter are disposed by their using blocks.
 * Between those, the calls follow a fixed order: allocate resources, start, then request, complete
 * and convert each frame, then stop, free and release. The first call that returns false ends the
 * run through Fail, which prints the library's last error and returns exit code 1. One stack
 * ZCLCAM_IMAGE is passed by address to every call, so its fields hold whatever the last call wrote
 * into them.
 */
using System;
using ZCLCamDotNet;

namespace Capture
{
    /// <summary>
    /// Captures frames from one GigE camera, converts each to BGR and prints its first and last
    /// pixel. Usage: dotnet run --project example/Capture -- [UID] [frames]
    /// </summary>
    public static class Program
    {
        public static unsafe Int32 Main(String[] Args)
        {
            // The first argument is the UID and the second is the frame count, which defaults to
            // 3; Int32.Parse throws if the count is not a number.
            Int32 Frames = Args.Length > 1 ? Int32.Parse(Args[1]) : 3;
            ZCLCAM_IMAGE Image = new ZCLCAM_IMAGE();
            // Image is a local on the stack, so its address needs no pinning and stays valid until
            // Main returns.
            IntPtr pImage = (IntPtr)(&Image);
            // The converter comes first, so that its call leaves GetLastError to the camera's.
            using (ZCLCOMV Conv = new ZCLCOMV())
            using (ZCLCAM_GIGE Camera = Args.Length > 0 ? new ZCLCAM_GIGE(UInt64.Parse(Args[0])) : new ZCLCAM_GIGE())
            {
                if (!Camera.ResourceAllocGigE(false))
                {
                    return Program.Fail("ResourceAllocGigE");
                }
                if (!Camera.ImageStart())
                {
                    return Program.Fail("ImageStart");
                }
                for (Int32 Frame = 0; Frame < Frames; Frame++)
                {
                    if (!Camera.ImageReq(pImage))
                    {
                        return Program.Fail("ImageReq");
                    }
                    // Waits up to 1000 ms for the requested frame; on success Width, Height,
                    // Length and the buffer pointer in Image describe that frame.
                    if (!Camera.ImageComplete(pImage, 1000U))
                    {
                        return Program.Fail("ImageComplete");
                    }
                    // Three bytes per pixel, so a 64 x 48 frame needs 9216 bytes.
                    byte[] Bgr = new byte[Image.Width * Image.Height * 3];
                    // Pins the array so the converter can write through a raw pointer, which is
                    // valid only inside this block.
                    fixed (byte* pBgr = Bgr)
                    {
                        if (!Conv.ConvExec(pImage, (IntPtr)pBgr))
                        {
                            return Program.Fail("ConvExec");
                        }
                    }
                    // Index of the last pixel's first byte, for example 9216 - 3 = 9213.
                    Int32 Last = Bgr.Length - 3;
                    Console.WriteLine("frame {0}: {1} x {2}, {3} bytes, BGR (0, 0) = {4} {5} {6}, last = {7} {8} {9}",
                        Frame, Image.Width, Image.Height, Image.Length,
                        Bgr[0], Bgr[1], Bgr[2], Bgr[Last], Bgr[Last + 1], Bgr[Last + 2]);
                }
                // Teardown runs in the reverse order of setup: stop the stream, free the images,
                // then release the resources.
                if (!Camera.ImageStop())
                {
                    return Program.Fail("ImageStop");
                }
                if (!Camera.ImageFree())
                {
                    return Program.Fail("ImageFree");
                }
                if (!Camera.ResourceRelease())
                {
                    return Program.Fail("ResourceRelease");
                }
            }
            return 0;
        }

        /// <summary>
        /// Must be called right after the failing call, before any other library call replaces the
        /// last error; Main returns its 1 as the exit code.
        /// </summary>
        private static Int32 Fail(String Call)
        {
            Console.WriteLine("{0} failed: {1}", Call, ZCLCAM.GetLastError());
            return 1;
        }
    }
}
