/*
 * Plain record of a transducer's output type, identifier and serial, all kept as strings.
 */
namespace Common.Data.External
{
    public class TransducerDetails
    {
        #region Properties

        public string OutputType { get; set; }
        public string TransducerId { get; set; }
        public string Serial { get; set; }

        #endregion
    }
}
