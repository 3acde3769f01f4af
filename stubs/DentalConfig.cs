// Stand-in for the host program's configuration, messages and error reporting (DentalConfig,
// DentalData.Config, WPF's message box enums), which are not here. Only the members that the
// library calls: settings and language files are read for real; messages go to standard error.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Xml;
using DentalBaseDotNet;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public enum MessageBoxImage
    {
        Information
    }
}

namespace DentalConfig
{
    public class ApplicationSettingsProviderBase
    {
        /// <summary>
        /// Reads each element under the file's root into the public field of the same name. The two
        /// null arguments, the aliases and the flag that the library hands in change nothing here.
        /// </summary>
        public static void LoadOrUpdateApplicationSettings(string path, ApplicationSettingsProviderBase settings, object notUsedHere1, object notUsedHere2, ISet<string> aliases, bool notUsedHere3)
        {
            var document = new XmlDocument();
            document.Load(path);
            foreach (XmlNode node in document.DocumentElement.ChildNodes)
            {
                var field = node is XmlElement ? settings.GetType().GetField(node.Name) : null;
                if (field != null)
                {
                    var type = Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
                    field.SetValue(settings, type.IsEnum ? Enum.Parse(type, node.InnerText) : Convert.ChangeType(node.InnerText, type, CultureInfo.InvariantCulture));
                }
            }
        }
    }

    /// <summary>
    /// The host's application settings, with the fields that the library reads, at their defaults.
    /// </summary>
    public class ApplicationSettingsProviderCAD : ApplicationSettingsProviderBase
    {
        public string AppDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        public string ConfigDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config");
        public string UserSettingsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public string LanguageId = "en";
        public double? ScanManagerBacksideColorParameter;
        public bool DentalScanner_DisableContextMenusWhenScanning;
        public bool? ScanEachToothAsUnregisteredExtraJawScanFile;
        public bool DentalScanners_AllowAutoDownload;
        public string DentalScanners_AutoDownloadFileExtension;
        public bool DynamicFileRetrieverDisabled;
    }

    public class Translation
    {
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        /// <summary>
        /// The text for the key, or the key itself where no file gave one.
        /// </summary>
        public string this[string key] => m_texts.TryGetValue(key, out var text) ? text : key;

        /// <summary>
        /// Reads every element of the file that has a key attribute: the key, and its text.
        /// </summary>
        public void Load(string path)
        {
            var document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement element in document.GetElementsByTagName("*"))
            {
                if (element.HasAttribute("key"))
                {
                    m_texts[element.GetAttribute("key")] = element.InnerText;
                }
            }
        }
    }

    public class IconDirectories
    {
        private readonly List<string> m_directories = new List<string>();

        public void Load(string directory)
        {
            m_directories.Add(directory);
        }
    }

    public static class ConfigBase
    {
        public static bool Is64Bit => Environment.Is64BitProcess;

        public static ApplicationSettingsProviderCAD ApplicationSettings { get; } = new ApplicationSettingsProviderCAD();

        public static Translation Translation { get; } = new Translation();

        public static IconDirectories Icon { get; } = new IconDirectories();
    }

    /// <summary>
    /// No dialog opens: the message goes to standard error.
    /// </summary>
    public static class ExoMessageBox
    {
        public static void Show(string message)
        {
            Console.Error.WriteLine(message);
        }

        public static void Show(string message, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Console.Error.WriteLine(caption + ": " + message);
        }
    }

    public static class ErrorReporting
    {
        public static void HandleException(Exception exception, bool notUsedHere)
        {
            Console.Error.WriteLine(exception);
        }
    }
}

namespace DentalConfig.Utils
{
    public static class ExceptionHelper
    {
        public static string GetExceptionMessageIncludingInnerExceptions(Exception exception)
        {
            var messages = new List<string>();
            for (var e = exception; e != null; e = e.InnerException)
            {
                messages.Add(e.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }
    }

    public static class DLLSearchPathUtil
    {
        /// <summary>
        /// Puts the folder first on the native library search path (PATH).
        /// </summary>
        public static void RegisterDLLDirectory(string directory)
        {
            Environment.SetEnvironmentVariable("PATH", directory + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }
    }

    /// <summary>
    /// The host's update service is not here: no package is processed.
    /// </summary>
    public static class DynamicFileRetriever
    {
        public enum VersionCheckResult
        {
            UpdatesProcessed,
            NoChanges
        }

        public static VersionCheckResult ProcessWelnodorPackageSetFile(string path, bool notUsedHere1, bool notUsedHere2, bool notUsedHere3)
        {
            return VersionCheckResult.NoChanges;
        }
    }
}

namespace DentalData.Config
{
    public static class ColorParams
    {
        public static RenderMaterial GetRenderMaterial(string name)
        {
            return new RenderMaterial();
        }
    }
}
