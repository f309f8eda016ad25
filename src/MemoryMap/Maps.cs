/*
 * Each sealed class below declares one shared-memory block as a nested Values struct. SharedMemory
 * names the map file after that class and reads the whole block into the static data field.
 * Numbers are doubles in field order, and MiscData and ButtonData also hold fixed-size ANSI texts.
 * ButtonData alone adds calls, to read a pending button name and to zero it in the map once it is
 * handled.
 */
using System.Runtime.InteropServices;

namespace MemoryMap {
    public sealed class FlightData : SharedMemory<FlightData.Values> {
        /// <summary>
        /// Sequential layout makes field order the byte order in the map. Each double takes 8
        /// bytes, so this block is 16 bytes, and inserting or reordering a field moves the offset
        /// of every later field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Values {
            public double VacuumHeadingPilot;
            public double VacuumHeadingCopilot;
        }
    }

    public sealed class EnviroData : SharedMemory<EnviroData.Values> {
        [StructLayout(LayoutKind.Sequential)]
        public struct Values {
            public double IsDark;
        }
    }

    public sealed class HSIData : SharedMemory<HSIData.Values> {
        [StructLayout(LayoutKind.Sequential)]
        public struct Values {
            public double CRSPilot;
            public double CRSCopilot;
            public double HDEFPilot;
            public double HDEFCopilot;
            public double VDEFPilot;
            public double VDEFCopilot;
            public double GSPilot;
            public double GSCopilot;
            public double TFPilot;
            public double TFCopilot;
        }
    }

    public sealed class NavigationData : SharedMemory<NavigationData.Values> {
        [StructLayout(LayoutKind.Sequential)]
        public struct Values {
            public double N1OBSPilot;
            public double N1OBSCopilot;
            public double N2OBSPilot;
            public double N2OBSCopilot;
            public double N1HDEFPilot;
            public double N1HDEFCopilot;
            public double N2HDEFPilot;
            public double N2HDEFCopilot;
            public double N1VDEFPilot;
            public double N1VDEFCopilot;
            public double N2VDEFPilot;
            public double N2VDEFCopilot;
            public double N1GS;
            public double N2GS;
            public double N1TFPilot;
            public double N1TFCopilot;
            public double N2TFPilot;
            public double N2TFCopilot;
        }
    }

    public sealed class AutoPilotData : SharedMemory<AutoPilotData.Values> {
        [StructLayout(LayoutKind.Sequential)]
        public struct Values {
            public double HeadingSelectedPilot;
            public double HeadingSelectedCopilot;
        }
    }

    public sealed class MiscData : SharedMemory<MiscData.Values> {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Values {
            public double encoderSlowCRS;
            public double encoderMediumCRS;
            public double encoderFastCRS;
            public double encoderSlowBUG;
            public double encoderMediumBUG;
            public double encoderFastBUG;
            /// <summary>
            /// ByValTStr with SizeConst 8 reserves 8 bytes inline, after the six doubles at offset
            /// 48. The text is read up to its first zero byte, so zeroed bytes read as an empty
            /// string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string Simulator;
        }
    }

    public sealed class ButtonData : SharedMemory<ButtonData.Values> {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct Values {
            /// <summary>
            /// clear looks up this SizeConst, so it zeroes exactly these 32 bytes and nothing
            /// around them.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string ButtonPressed;
        }

        /// <summary>Reads the name of the pending button press, if any, into data.</summary>
        public static void getButtonPress() {
            // Refreshes the whole ButtonData block. It needs openOrCreate to have run first,
            // because read uses the view it sets.
            read();
        }

        /// <summary>Clears the pending button press in the map, once it has been handled.</summary>
        public static void removeButtonPress() {
            // Zeroes the field in the map only, so ButtonData.data keeps the old name until the
            // next read, which then gives an empty string.
            clear("ButtonPressed");
        }
    }
}
