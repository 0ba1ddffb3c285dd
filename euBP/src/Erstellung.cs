/*
 * Queries the abrechnung table for one client's records and writes them to a semicolon-separated
 * text file. The records are filtered by a year range, a date range and a list of personnel
 * numbers. All the work happens in the constructor: it builds a connection from host and database
 * name only, binds the six parameters, opens the connection, then streams the reader straight into
 * the file. The header row comes from the reader's column names, so the column order in the SELECT
 * sets the file's layout.
 */
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace euBP
{
    class Erstellung
    {
        /// <summary>
        /// Writes the payroll records of one client to the export file: a header line, then one
        /// line per record, ordered by personnel number and date. The connection authenticates as
        /// the user running the program; an empty database name takes the server's default.
        /// </summary>
        public Erstellung(string Servername, string Database, string ExportFile, uint Mandant, int Year_Start, int Year_End, DateTime Date_Start, DateTime Date_End, List<string> Empl_List)
        {
            var builder = new NpgsqlConnectionStringBuilder { Host = Servername, Database = Database };
            using (var connection = new NpgsqlConnection(builder.ConnectionString))
            using (var command = new NpgsqlCommand(
                "SELECT mandant, personalnummer, name, jahr, datum, lohnart, betrag FROM abrechnung " +
                "WHERE mandant = @mandant AND jahr BETWEEN @jahrVon AND @jahrBis AND datum BETWEEN @datumVon AND @datumBis " +
                "AND personalnummer = ANY(@personal) ORDER BY personalnummer, datum", connection))
            {
                // Mandant is a uint, cast unchecked to int, so a value above int.MaxValue wraps to
                // a negative number, e.g. 4294967295 becomes -1.
                command.Parameters.AddWithValue("mandant", (int)Mandant);
                command.Parameters.AddWithValue("jahrVon", Year_Start);
                command.Parameters.AddWithValue("jahrBis", Year_End);
                // Both bounds are sent as dates, and BETWEEN includes both ends, so records dated
                // exactly 2023-02-01 or 2024-12-31 pass a 2023-02-01 to 2024-12-31 range.
                command.Parameters.AddWithValue("datumVon", NpgsqlDbType.Date, Date_Start);
                command.Parameters.AddWithValue("datumBis", NpgsqlDbType.Date, Date_End);
                // ANY compares personalnummer with each listed number; an empty list matches no
                // row, yet the header line is still written.
                command.Parameters.AddWithValue("personal", Empl_List.ToArray());
                connection.Open();

                // The reader is created before the writer, so if the query throws, an existing
                // export file is left as it was; otherwise StreamWriter overwrites it.
                using (var reader = command.ExecuteReader())
                using (var writer = new StreamWriter(ExportFile))
                {
                    writer.WriteLine(String.Join(";", Enumerable.Range(0, reader.FieldCount).Select(reader.GetName)));
                    // One buffer is reused for every row; GetValues fills it in column order, and
                    // a NULL arrives as DBNull, which Convert.ToString turns into an empty field.
                    var werte = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(werte);
                        // Dates are written as yyyy-MM-dd and every other value in the invariant
                        // culture, so a decimal 1800.50 is written as "1800.50" even on a machine
                        // with a German locale.
                        writer.WriteLine(String.Join(";", werte.Select(w => w is DateTime ? ((DateTime)w).ToString("yyyy-MM-dd") : Convert.ToString(w, CultureInfo.InvariantCulture))));
                    }
                }
            }
        }
    }
}
