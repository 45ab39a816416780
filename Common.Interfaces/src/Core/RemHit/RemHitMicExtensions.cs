/*
 * Decodes a RemHitMics bit set into microphone presence checks, an ear side and a calibration
 * microphone type. Each Has test needs every bit of its flag to be set. Combined checks such as
 * HasBoxCoupler require two flags together. The side is read from the Side bits and converted to
 * an Earside, which HasSide and HasSideOrDefault compare against a requested side. ToCalMic checks
 * Reference first, then Probe, which becomes Coupler when the box bit is also set. HasCalMic
 * checks whether the mics suit a given calibration type.
 */
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.Core.RemHit
{
    public static class RemHitMicExtensions
    {
        /// <summary>
        /// Requires all bits of flag, not just one, so a multi-bit flag matches only when it is
        /// fully present.
        /// </summary>
        static bool _HasFlag(this RemHitMics mics, RemHitMicsFlags flag) =>
            ((int)mics & (int)flag) == (int)flag;

        public static bool HasLeft(this RemHitMics mics)
        {
            return _HasFlag(mics, RemHitMicsFlags.Left);
        }

        public static bool HasRight(this RemHitMics mics)
        {
            return _HasFlag(mics, RemHitMicsFlags.Right);
        }

        public static bool HasReference(this RemHitMics mics)
        {
            return _HasFlag(mics, RemHitMicsFlags.Reference);
        }

        public static bool HasProbe(this RemHitMics mics)
        {
            return _HasFlag(mics, RemHitMicsFlags.Probe);
        }

        public static bool HasBox(this RemHitMics mics)
        {
            return _HasFlag(mics, RemHitMicsFlags.Box);
        }

        public static bool HasBoxCoupler(this RemHitMics mics)
        {
            return (mics.HasBox() && mics.HasProbe());
        }

        public static bool HasBoxReference(this RemHitMics mics)
        {
            return (mics.HasBox() && mics.HasReference());
        }

        /// <summary>
        /// Masks out the Side bits and subtracts one before converting, so a Side field of 0 is
        /// passed on as -1.
        /// </summary>
        public static Earside ToEarside(this RemHitMics mics)
        {
            return (((int)mics & (int)RemHitMicsFlags.Side) - 1).ToEarside();
        }

        public static bool HasSide(this RemHitMics mics, Earside earside)
        {
            return earside != Earside.Undefined && mics.ToEarside().Includes(earside);
        }

        public static bool HasSide(this RemHitMics mics, int side)
        {
            return side >= 0 && mics.ToEarside().Includes(side);
        }

        /// <summary>
        /// Like HasSide, but mics whose side decodes to Undefined accept any defined side. An
        /// Undefined request is always rejected.
        /// </summary>
        public static bool HasSideOrDefault(this RemHitMics mics, Earside earside)
        {
            return earside != Earside.Undefined && (mics.ToEarside() == Earside.Undefined || mics.ToEarside().Includes(earside));
        }

        public static bool HasSideOrDefault(this RemHitMics mics, int side)
        {
            return side >= 0 && (mics.ToEarside() == Earside.Undefined || mics.ToEarside().Includes(side));
        }

        public static bool HasCalMic(this RemHitMics mic, RemHitCalibrationType micType)
        {
            if (micType == RemHitCalibrationType.Reference)
                return mic.HasReference();
            if (micType == RemHitCalibrationType.Probe)
                return mic.HasProbe();
            if (micType == RemHitCalibrationType.Coupler)
                return mic.HasBoxCoupler();

            return false;
        }

        /// <summary>
        /// Reference wins when both reference and probe bits are set. A probe with the box bit
        /// becomes Coupler, and with neither mic the result is Undefined.
        /// </summary>
        public static RemHitCalibrationType ToCalMic(this RemHitMics mic)
        {
            if (mic.HasReference())
                return RemHitCalibrationType.Reference;
            if (mic.HasProbe())
                return mic.HasBox() ? RemHitCalibrationType.Coupler : RemHitCalibrationType.Probe;

            return RemHitCalibrationType.Undefined;
        }
    }
}
