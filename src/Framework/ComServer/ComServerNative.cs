using System;
using System.Runtime.InteropServices;

namespace LORREVEX.Framework.ComServer
{
  /// <summary>
  /// Context flags for the creation of COM objects.
  /// </summary>
  [Flags]
  public enum CLSCTX : uint
  {
    /// <summary>
    /// uint-backed flags that are combined by OR, for example INPROC_SERVER | LOCAL_SERVER = 0x5.
    /// </summary>
    INPROC_SERVER = 0x1,
    INPROC_HANDLER = 0x2,
    LOCAL_SERVER = 0x4,
    INPROC_SERVER16 = 0x8,
    REMOTE_SERVER = 0x10,
    INPROC_HANDLER16 = 0x20,
    RESERVED1 = 0x40,
    RESERVED2 = 0x80,
    RESERVED3 = 0x100,
    RESERVED4 = 0x200,
    NO_CODE_DOWNLOAD = 0x400,
    RESERVED5 = 0x800,
    NO_CUSTOM_MARSHAL = 0x1000,
    ENABLE_CODE_DOWNLOAD = 0x2000,
    NO_FAILURE_LOG = 0x4000,
    DISABLE_AAA = 0x8000,
    ENABLE_AAA = 0x10000,
    FROM_DEFAULT_CONTEXT = 0x20000,
    ACTIVATE_32_BIT_SERVER = 0x40000,
    ACTIVATE_64_BIT_SERVER = 0x80000
  }

  /// <summary>
  /// Registration flags for class objects.
  /// </summary>
  [Flags]
  public enum REGCLS : uint
  {
    /// <summary>
    /// SINGLEUSE is 0, so a bit test cannot detect it; it holds only when no other flag is set.
    /// </summary>
    SINGLEUSE = 0,
    MULTIPLEUSE = 1,
    MULTI_SEPARATE = 2,
    SUSPENDED = 4,
    SURROGATE = 8
  }

  /// <summary>
  /// The COM class factory interface.
  /// </summary>
  [ComImport]
  [ComVisible(false)]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  [Guid("00000001-0000-0000-C000-000000000046")]
  public interface IClassFactory
  {
    /// <summary>
    /// PreserveSig hands back the HRESULT as an int instead of throwing on failure, so callers must
    /// check it.
    /// </summary>
    [PreserveSig]
    int CreateInstance(IntPtr pUnkOuter, ref Guid riid, out IntPtr ppvObject);

    [PreserveSig]
    int LockServer(bool fLock);
  }

  /// <summary>
  /// A window message of the message loop.
  /// </summary>
  public struct Msg
  {
    /// <summary>
    /// Field order follows the native window message structure and must stay as is for marshaling.
    /// </summary>
    public IntPtr hWnd;
    public uint message;
    public IntPtr wParam;
    public IntPtr lParam;
    public uint time;
    public MsgPoint pt;
  }
}
