using System;
using System.Collections.Generic;
using LongTermDatabaseService.Database;
using LongTermDatabaseService.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace LongTermDatabaseService.Migrations.ApplicationDb;

[DbContext(typeof(ApplicationDbContext))]
[Migration("20230809090659_AddSmtpUserName")]
partial class AddSmtpUserNameColumn
{
    /// <inheritdoc />
    protected override void BuildTargetModel(ModelBuilder b)
    {
#pragma warning disable 612, 618
        b.HasAnnotation("ProductVersion", "6.0.8")
            .HasAnnotation("Relational:MaxIdentifierLength", 63);

        NpgsqlModelBuilderExtensions.UseIdentityByDefaultColumns(b);

        b.Entity("LongTermDatabaseService.Models.DriveModel", d => {
            d.Property<Guid>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("uuid")
                .HasColumnName("id");

            d.Property<int>("DriveRole")
                .HasColumnType("integer")
                .HasColumnName("drive_role");

            d.Property<string>("MountPoint")
                .HasColumnType("text")
                .HasColumnName("mount_point");

            d.Property<Guid>("SystemId")
                .HasColumnType("uuid")
                .HasColumnName("system_id");

            d.HasKey("Id")
                .HasName("pk_drives");

            d.ToTable("drives");
        });

        b.Entity("LongTermDatabaseService.Models.EventStorageSettingsModel", x => {
            x.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("integer")
                .HasColumnName("id");

            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(x.Property<int>("Id"));

            x.Property<int>("EventDurationPreset")
                .HasColumnType("integer")
                .HasColumnName("event_duration_preset");

            x.Property<Guid>("EventId")
                .HasColumnType("uuid")
                .HasColumnName("event_id");

            x.Property<int>("EventStorageTime")
                .HasColumnType("integer")
                .HasColumnName("event_storage_time");

            x.Property<int>("FrameDurationPreset")
                .HasColumnType("integer")
                .HasColumnName("frame_duration_preset");

            x.Property<int>("FrameStorageTime")
                .HasColumnType("integer")
                .HasColumnName("frame_storage_time");

            x.Property<bool>("ShouldSaveEvent")
                .HasColumnType("boolean")
                .HasColumnName("should_save_event");

            x.Property<bool>("ShouldSaveFrame")
                .HasColumnType("boolean")
                .HasColumnName("should_save_frame");

            x.Property<Guid>("SystemId")
                .HasColumnType("uuid")
                .HasColumnName("system_id");

            x.HasKey("Id")
                .HasName("pk_event_storage_settings");

            x.ToTable("event_storage_settings");
        });

        b.Entity("LongTermDatabaseService.Models.LastSavedEventTimeModel", @as => {
            @as.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("integer")
                .HasColumnName("id");

            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(@as.Property<int>("Id"));

            @as.Property<DateTime>("EventTime")
                .HasColumnType("timestamp with time zone")
                .HasColumnName("event_time");

            @as.Property<Guid>("EventTypeId")
                .HasColumnType("uuid")
                .HasColumnName("event_type_id");

            @as.Property<Guid>("ServerId")
                .HasColumnType("uuid")
                .HasColumnName("server_id");

            @as.Property<Guid>("SystemId")
                .HasColumnType("uuid")
                .HasColumnName("system_id");

            @as.HasKey("Id")
                .HasName("pk_last_saved_events_time");

            @as.ToTable("last_saved_events_time");
        });

        b.Entity("LongTermDatabaseService.Models.NotificationSettingsModel", by => {
            by.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("integer")
                .HasColumnName("id");

            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(by.Property<int>("Id"));

            by.Property<string>("AddressFrom")
                .HasColumnType("text")
                .HasColumnName("address_from");

            by.Property<List<string>>("AddressesTo")
                .HasColumnType("text[]")
                .HasColumnName("addresses_to");

            by.Property<int>("DriveFreeSpacePercentage")
                .HasColumnType("integer")
                .HasColumnName("drive_free_space_percentage");

            by.Property<string>("LanguageLocale")
                .HasColumnType("text")
                .HasColumnName("language_locale");

            by.Property<bool>("LowDriveFreeSpaceErrorNotificationEnabled")
                .HasColumnType("boolean")
                .HasColumnName("low_drive_free_space_error_notification_enabled");

            by.Property<string>("RefreshToken")
                .HasColumnType("text")
                .HasColumnName("refresh_token");

            by.Property<int>("SmtpAuthorizationType")
                .HasColumnType("integer")
                .HasColumnName("smtp_authorization_type");

            by.Property<string>("SmtpServerAddress")
                .HasColumnType("text")
                .HasColumnName("smtp_server_address");

            by.Property<string>("SmtpServerPassword")
                .HasColumnType("text")
                .HasColumnName("smtp_server_password");

            by.Property<int>("SmtpServerPort")
                .HasColumnType("integer")
                .HasColumnName("smtp_server_port");

            by.Property<string>("SmtpUserName")
                .HasColumnType("text")
                .HasColumnName("smtp_user_name");

            by.Property<bool>("SynchronizationErrorNotificationEnabled")
                .HasColumnType("boolean")
                .HasColumnName("synchronization_error_notification_enabled");

            by.Property<Guid>("SystemId")
                .HasColumnType("uuid")
                .HasColumnName("system_id");

            by.HasKey("Id")
                .HasName("pk_notification_settings");

            by.ToTable("notification_settings");
        });

        b.Entity("LongTermDatabaseService.Models.ScheduleModel", @do => {
            @do.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("integer")
                .HasColumnName("id");

            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(@do.Property<int>("Id"));

            @do.Property<int>("SyncPeriodInHours")
                .HasColumnType("integer")
                .HasColumnName("sync_period_in_hours");

            @do.Property<TimeSpan>("SyncStartTime")
                .HasColumnType("interval")
                .HasColumnName("sync_start_time");

            @do.Property<Guid>("SystemId")
                .HasColumnType("uuid")
                .HasColumnName("system_id");

            @do.HasKey("Id")
                .HasName("pk_schedule");

            @do.ToTable("schedule");
        });

        b.Entity("LongTermDatabaseService.Models.UserModel", ev => {
            ev.Property<int>("Id")
                .ValueGeneratedOnAdd()
                .HasColumnType("integer")
                .HasColumnName("id");

            NpgsqlPropertyBuilderExtensions.UseIdentityByDefaultColumn(ev.Property<int>("Id"));

            ev.Property<string>("PasswordHash")
                .HasColumnType("text")
                .HasColumnName("password_hash");

            ev.Property<string>("UserName")
                .HasColumnType("text")
                .HasColumnName("user_name");

            ev.HasKey("Id")
                .HasName("pk_users");

            ev.ToTable("users");

            ev.HasData(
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
