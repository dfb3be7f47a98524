// Lists the ports and devices, connects both cameras, reads and writes their registers,
// runs a command, reports a refused call and closes everything again.
using System;
using System.Text;
using Evnedor.VirtualFG40CL;
using static Evnedor.VirtualFG40CL.VirtualFG40CL;

// One grabber, one 256-byte buffer and one size variable are shared by every call. Each string
// call takes size as the buffer's capacity and writes back the length it used, counting the
// terminator, so size has to go back to Room before the next call. The system is initialised
// first, devices are connected before any register is touched, and every handle is disconnected
// before FreeSystem.
var grabber = new VirtualFG40CL();
var buffer = new byte[256];
const uint Room = 256;
uint size = Room, count = 0;
// Drops the last byte, which is the terminator counted in the returned length, so it expects a
// length of at least 1.
string Text(uint length) => Encoding.ASCII.GetString(buffer, 0, (int)length - 1);

grabber.InitSystem();
grabber.GetPortIDNum(ref count);
// The increment restores size after each call shrank it, and it also runs once more on exit, so
// size is back at Room when the next loop starts.
for (uint i = 0; i < count; i++, size = Room)
{
    grabber.GetPortID(i, buffer, ref size);
    Console.WriteLine($"Port {i}: {Text(size)}");
}
grabber.GetDeviceIDNum(ref count);
for (uint i = 0; i < count; i++, size = Room)
{
    grabber.GetDeviceID(i, buffer, ref size);
    Console.WriteLine($"Device {i}: {Text(size)}");
}

var handles = new int[2];
grabber.ConnectDevice(ref handles[0], "Port0", "Camera0");
// Port index 1 and device index 1 pick the second camera; handles are handed out from 1 in
// connection order.
grabber.ConnectDeviceIdx(ref handles[1], 1, 1);
foreach (int h in handles)
{
    int width = 0, height = 0, entries = 0, value = 0;
    double exposure = 0;
    grabber.GetStrReg(h, "DeviceSerialNumber", buffer, ref size);
    Console.Write($"Handle {h}: {Text(size)}");
    grabber.GetIntReg(h, "Width", ref width);
    grabber.GetIntReg(h, "Height", ref height);
    grabber.GetFloatReg(h, "ExposureTime", ref exposure);
    // GetStrReg shrank size to the serial number's length, so it is restored before the
    // enumeration is read.
    size = Room;
    grabber.GetEnumReg(h, "PixelFormat", buffer, ref size);
    Console.WriteLine($", {width} x {height}, ExposureTime {exposure}, PixelFormat {Text(size)} of");
    grabber.GetEnumEntrySize(h, "PixelFormat", ref entries);
    // GetEnumEntryValue takes an int size, so length is a separate counter, reset to the buffer's
    // capacity on each pass.
    for (int i = 0, length = buffer.Length; i < entries; i++, length = buffer.Length)
    {
        grabber.GetEnumEntryValue(h, "PixelFormat", i, buffer, ref length);
        grabber.GetEnumEntryIntValue(h, "PixelFormat", i, ref value);
        Console.WriteLine($"  {Text((uint)length)} = 0x{value:X8}");
    }
    size = Room;
}

int camera = handles[0], code = 0, newWidth = 0;
double newExposure = 0;
// The calls run in order; the second width change comes while acquisition is running and is
// refused, which this loop reports.
foreach (var call in new Func<int>[] {
    () => grabber.SetIntReg(camera, "Width", 640),
    () => grabber.SetFloatReg(camera, "ExposureTime", 2500.0),
    () => grabber.SetCmdReg(camera, "AcquisitionStart"),
    () => grabber.SetIntReg(camera, "Width", 320), // refused while acquiring
    () => grabber.SetCmdReg(camera, "AcquisitionStop") })
{
    int status = call();
    // The && asks GetLastError only after a failed call and prints only when the message itself
    // fits in the buffer.
    if (status != MCAM_ERR_SUCCESS && grabber.GetLastError(ref code, buffer, ref size) == MCAM_ERR_SUCCESS)
        Console.WriteLine($"Failed with {status}: {Text(size)}");
    size = Room;
}
grabber.GetIntReg(camera, "Width", ref newWidth);
grabber.GetFloatReg(camera, "ExposureTime", ref newExposure);
Console.WriteLine($"Handle {camera}: Width {newWidth}, ExposureTime {newExposure}");

foreach (int h in handles)
    grabber.DisconnectDevice(h);
grabber.FreeSystem();
