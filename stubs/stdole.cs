// Stand-in for the IPictureDisp of the OLE Automation type library. The stdole package declares
// Handle and hPal as 32-bit ints, which can't carry a GDI+ bitmap handle under 64-bit Mono; here
// they are pointer-sized.
using System;

namespace stdole
{
    public interface IPictureDisp
    {
        IntPtr Handle { get; }
        IntPtr hPal { get; }
    }
}
