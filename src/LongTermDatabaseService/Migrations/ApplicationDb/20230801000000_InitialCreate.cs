/*
 * Creates the settings database's tables and the root user, as the model stood before
 * AddSmtpUserName added the smtp_user_name column.
 */
using LongTermDatabaseService.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace LongTermDatabaseService.Migrations.ApplicationDb
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20230801000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Drives table: id is a uuid with no generated value, so the inserting code supplies
            // each row's id; system_id ties a drive to its system, drive_role holds the role as an
            // integer, and mount_point may be null.
            migrationBuilder.CreateTable(
                name: "drives",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    system_id = table.Column<Guid>(type: "uuid", nullable: false),
                    drive_role = table.Column<int>(type: "integer", nullable: false),
                    mount_point = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table => table.PrimaryKey("pk_drives", x => x.id));

            // Storage settings table: the integer id is an identity column, which PostgreSQL fills
            // from its sequence when an insert gives no value; system_id and event_id pick the
            // event a row configures, with separate save flags, presets and storage times for
            // events and for frames.
            migrationBuilder.CreateTable(
                name: "event_storage_settings",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    system_id = table.Column<Guid>(type: "uuid", nullable: false),
                    event_id = table.Column<Guid>(type: "uuid", nullable: false),
                    should_save_event = table.Column<bool>(type: "boolean", nullable: false),
                    event_duration_preset = table.Column<int>(type: "integer", nullable: false),
                    event_storage_time = table.Column<int>(type: "integer", nullable: false),
                    should_save_frame = table.Column<bool>(type: "boolean", nullable: false),
                    frame_duration_preset = table.Column<int>(type: "integer", nullable: false),
                    frame_storage_time = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table => table.PrimaryKey("pk_event_storage_settings", x => x.id));

            // Last saved event time table: apart from the identity id, a row is told apart by
            // system_id, server_id and event_type_id, the same three values
            // ILastSavedEventTimeRepository.GetOrDefaultAsync takes, and event_time is stored as
            // timestamp with time zone.
            migrationBuilder.CreateTable(
                name: "last_saved_events_time",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    system_id = table.Column<Guid>(type: "uuid", nullable: false),
                    server_id = table.Column<Guid>(type: "uuid", nullable: false),
                    event_type_id = table.Column<Guid>(type: "uuid", nullable: false),
                    event_time = table.Column<DateTime>(type: "timestamp with time zone", nullable: false)
                },
                constraints: table => table.PrimaryKey("pk_last_saved_events_time", x => x.id));

            // Notification settings table: addresses_to is a PostgreSQL text array mapped to a
            // list of strings; smtp_server_port, drive_free_space_percentage and the two
            // notification-enabled flags are non-null, so every row must carry a value for them.
            migrationBuilder.CreateTable(
                name: "notification_settings",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    system_id = table.Column<Guid>(type: "uuid", nullable: false),
                    smtp_authorization_type = table.Column<int>(type: "integer", nullable: false),
                    address_from = table.Column<string>(type: "text", nullable: true),
                    addresses_to = table.Column<List<string>>(type: "text[]", nullable: true),
                    refresh_token = table.Column<string>(type: "text", nullable: true),
                    smtp_server_address = table.Column<string>(type: "text", nullable: true),
                    smtp_server_port = table.Column<int>(type: "integer", nullable: false),
                    smtp_server_password = table.Column<string>(type: "text", nullable: true),
                    language_locale = table.Column<string>(type: "text", nullable: true),
                    low_drive_free_space_error_notification_enabled = table.Column<bool>(type: "boolean", nullable: false),
                    drive_free_space_percentage = table.Column<int>(type: "integer", nullable: false),
                    synchronization_error_notification_enabled = table.Column<bool>(type: "boolean", nullable: false)
                },
                constraints: table => table.PrimaryKey("pk_notification_settings", x => x.id));

            // Schedule table: sync_start_time is an interval, read as a TimeSpan, and
            // sync_period_in_hours is a whole number of hours.
            migrationBuilder.CreateTable(
                name: "schedule",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    system_id = table.Column<Guid>(type: "uuid", nullable: false),
                    sync_start_time = table.Column<TimeSpan>(type: "interval", nullable: false),
                    sync_period_in_hours = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table => table.PrimaryKey("pk_schedule", x => x.id));

            // Users table with an identity id and nullable text for the user name and the password
            // hash.
            migrationBuilder.CreateTable(
                name: "users",
                columns: table => new
                {
                    id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    user_name = table.Column<string>(type: "text", nullable: true),
                    password_hash = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table => table.PrimaryKey("pk_users", x => x.id));

            // Seeds one user with id 1 and a fixed password hash. The values line up with the
            // columns array, so id comes first, then the hash, then the user name, and columnTypes
            // gives each value's store type.
            migrationBuilder.InsertData(
                table: "users",
                columns: new[] { "id", "password_hash", "user_name" },
                columnTypes: new[] { "integer", "text", "text" },
                values: new object[] { 1, "e3b021cf675f0899c37facfd21ee4521f41936ef885fcc8988be15649731e707", "root" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Drops all six tables that Up creates. None of these tables has a foreign key, so the
            // drop order carries no dependency.
            foreach (var table in new[] { "drives", "event_storage_settings", "last_saved_events_time", "notification_settings", "schedule", "users" })
            {
                migrationBuilder.DropTable(name: table);
            }
        }
    }
}
