using LongTermDatabaseService.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace LongTermDatabaseService.Migrations.ApplicationDb
{
    [DbContext(typeof(ApplicationDbContext))]
    partial class ApplicationDbContextModelSnapshot : ModelSnapshot
    {
        protected override void BuildModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder
                .HasAnnotation("ProductVersion", "6.0.8")
                .HasAnnotation("Relational:MaxIdentifierLength", 63);

            NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(modelBuilder);

            modelBuilder.Entity("LongTermDatabaseService.Models.DriveModel", b =>
                {
                    b.Property<Guid>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("uuid")
                        .HasColumnName("id");

                    b.Property<int>("DriveRole")
                        .HasColumnType("integer")
                        .HasColumnName("drive_role");

                    b.Property<string>("MountPoint")
                        .HasColumnType("text")
                        .HasColumnName("mount_point");

                    b.Property<Guid>("SystemId")
                        .HasColumnType("uuid")
                        .HasColumnName("system_id");

                    b.HasKey("Id")
                        .HasName("pk_drives");

                    b.ToTable("drives");
                });

            modelBuilder.Entity("LongTermDatabaseService.Models.EventStorageSettingsModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("EventDurationPreset")
                        .HasColumnType("integer")
                        .HasColumnName("event_duration_preset");

                    b.Property<Guid>("EventId")
                        .HasColumnType("uuid")
                        .HasColumnName("event_id");

                    b.Property<int>("EventStorageTime")
                        .HasColumnType("integer")
                        .HasColumnName("event_storage_time");

                    b.Property<int>("FrameDurationPreset")
                        .HasColumnType("integer")
                        .HasColumnName("frame_duration_preset");

                    b.Property<int>("FrameStorageTime")
                        .HasColumnType("integer")
                        .HasColumnName("frame_storage_time");

                    b.Property<bool>("ShouldSaveEvent")
                        .HasColumnType("boolean")
                        .HasColumnName("should_save_event");

                    b.Property<bool>("ShouldSaveFrame")
                        .HasColumnType("boolean")
                        .HasColumnName("should_save_frame");

                    b.Property<Guid>("SystemId")
                        .HasColumnType("uuid")
                        .HasColumnName("system_id");

                    b.HasKey("Id")
                        .HasName("pk_event_storage_settings");

                    b.ToTable("event_storage_settings");
                });

            modelBuilder.Entity("LongTermDatabaseService.Models.LastSavedEventTimeModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<DateTime>("EventTime")
                        .HasColumnType("timestamp with time zone")
                        .HasColumnName("event_time");

                    b.Property<Guid>("EventTypeId")
                        .HasColumnType("uuid")
                        .HasColumnName("event_type_id");

                    b.Property<Guid>("ServerId")
                        .HasColumnType("uuid")
                        .HasColumnName("server_id");

                    b.Property<Guid>("SystemId")
                        .HasColumnType("uuid")
                        .HasColumnName("system_id");

                    b.HasKey("Id")
                        .HasName("pk_last_saved_events_time");

                    b.ToTable("last_saved_events_time");
                });

            modelBuilder.Entity("LongTermDatabaseService.Models.NotificationSettingsModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("AddressFrom")
                        .HasColumnType("text")
                        .HasColumnName("address_from");

                    b.Property<List<string>>("AddressesTo")
                        .HasColumnType("text[]")
                        .HasColumnName("addresses_to");

                    b.Property<int>("DriveFreeSpacePercentage")
                        .HasColumnType("integer")
                        .HasColumnName("drive_free_space_percentage");

                    b.Property<string>("LanguageLocale")
                        .HasColumnType("text")
                        .HasColumnName("language_locale");

                    b.Property<bool>("LowDriveFreeSpaceErrorNotificationEnabled")
                        .HasColumnType("boolean")
                        .HasColumnName("low_drive_free_space_error_notification_enabled");

                    b.Property<string>("RefreshToken")
                        .HasColumnType("text")
                        .HasColumnName("refresh_token");

                    b.Property<int>("SmtpAuthorizationType")
                        .HasColumnType("integer")
                        .HasColumnName("smtp_authorization_type");

                    b.Property<string>("SmtpServerAddress")
                        .HasColumnType("text")
                        .HasColumnName("smtp_server_address");

                    b.Property<string>("SmtpServerPassword")
                        .HasColumnType("text")
                        .HasColumnName("smtp_server_password");

                    b.Property<int>("SmtpServerPort")
                        .HasColumnType("integer")
                        .HasColumnName("smtp_server_port");

                    b.Property<string>("SmtpUserName")
                        .HasColumnType("text")
                        .HasColumnName("smtp_user_name");

                    b.Property<bool>("SynchronizationErrorNotificationEnabled")
                        .HasColumnType("boolean")
                        .HasColumnName("synchronization_error_notification_enabled");

                    b.Property<Guid>("SystemId")
                        .HasColumnType("uuid")
                        .HasColumnName("system_id");

                    b.HasKey("Id")
                        .HasName("pk_notification_settings");

                    b.ToTable("notification_settings");
                });

            modelBuilder.Entity("LongTermDatabaseService.Models.ScheduleModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<int>("SyncPeriodInHours")
                        .HasColumnType("integer")
                        .HasColumnName("sync_period_in_hours");

                    b.Property<TimeSpan>("SyncStartTime")
                        .HasColumnType("interval")
                        .HasColumnName("sync_start_time");

                    b.Property<Guid>("SystemId")
                        .HasColumnType("uuid")
                        .HasColumnName("system_id");

                    b.HasKey("Id")
                        .HasName("pk_schedule");

                    b.ToTable("schedule");
                });

            modelBuilder.Entity("LongTermDatabaseService.Models.UserModel", b =>
                {
                    b.Property<int>("Id")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("integer")
                        .HasColumnName("id");

                    NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(b.Property<int>("Id"));

                    b.Property<string>("PasswordHash")
                        .HasColumnType("text")
                        .HasColumnName("password_hash");

                    b.Property<string>("UserName")
                        .HasColumnType("text")
                        .HasColumnName("user_name");

                    b.HasKey("Id")
                        .HasName("pk_users");

                    b.ToTable("users");

                    b.HasData(
                        new
                        {
                            Id = 1,
                            PasswordHash = "e3b021cf675f0899c37facfd21ee4521f41936ef885fcc8988be15649731e707",
                            UserName = "root"
                        });
                });
#pragma warning restore 612, 618
        }
    }
}
