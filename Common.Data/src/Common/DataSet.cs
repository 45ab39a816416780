/*
 * Binds BaseDataSet to one typed result object held in m_data. HasData only checks whether that
 * object is non-null, so the Data setter is where presence changes. Each real assignment raises
 * IsModified, which through BaseDataSet sets HasNewData from HasData. Data is serialized last
 * (Order 1000), after Version and TestId.
 */
namespace Common.Data.Common
{
    using global::Common.Data.Aud.Ablb;
    using global::Common.Data.Aud.Audiometry;
    using global::Common.Data.Aud.QuickSin;
    using global::Common.Data.Aud.Sisi;
    using global::Common.Data.Aud.SpeechRecognition;
    using global::Common.Data.Aud.Stenger;
    using global::Common.Data.Aud.ToneDecay;
    using global::Common.Data.Aud.WordRecognition;
    using global::Common.Data.Hit.Common;
    using global::Common.Data.Impedance.Reflex;
    using global::Common.Data.Impedance.Tympanometry;
    using global::Common.Data.Rem.Lsm;
    using global::Common.Data.Rem.Percentile;
    using global::Common.Data.Rem.ReXr;
    using global::Common.Data.Tinnitus;
    using global::Common.Data.VROA;
    using global::Common.Data.Vo;
    using global::Common.Interfaces.Data;
    using global::Common.Interfaces.Enums;

    using Newtonsoft.Json;

    [JsonObject]
    public abstract class DataSet<T> : BaseDataSet, IDataSet<T> where T : class, IData
    {
        protected T m_data;

        public DataSet(TestId testId = TestId.Undefined)
            : base(testId)
        {
        }

        /// <summary>
        /// BaseDataSet runs LoadData inside this call, so a row's JSON fills Data through its
        /// setter before any derived constructor body runs, and LoadData then clears the flags.
        /// </summary>
        public DataSet(ISession session, System.Data.DataRow dataRow)
            : base(session, dataRow)
        {
        }

        [JsonProperty(Order = 1000)]
        public virtual T Data
        {
            get => this.m_data;
            set
            {
                // HasData is read before the assignment so a change can be noticed and reported.
                var old = this.HasData;
                // Nothing below runs unless SetProperty reports a change, so assigning an
                // unchanged value leaves the flags as they are.
                if (this.SetProperty(value, ref this.m_data))
                {
                    if (old != this.HasData)
                    {
                        this.OnPropertyChanged(nameof(this.HasData));
                    }

                    // Any new Data marks the set modified, which in turn sets HasNewData from
                    // HasData, so assigning null gives false.
                    this.IsModified = true;
                }
            }
        }

        [JsonIgnore]
        public override bool HasData => this.m_data != null;
    }
}
