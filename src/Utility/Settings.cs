using System;
using System.IO;

namespace Utility {
    public static class ApplicationSettings {
        public static string dataFilePath = Directory.GetCurrentDirectory();
        public static string iniPathInstrument;
    }

    public static class InstrumentSettings {
        public static int defaultStepping = 5;
        public static int valueReadInterval = 250;
        public static string panelName;
        public static string instrumentNumber;
        public static string interfaceIPAddress;
        public static int interfacePortNumber;
        public static bool lockInstrument = false;
        public static bool showBezel = true;
        public static string instrumentLighting = "INTERNAL";
        public static bool enableNightMode = true;
        public static bool instrumentLicensed = false;
    }

    public static class StartUp {
        /// <summary>
        /// A panel starts the instrument with its settings by position after the program's path:
        /// panel name, instrument number, interface address and port, data folder, lock, bezel,
        /// lighting, night mode and read interval. Any later entries are not read.
        /// </summary>
        public static void parseCommandLine(string[] args) {
            InstrumentSettings.panelName = args[1];
            InstrumentSettings.instrumentNumber = args[2];
            InstrumentSettings.interfaceIPAddress = args[3];
            InstrumentSettings.interfacePortNumber = int.Parse(args[4]);
            ApplicationSettings.dataFilePath = args[5];
            InstrumentSettings.lockInstrument = Convert.ToBoolean(args[6]);
            InstrumentSettings.showBezel = Convert.ToBoolean(args[7]);
            InstrumentSettings.instrumentLighting = args[8];
            InstrumentSettings.enableNightMode = Convert.ToBoolean(args[9]);
            InstrumentSettings.valueReadInterval = int.Parse(args[10]);
        }
    }
}
