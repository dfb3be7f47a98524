/*
 * Exposes a native library as instance methods. Each public method forwards its arguments
 * unchanged to a matching P/Invoke entry point in VirtualFG40CL.dll and returns that call's int
 * status, with no checks, conversion or state of its own. A device handle comes back through the
 * ref parameter of ConnectDevice or ConnectDeviceIdx. That handle is then passed as a plain int to
 * the register, range and enum methods and to DisconnectDevice. Text results arrive as bytes in
 * caller-supplied arrays, with their lengths in ref size parameters, so callers turn those bytes
 * into text themselves.
 */
using System.Runtime.InteropServices;

namespace Evnedor.VirtualFG40CL
{
    public class VirtualFG40CL
    {
        /// <summary>
        /// Zero is success and every other constant here is negative, so a result can be tested
        /// with &lt; 0 or compared against these names; no method in this class turns a code into
        /// an exception.
        /// </summary>
        public const int MCAM_ERR_SUCCESS = 0;
        public const int MCAM_ERR_INVALID_BUFFER_SIZE = -1;
        public const int MCAM_ERR_INVALID_HANDLE = -2;
        public const int MCAM_ERR_INVALID_ID = -3;
        public const int MCAM_ERR_ACCESS_DENIED = -4;
        public const int MCAM_ERR_NO_DATA = -5;
        public const int MCAM_ERR_ERROR = -6;
        public const int MCAM_ERR_INVALID_PARAMETER = -7;
        public const int MCAM_ERR_TIMEOUT = -8;
        public const int MCAM_ERR_INVALID_FILENAME = -9;
        public const int MCAM_ERR_INVALID_ADDRESS = -10;
        public const int MCAM_ERR_FILE_IO = -11;

        /// <summary>
        /// A second group of codes starts at -1000, well apart from the -1 to -11 range above, so
        /// the two groups never overlap.
        /// </summary>
        public const int MCAM_ERR_NOT_OPEN_DEVICE = -1000;
        public const int MCAM_ERR_NO_SYSTEM = -1001;
        public const int MCAM_ERR_NO_DEVICE = -1002;

        /// <summary>
        /// Every import uses DllImport's defaults: the library is looked up by name at the first
        /// call rather than when the class loads, so a missing DLL surfaces as a
        /// DllNotFoundException from whichever method runs first; strings marshal as ANSI and the
        /// calling convention is the platform default.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_InitSystem();

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_FreeSystem();

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_IsInitSystem(ref bool pFlag);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetPortIDNum(ref uint pPortIDNum);

        /// <summary>
        /// The byte[] is pinned and passed as a pointer to its first element, so bytes the native
        /// side writes land in the caller's array; ref uint passes the address of the caller's size
        /// variable, which the native side can read and overwrite.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetPortID(uint portIdx, byte[] pPortID, ref uint pSize);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetDeviceIDNum(ref uint pDeviceIDNum);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetDeviceID(uint deviceIdx, byte[] pDeviceID, ref uint pSize);

        /// <summary>
        /// LPStr marshals each string as a null-terminated ANSI char*, so characters outside the
        /// current ANSI code page are not carried over faithfully; the resulting handle is written
        /// back through ref hDevice.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_ConnectDevice(ref int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string pPortID,
            [MarshalAs(UnmanagedType.LPStr)] string pDeviceID);

        /// <summary>
        /// Selects the port and device by uint index instead of by ID string, and returns the
        /// handle the same way.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_ConnectDeviceIdx(ref int hDevice, uint pPortIdx, uint pDeviceIdx);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_DisconnectDevice(int hDevice);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_SetIntReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, int val);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetIntReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref int pVal);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_SetFloatReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, double fVal);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetFloatReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref double pFval);

