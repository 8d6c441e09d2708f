/*
 * Ejects removable media from a Windows drive letter through kernel32: it opens the volume by its
 * device path, sends the eject-media control code, then closes the handle. Opening is tried with
 * exclusive access first and finally with shared read/write access. Any failure is raised as an
 * exception carrying the Win32 error code.
 */
namespace LORREVEX.Framework.Tools
{
    using System;
    using System.Runtime.InteropServices;

    public class USBTools
    {
        [DllImport("kernel32", SetLastError=true)]
        private static extern int CloseHandle(IntPtr handle);
        [DllImport("kernel32", SetLastError=true)]
        private static extern int DeviceIoControl(IntPtr deviceHandle, uint ioControlCode, IntPtr inBuffer, int inBufferSize, IntPtr outBuffer, int outBufferSize, ref int bytesReturned, IntPtr overlapped);
        public static void EjectDrive(char driveLetter)
        {
            // The \\.\X: form opens the volume device itself rather than a file on it.
            string filename = @"\\.\" + driveLetter + ":";
            IntPtr handle = CreateFile(filename, GenericRead, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
            // A result of -1 means the open failed; exclusive access (share mode 0) is tried five
            // times with 500 ms pauses, about two seconds in all, because it fails while another
            // handle to the volume is open.
            if (handle.ToInt32() == -1)
            {
                System.Threading.Thread.Sleep(500);
                handle = CreateFile(filename, GenericRead, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                if (handle.ToInt32() == -1)
                {
                    System.Threading.Thread.Sleep(500);
                    handle = CreateFile(filename, GenericRead, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                    if (handle.ToInt32() == -1)
                    {
                        System.Threading.Thread.Sleep(500);
                        handle = CreateFile(filename, GenericRead, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                        if (handle.ToInt32() == -1)
                        {
                            System.Threading.Thread.Sleep(500);
                            handle = CreateFile(filename, GenericRead, 0, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                            if (handle.ToInt32() == -1)
                            {
                                // This last attempt lets other readers and writers share the
                                // volume, so the open can succeed while the volume is in use.
                                handle = CreateFile(filename, GenericRead, ShareRead | ShareWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero);
                            }
                        }
                    }
                }
            }
            if (handle.ToInt32() == -1)
            {
                // Read right after the failing call, before any other call can reset the thread's
                // last error.
                int errorCode = Marshal.GetLastWin32Error();
                throw new Exception("Unable to open drive " + driveLetter + " Error Code = " + errorCode);
            }
            // No input or output buffers are passed; a zero return signals failure.
            int bytesReturned = 0;
            if (DeviceIoControl(handle, IoctlStorageEjectMedia, IntPtr.Zero, 0, IntPtr.Zero, 0, ref bytesReturned, IntPtr.Zero) == 0)
            {
                // The error code is captured before CloseHandle, which could overwrite the last
                // error.
                int errorCode = Marshal.GetLastWin32Error();
                CloseHandle(handle);
                throw new Exception("Unable to eject drive " + driveLetter + " Error Code = " + errorCode);
            }
            CloseHandle(handle);
        }

        [DllImport("kernel32", SetLastError=true)]
        private static extern IntPtr CreateFile(string filename, uint desiredAccess, uint shareMode, IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, IntPtr templateFile);

        private const int OpenExisting = 3;
        private const uint GenericRead = 0x80000000;
        private const uint GenericWrite = 0x40000000;
        private const uint IoctlStorageEjectMedia = 0x2d4808;
        private const uint ShareRead = 1;
        private const uint ShareWrite = 2;
    }
}
