using Common.Config.Attributes;

namespace Common.Config.TestSettings.Vo
{
    /// <summary>
    /// Where the image-analysis service is reached and how the module signs in to it. Nothing is
    /// set by default.
    /// </summary>
    public class DrumBeatSettings : Settings
    {
        private string m_url;
        private string m_apiKey;
        private string m_requestHeaderKey;
        private string m_requestHeaderValue;
        private bool m_selfSignedCertificate;

        public string URL { get => m_url; set => SetProperty(value, ref m_url); }
        public string APIKey { get => m_apiKey; set => SetProperty(value, ref m_apiKey); }
        public string RequestHeader_Key { get => m_requestHeaderKey; set => SetProperty(value, ref m_requestHeaderKey); }
        public string RequestHeader_Value { get => m_requestHeaderValue; set => SetProperty(value, ref m_requestHeaderValue); }

        /// <summary>
        /// Accept the service's self-signed certificate (honoured only under a debugger).
        /// </summary>
        public bool SelfSignedCertificate { get => m_selfSignedCertificate; set => SetProperty(value, ref m_selfSignedCertificate); }
    }
}
