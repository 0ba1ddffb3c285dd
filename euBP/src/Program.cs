/*
 * Turns eight command-line arguments into the values for a single Erstellung call and runs it,
 * showing any error from that call in a message box. With any other argument count nothing
 * happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace euBP
{
    class Program
    {
        static void Main(string[] args)
        {
            bool ServerV10;
            int t = 0;
            if (args.Length == 8)
            {
                var Servername = args[t++];
                var Database = args[t++];

                // A second argument such as "true" or "false" is taken as a flag, not a database
                // name, so the name passed on becomes empty.
                if (bool.TryParse(Database, out ServerV10))
                {
                    Database = String.Empty;
                }

                var Mandant = uint.Parse(args[t++]);
                // Expects "start;end", e.g. "2020;2022" gives 2020 and 2022; a value without ';'
                // throws here, before the try block.
                var Year = args[t++].Split(';');
                var Year_Start = int.Parse(Year[0]);
                var Year_End = int.Parse(Year[1]);
                var Date_Start = DateTime.Parse(args[t++]);
                var Date_End = DateTime.Parse(args[t++]);
                var ExportFile = args[t++];
                // "12;15" gives the list ["12","15"].
                List<string> Empl_List = args[t].Split(';').ToList();
                try
                {
                    new Erstellung(Servername, Database, ExportFile, Mandant, Year_Start, Year_End, Date_Start, Date_End, Empl_List);
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message + String.Join(";", Year));
                }
            }
            
        }
    }
}
