namespace Common.Data.Common
{
    using Common.Data.Aud.Ablb;
    using Common.Data.Aud.Audiometry;
    using Common.Data.Aud.QuickSin;
    using Common.Data.Aud.Sisi;
    using Common.Data.Aud.SpeechRecognition;
    using Common.Data.Aud.Stenger;
    using Common.Data.Aud.ToneDecay;
    using Common.Data.Aud.WordRecognition;
    using Common.Data.Hit.Common;
    using Common.Data.Impedance.Reflex;
    using Common.Data.Impedance.Tympanometry;
    using Common.Data.Rem.Lsm;
    using Common.Data.Rem.Percentile;
    using Common.Data.Rem.ReXr;
    using Common.Data.Tinnitus;
    using Common.Data.VROA;
    using Common.Data.Vo;
    using Common.Interfaces.Data;
    using Common.Interfaces.Enums;

    using Newtonsoft.Json;

    [JsonObject]
    public abstract class DataSet<T> : BaseDataSet, IDataSet<T> where T : class, IData
    {
        protected T m_data;

        public DataSet(TestId testId = TestId.Unknown)
            : base(testId)
        {
        }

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
