/*
 * Handles JSON-RPC 2.0 extension commands that arrive as text through ProcessExtensionCommand. It
 * parses the header, checks the version, and dispatches on the lower-cased method name to a
 * handler, which writes its JSON reply back into the same ref data argument and returns
 * IMC2RetParam.Data. Some methods depend on ImcControl.IsUiMode: target queries and probe-guide
 * commands run only outside UI mode, and SetTarget only inside it. Handlers report errors by
 * throwing ImcRpcException, which the dispatcher turns into an error reply carrying the request
 * id. Two extension methods push unsolicited messages out through ImcControl.SendExternalData, and
 * the remaining classes are the serialized message shapes, whose JsonProperty Order values fix
 * member order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common.Interfaces.Data;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;
using Common.Interfaces.Targets;
using Common.Interfaces.Setup;
using Seldavex.MvvmTools.Extensions;
using Common.Config.TestSettings.Rem.Fitting;
using Common.Config.TestSettings.Rem.Fitting.Enum;
using Common.Data.Common;
using Common.TargetCalculator;
using Common.Data.Helpers.Calc;
using Himsa.IMC2.DataDefinitions;
using Common.SuiteTools;

namespace Common.Imc
{
    static class ImcExtensions
    {
        /// <summary>
        /// Reads ImcControl.Current on every access rather than keeping a reference, so handlers
        /// always act on whichever control is current.
        /// </summary>
        internal static ImcControl ImcControl { get { return ImcControl.Current; } }
        /// <summary>
        /// ProcessGetCalibration casts this core to IRemHitCore, so the current core must implement
        /// that interface or the cast throws.
        /// </summary>
        public static Interfaces.Core.Rem.IRemCore RemCore { get { return ImcControl.RemCore; } }

        /// <summary>
        /// Accepts the request only as a string, and on success overwrites data with the serialized
        /// reply. Nok means the input was not a string, failed to load, or had a jsonrpc other than
        /// "2.0". NotAvail means the method is barred in the current UI mode.
        /// </summary>
        public static IMC2RetParam ProcessExtensionCommand(ref object data)
        {
            var json = data as string;
            if (json == null)
                return IMC2RetParam.Nok;

            // Declared outside the try so that both catch blocks can read the request id; it is
            // still null if loading fails before assignment.
            ImcRpcRequestHeader head = null;
            ImcControl.Log("Custom Command:\n" + (json ?? "json is null"), nameof(ProcessExtensionCommand));
            #region json command handling
            try
            {
                head = new ImcRpcRequestHeader();

                if (!JsonTools.LoadText(head, json))
                    return IMC2RetParam.Nok;
                if (head.jsonrpc != ImcRpcHeader.RpcVersion)
                    return IMC2RetParam.Nok;

                // Method names match without regard to case, e.g. "GetTarget" and "gettarget" both
                // reach ProcessGetTarget. A name that matches no case leaves data holding the
                // request text and still returns Data.
                switch (head.method.ToLower())
                {
                    #region methods
                    case "discovery": return ProcessDiscovery(head, ref data);
                    // Discovery, getcalibration and setprescription run in either mode; the gated
                    // cases check IsUiMode before calling their handler.
                    case "gettargetinfo": if(ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return ProcessGetTargetInfo(head, ref data);
                    case "gettarget": if (ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return ProcessGetTarget(ref data);
                    case "getcalibration": return ProcessGetCalibration(head, ref data);
                    case "setprescription": return ProcessSetExternalPrescription(head, ref data);
                    case "settarget": if (!ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return ProcessSetExternalTarget(head, ref data);
                    case "prepareprobeguide": if (ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return PrepareProbeGuide(head, ref data);
                    case "startprobeguide": if (ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return StartProbeGuide(ref data);
                    case "stopprobeguide": if (ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return StopProbeGuide(head, ref data);
                    case "closeprobeguide": if (ImcControl.IsUiMode) return IMC2RetParam.NotAvail; return CloseProbeGuide(head, ref data);
                    #endregion
                }
            }
            catch (ImcRpcException ex)
            {
                // An RPC error on a request with an id becomes an error reply, and execution goes
                // on to return Data. Without an id there is nowhere to address a reply, so the
                // exception is rethrown.
                if(!string.IsNullOrEmpty(head?.id))
                    data = JsonTools.SaveText(new ImcRpcError(head.id, ex.Code, ex.Message));
                else
                    throw ex;
            }
            catch (Exception ex)
            {
                // Any other exception is written as an InternalError reply when an id exists, but
                // it is rethrown in every case, so the caller gets the exception while data
                // already holds the error JSON.
                if (!string.IsNullOrEmpty(head?.id))
                    data = JsonTools.SaveText(new ImcRpcError(head.id, ImcRpcErrorCode.InternalError, ex.Message));
                throw ex;
            }
            #endregion
            return IMC2RetParam.Data;

        }

        #region internal implementations
        /// <summary>
        /// Method names that discovery reports. All of them are listed in both UI modes, including
        /// those the dispatcher refuses in one of them.
        /// </summary>
        static readonly string[] c_SupportedCommands = new string[]
        {
                "Discovery",
                "GetCalibration",
                "GetTargetInfo",
                "GetTarget",
                "SetPrescription",
                "SetTarget",
                nameof(PrepareProbeGuide),
                nameof(CloseProbeGuide),
                nameof(StartProbeGuide),
                nameof(StopProbeGuide)
        };
        public static IMC2RetParam ProcessGetTargetInfo(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // Always reports the same three rationales, which are the exact strings
            // ProcessGetTarget accepts.
            var ret = new ImcRpcResult<ImcRpcTargetInfoResult>()
            {
                id = requestHeader.id,
                result = new ImcRpcTargetInfoResult()
                {
                    targetInfo = new[] { "DSLv5", "NAL_NL1", "NAL_NL2" }.Select(r => new ImcRpcTargetInfo() { rationale = r}).ToArray()
                }
            };
            data = JsonTools.SaveText(ret);
            return IMC2RetParam.Data;
        }
        /// <summary>
        /// Builds one entry per ear, with index 0 as left and index 1 as right; the same index
        /// selects the earside passed to GetProbeResponseCalibration.
        /// </summary>
        public static IMC2RetParam ProcessGetCalibration(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var ret = new ImcRpcResult<ImcRpcCalibrationResult>()
            {
                id = requestHeader.id,
                result = new ImcRpcCalibrationResult() { calibration = new ImcRpcCalibration[2] }
            };
            for (int i = 0; i < 2; ++i)
            {
                ret.result.calibration[i] = new ImcRpcCalibration() { };
                var calibration = ret.result.calibration[i];
                calibration.side = (i == 0) ? "left" : "right";
                calibration.curve = new ImcRpcCurve();

                IProbeResponseCalibration respCal = ((IRemHitCore)RemCore).GetProbeResponseCalibration(i.ToEarside());
                // With no stored calibration for a side, the entry keeps a default measurementDate
                // and a curve whose points stay null. This differs from a calibration with no
                // points, which gets an empty array.
                if (respCal != null)
                {
                    calibration.measurementDate = respCal.Time;
                    if (respCal.Points != null && respCal.Points.Length > 0)
                    {
                        // These three values are passed as they stand to FftRecalulations, whose
                        // Calc resamples the stored points before they are output.
                        int firstOrder = 24;
                        int sampleFreq = 125;
                        int maxFreq = 10000;
                        var resampledPoints = (new FftRecalulations(firstOrder, sampleFreq, maxFreq)).Calc(respCal.Points, true);

                        // Gain is rounded to one decimal with midpoints away from zero, e.g. 12.25
                        // becomes 12.3 and -12.25 becomes -12.3, where the default banker's
                        // rounding would give 12.2.
                        calibration.curve.points = resampledPoints.Select(p => new ImcRpcPoint
                        {
                            frequency = p.Frequency,
                            output = Math.Round(p.Gain, 1, MidpointRounding.AwayFromZero)
                        }).ToArray();
                    }
                    else
                    {
                        calibration.curve.points = new ImcRpcPoint[0];
                    }
                }
            }
            data = JsonTools.SaveText(ret);
            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Reparses the whole request because the typed params are not in the header, and the reply
        /// id comes from this parse. The steps run in order: version check, selected client,
        /// calculator chosen by rationale, audiometry data and side, fitting options, then a REIG
        /// target at request.level.
        /// </summary>
        public static IMC2RetParam ProcessGetTarget(ref object data)
        {
            // parse input
            var input = new ImcRpcRequest<ImcRpcTargetRequest>();
            JsonTools.LoadText(input, data as string);
            // Only the exact text "1.0.0" passes; any other version, such as "1.0", raises
            // VersionUnsupported.
            if(input.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var db = DatabaseManager.Database;
            // The client's birth date and gender feed the fitting settings, so a database with a
            // selected client is required before any calculation.
            if (db?.SelectedClient == null)
                throw new ImcRpcException(ImcRpcErrorCode.InternalError, "Client not selected");

            var request = input.@params.data;


            // choose target calc
            ITargetCalculator targetCalculator = null;
            // Rationale strings match exactly and with case, unlike method names. For example,
            // "nal_nl2" matches no case and ends as InvalidRequest.
            switch(request.rationale)
            {
                case "DSLv5": targetCalculator = TargetCalculatorManager.CreateTargetCalculator(Interfaces.Enums.FittingPrescriptionType.Dsl); break;
                case "NAL_NL1": targetCalculator = TargetCalculatorManager.CreateTargetCalculator(Interfaces.Enums.FittingPrescriptionType.NalNl1); break;
                case "NAL_NL2": targetCalculator = TargetCalculatorManager.CreateTargetCalculator(Interfaces.Enums.FittingPrescriptionType.NalNl2); break;
            }
            if (targetCalculator == null)
                throw new ImcRpcException(ImcRpcErrorCode.InvalidRequest, "Target rationale not supported");

            // set targetcalculator data
            targetCalculator.DataSet = ImcControl.ImcData.GetAudiometryDataSet();

            // Earside must be set here, before GetHearingAidSettings below, which takes
            // targetCalculator.Earside to pick the per-ear settings.
            switch (request.side.ToLower())
            {
                case "left": targetCalculator.Earside = Earside.Left; break;
                case "right": targetCalculator.Earside = Earside.Right; break;
                default: throw new ImcRpcException(ImcRpcErrorCode.InvalidRequest, "Invalid Side");
            }

            var fittingSettings = new FittingSettings();

            #region set Filethings
            {
                // A known birth date is copied into the settings; without one, the fitting age is
                // marked Undefined instead.
                if (db.SelectedClient.DateOfBirth != null)
                    fittingSettings.FittingClientSettings.DateOfBirth = (DateTime)db.SelectedClient.DateOfBirth;
                else
                    fittingSettings.FittingClientSettings.FittingAge = FittingAge.Undefined;

                fittingSettings.FittingClientSettings.Gender = db.SelectedClient.Gender;
                // Each of these string options has one recognised value and maps everything else
                // to the other choice. For example, clientType "Adult" and "Teen" both give
                // ClientType.Adult.
                fittingSettings.FittingClientSettings.ClientType = request.clientType.EqualsNoCase("Pediatric") ? ClientType.Child : ClientType.Adult;
                fittingSettings.FittingClientSettings.LanguageType = request.languageTonality.EqualsNoCase("Tonal") ? FittingLanguage.Tonal : FittingLanguage.NonTonal;
                fittingSettings.FittingClientSettings.HearingAidExperience = request.hearingAidExperience.EqualsNoCase("NewUser") ? HearingAidExperience.NewUser : HearingAidExperience.Experienced;
                fittingSettings.FittingOutputSettings.UseBone = request.useBC;
                // Only an orientation of exactly 45 selects Degree45; every other value, including
                // 0, uses Degree0. The transducer stays Undefined, which NAL-NL2 takes as an insert.
                fittingSettings.FittingNalSettings.ReferenceOrientation = request.referenceOrientation == 45 ? NalReferenceOrientation.Degree45 : NalReferenceOrientation.Degree0;
            }
            #endregion
            // apply FittingSettings to targetCalculator
            var setting = fittingSettings.GetHearingAidSettings(targetCalculator.Earside);
            setting.IsBinaural = request.binauralFitting;
            // The text is compared against the enum member name, so "NonLinear" selects non-linear
            // and any other text falls back to Linear.
            setting.CircuitType = request.circuitType.EqualsNoCase(nameof(HiCircuitType.NonLinear)) ? HiCircuitType.NonLinear : HiCircuitType.Linear;
            // Unrecognised speeds go to the default branch shared with "fast", so they become
            // Fast; "intermediate" maps to Medium.
            switch (request.wideBandCompressionSpeed.ToLower())
            {
                case "fast":
                default: { setting.CompressionSpeed = HiCompressionSpeed.Fast; break; }
                case "slow": { setting.CompressionSpeed = HiCompressionSpeed.Slow; break; }
                case "intermediate": { setting.CompressionSpeed = HiCompressionSpeed.Medium; break; }
            }

            fittingSettings.FittingNalSettings.WidebandSignalCompressionThreshold = request.widebandCompressionThreshold;
            // Any limiting value other than "wideband" or "multichannel" turns limiting off.
            switch (request.limiting.ToLower())
            {
                case "off":
                default: { fittingSettings.FittingNalSettings.Limiting = NalLimiting.None; break; }
                case "wideband": { fittingSettings.FittingNalSettings.Limiting = NalLimiting.WideBand; break; }
                case "multichannel": { fittingSettings.FittingNalSettings.Limiting = NalLimiting.MultiChannel; break; }
            }

            // Only "freefield" changes the reference position; every other value gives Head.
            switch (request.referencePosition.ToLower())
            {
                case "head":
                default: { fittingSettings.FittingNalSettings.ReferencePosition = NalReferencePosition.Head; break; }
                case "freefield": { fittingSettings.FittingNalSettings.ReferencePosition = NalReferencePosition.Freefield; break; }
            }

            fittingSettings.FittingDslSettings.EnvironmentType = request.programType.EqualsNoCase("Quiet") ? FittingEnvironmentType.Quiet : FittingEnvironmentType.Noisy;
            // Speech-like signal names map to Patient; "twotone", "tone" and "warble" map to
            // Warble; any other name maps to Tone.
            switch (request.verificationSignal.ToLower())
            {
                case "patient":
                case "ownvoice":
                case "normalspeech":
                case "loudspeech":
                case "ists":
                case "rainbowpassage":
                    fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.Patient; break;
                case "twotone":
                case "tone":
                case "warble":
                    fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.Warble; break;
                default: fittingSettings.FittingDslSettings.VerificationSignal = FittingVerificationSignal.Tone; break;
            }

            // The settings are assigned just before the calculation so that every option set above
            // is in place when CalculateTarget runs.
            targetCalculator.Settings = fittingSettings;
            var targets = targetCalculator.CalculateTarget(FittingCurveType.REIG, request.level);

            // format return
            {
                var ret = new ImcRpcResult<ImcRpcTargetResult>()
                {
                    id = input.id, // return the same id as from request
                    result = new ImcRpcTargetResult()
                    {
                        curve = new ImcRpcCurve()
                    }
                };
                // A null or empty target list still yields a curve with an empty points array, so
                // the reply always carries result.curve.points.
                if (targets != null && targets.Count > 0)
                {
                    ret.result.curve.points = targets.Select(p => new ImcRpcPoint
                    {
                        frequency = p.Frequency,
                        output = Math.Round(p.Gain, 1, MidpointRounding.AwayFromZero)
                    }).ToArray();
                }
                else
                {
                    ret.result.curve.points = new ImcRpcPoint[0];
                }
                data = JsonTools.SaveText(ret);
            }

            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Registers the request with ImcExternalTargetCalculator, then echoes back only the three
        /// supported lists; clientType and rationale are left null in the reply.
        /// </summary>
        public static IMC2RetParam ProcessSetExternalPrescription(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var input = new ImcRpcRequest<ImcRpcExternalPrescriptionRequest>();
            JsonTools.LoadText(input, data as string);
            if (input.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var request = input.@params.data;
            ImcExternalTargetCalculator.Register(request);
            var ret = new ImcRpcResult<ImcRpcExternalPrescriptionRequest>()
            {
                id = requestHeader.id,
                result = new ImcRpcExternalPrescriptionRequest(){
                    supportedRationales = request.supportedRationales,
                    supportedLevels = request.supportedLevels,
                    supportedTargetTypes = request.supportedTargetTypes
                }
            };
            data = JsonTools.SaveText(ret);
            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Extension method that sends a target request outward rather than answering one. A fresh
        /// GUID serves as the id, and the non-compliant shape has no jsonrpc member and writes
        /// method, params, id in that order. Nothing here waits for a reply.
        /// </summary>
        public static void RequestExternalTarget(this ImcRpcRequestExternalTarget target)
        {
            string json = JsonTools.SaveText(new ImcNonCompliantRpcRequest<ImcRpcRequestExternalTarget>()
            {
                id = System.Guid.NewGuid().ToString(),
                method = "RequestTarget",
                @params = new ImcRpcParam<ImcRpcRequestExternalTarget>()
                {
                    version = "1.0.0",
                    data = target
                }
            });
            ImcControl.SendExternalData(json);
        }

        /// <summary>
        /// The target is queued on the dispatcher with BeginInvoke, so "OK" is returned before
        /// ProcessImcTargets runs. Any exception that call raises does not reach the catch blocks
        /// in ProcessExtensionCommand.
        /// </summary>
        public static IMC2RetParam ProcessSetExternalTarget(ImcRpcRequestHeader requestHeader, ref object data)
        {
            var request = new ImcRpcRequest<ImcRpcExternalTarget>();
            JsonTools.LoadText(request, data as string);
            if (request.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            var target = request.@params.data;
            ImcControl.Dispatcher.BeginInvoke(new Action(() => { ImcExternalTargetCalculator.ProcessImcTargets(target); }));

            var ret = new ImcRpcResult<string>(){
                id = requestHeader.id,
                result = "OK"
            };
            data = JsonTools.SaveText(ret);
            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Each advertised method reports versions ["1.0.0"] through the ImcRpcDiscovery default.
        /// </summary>
        public static IMC2RetParam ProcessDiscovery(ImcRpcRequestHeader requestHeader, ref object data)
        {
            ImcRpcResult<ImcRpcDiscoveryResult> res = new(requestHeader.id,
                    new ImcRpcDiscoveryResult()
                    {
                        methods = c_SupportedCommands.Select(s => new ImcRpcDiscovery() { methodName = s }).ToArray()
                    });
            data = JsonTools.SaveText(res);

            return IMC2RetParam.Data;
        }

        /// <summary>
        /// ImcControl.PrepareProbeGuide must leave ImcControl.ProbeGuide set, because its distance
        /// range and valid distance are read right after. All three distances are rounded to one
        /// decimal with midpoints away from zero.
        /// </summary>
        public static IMC2RetParam PrepareProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            ImcControl.PrepareProbeGuide();
            
            var (minDistance, maxDistance) = ImcControl.ProbeGuide.DistanceRange;

            ImcRpcResult<ImcRpcStartProbeGuideResult> ret = new(requestHeader.id,
                new ImcRpcStartProbeGuideResult
                {
                    minDist = Math.Round(minDistance, 1, MidpointRounding.AwayFromZero),
                    maxDist = Math.Round(maxDistance, 1, MidpointRounding.AwayFromZero),
                    properPlacementDistThreshold = Math.Round(ImcControl.ProbeGuide.ValidDistance, 1, MidpointRounding.AwayFromZero)
                });

            data = JsonTools.SaveText(ret);
            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Refuses to run unless PrepareProbeGuide came first. The side is parsed ignoring case, so
        /// "left" and "LEFT" both give Earside.Left. An unknown name makes Enum.Parse throw, which
        /// ProcessExtensionCommand reports as InternalError and rethrows.
        /// </summary>
        public static IMC2RetParam StartProbeGuide(ref object data)
        {
            ImcRpcRequest<ImcRpcStartProbeGuideRequest> parameters = new ();
            JsonTools.LoadText(parameters, data as string);
            if (parameters.@params.version != "1.0.0")
                throw new ImcRpcException(ImcRpcErrorCode.VersionUnsupported);

            if (ImcControl.ProbeGuide == null)
                throw new ImcRpcException(ImcRpcErrorCode.InternalServerError, $"{nameof(StartProbeGuide)} is called without {nameof(PrepareProbeGuide)}");

            var side = (Interfaces.Enums.Earside)Enum.Parse(typeof(Interfaces.Enums.Earside), parameters.@params.data.side, true);
            ImcControl.ProbeGuide.Start(side);

            // The reply carries only the id; result stays null.
            ImcRpcResult<object> ret = new(parameters.id);
            data = JsonTools.SaveText(ret);

            return IMC2RetParam.Data;
        }

        public static IMC2RetParam StopProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // The side and running state are read before Stop, so the reply describes the guide as
            // it was. If it was not running or no guide exists, result is null and the Left
            // fallback is never sent.
            var ear = (ImcControl.ProbeGuide?.Earside ?? Interfaces.Enums.Earside.Left);
            ImcRpcResult<ImcRpcStopProbeGuideResult> result = new(requestHeader.id, (ImcControl.ProbeGuide?.IsRunning != true) ? null : new ImcRpcStopProbeGuideResult { side = ear.ToString() });

            ImcControl.ProbeGuide?.Stop();
            data = JsonTools.SaveText(result);
            return IMC2RetParam.Data;
        }

        public static IMC2RetParam CloseProbeGuide(ImcRpcRequestHeader requestHeader, ref object data)
        {
            // Serializes an id-only reply and then calls ImcControl.CloseProbeGuide; the reply is
            // the same whether or not a guide existed.
            ImcRpcResult<object> ret = new(requestHeader.id);
            data = JsonTools.SaveText(ret);
            ImcControl.CloseProbeGuide();
            return IMC2RetParam.Data;
        }

        /// <summary>
        /// Extension on the measured distance that sends an unsolicited ProbeGuideValue message
        /// with a fresh GUID id. The params version comes from the ImcRpcParam default "1.0.0", and
        /// the distance is rounded to one decimal, e.g. 3.25 becomes 3.3.
        /// </summary>
        public static void SendProbeGuideValue(this double distance, bool isCorrect)
        {
            string json = JsonTools.SaveText(new ImcNonCompliantRpcRequest<ImcRpcProbeGuideValue>()
            {
                id = System.Guid.NewGuid().ToString(),
                method = "ProbeGuideValue",
                @params = new ImcRpcParam<ImcRpcProbeGuideValue>
                {
                    data = new ImcRpcProbeGuideValue
                    {
                        placementDist = Math.Round(distance, 1, MidpointRounding.AwayFromZero),
                        placementCorrect = isCorrect
                    }
                }
            });

            ImcControl.SendExternalData(json);
        }
        #endregion
    }

    /// <summary>
    /// Carries an ImcRpcErrorCode for the error reply. The message is the code name, followed by ":
    /// " and the detail when one is given, e.g. InvalidRequest with "Invalid Side" gives
    /// "InvalidRequest: Invalid Side".
    /// </summary>
    class ImcRpcException : Exception
    {
        public ImcRpcException(ImcRpcErrorCode code, string message = null) : base($"{code}{(!string.IsNullOrEmpty(message) ? ": " + message : "")}")
        {
            Code = code;
        }
        public ImcRpcErrorCode Code { get; }
    }

    /// <summary>
    /// Members shared by requests and replies. The Order values put jsonrpc first and id second,
    /// and subclasses continue from 3.
    /// </summary>
    class ImcRpcHeader
    {
        public const string RpcVersion = "2.0";
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string jsonrpc { get; } = "2.0";
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public string id { get; set; }
    }
    class ImcRpcRequestHeader : ImcRpcHeader
    {
        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public string method { get; set; }
    }
    class ImcRpcParam<TParamData>
    {
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string version { get; set; } = "1.0.0";
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public TParamData data { get; set; }
    }
    class ImcRpcRequest<TParams> : ImcRpcRequestHeader
    {
        [Newtonsoft.Json.JsonProperty(Order = 4)]
        public ImcRpcParam<TParams> @params { get; set; }
    }
    /// <summary>
    /// Outgoing shape used by RequestExternalTarget and SendProbeGuideValue. It does not derive
    /// from ImcRpcHeader, so it has no jsonrpc member, and id is written last.
    /// </summary>
    class ImcNonCompliantRpcRequest<TParams>
    {
        [Newtonsoft.Json.JsonProperty(Order = 1)]
        public string method { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 2)]
        public ImcRpcParam<TParams> @params { get; set; }
        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public string id { get; set; }
    }

    /// <summary>
    /// Reply envelope whose constructors let handlers set only the id, leaving result null, or the
    /// id and result together.
    /// </summary>
    class ImcRpcResult<TResult> : ImcRpcHeader
    {
        public ImcRpcResult() { }
        public ImcRpcResult(string _id) { id = _id; }
        public ImcRpcResult(string _id, TResult _result) { id = _id; result = _result; }
        [Newtonsoft.Json.JsonProperty(Order = 3)]
        public TResult result { get; set; }
    }
    /// <summary>
    /// Error reply that carries an error member in place of result; the enum code is written as its
    /// integer value.
    /// </summary>
    class ImcRpcError : ImcRpcHeader
    {
        public ImcRpcError(string requestId, ImcRpcErrorCode code, string message = null, object data = null)
        {
            id = requestId;
            error = new Error() { code = (int)code, message = message, data = data };
        }
        public Error error {get;set;}
        internal class Error
        {
            public int code { get; set; }
            public string message { get; set; }
            public object data { get; set; }
        }
    }

    class ImcRpcDiscovery
    {
        public string methodName { get; set; }
        /// <summary>
        /// Defaults to a single version for every discovered method.
        /// </summary>
        public string[] versions { get; set; } = new[] { "1.0.0" };
    }
    class ImcRpcDiscoveryResult
    {
        public ImcRpcDiscovery[] methods { get; set; }
    }

    /// <summary>
    /// Frequency and output pair shared by calibration and target curves.
    /// </summary>
    class ImcRpcPoint
    {
        public double frequency { get; set; }
        public double output { get; set; }
    }
    class ImcRpcCurve
    {
        public ImcRpcPoint[] points { get; set; }
    }
    class ImcRpcCalibration
    {
        public string side { get; set; }
        public DateTime measurementDate { get; set; }
        public ImcRpcCurve curve { get; set; }
    }
    class ImcRpcCalibrationResult
    {
        public ImcRpcCalibration[] calibration { get; set; }
    }
    class ImcRpcTargetInfo
    {
        public string rationale { get; set; }
    }
    class ImcRpcTargetInfoResult
    {
        public ImcRpcTargetInfo[] targetInfo { get; set; }
    }

    /// <summary>
    /// Typed params of a GetTarget request. ProcessGetTarget maps each string option, and
    /// unrecognised values fall back to a default rather than failing, except for rationale and
    /// side.
    /// </summary>
    class ImcRpcTargetRequest
    {
        public string rationale { get; set; }
        public string clientType { get; set; }
        public int level { get; set; }
        public string languageTonality { get; set; }
        public string hearingAidExperience { get; set; }
        public bool useBC { get; set; }
        public string side { get; set; }
        public bool binauralFitting { get; set; }
        public string circuitType { get; set; }
        public int widebandCompressionThreshold { get; set; }
        public string wideBandCompressionSpeed { get; set; }
        public string limiting { get; set; }
        public string programType { get; set; }
        public string verificationSignal { get; set; }
        public string referencePosition { get; set; }
        public int referenceOrientation { get; set; }
    }
    class ImcRpcTargetResult
    {
        public ImcRpcCurve curve { get; set; }
    }

    /// <summary>
    /// Serves both as the SetPrescription params and as the type of its reply.
    /// </summary>
    class ImcRpcExternalPrescriptionRequest
    {
        public string[] supportedRationales {get;set;}
        public int[] supportedLevels {get;set;}
        public string[] supportedTargetTypes {get;set;}
        public string clientType {get; set;}
        public string rationale {get; set;}
    }

    /// <summary>
    /// Same frequency and output pair as ImcRpcPoint, but with capitalised property names, so its
    /// JSON member names differ.
    /// </summary>
    class IpcRemPoint
    {
        public double Frequency { get; set; }
        public double Output { get; set; }
    }

    class ImcRpcRemCurve
    {
        public List<IpcRemPoint> points { get; set; }
    }
}
