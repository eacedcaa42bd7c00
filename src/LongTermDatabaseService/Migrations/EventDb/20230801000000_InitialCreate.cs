/*
 * Creates the events table of an event database.
 */
using System.Text.Json;
using LongTermDatabaseService.Database;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LongTermDatabaseService.Migrations.EventDb
{
    [DbContext(typeof(EventDbContext))]
    [Migration("20230801000000_InitialCreate")]
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Events table of one event database: id is a uuid with no generated value, has_frame
            // records whether a frame came with the event, event_category and initiator_type are
            // integer codes, and json_event keeps the event JSON as jsonb, which may be null.
            migrationBuilder.CreateTable(
                name: "events",
                columns: table => new
                {
                    id = table.Column<Guid>(type: "uuid", nullable: false),
                    event_id = table.Column<Guid>(type: "uuid", nullable: false),
                    channel_id = table.Column<Guid>(type: "uuid", nullable: false),
                    initiator_id = table.Column<Guid>(type: "uuid", nullable: false),
                    initiator_type = table.Column<int>(type: "integer", nullable: false),
                    event_category = table.Column<int>(type: "integer", nullable: false),
                    has_frame = table.Column<bool>(type: "boolean", nullable: false),
                    timestamp = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    json_event = table.Column<JsonDocument>(type: "jsonb", nullable: true)
                },
                constraints: table => table.PrimaryKey("pk_events", x => x.id));
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Removes the events table together with every event stored in this database.
            migrationBuilder.DropTable(name: "events");
        }
    }
}
