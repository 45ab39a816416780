/*
 * Subclasses CommonInterThreadExchange with a single private constructor that passes serial,
 * usbVID and usbPID to the base.
 */
using System;
using Hardware.CommonHardware;

namespace Hardware.SoldaVo
{
    class InterThreadExchange : CommonInterThreadExchange
    {
        //  Constructor.
        private  InterThreadExchange(Int32 serial, Int32 usbVID, Int32 usbPID) : base(serial, usbVID, usbPID)
        {
        }
    }
}
