using Common.Interfaces.ModuleInterface;

namespace Modules.RemModule.ViewModels.RemCommon
{
    /// <summary>
    /// A REM test that several test entries share (the ReXr wrappers hand it out).
    /// </summary>
    public interface IRemTest : ITest
    {
    }
}
