/*
 * Command-line tool that opens a database library, gets a global payroll object from it and starts
 * a hybrid data upload whose parameters come from positional arguments. Main reads a debug flag
 * and a data path from a local ini file, parses the arguments, then picks one of three
 * DoUploadHybrid calls by the mode argument. GetGlobalProjectData keeps the opened library and its
 * lock context in static fields, and Main's finally block releases them after the upload. A
 * resolver registered in the static constructor loads missing assemblies from the application's
 * base folder.
 */
using RConnect.Definitions;
using RConnect.Definitions.Enums;
using RConnect.Definitions.Lohn;
using System;
using System.IO;
using System.Reflection;

namespace UploadPZ
{
    class Program
    {
        /// <summary>
        /// Hooks the resolver into the app domain so later assembly loads that the default probing
        /// cannot satisfy fall back to ResolveLocalAssembly.
        /// </summary>
        static Program()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveLocalAssembly);
        }

        /// <summary>
        /// Held in statics so that Main's finally block can release what GetGlobalProjectData
        /// opened and locked.
        /// </summary>
        private static IBOLibrary _Lib = null;
        private static IContext _context = null;
        private static bool _tracing = false;
        /// <summary>
        /// Stays empty unless tracing is on, which makes every Log call a no-op.
        /// </summary>
        private static string _logFile = string.Empty;

        /// <summary>
        /// Matches by simple name only, ignoring version and case; if no loaded assembly matches
        /// and the dll is absent from the base folder, null lets the load fail normally.
        /// </summary>
        private static Assembly ResolveLocalAssembly(object sender, ResolveEventArgs args)
        {
            // This function assumes that any dynamically loaded assembly
            // MUST be in the application's base folder.
            string assemblyName = new AssemblyName(args.Name).Name;

            // First, make sure that we haven't already loaded the assembly
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (String.Equals(a.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
                {
                    return a;
                }
            }

            // This is the assembly's full path; it is assumed to be in the application's base folder
            string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyName + ".dll");

            // If the assembly isn't in the folder, then return null; if it is, then load it
            return File.Exists(assemblyPath) ? Assembly.LoadFrom(assemblyPath) : null;
        }

        private static void Log(string message)
        {
            if (string.IsNullOrEmpty(_logFile))
                return;

            // Each message is preceded by a newline, so entries never run together on one line.
            File.AppendAllText(_logFile, Environment.NewLine + message);
        }

        static void Main(string[] args)
        {
            // With fewer than seven arguments nothing runs and the exit code stays 0; seven is the
            // minimum of the default mode, where the optional eighth argument is the test value.
            if (args.Length >= 7)
            {
                // Tracing is on when Debug/ProtokollHybrid in todebug.ini is nonzero.
                _tracing = Addison.Configuration.IniAccess.GetLokalenWert("Debug", "ProtokollHybrid", 0, "todebug.ini", false) != 0;
                var datenPfad = Addison.Configuration.IniAccess.GetLokaleEinstellung("Early Access", "DatenUploadPfad", "", "todebug.ini", false);
                // Without an ini override the data path is the server data path plus "Daten"; it
                // is used only to place the log file.
                if (string.IsNullOrWhiteSpace(datenPfad))
                {
                    datenPfad = Addison.Configuration.ConfigValues.GetConfigValue(Addison.Configuration.KnownConfigElement.eServerDataPath);
                    datenPfad = Path.Combine(datenPfad, "Daten");
                }

                try
                {
                    if (_tracing)
                    {
                        _logFile = System.IO.Path.Combine(datenPfad, "UploadPZ.log");
                        Log(string.Join(" ", args));
                    }
                    var index = 0;
                    
                    //#1
                    var logic = args[index++];  // "original" oder "test"  (--hybrid-logic)
                    
                    //#2
                    var dbProd = args[index++]; // z.B. "SBN42"  (--db)
                    // A bool here means the database name was left out and this is already the
                    // hybrid-mode flag: the name is cleared and the index stepped back so #3 reads
                    // the same argument; e.g. "original true request 12 ..." gives dbProd "" and
                    // hybridUploadMode true.
                    if (bool.TryParse(dbProd, out var dummy))
                    {
                        dbProd = string.Empty;
                        index = index - 1;
                    }
                    
                    //#3
                    var hybridUploadMode = bool.Parse(args[index++]);   // ohne --hybrid-mode-dev
                    
                    //#4
                    var modus = args[index++];
                    
                    //#5
                    int projId = int.Parse(args[index++]);  // Projektid (-- proj, innerhalb der SB )
                    
                    //#6
                    var uploadPath = args[index++]; // Verzeichnis auf dem Server, die Daten werden nach [uploadpath]\Dateien abgelegt
                    
                    // GetGlobalProjectData returns null when the library could not be opened or
                    // the lookup threw.
                    using (var lohnGlobal = GetGlobalProjectData(logic, dbProd))
                    {
                        if (lohnGlobal != null)
                        {
                            Log("Global");

                            // Request mode needs both a from and a to date, so it needs eight
                            // arguments when the database name is given.
                            if (modus == "request")
                            {
                                //#7 Datum von
                                var vom = DateTime.Parse(args[index++]);
                                
                                //#8 DAtum bis
                                var bis = DateTime.Parse(args[index]);
                                // The last two arguments here are fixed: an empty test value and
                                // true.
                                lohnGlobal.DoUploadHybrid(projId, hybridUploadMode, uploadPath, vom, bis, string.Empty, true);
                            }
                            else if (modus == "partInitial")
                            {
                                //#7
                                var vonInitial = DateTime.Parse(args[index++]);
                                
                                //#8
                                var bisInitial = vonInitial;
                                
                                //#9
                                var btest = args[index++];

                                //#10
                                var bInitial = bool.Parse(args[index]);

                                // Uploads a single day (from equals to) and always passes false
                                // for hybrid mode, whatever #3 said; the test value and initial
                                // flag come from #9 and #10.
                                lohnGlobal.DoUploadHybrid(projId, false, uploadPath, vonInitial, bisInitial, btest, bInitial);
                            }
                            else
                            {
                                //#7
                                var stichtag = DateTime.Parse(args[index++]);
                                
                                //#8
                                var bTest = args.Length > index ? args[index] : string.Empty;
                                Console.WriteLine("Aufruf Upload");
                                // Any other mode uses the overload with one cut-off date; the test
                                // value is empty when no argument follows it.
                                lohnGlobal.DoUploadHybrid(hybridUploadMode, projId, uploadPath, stichtag, bTest);
                            }
                        }
                        else
                            Log("Kein Global");
                    }
                }
                catch (Exception ex)
                {
                    // Errors go to the log file when tracing is on, and always to the console and
                    // the exit code.
                    Log(ex.Message + Environment.NewLine + string.Join(" ", args));
                    Console.WriteLine(ex.Message);
                    // A nonzero exit code lets the caller see the failure; the return still runs
                    // the finally block.
                    Environment.ExitCode = 1;
                    return;
                }
                finally
                {
                    // _Lib is already null here when GetGlobalProjectData cleaned up after a
                    // failure, so nothing is released twice.
                    if (_Lib != null)
                    {
                        if (_context != null)
                        {
                            _context.Dispose();
                            _context = null;
                        }
                        _Lib.UnLock();
                        _Lib.Dispose();
                        _Lib = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the library for the given logic and database, locks it for a context and asks for
        /// the project data of PSG_ARBEITSZEIT with 0 as the second argument; returns null on
        /// failure after releasing the library.
        /// </summary>
        private static ILohnGlobal GetGlobalProjectData(string logic, string nameDb)
        {
            _Lib = new rconnect.BOLibrary();
            _Lib.OpenMode = OpenMode.OPENMODE_NORMAL;

            if (!_Lib.Open(string.Empty, string.Empty, new DatabaseInformation(logic, nameDb)))
            {
                Log("Failed to open the library.");
                Console.WriteLine("Failed to open the library.");
                _Lib.Dispose();
                _Lib = null;
            }

            // A failed open has just set _Lib to null, so this is where that case leaves.
            if (_Lib == null)
            {
                Log("Failed to connect to the library.");
                Console.WriteLine("Failed to connect to the library.");
                return null;
            }

            _context = _Lib.Lock();
            // A missing context is only logged; the lookup is still attempted.
            if (_context == null)
                Log("Kein Kontext angelegt");
            try
            {
                var lohnGlobal = _Lib.GetGlobalProjectData(ProjektSachgebiet.PSG_ARBEITSZEIT, 0) as ILohnGlobal;
                if (lohnGlobal == null)
                    lohnGlobal = new rconnectlohn.LohnGlobal();
                return lohnGlobal;
            }
            catch (Exception ex)
            {
                // Released here because Main receives null and its finally block then finds _Lib
                // already null.
                if (_context != null)
                {
                    _context.Dispose();
                    _context = null;
                }
                _Lib.UnLock();
                _Lib.Dispose();
                _Lib = null;
                Log(ex.GetType().FullName + ": " + ex.Message + Environment.NewLine + ex.StackTrace);
                if (ex.InnerException != null)
                    Log(ex.InnerException.GetType().FullName + ": " + ex.InnerException.Message + Environment.NewLine + ex.InnerException.StackTrace);
                Console.WriteLine(ex.Message);
                return null;
            }
        }
    }
}
