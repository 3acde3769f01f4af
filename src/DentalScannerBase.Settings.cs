/*
 * Loads scanner settings for a plug-in assembly. Each concrete settings provider type found in it
 * gets one instance, cached in m_settingsMapping across calls. Each setting file from
 * BuildSettingFileList is then applied to every instance in list order. Also maps a model index
 * onto a fixed colour palette and drops the viewer references.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;

namespace DentalScanner
{
    public abstract partial class DentalScannerBase
    {
        private static readonly Color[] m_rawModelColors =
        {
            Color.LightSteelBlue, Color.Khaki, Color.LightGreen, Color.LightSalmon, Color.Plum, Color.PaleTurquoise
        };

        static void CreateOrUpdateSettings(Assembly assembly, string typeName, string baseDir, string originalScannerName)
        {
            var settingsTypes = new List<Type>();
            foreach (var type in assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(DentalScannerSettingsProviderBase).IsAssignableFrom(type))
                {
                    settingsTypes.Add(type);
                }
            }
            if (settingsTypes.Count == 0)
            {
                // Falls back to the base provider, so a plug-in without its own provider still has
                // settings read.
                settingsTypes.Add(typeof(DentalScannerSettingsProviderBase));
            }

            var settingFiles = BuildSettingFileList(baseDir, originalScannerName);
            foreach (var type in settingsTypes)
            {
                DentalScannerSettingsProviderBase settingsInstance;
                // An instance cached by an earlier call is reused and updated rather than
                // replaced.
                if (!m_settingsMapping.TryGetValue(type, out settingsInstance))
                {
                    settingsInstance = (DentalScannerSettingsProviderBase)Activator.CreateInstance(type);
                    m_settingsMapping.Add(type, settingsInstance);
                }
                foreach (var settingFile in settingFiles)
                {
                    UpdateSettingsFromFile(settingsInstance, settingFile.Key, settingFile.Value);
                }
            }
        }

        static Color CalculateRawModelColoring(int index)
        {
            // Cycles through the six colours: index 7 gives 7 % 6 = 1, which is Khaki.
            return m_rawModelColors[index % m_rawModelColors.Length];
        }

        private void CleanUp()
        {
            m_Viewer = null;
            m_DispatcherToTriggerGUIEventsOn = null;
        }
    }
}
