/*
 * Keeps an in-memory list of the event databases for active drives and hands out database contexts
 * for them. At host start, and whenever UpdateDatabaseListAsync is called, it reads the drives in
 * the Duplicate, Main and Reserved roles. For each drive, EventDatabaseCreator creates any missing
 * tablespace and database, and the drives that succeed are recorded. GetContexts and
 * GetContextOrDefault search that list by system and role, then ask EventDbContextFactory for
 * contexts.
 */
using LongTermDatabaseService.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Services.Common.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LongTermDatabaseService.Database {
    internal class EventDatabaseManager: IHostedService, IEventDbContextProvider, IEventDbController {
        private readonly EventDbContextFactory _contextFactory;
        private readonly ILogger<EventDatabaseManager> _logger;
        private readonly EventDatabaseCreator _eventDatabaseCreator;
        private readonly IDriveRepository _driveRepository;
        /// <summary>
        /// Rebuilds replace this whole reference rather than changing the bag, which is why it is
        /// not readonly.
        /// </summary>
        private ConcurrentBag<EventDatabaseInfo> _eventDbInfos = new ConcurrentBag<EventDatabaseInfo>();
        /// <summary>
        /// Count 1 of 1 lets only one rebuild run at a time.
        /// </summary>
        private readonly SemaphoreSlim _databaseUpdateLocker = new SemaphoreSlim(1, 1);

        public EventDatabaseManager(IDriveRepository driveRepo,
            ILogger<EventDatabaseManager> logger, 
            IConfiguration configuration, 
            IProcessService processService,
            EventDbContextFactory contextFactory)
        {
            _driveRepository = driveRepo;
            _eventDatabaseCreator = new EventDatabaseCreator(configuration, processService, logger);
            _logger = logger;
            _contextFactory = contextFactory;
        }

        public async Task StartAsync(CancellationToken cancellationToken) {
            // The exception is caught and logged so host start goes on, leaving the list empty.
            try {
                await UpdateDatabaseListAsync();
            } catch (Exception ex) {
                _logger.LogError(ex, "Error updating database list (92478E03-B659-4011-AADB-F590C24E3257)");
            }
        }

        public Task StopAsync(CancellationToken cancellationToken) {
            return Task.CompletedTask;
        }

        public async Task UpdateDatabaseListAsync() {
            // Serialises rebuilds; readers are not locked and go on with the old list until the new
            // one is complete.
            await _databaseUpdateLocker.WaitAsync();
            try {
                // The new list is filled off to the side, so readers never see it half built.
                var eventDbInfos = new ConcurrentBag<EventDatabaseInfo>();

                var activeDriveRoles = new List<DriveRole>() {
                    DriveRole.Duplicate, DriveRole.Main, DriveRole.Reserved
                };

                var activeDrives = await _driveRepository.GetAsync(activeDriveRoles);

                foreach (var drive in activeDrives) {
                    // The name comes only from the drive and system Ids, so the same drive maps to
                    // the same database on every rebuild.
                    string databaseName = EventDatabaseUtils.GetShortDatabaseName(drive.Id, drive.SystemId);

                    bool isDbExists = await _eventDatabaseCreator.TryCreateDatabaseIfNeededAsync(drive, databaseName);
                    // A drive whose setup failed has already been logged by the creator and is
                    // left out of the list.
                    if (!isDbExists) {
                        continue;
                    }

                    var eventDbInfo = new EventDatabaseInfo() {
                        DatabaseName = databaseName,
                        DriveRole = drive.DriveRole,
                        SystemId = drive.SystemId
                    };
                    eventDbInfos.Add(eventDbInfo);
                }

                // A single reference assignment publishes the finished list to readers.
                _eventDbInfos = eventDbInfos;
            } finally {
                _databaseUpdateLocker.Release();
            }
        }

        public List<EventDbContext> GetContexts(Guid systemId) {
            var contexts = new List<EventDbContext>();

            // A system can have several active drives, each with its own database, so this can
            // yield one entry per drive.
            var dbInfos = _eventDbInfos.Where(dbInfo => dbInfo.SystemId == systemId);

            foreach (var dbInfo in dbInfos) {
                // Contexts the factory cannot create are dropped, so the result may be empty.
                var (success, ctx) = _contextFactory.TryCreateContext(dbInfo);
                if (success) {
                    contexts.Add(ctx);
                }
            }

            return contexts;
        }

        public EventDbContext? GetContextOrDefault(Guid systemId, DriveRole driveRole) {
            // This is null when the system has no recorded database for that role.
            var dbInfo = _eventDbInfos.FirstOrDefault(dbInfo => dbInfo.DriveRole == driveRole && dbInfo.SystemId == systemId);
            if (dbInfo == null) {
                return null;
            }

            var (_, ctx) = _contextFactory.TryCreateContext(dbInfo);
            return ctx;
        }
    }
}
