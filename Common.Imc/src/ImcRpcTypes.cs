using Newtonsoft.Json;


namespace Common.Imc {

    // RPC API data structures.

    // Request for passing external target to the TargetCalculator.

    internal class ImcRpcRequestExternalTarget {
        public string rationale { get; set; }
        public int[] levels { get; set; } // Non-nullable, includes new UCL.
        public string[] sides { get; set; }
        public string targetType { get; set; }
        /// <summary>
        /// Null-value handling is set to ignore, so when reug is null the key is left out of the
        /// JSON entirely and no explicit null is written.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public ImcRpcRemCurve reug { get; set; }
        public int reugReferenceOrientation { get; set; }
    }

    internal class ImcRpcAudiogram {
        public string side { get; set; }
        public ImcRpcRemCurve ac { get; set; }
        public ImcRpcRemCurve bc { get; set; }
        public ImcRpcRemCurve ucl { get; set; }
        public ImcRpcRemCurve HLSPLConversion { get; set; }
    } // NOTE: Not nullable like other types, omit empty data (no BC, missing side).

    internal class ImcRpcTarget {
        public int level { get; set; }
        public string side { get; set; }
        public ImcRpcRemCurve curve { get; set; }
    }

    internal class ImcRpcExternalTarget {
        public string targetType { get; set; }
        public string rationale { get; set; }
        /// <summary>
        /// Has a public setter so Json.NET can fill the array when deserializing.
        /// </summary>
        public ImcRpcAudiogram[] audiograms { get; set; }  // NOTE: Mutable, limitation of JSON.net deserialization.
        public ImcRpcTarget[] targets { get; set; }
    }

    // Probe guide data structures and calls.

    internal class ImcRpcProbeState {
        public string side { get; set; }
        public string state { get; set; }
        /// <summary>
        /// When battery is null the key is omitted rather than sent as null, so a reader must treat
        /// a missing battery key as no reading.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] public int? battery { get; set; }
    } // NOTE: No progress reporting.


    internal class ImcRpcStartProbeGuideResult {
        /// <summary>
        /// minDist, maxDist and the threshold share one unit, millimetres, so they can be compared
        /// directly with placementDist.
        /// </summary>
        public double minDist { get; set; } // In mm.
        public double maxDist { get; set; } // In mm.
        public double properPlacementDistThreshold { get; set; } //In mm.
    }

    internal class ImcRpcStartProbeGuideRequest {
        public string side { get; set; }
    }

    internal class ImcRpcStopProbeGuideResult {
        public string side { get; set; }
    }

    internal class ImcRpcProbeGuideValue {
        public double placementDist { get; set; } // In mm.
        /// <summary>
        /// This flag is sent alongside placementDist rather than derived from it, so the two are
        /// carried as separate fields.
        /// </summary>
        public bool placementCorrect { get; set; }
    }
}
