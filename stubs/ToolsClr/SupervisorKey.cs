// Stand-in for ToolsClr.SupervisorKey, outside code no registry serves. The real class checks for a
// supervisor key; no such key can be had here, so the check stays in force and always refuses.
namespace ToolsClr
{
    public static class SupervisorKey
    {
        /// <summary>
        /// True only when a supervisor key is present: never, with this stand-in.
        /// </summary>
        public static bool HaveSupervisor => false;
    }
}
