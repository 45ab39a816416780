using SolroLio;
using Xunit;

namespace Tests.SolroLio
{
    /// <summary>
    /// An outside program asks the factory for the Studio's API. Where the Studio's install folder
    /// is registered, Initialize adds it to the native search path through kernel32, which Mono
    /// binds to itself (it cannot be stood in for here); so only the unregistered machine is run.
    /// </summary>
    public class ApiFactoryTests
    {
        [Fact]
        public void GetApiAnswersNullWhenNoInstallFolderIsRegistered()
        {
            Assert.Null(ApiFactory.GetApi("StudioAudiometerApi", "StudioAudiometerApi.AudiometerApi"));
            Assert.Null(ApiFactory.GetApi<global::StudioAudiometerApi.AudiometerApi>());
        }
    }
}
