/*
 * Extends the base device with its service endpoint URIs and DLNA document string.
 */
using System;

namespace LanbeLix.Devices
{
    public class DLNADevice : CastingDevice
    {
        public Uri ConnectionManagerUri { get; set; }
        public Uri AVTransportUri { get; set; }
        public Uri RenderingControlUri { get; set; }

        public string DLNADOC { get; set; }
    }
}
