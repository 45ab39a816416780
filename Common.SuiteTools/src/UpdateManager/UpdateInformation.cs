/*
 * Holds one update entry as Json.NET reads it from the update feed. The private setters are filled
 * only because each property carries JsonProperty.
 */
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System;

namespace Common.SuiteTools.UpdateManager;

public class UpdateInformation
{
    [JsonProperty]
    public Version? Version { get; private set; }
    [JsonProperty]
    public string? ShowVersion { get; private set; }
    [JsonProperty]
    public ReleaseChannel ReleaseChannel { get; private set; }
    [JsonProperty]
    public bool IsBeta { get; private set; }
    [JsonProperty]
    public string? UpdatePageUrl { get; private set; }
    [JsonProperty]
    public string? SetupPackageHash { get; private set; }
    [JsonProperty]
    public string? Description { get; private set; }
    /// <summary>
    /// When set and different from the running build's id, IsNewerVersion treats an equal version
    /// as newer.
    /// </summary>
    [JsonProperty]
    public Guid? BuildId { get; private set; }
}
