using Common.Data.VROA;

namespace Modules.VROAModule.Base
{
    public static class RewardVideoDTOExtensions
    {
        /// <summary>
        /// Copies the reward's name, path, file and size into another entry.
        /// </summary>
        public static void Copy(this RewardVideoDTO source, RewardVideoDTO target)
        {
            target.RewardVideoName = source.RewardVideoName;
            target.RewardVideoPath = source.RewardVideoPath;
            target.RewardVideoPathUri = source.RewardVideoPathUri;
            target.FileSize = source.FileSize;
        }
    }
}
