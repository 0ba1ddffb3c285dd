/*
 * Runs UploadPZ's private Main through reflection against the stub library and checks what each
 * upload mode records and where the trace log is written. Each test gets its own temporary folder
 * under a GUID, published as the eServerDataPath environment variable that the stub configuration
 * reads. Dispose deletes that folder. The ini file sits in the shared base directory, so every
 * constructor rewrites it with tracing on.
 */
using System;
using System.IO;
using Xunit;

namespace Tests
{
    public class UploadPZTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "UploadPZ-" + Guid.NewGuid());
        private readonly string _up;

        // Tracing stays on in every test, so each run sets the log file anew.
        public UploadPZTests()
        {
            // The upload folder is not created here; it appears only when the stub uploads, which
            // the unknown-logic test relies on.
            _up = Path.Combine(_dir, "up");
            Directory.CreateDirectory(Path.Combine(_dir, "Daten"));
            Environment.SetEnvironmentVariable("eServerDataPath", _dir);
            WriteIni(String.Empty);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private void WriteIni(string more)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "todebug.ini"), "[Debug]\nProtokollHybrid=1\n" + more);
        }

        private string[] Run(string args)
        {
            // The {up} placeholder is replaced before the string is split on spaces into
            // arguments; the stub appends to 7.txt because every case passes project 7.
            Programs.Main("UploadPZ", "UploadPZ.Program", args.Replace("{up}", _up).Split(' '));
            return File.ReadAllLines(Path.Combine(_up, "Dateien", "7.txt"));
        }

        /// <summary>
        /// The expected lines follow the stub's field order. The request case records mode True,
        /// both dates and an empty test field. The partInitial case records mode False and its
        /// single date as both start and end. The stichtag case uses the other overload, which
        /// writes the mode first.
        /// </summary>
        [Theory]
        [InlineData("original SBN42 true request 7 {up} 2024-01-01 2024-01-31", "7;True;{up};2024-01-01;2024-01-31;;True")]
        [InlineData("test SBN42 true partInitial 7 {up} 2024-02-01 ja true", "7;False;{up};2024-02-01;2024-02-01;ja;True")]
        [InlineData("original false stichtag 7 {up} 2024-03-01 ja", "False;7;{up};2024-03-01;ja")]
        public void EachModeUploadsItsArguments(string args, string upload)
        {
            Assert.Equal(new[] { upload.Replace("{up}", _up) }, Run(args));
        }

        [Fact]
        public void TracingLogsTheArgumentsInTheServerDataPath()
        {
            Run("original SBN42 true request 7 {up} 2024-01-01 2024-01-31");
            // With no upload path in the ini, the log is expected in the Daten folder under the
            // server data path.
            Assert.Contains("original SBN42 true request 7 " + _up + " 2024-01-01 2024-01-31", File.ReadAllText(Path.Combine(_dir, "Daten", "UploadPZ.log")));
        }

        [Fact]
        public void UnknownLogicUploadsNothingAndLogsToTheIniPath()
        {
            // An upload path in the Early Access section should move the log from Daten to the
            // folder itself.
            WriteIni("[Early Access]\nDatenUploadPfad=" + _dir + "\n");
            // The stub's Open accepts only "original" and "test", so "unbekannt" fails before any
            // upload.
            Programs.Main("UploadPZ", "UploadPZ.Program", "unbekannt", "SBN42", "true", "request", "7", _up, "2024-01-01", "2024-01-31");
            Assert.False(Directory.Exists(_up));
            Assert.Contains("Failed to open the library.", File.ReadAllText(Path.Combine(_dir, "UploadPZ.log")));
        }
    }
}
