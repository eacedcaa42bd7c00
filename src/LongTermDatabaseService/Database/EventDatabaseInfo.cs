/*
 * Records one active drive's event database: the system it serves, the drive's role and the
 * database name.
 */
using LongTermDatabaseService.Models;
using System;

namespace LongTermDatabaseService.Database {
    internal class EventDatabaseInfo {
        public Guid SystemId { get; set; }
        public DriveRole DriveRole { get; set; }
        public string DatabaseName { get; set; }
    }
}
