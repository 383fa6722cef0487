/*
 * Reduces the server's permission response to one of four integer codes. It walks
 * api_permissions.tables, where each entry with both "table" and "access" keys may set the
 * projects or media flag. The two flags are then combined into a single code.
 */
using Newtonsoft.Json.Linq;
using DorveDex.Helpers;
using System;

namespace DorveDex.DTO
{
    public class Permissions
    {
        public const int PERMISSION_ADMINISTRATOR   = 0;
        public const int PERMISSION_PROJECTSONLY    = 1;
        public const int PERMISSION_MEDIALIBONLY    = 2;
        public const int PERMISSION_NOPERMISSION    = 3;


        public static int GetPermissionByServerResponse(JObject permissionResponse)
        {
            // Both flags start false, so any level the response does not mention grants nothing.
            bool hasPermissionMediaLib=false;
            bool hasPermissionProjects=false;
            
            if (JsonHelper.ContainsKey(permissionResponse, "api_permissions"))
            {
                JObject tempApiPermissionObject = JsonHelper.GetJsonObject(permissionResponse, "api_permissions");
                if (JsonHelper.ContainsKey(tempApiPermissionObject, "tables"))
                {
                    JArray tablesJsonArray = JsonHelper.GetJsonArray(tempApiPermissionObject, "tables");
                    if (tablesJsonArray != null)
                    {
                        // A later entry for the same table overwrites an earlier one. Names are
                        // compared case-sensitively, and other tables are ignored.
                        for (int i = 0; i < tablesJsonArray.Count; i++)
                        {
                            JObject tableObject = JsonHelper.GetJsonObjectFromArray(tablesJsonArray, i);
                            if (JsonHelper.ContainsKey(tableObject, "table") && JsonHelper.ContainsKey(tableObject, "access"))
                            {
                                if (JsonHelper.GetStringValue(tableObject, "table").Equals("projects"))
                                    hasPermissionProjects = JsonHelper.GetBoolValue(tableObject, "access");
                                else if (JsonHelper.GetStringValue(tableObject, "table").Equals("media"))
                                    hasPermissionMediaLib = JsonHelper.GetBoolValue(tableObject, "access");

                            }

                        }

                    }
                }

            }

            // Media and projects together give 0, media alone gives 2 and projects alone gives 1.
            // Missing keys, a null array or both flags false give 3.
            if (hasPermissionMediaLib && hasPermissionProjects)
                return PERMISSION_ADMINISTRATOR;
            if (hasPermissionMediaLib)
                return PERMISSION_MEDIALIBONLY;
            if (hasPermissionProjects)
                return PERMISSION_PROJECTSONLY;

            return PERMISSION_NOPERMISSION;
        }

    }
}
