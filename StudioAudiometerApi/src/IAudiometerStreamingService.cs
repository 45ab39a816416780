/*
 * Adds streaming device info, per-ear level offset tables and the shared or exclusive streaming
 * choice to the service contract.
 */
using System.Collections.Generic;

namespace StudioAudiometerApi
{
    public interface IAudiometerStreamingService : IAudiometerService
    {
        StreamingDeviceInfo StreamingDeviceInfo { get; }

        IList<OffsetPoint> GetLevelOffsets(Earside earside);

        bool SharedStreaming { get; set; }
    }
}
