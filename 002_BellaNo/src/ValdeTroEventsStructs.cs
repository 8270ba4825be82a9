using System.Runtime.InteropServices;

namespace BellaNo
{
    /// <summary>
    /// Values are passed to AddListener unchanged, so their order must match the native event ids.
    /// </summary>
    public enum EventType
    {
        InvoiceStatusEvent = 0,
        OverlayStatusEvent
    }

    /// <summary>
    /// Pack 1 gives a 9 byte layout: an 8 byte id then a 1 byte flag, which must match the native
    /// struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NativeInvoiceStatusEvent
    {
        public ulong orderId;

        [MarshalAs(UnmanagedType.I1)]
        public bool isSuccessful;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct NativeOverlayStatusEvent
    {
        /// <summary>
        /// I1 marshals the flag as a single byte, not the default 4 byte bool.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool isVisible;
    }
}
