// Stand-in for the host program's scan manager model (exoScanManager.Model,
// exoScanManager.Configuration.Model), which is not here. Only the members that the library calls;
// a scanner configuration file is read for real.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using exoScanManager.Model;

namespace exoScanManager.Model
{
    public enum ScanType
    {
        StandardScan
    }

    public enum ScanDataType
    {
    }

    public class ScanDefinition
    {
    }

    public class Tooth
    {
    }
}

namespace exoScanManager.Configuration.Model
{
    public class ScanStrategy
    {
        public ScanType ScanType;

        /// <summary>
        /// Rotations in degrees.
        /// </summary>
        public int RotX, RotY, RotZ;
    }

    public class ScannerConfiguration
    {
        public List<ScanStrategy> ScanStrategies = new List<ScanStrategy>();

        /// <summary>
        /// Null where the file does not exist.
        /// </summary>
        public static ScannerConfiguration Load(string path)
        {
            if (!File.Exists(path))
            {
                return null;
            }
            using (var stream = File.OpenRead(path))
            {
                return (ScannerConfiguration)new XmlSerializer(typeof(ScannerConfiguration)).Deserialize(stream);
            }
        }

        public bool IsValidConfiguration => GetStrategy(ScanType.StandardScan) != null;

        public ScanStrategy GetStrategyForScanTypeOrStandard(ScanType scanType)
        {
            return GetStrategy(scanType) ?? GetStrategy(ScanType.StandardScan);
        }

        private ScanStrategy GetStrategy(ScanType scanType)
        {
            return ScanStrategies.Find(strategy => strategy.ScanType == scanType);
        }
    }
}
