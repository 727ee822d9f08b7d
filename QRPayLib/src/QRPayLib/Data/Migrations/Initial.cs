/*
 * EF Core migration for QRContext that creates the SQLite tables Payments, PaymentLogs and Logs,
 * each keyed by an autoincrement integer Id, and drops them again in Down. Payment's Type and
 * Status are stored as byte columns, Amount as int, and every string column allows null. The id in
 * the Migration attribute fixes this migration's place in the sequence, so any later migration
 * must sort after it.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using System;

namespace QRPayLib.Data.Migrations
{
    [DbContext(typeof(QRContext))]
    [Migration("20261213000000_Initial")]
    public class Initial : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Column names must match Payment's properties for EF Core to map them. Changing a
            // property means a new migration, not an edit here, once a database has been created
            // from this one.
            migrationBuilder.CreateTable(
                name: "Payments",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    InvoiceId = table.Column<string>(nullable: true),
                    OrderId = table.Column<string>(nullable: true),
                    Amount = table.Column<int>(nullable: false),
                    Type = table.Column<byte>(nullable: false),
                    Status = table.Column<byte>(nullable: false),
                    FixalInfo = table.Column<string>(nullable: true),
                    IsSended = table.Column<bool>(nullable: false),
                    CreateDate = table.Column<DateTime>(nullable: false),
                    ChangeDate = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Payments", x => x.Id));

            migrationBuilder.CreateTable(
                name: "PaymentLogs",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    Method = table.Column<string>(nullable: true),
                    Request = table.Column<string>(nullable: true),
                    Response = table.Column<string>(nullable: true),
                    CreateDate = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_PaymentLogs", x => x.Id));

            migrationBuilder.CreateTable(
                name: "Logs",
                columns: table => new
                {
                    Id = table.Column<int>(nullable: false).Annotation("Sqlite:Autoincrement", true),
                    CreateDate = table.Column<DateTime>(nullable: false)
                },
                constraints: table => table.PrimaryKey("PK_Logs", x => x.Id));
        }

        /// <summary>
        /// No table references another, so the drop order is free.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(name: "Payments");
            migrationBuilder.DropTable(name: "PaymentLogs");
            migrationBuilder.DropTable(name: "Logs");
        }
    }
}
