/*
 * Runs each test against a freshly initialised system with both cameras connected. xUnit builds a
 * new instance for every test: its constructor calls InitSystem and connects Camera0 by IDs and
 * Camera1 by indexes, and Dispose frees the system again. Room and Text share the size field, so
 * one expression can pass the capacity in and read the returned length back. The tests check
 * return codes, that failed calls leave values and buffers as they were, and how registers behave
 * across acquisition and reconnection.
 */
using System;
using System.Text;
using Xunit;
using static Evnedor.VirtualFG40CL.VirtualFG40CL;

// The native state is shared by every instance, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evnedor.VirtualFG40CL.Tests
{
    public class VirtualFG40CLTests : IDisposable
    {
        private readonly VirtualFG40CL grabber = new VirtualFG40CL();
        private readonly byte[] buffer = new byte[64];
        /// <summary>
        /// Passed by ref into each string call: it goes in as the capacity and comes out as the
        /// length written, terminator included.
        /// </summary>
        private uint size;
        private int camera0, camera1;

        public VirtualFG40CLTests()
        {
            grabber.InitSystem();
            grabber.ConnectDevice(ref camera0, "Port0", "Camera0");
            grabber.ConnectDeviceIdx(ref camera1, 1, 1);
        }

        public void Dispose()
        {
            grabber.FreeSystem();
        }

        /// <summary>
        /// Returns a ref to size, so call sites can write ref Room() inline; it is evaluated as an
        /// argument, before the call runs.
        /// </summary>
        private ref uint Room()
        {
            size = (uint)buffer.Length;
            return ref size;
        }

        /// <summary>
        /// By the time this runs, the call passed as status has already overwritten size with the
        /// output length; the success check comes first so a failed call is never decoded.
        /// </summary>
        private string Text(int status)
        {
            Assert.Equal(MCAM_ERR_SUCCESS, status);
            return Encoding.ASCII.GetString(buffer, 0, (int)size - 1);
        }

        [Fact]
        public void SystemStartsAndStops()
        {
            bool started = false;
            grabber.IsInitSystem(ref started);
            Assert.True(started);
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.FreeSystem());
            grabber.IsInitSystem(ref started);
            Assert.False(started);
            // Re-initialising lets the disconnect below reach the device check: freeing the system
            // closed camera0, so it reports NOT_OPEN_DEVICE rather than NO_SYSTEM.
            grabber.InitSystem();
            Assert.Equal(MCAM_ERR_NOT_OPEN_DEVICE, grabber.DisconnectDevice(camera0));
        }

        [Fact]
        public void ListsPortsAndDevices()
        {
            uint ports = 0, devices = 0;
            grabber.GetPortIDNum(ref ports);
            grabber.GetDeviceIDNum(ref devices);
            Assert.Equal((2u, 2u), (ports, devices));
            Assert.Equal("Port1", Text(grabber.GetPortID(1, buffer, ref Room())));
            Assert.Equal("Camera0", Text(grabber.GetDeviceID(0, buffer, ref Room())));
            // Two ports means only indexes 0 and 1 exist; index 2 is out of range.
            Assert.Equal(MCAM_ERR_INVALID_ID, grabber.GetPortID(2, buffer, ref Room()));
        }

        [Fact]
        public void ConnectsAndDisconnectsByIDsAndIndexes()
        {
            int h = 0, width = 0;
            // Handles count from 1 in the order the constructor connected the cameras.
            Assert.Equal((1, 2), (camera0, camera1));
            // Indexes 0, 0 name Camera0, which is already open, so a second connection is denied.
            Assert.Equal(MCAM_ERR_ACCESS_DENIED, grabber.ConnectDeviceIdx(ref h, 0, 0));
            Assert.Equal(MCAM_ERR_NO_DEVICE, grabber.ConnectDevice(ref h, "Port0", "Camera1"));
            Assert.Equal(MCAM_ERR_INVALID_ID, grabber.ConnectDeviceIdx(ref h, 0, 2));
            // The 512 is lost across the disconnect: the fresh connection reads the default width
            // of 1024.
            grabber.SetIntReg(camera0, "Width", 512);
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.DisconnectDevice(camera0));
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.ConnectDevice(ref h, "Port0", "Camera0"));
            grabber.GetIntReg(h, "Width", ref width);
            Assert.Equal(1024, width);
        }

        [Fact]
        public void IntegerRegistersKeepToTheirRange()
        {
            int width = 0, min = 0, max = 0, inc = 0;
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.SetIntReg(camera0, "Width", 2048));
            // The rejected 1020 leaves the earlier 2048 in place.
            Assert.Equal(MCAM_ERR_INVALID_PARAMETER, grabber.SetIntReg(camera0, "Width", 1020));
            grabber.GetIntReg(camera0, "Width", ref width);
            Assert.Equal(2048, width);
            grabber.GetIntRegRange(camera0, "Height", ref min, ref max, ref inc);
            Assert.Equal((1, 1536, 1), (min, max, inc));
        }

        [Fact]
        public void FloatRegistersKeepToTheirRange()
        {
            double exposure = 0, min = 0, max = 0;
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.SetFloatReg(camera1, "ExposureTime", 2500.5));
            // 9.9 lies below the minimum of 10.0 reported by the range below.
            Assert.Equal(MCAM_ERR_INVALID_PARAMETER, grabber.SetFloatReg(camera1, "ExposureTime", 9.9));
            grabber.GetFloatReg(camera1, "ExposureTime", ref exposure);
            Assert.Equal(2500.5, exposure);
            grabber.GetFloatRegRange(camera1, "ExposureTime", ref min, ref max);
            Assert.Equal((10.0, 1000000.0), (min, max));
        }

        [Fact]
        public void BooleanRegistersReadBack()
        {
            bool reverse = false;
            grabber.SetBoolReg(camera0, "ReverseX", true);
            grabber.GetBoolReg(camera0, "ReverseX", ref reverse);
            Assert.True(reverse);
        }

        [Fact]
        public void EnumerationRegistersListTheirEntries()
        {
            int count = 0, value = 0, nameSize = 64;
            grabber.GetEnumEntrySize(camera0, "PixelFormat", ref count);
            grabber.GetEnumEntryIntValue(camera0, "PixelFormat", 2, ref value);
            Assert.Equal((3, 0x01100005), (count, value));
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.GetEnumEntryValue(camera0, "PixelFormat", 1, buffer, ref nameSize));
            // Decoded without Text, the raw name shows that nameSize counts the terminator: 7
            // bytes for "Mono10".
            Assert.Equal("Mono10\0", Encoding.ASCII.GetString(buffer, 0, nameSize));
            // Mono16 is not one of the three entries.
            Assert.Equal(MCAM_ERR_INVALID_PARAMETER, grabber.SetEnumReg(camera0, "PixelFormat", "Mono16"));
            grabber.SetEnumReg(camera0, "PixelFormat", "Mono12");
            Assert.Equal("Mono12", Text(grabber.GetEnumReg(camera0, "PixelFormat", buffer, ref Room())));
        }

        [Fact]
        public void StringRegistersNameTheDevice()
        {
            Assert.Equal("Virtual Camera", Text(grabber.GetStrReg(camera1, "DeviceModelName", buffer, ref Room())));
            Assert.Equal("Camera1", Text(grabber.GetStrReg(camera1, "DeviceSerialNumber", buffer, ref Room())));
        }

        [Fact]
        public void CommandsStartAndStopAcquisition()
        {
            bool acquiring = false;
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.SetCmdReg(camera0, "AcquisitionStart"));
            grabber.GetBoolReg(camera0, "AcquisitionStatus", ref acquiring);
            Assert.True(acquiring);
            // While acquisition runs, integer and enumeration writes are denied; after
            // AcquisitionStop the same Height write succeeds.
            Assert.Equal(MCAM_ERR_ACCESS_DENIED, grabber.SetIntReg(camera0, "Height", 100));
            Assert.Equal(MCAM_ERR_ACCESS_DENIED, grabber.SetEnumReg(camera0, "PixelFormat", "Mono10"));
            grabber.SetCmdReg(camera0, "AcquisitionStop");
            Assert.Equal(MCAM_ERR_SUCCESS, grabber.SetIntReg(camera0, "Height", 100));
        }

        [Fact]
        public void LastErrorDescribesTheLastFailure()
        {
            int code = 0;
            grabber.SetIntReg(camera0, "Width", 5000);
            // A capacity of 1 is too small, so the call fails and writes the needed length into
            // size.
            size = 1;
            Assert.Equal(MCAM_ERR_INVALID_BUFFER_SIZE, grabber.GetLastError(ref code, buffer, ref size));
            uint needed = size;
            Assert.Contains("Width: 5000", Text(grabber.GetLastError(ref code, buffer, ref Room())));
            // The failed GetLastError call did not replace the stored error: the code is still the
            // one from the width write, and the needed length matches the message.
            Assert.Equal((MCAM_ERR_INVALID_PARAMETER, needed), (code, size));
        }

        [Fact]
        public void FailuresComeBackUnchanged()
        {
            int value = 0;
            uint small = 3;
            var three = new byte[] { 7, 7, 7 };
            Assert.Equal(MCAM_ERR_INVALID_BUFFER_SIZE, grabber.GetPortID(0, three, ref small));
            // 6 is the length of "Port0" plus its terminator, and the too-small buffer is left
            // untouched.
            Assert.Equal((6u, 7), (small, three[0]));
            // Handle 3 was never issued.
            Assert.Equal(MCAM_ERR_INVALID_HANDLE, grabber.GetIntReg(3, "Width", ref value));
            // ExposureTime is a float register, so reading it as an integer is refused.
            Assert.Equal(MCAM_ERR_INVALID_ADDRESS, grabber.GetIntReg(camera0, "ExposureTime", ref value));
            Assert.Equal(MCAM_ERR_INVALID_PARAMETER, grabber.GetEnumEntryIntValue(camera0, "PixelFormat", -1, ref value));
            // AcquisitionStatus can be read but not written.
            Assert.Equal(MCAM_ERR_ACCESS_DENIED, grabber.SetBoolReg(camera0, "AcquisitionStatus", false));
            grabber.DisconnectDevice(camera1);
            // A handle that was disconnected reports NOT_OPEN_DEVICE, unlike the unknown handle
            // above.
            Assert.Equal(MCAM_ERR_NOT_OPEN_DEVICE, grabber.GetIntReg(camera1, "Width", ref value));
            grabber.FreeSystem();
            // After FreeSystem every call returns NO_SYSTEM; Dispose then frees the system again
            // and ignores the result.
            Assert.Equal(MCAM_ERR_NO_SYSTEM, grabber.GetPortIDNum(ref small));
        }
    }
}
