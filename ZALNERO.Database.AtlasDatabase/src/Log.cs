using System.Diagnostics;
using ZALNERO.Atlas.Interface;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// Logged saves: the pending changes go to the data service, then the entry is traced.
    /// </summary>
    internal static class Log
    {
        public static void Info(Crud crud, PermissionObject permissionObject, int id, string message)
        {
            AtlasDatabase.Adapter.Entities.SaveChanges();
            Trace.TraceInformation("{0} {1} {2}: {3}", crud, permissionObject, id, message);
        }
    }
}
