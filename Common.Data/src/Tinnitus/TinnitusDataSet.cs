/*
 * Tinnitus test data: points live in the inherited collection, and an optional raw byte payload in
 * LegacyData also counts as data. During JSON reading, the OnDeserializing and OnDeserialized
 * hooks set and then clear the static TinnitusDataSetConverter.Target. This lets the converter on
 * Data send a bytes token into this instance's LegacyData while returning an empty point
 * collection.
 */
using Common.Data.Aud.Common;
using Common.Data.Common;
using Common.Data.Helpers;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;

namespace Common.Data.Tinnitus
{
    public class TinnitusDataSet : CollectionDataSet<TinnitusPoint>
    {
        #region Fields

        private byte[] m_legacyData;

        #endregion

        #region Construction

        public TinnitusDataSet() : this(null, null)
        {
        }

        internal TinnitusDataSet(ISession session, DataRow dataRow) : base(TestId.Tinnitus, session, dataRow)
        {
        }

        #endregion

        #region Properties

        [JsonConverter(typeof(TinnitusDataSetConverter))]
        public override AsyncObservableDataCollection<TinnitusPoint> Data
        {
            get => base.Data;
            set => base.Data = value;
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public byte[] LegacyData
        {
            get => m_legacyData;
            set
            {
                // This compares array references, not contents, so assigning a new array with the
                // same bytes still marks the set modified.
                if (value != m_legacyData)
                {
                    m_legacyData = value;
                    IsModified = true;
                    // HasData depends on LegacyData, so a change to it is announced here.
                    OnPropertyChanged(nameof(HasData));
                }
            }
        }
        #endregion

        public override void Clear()
        {
            base.Clear();
            // Going through the setter means clearing a present payload also marks the set
            // modified and raises the HasData change.
            LegacyData = null;
        }

        [JsonIgnore]
        [Seldavex.MvvmTools.Helpers.Implementations.CloneIgnore]
        public override bool HasData => base.HasData || LegacyData != null;

        /// <summary>
        /// This gives the earliest calibration date among non-null points whose transducer has one,
        /// or null when no point has one.
        /// </summary>
        [JsonIgnore]
        public override DateTime? CalibrationDate => (from n in this where n != null && n.TransducerData?.CalibrationDate != null orderby n.TransducerData?.CalibrationDate select n).FirstOrDefault()?.TransducerData?.CalibrationDate;

        [OnDeserializing]
        internal void OnDeserializing(StreamingContext context)
        {
            TinnitusDataSetConverter.Target = this;
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            TinnitusDataSetConverter.Target = null;
        }

        public override object Clone()
        {
            var clone = (TinnitusDataSet)CloneDataSet(new TinnitusDataSet());
            // The byte array is copied so the clone does not share its payload with this instance.
            clone.LegacyData = LegacyData?.ToArray();
            return clone;
        }
    }
}
