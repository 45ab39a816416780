/*
 * Answers whether the current user may create, update or delete a given permission object by
 * asking the Atlas service through the static AtlasDatabase.Adapter. That adapter must be set, so
 * these calls work only after CreateWithoutTerminating and before Disconnect, which sets it back
 * to null.
 */
using ZALNERO.Atlas.Interface;

namespace ZALNERO.Database.AtlasDatabase
{
    /// <summary>
    /// The current user's permissions, as the Atlas service grants them.
    /// </summary>
    internal static class Permissions
    {
        public static bool HasCreate(PermissionObject permissionObject) => AtlasDatabase.Adapter.Service.HasPermission(permissionObject, Crud.Create);

        public static bool HasUpdate(PermissionObject permissionObject) => AtlasDatabase.Adapter.Service.HasPermission(permissionObject, Crud.Update);

        public static bool HasDelete(PermissionObject permissionObject) => AtlasDatabase.Adapter.Service.HasPermission(permissionObject, Crud.Delete);
    }
}
