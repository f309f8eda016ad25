/*
 * Checks that a standalone start through StartedInstrument loads the instrument design with every
 * named element the form looks up, each of its expected model type, and points its settings and
 * data at the test's temporary folder.
 */
using System.IO;
using PerpetuumSoft.Instrumentation.Model;
using Utility;
using Xunit;

public class StartTests {
    [Fact]
    public void StandaloneStartLoadsTheDesignWithEveryElementTheFormLooksUp() {
        using (var instrument = new StartedInstrument()) {
            Assert.IsType<Slider>(instrument.Element("outerBeaconIndicatorPointer"));
            foreach (string name in new[] { "headingBugPointer", "crsPointer", "horizontalDeviationPointer", "verticalDeviationPointer",
                    "toFromPointer", "glideSlopePointer", "CRS/BUG_Encoder_CCW_Hidden", "CRS/BUG_Encoder_CW_Hidden" }) {
                Assert.IsType<Slider>(instrument.Element(name));
            }
            Assert.IsType<Needle>(instrument.Element("fromNeedle"));
            Assert.IsType<Needle>(instrument.Element("toNeedle"));
            Assert.IsType<Group>(instrument.Element("hsi"));
            Assert.IsType<Group>(instrument.Element("night"));
            Assert.IsType<Group>(instrument.Element("daylight"));
            Assert.IsType<Scale>(instrument.Element("scaleOuterBeaconIndicator"));
            Assert.IsType<Scale>(instrument.Element("scaleOSC"));
            // Both visible encoder joints carry a radius of 87.5.
            Assert.Equal(87.5, ((Joint)instrument.Element("CRS/BUG_Encoder_CCW")).Radius);
            Assert.Equal(87.5, ((Joint)instrument.Element("CRS/BUG_Encoder_CW")).Radius);
            // The ini path is built by appending a backslash and the file name to the folder, so
            // it is compared as that exact string.
            Assert.Equal(instrument.Folder + "\\_InstrumentSettings.ini", ApplicationSettings.iniPathInstrument);
            // The start leaves a FlightData file in the data folder.
            Assert.True(File.Exists(Path.Combine(instrument.Folder, "FlightData")));
        }
    }
}
