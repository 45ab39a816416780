/*
 * Holds the speech recognition curves of a session and picks one curve that best fits a query.
 * GetCommonData narrows the curves by ear, audio mode, aided state and transducer. It then ranks
 * the remaining curves by transducer family and masking, and returns one curve or null.
 * CreateCurve makes new curves on the set's Dispatcher. The Data override only adds a JSON
 * converter on top of the base storage.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Data.Aud.Common;
using Common.Data.Aud.Speech;
using Common.Data.Aud.Speech.SpeechRecognition;
using Common.Data.Helpers;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;

namespace Common.Data.Aud.SpeechRecognition
{
    public class SpeechRecognitionDataSet : BaseAudDataSet<SpeechRecognitionCurveData>
    {
        public SpeechRecognitionDataSet() : this(null, null)
        {
        }

        internal SpeechRecognitionDataSet(ISession session, DataRow dataRow) : base(TestId.SpeechRecognition, session, dataRow)
        {
        }

        
        /// <summary>
        /// The getter and setter only forward to the base; the override's one addition is the
        /// SpeechDataJsonConverter attribute used when the curve list is serialized.
        /// </summary>
        [JsonConverter(typeof(SpeechDataJsonConverter))]
        public override AsyncObservableDataCollection<SpeechRecognitionCurveData> Data
        { 
            get => base.Data;
            set => base.Data = value;
        }

        public SpeechRecognitionCurveData CreateCurve()
        {
            // The new curve shares the set's Dispatcher and is returned without being added to the
            // set.
            return new SpeechRecognitionCurveData(Dispatcher);
        }

        public SpeechRecognitionCurveData GetCommonData(Earside earside, ITransducer transducer = null, AudioMode audioMode = AudioMode.HL, bool? aided = null, bool? masked = null)
        {
            bool AidedLogic(SpeechRecognitionCurveData d) =>
                !aided.HasValue || d.IsAided == aided.Value;

            if (Count == 0)
            {
                return null;
            }

            IEnumerable<SpeechRecognitionCurveData> prioritizedData;

            // When a transducer is given, only curves with that transducer Id count and no other
            // family is tried, so an unmatched Id ends in null; AudioMode.None turns off the audio
            // mode filter.
            if (transducer != null)
            {
                prioritizedData = audioMode == AudioMode.None
                    ? this.Where(c => c != null && c.Earside == earside && c.TransducerData?.Transducer?.Id == transducer.Id && AidedLogic(c))
                    : this.Where(c => c != null && c.Earside == earside && c.TransducerData?.Transducer?.Id == transducer.Id && c.AudioMode == audioMode && AidedLogic(c));
            }
            else
            {
                var filteredData = audioMode == AudioMode.None
                    ? this.Where(c => c != null && c.Earside == earside && AidedLogic(c))
                    : this.Where(c => c != null && c.Earside == earside && c.AudioMode == audioMode && AidedLogic(c));

                if (filteredData == null)
                {
                    return null;
                }

                // Families are tried in the order AC, FF, BC, each only when the earlier one
                // matched nothing; AC is read from TransducerData.Transducer.Type, while FF and BC
                // read TransducerData.Type.
                prioritizedData = filteredData.Where(c => c != null && c.TransducerData?.Transducer?.Type.IsAC() == true && AidedLogic(c));
                if (prioritizedData == null || !prioritizedData.Any())
                {
                    prioritizedData = filteredData.Where(c => c != null && c.TransducerData?.Type.IsFF() == true && AidedLogic(c));
                }
                if (prioritizedData == null || !prioritizedData.Any())
                {
                    prioritizedData = filteredData.Where(c => c != null && c.TransducerData?.Type.IsBC() == true && AidedLogic(c));
                }
            }
                
            if (prioritizedData == null)
            {
                return null;
            }

            // A given masked value is matched first against IsMasked, then HaveMasked; without a
            // value, or when those fail, masked curves are preferred, then HaveMasked, then the
            // first curve. Example: with [masked A, unmasked B], masked=false gives B and
            // masked=null gives A. The query is deferred, so each FirstOrDefault re-runs the
            // filters.
            return
            (
                (
                    masked.HasValue
                    ? (prioritizedData.FirstOrDefault(c => c != null && c.IsMasked == masked.Value)
                    ?? prioritizedData.FirstOrDefault(c => c != null && c.HaveMasked == masked.Value))
                    : null
                )
                ?? prioritizedData.FirstOrDefault(c => c != null && c.IsMasked)
                ?? prioritizedData.FirstOrDefault(c => c != null && c.HaveMasked)
                ?? prioritizedData.FirstOrDefault()
            );
        }
    }
}
