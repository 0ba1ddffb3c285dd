// Stand-in for the host payroll system's business-object library, which can't be had here. Only the
// members UploadPZ calls. The host's upload is not rebuilt: DoUploadHybrid appends the arguments it
// received as one line to [uploadPath]/Dateien/[projId].txt.
using RConnect.Definitions;
using RConnect.Definitions.Enums;
using RConnect.Definitions.Lohn;
using System;
using System.IO;
using System.Linq;

namespace RConnect.Definitions.Enums
{
    public enum OpenMode
    {
        OPENMODE_NORMAL
    }

    public enum ProjektSachgebiet
    {
        PSG_ARBEITSZEIT
    }
}

namespace RConnect.Definitions
{
    public class DatabaseInformation
    {
        public DatabaseInformation(string logic, string nameDb)
        {
            Logic = logic;
        }

        public string Logic { get; }
    }

    public interface IContext : IDisposable
    {
    }

    public interface IBOLibrary : IDisposable
    {
        OpenMode OpenMode { get; set; }
        bool Open(string user, string password, DatabaseInformation database);
        IContext Lock();
        void UnLock();
        object GetGlobalProjectData(ProjektSachgebiet sachgebiet, int id);
    }
}

namespace RConnect.Definitions.Lohn
{
    public interface ILohnGlobal : IDisposable
    {
        void DoUploadHybrid(int projId, bool hybridUploadMode, string uploadPath, DateTime von, DateTime bis, string test, bool initial);
        void DoUploadHybrid(bool hybridUploadMode, int projId, string uploadPath, DateTime stichtag, string test);
    }
}

namespace rconnect
{
    public class BOLibrary : IBOLibrary
    {
        private class Context : IContext
        {
            public void Dispose()
            {
            }
        }

        public OpenMode OpenMode { get; set; }

        public bool Open(string user, string password, DatabaseInformation database)
        {
            return database.Logic == "original" || database.Logic == "test";
        }

        public IContext Lock()
        {
            return new Context();
        }

        public void UnLock()
        {
        }

        public object GetGlobalProjectData(ProjektSachgebiet sachgebiet, int id)
        {
            return new rconnectlohn.LohnGlobal();
        }

        public void Dispose()
        {
        }
    }
}

namespace rconnectlohn
{
    public class LohnGlobal : ILohnGlobal
    {
        public void DoUploadHybrid(int projId, bool hybridUploadMode, string uploadPath, DateTime von, DateTime bis, string test, bool initial)
        {
            Append(projId, uploadPath, projId, hybridUploadMode, uploadPath, von, bis, test, initial);
        }

        public void DoUploadHybrid(bool hybridUploadMode, int projId, string uploadPath, DateTime stichtag, string test)
        {
            Append(projId, uploadPath, hybridUploadMode, projId, uploadPath, stichtag, test);
        }

        private static void Append(int projId, string uploadPath, params object[] args)
        {
            var folder = Directory.CreateDirectory(Path.Combine(uploadPath, "Dateien")).FullName;
            var line = String.Join(";", args.Select(a => a is DateTime ? ((DateTime)a).ToString("yyyy-MM-dd") : a));
            File.AppendAllText(Path.Combine(folder, projId + ".txt"), line + Environment.NewLine);
        }

        public void Dispose()
        {
        }
    }
}
