// Stand-in for the host program's module API (MelraZo.Common.Abstractions), which can't be had here:
// only the members the module calls, plus the setters a host needs to set the configuration folder
// and to sign a user in. The configuration keeps each entry as a file under that folder.
using System;
using System.IO;

namespace MelraZo.Common.Abstractions
{
    public enum ShutdownTypes
    {
        Exit
    }

    public interface ICortexModuleManager
    {
    }

    public interface ICortexCulture
    {
    }

    public class GeneralSettingsChangedArgs : EventArgs
    {
    }

    public interface ICortexAuthentication
    {
        string User { get; }
    }

    public interface ICortexModule
    {
        void OnUserLoggedIn(ICortexAuthentication authen);
        void OnUserUpdate(ICortexAuthentication authen);
        void OnAllModulesRegistered(ICortexModuleManager moduleManager);
        void OnCultureUpdate(ICortexCulture culture);
        void OnGeneralSettingsUpdate(GeneralSettingsChangedArgs e);
        void Dispose(ShutdownTypes shutdownType);
    }

    public class CortexAuthentication : ICortexAuthentication
    {
        /// <summary>The signed-in user's name, null while nobody is signed in.</summary>
        public string User { get; set; }
    }

    public class CortexConfiguration
    {
        public string Folder { get; set; }

        /// <summary>Gives the entry's text, or an empty string for an entry never written.</summary>
        public string Read(string path, bool perUser)
        {
            var file = GetFile(path, perUser);
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        public void Write(string path, bool perUser, string text)
        {
            var file = GetFile(path, perUser);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        // A signed-in user's entries lie in that user's own subfolder.
        private string GetFile(string path, bool perUser)
        {
            return perUser ? Path.Combine(Folder, CortexContext.Default.Authentication.User, path) : Path.Combine(Folder, path);
        }
    }

    public class CortexContext
    {
        public static CortexContext Default { get; } = new CortexContext();
        public CortexAuthentication Authentication { get; } = new CortexAuthentication();
        public CortexConfiguration Configuration { get; } = new CortexConfiguration();
    }

    public static class Logger
    {
        public static void Error(string message)
        {
            Console.Error.WriteLine("[Error] " + message);
        }

        public static void Info(string message)
        {
            Console.Error.WriteLine("[Info] " + message);
        }
    }
}