        /// <summary>
        /// A C# bool parameter marshals by default as a 4-byte Win32 BOOL, with nonzero meaning
        /// true; ST_GetBoolReg and ST_IsInitSystem take ref bool, which marshals the same way
        /// through a pointer.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_SetBoolReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, bool bVal);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetBoolReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref bool pBval);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_SetEnumReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName,
            [MarshalAs(UnmanagedType.LPStr)] string val);

        /// <summary>
        /// Unlike the int, float and bool getters, enum and string values come back as raw bytes in
        /// pInfo rather than as a managed string, so the caller chooses the encoding when turning
        /// them into text.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetEnumReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, byte[] pInfo, ref uint pSize);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetStrReg(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, byte[] pInfo, ref uint pSize);

        /// <summary>
        /// Only the handle and node name are passed; there is no value argument.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_SetCmdReg(int hDevice, [MarshalAs(UnmanagedType.LPStr)] string NodeName);

        /// <summary>
        /// Minimum, maximum and increment each come back through their own ref; the float range
        /// call below returns only minimum and maximum.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetIntRegRange(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref int pMin, ref int pMax, ref int pInc);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetFloatRegRange(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref double pMin, ref double pMax);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetEnumEntrySize(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, ref int pVal);

        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetEnumEntryIntValue(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, int EntryIdx, ref int pVal);

        /// <summary>
        /// The size here is a ref int, while the other byte-buffer calls use ref uint, so callers
        /// must pass an int variable for this one.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetEnumEntryValue(int hDevice,
            [MarshalAs(UnmanagedType.LPStr)] string NodeName, int EntryIdx, byte[] pInfo, ref int pSize);

        /// <summary>
        /// Takes no device handle, only an error-code ref, a description buffer and its size.
        /// </summary>
        [DllImport("VirtualFG40CL.dll")]
        private static extern int ST_GetLastError(ref int pErrorCode, byte[] pErrorDescription, ref uint pSize);

        /// <summary>
        /// The class holds no fields and every method is a pass-through, so all instances behave
        /// the same and one instance can be shared.
        /// </summary>
        public VirtualFG40CL()
        {
        }

        /// <summary>
        /// The finalizer calls neither FreeSystem nor DisconnectDevice, so anything set up through
        /// InitSystem or a connect call is left as it is when the object is collected.
        /// </summary>
        ~VirtualFG40CL()
        {
        }

        /// <summary>
        /// The native status is returned untouched; compare it with MCAM_ERR_SUCCESS.
        /// </summary>
        public int InitSystem()
        {
            return ST_InitSystem();
        }

        public int FreeSystem()
        {
            return ST_FreeSystem();
        }

        public int IsInitSystem(ref bool pFlag)
        {
            return ST_IsInitSystem(ref pFlag);
        }

        public int GetPortIDNum(ref uint pPortIDNum)
        {
            return ST_GetPortIDNum(ref pPortIDNum);
        }

        public int GetPortID(uint portIdx, byte[] pPortID, ref uint pSize)
        {
            return ST_GetPortID(portIdx, pPortID, ref pSize);
        }

        public int GetDeviceIDNum(ref uint pDeviceIDNum)
        {
            return ST_GetDeviceIDNum(ref pDeviceIDNum);
        }

        public int GetDeviceID(uint deviceIdx, byte[] pDeviceID, ref uint pSize)
        {
            return ST_GetDeviceID(deviceIdx, pDeviceID, ref pSize);
        }

        /// <summary>
        /// The value written into hDevice is the handle that the register methods and
        /// DisconnectDevice later take as a plain int.
        /// </summary>
        public int ConnectDevice(ref int hDevice, string pPortID, string pDeviceID)
        {
            return ST_ConnectDevice(ref hDevice, pPortID, pDeviceID);
        }

        public int ConnectDeviceIdx(ref int hDevice, uint pPortIdx, uint pDeviceIdx)
        {
            return ST_ConnectDeviceIdx(ref hDevice, pPortIdx, pDeviceIdx);
        }

        public int DisconnectDevice(int hDevice)
        {
            return ST_DisconnectDevice(hDevice);
        }

        /// <summary>
        /// The register accessors share one shape: handle, node name as an ANSI string, then the
        /// value, passed by value for Set or by ref for Get so the native call writes the result
        /// into the caller's variable.
        /// </summary>
        public int SetIntReg(int hDevice, string NodeName, int val)
        {
            return ST_SetIntReg(hDevice, NodeName, val);
        }

        public int GetIntReg(int hDevice, string NodeName, ref int pVal)
        {
            return ST_GetIntReg(hDevice, NodeName, ref pVal);
        }

        public int SetFloatReg(int hDevice, string NodeName, double fVal)
        {
            return ST_SetFloatReg(hDevice, NodeName, fVal);
        }

        public int GetFloatReg(int hDevice, string NodeName, ref double pFval)
        {
            return ST_GetFloatReg(hDevice, NodeName, ref pFval);
        }

        public int SetBoolReg(int hDevice, string NodeName, bool bVal)
        {
            return ST_SetBoolReg(hDevice, NodeName, bVal);
        }

        public int GetBoolReg(int hDevice, string NodeName, ref bool pBval)
        {
            return ST_GetBoolReg(hDevice, NodeName, ref pBval);
        }

        public int SetEnumReg(int hDevice, string NodeName, string val)
        {
            return ST_SetEnumReg(hDevice, NodeName, val);
        }

        public int GetEnumReg(int hDevice, string NodeName, byte[] pInfo, ref uint pSize)
        {
            return ST_GetEnumReg(hDevice, NodeName, pInfo, ref pSize);
        }

        public int GetStrReg(int hDevice, string NodeName, byte[] pInfo, ref uint pSize)
        {
            return ST_GetStrReg(hDevice, NodeName, pInfo, ref pSize);
        }

        public int SetCmdReg(int hDevice, string NodeName)
        {
            return ST_SetCmdReg(hDevice, NodeName);
        }

        public int GetIntRegRange(int hDevice, string NodeName, ref int pMin, ref int pMax, ref int pInc)
        {
            return ST_GetIntRegRange(hDevice, NodeName, ref pMin, ref pMax, ref pInc);
        }

        public int GetFloatRegRange(int hDevice, string NodeName, ref double pMin, ref double pMax)
        {
            return ST_GetFloatRegRange(hDevice, NodeName, ref pMin, ref pMax);
        }

        public int GetEnumEntrySize(int hDevice, string NodeName, ref int pVal)
        {
            return ST_GetEnumEntrySize(hDevice, NodeName, ref pVal);
        }

        public int GetEnumEntryIntValue(int hDevice, string NodeName, int EntryIdx, ref int pVal)
        {
            return ST_GetEnumEntryIntValue(hDevice, NodeName, EntryIdx, ref pVal);
        }

        /// <summary>
        /// EntryIdx is a signed int here, as in GetEnumEntryIntValue, while port and device indexes
        /// are uint; a negative index is passed through unchanged.
        /// </summary>
        public int GetEnumEntryValue(int hDevice, string NodeName, int EntryIdx, byte[] pInfo, ref int pSize)
        {
            return ST_GetEnumEntryValue(hDevice, NodeName, EntryIdx, pInfo, ref pSize);
        }

        /// <summary>
        /// The error code comes back through pErrorCode, separate from the method's own return
        /// status, and the description arrives as bytes in the caller's array.
        /// </summary>
        public int GetLastError(ref int pErrorCode, byte[] pErrorDescription, ref uint pSize)
        {
            return ST_GetLastError(ref pErrorCode, pErrorDescription, ref pSize);
        }
    }
}
