/*
 * Adds a nullable text column smtp_user_name to notification_settings and copies each row's
 * address_from into it. Down drops the column, which discards those values.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace LongTermDatabaseService.Migrations.ApplicationDb
{
    /// <inheritdoc />
    public partial class AddSmtpUserNameColumn : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder b)
        {
            b.AddColumn<string>(
                name: "smtp_user_name",
                table: "notification_settings",
                type: "text",
                nullable: true);

            // This must run after AddColumn so the column exists. Rows whose address_from is null
            // keep a null user name.
            b.Sql("UPDATE notification_settings SET smtp_user_name = address_from;");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder b)
        {
            b.DropColumn(
                name: "smtp_user_name",
                table: "notification_settings");
        }
    }
}
