/*
 * Derives a PostgreSQL database name from a drive Id and a system Id. The 32 Guid bytes are
 * Base64-encoded into 44 characters with one '=' pad. Then '/', '+' and '=' are removed and the
 * text lowercased, giving event_db_ plus at most 43 characters: 52 in all, within PostgreSQL's
 * 63-byte identifier limit.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace LongTermDatabaseService.Database {
    internal static class EventDatabaseUtils {
        public static string GetShortDatabaseName(Guid driveId, Guid systemId) {
            var driveBytes = driveId.ToByteArray();
            var systemBytes = systemId.ToByteArray();
            var allIdBytes = driveBytes.Concat(systemBytes).ToArray();
            var encodedSysDriveId = Convert.ToBase64String(allIdBytes);

            string databaseName = "event_db_" + encodedSysDriveId;
            databaseName = Regex.Replace(databaseName, "[/+=]", string.Empty);
            databaseName = databaseName.ToLower();

            return databaseName;
        }
    }
}
