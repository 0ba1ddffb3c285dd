/*
 * Seeds the abrechnung table over the local socket, runs euBP's private Main through reflection
 * and compares the export file line by line. Clients 4711 and 4712 are cleared first, so reruns
 * start from the same rows. Of the eight seeded rows, all but three fail exactly one filter. The
 * same export is run twice, once with the database named and once with a bool in its place, and
 * both runs must give the same file.
 */
using Npgsql;
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class EuBPTests
    {
        // The schema is loaded into the user's default database on the local socket (.ci/run).
        private const string Socket = "/var/run/postgresql";

        [Fact]
        public void ExportsOnlyTheMatchingRecordsInOrder()
        {
            using (var connection = new NpgsqlConnection("Host=" + Socket + ";Database=" + Environment.UserName))
            {
                connection.Open();
                // Removes leftovers of earlier runs so the inserted rows are the only ones for
                // these clients.
                using (var delete = new NpgsqlCommand("DELETE FROM abrechnung WHERE mandant IN (4711, 4712)", connection))
                    delete.ExecuteNonQuery();
                // Kept: Schulz 2024-01-31, Meier 2024-12-31 on the upper date bound, and Meier
                // 2023-02-01 on the lower bound. Each of the other five rows fails one filter:
                // client 4712, number 1003, year 2022 with an in-range date, 2023-01-31 before the
                // start date, and 2025.
                var rows = new[]
                {
                    new object[] { 4711, "1002", "Schulz", 2024, new DateTime(2024, 1, 31), 1000, 1800.50m },
                    new object[] { 4711, "1001", "Meier", 2024, new DateTime(2024, 12, 31), 1000, 2600m },
                    new object[] { 4711, "1001", "Meier", 2023, new DateTime(2023, 2, 1), 2000, 99.99m },
                    new object[] { 4712, "1001", "Meier", 2023, new DateTime(2023, 3, 31), 1000, 1m },
                    new object[] { 4711, "1003", "Kurz", 2023, new DateTime(2023, 3, 31), 1000, 2m },
                    new object[] { 4711, "1001", "Meier", 2022, new DateTime(2023, 3, 31), 1000, 3m },
                    new object[] { 4711, "1001", "Meier", 2023, new DateTime(2023, 1, 31), 1000, 4m },
                    new object[] { 4711, "1002", "Schulz", 2025, new DateTime(2025, 1, 31), 1000, 5m },
                };
                foreach (var row in rows)
                {
                    // VALUES without column names, so each array must follow the table's column
                    // order, the same order the export header lists.
                    using (var insert = new NpgsqlCommand("INSERT INTO abrechnung VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)", connection))
                    {
                        for (var i = 0; i < row.Length; i++)
                            insert.Parameters.AddWithValue("p" + i, row[i]);
                        insert.ExecuteNonQuery();
                    }
                }
            }
            // The rows were inserted out of order, so this order shows the sort by personnel
            // number and then date; 2600m is expected as 2600.00, two decimal places as stored.
            var expected = new[]
            {
                "mandant;personalnummer;name;jahr;datum;lohnart;betrag",
                "4711;1001;Meier;2023;2023-02-01;2000;99.99",
                "4711;1001;Meier;2024;2024-12-31;1000;2600.00",
                "4711;1002;Schulz;2024;2024-01-31;1000;1800.50",
            };
            // GetTempFileName creates an empty file, which the export overwrites.
            var file = Path.GetTempFileName();

            Programs.Main("euBP", "euBP.Program", Socket, Environment.UserName, "4711", "2023;2024", "2023-02-01", "2024-12-31", file, "1001;1002");
            Assert.Equal(expected, File.ReadAllLines(file));

            // A bool in the database name's place takes the server's default database, the user's.
            File.Delete(file);
            Programs.Main("euBP", "euBP.Program", Socket, "true", "4711", "2023;2024", "2023-02-01", "2024-12-31", file, "1001;1002");
            Assert.Equal(expected, File.ReadAllLines(file));
            File.Delete(file);
        }
    }
}
