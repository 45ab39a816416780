namespace Common.Data.SQLExpress.EF
{
    /// <summary>
    /// A clinic, referenced by Patient.clinic_id.
    /// </summary>
    public class Clinic
    {
        public int id { get; set; }
    }
}
