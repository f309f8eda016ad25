/*
 * Each test starts an instrument, writes values into its shared-memory maps with Feed, and lets it
 * read and animate. It then checks slider values, element visibility, or the last value and
 * command text sent. Strings such as Side.P=C match the ini section and key that the settings
 * dialog saves for side and course source.
 */
using System;
using MemoryMap;
using PerpetuumSoft.Instrumentation.Model;
using Utility;
using Xunit;

public class LiveDataTests {
    [Fact]
    public void CompassCardHoldsTheNegatedHeadingAndTurnsTheShortestWay() {
        using (var hsi = new StartedInstrument()) {
            hsi.Feed("FlightData.VacuumHeadingPilot 350");
            // In both pairs the first step covers a fifth of the shortest gap. From 0 toward a
            // heading of 350 (card -350, the same as 10) the gap is 10 degrees, so the card moves
            // 2, to -358. From -350 toward -10 the gap is 20 degrees back through 0, so it moves
            // 4, to -354.
            hsi.ReadAndAnimate(1);
            Assert.Equal(-358, hsi.Value("outerBeaconIndicatorPointer"), 6);
            hsi.ReadAndAnimate();
            Assert.Equal(-350, hsi.Value("outerBeaconIndicatorPointer"), 6);

            hsi.Feed("FlightData.VacuumHeadingPilot 10");
            hsi.ReadAndAnimate(1);
            Assert.Equal(-354, hsi.Value("outerBeaconIndicatorPointer"), 6);
            hsi.ReadAndAnimate();
            Assert.Equal(-10, hsi.Value("outerBeaconIndicatorPointer"), 6);
        }
    }

    [Theory]
    [InlineData("P", "SC", 10, 30)]
    [InlineData("C", "SC", 20, 40)]
    [InlineData("C", "XP", 10, 30)]
    public void CardAndHeadingBugFollowTheCopilotOnlyWithSimulatorSC(string side, string simulator, double heading, double bug) {
        // Only side C with simulator SC takes the copilot heading 20 and bug 40. Side P, or side C
        // with XP, keeps the pilot's 10 and 30. The card shows the heading negated and the bug as
        // it is.
        using (var hsi = new StartedInstrument("Side.P=" + side)) {
            hsi.Feed("MiscData.Simulator " + simulator, "FlightData.VacuumHeadingPilot 10", "FlightData.VacuumHeadingCopilot 20",
                "AutoPilotData.HeadingSelectedPilot 30", "AutoPilotData.HeadingSelectedCopilot 40");
            hsi.ReadAndAnimate();
            Assert.Equal(-heading, hsi.Value("outerBeaconIndicatorPointer"), 6);
            Assert.Equal(bug, hsi.Value("headingBugPointer"), 6);
        }
    }

    [Theory]
    [InlineData("CRSP", "P", "HSIData.CRSPilot", "HSIData.HDEFPilot", "HSIData.VDEFPilot", "HSIData.TFPilot")]
    [InlineData("CRSP", "C", "HSIData.CRSCopilot", "HSIData.HDEFCopilot", "HSIData.VDEFCopilot", "HSIData.TFCopilot")]
    [InlineData("OBS1", "P", "NavigationData.N1OBSPilot", "NavigationData.N1HDEFPilot", "NavigationData.N1VDEFPilot", "NavigationData.N1TFPilot")]
    [InlineData("OBS2", "C", "NavigationData.N2OBSCopilot", "NavigationData.N2HDEFCopilot", "NavigationData.N2VDEFCopilot", "NavigationData.N2TFCopilot")]
    public void CoursePointerAndDeviationBarsFollowTheSelectedSourceAndSide(string source, string side, string course, string horizontal, string vertical, string toFrom) {
        // Each row names the four fields that should drive the pointers. CRSP reads HSIData, while
        // OBS1 and OBS2 read NavigationData's N1 or N2 fields, each for the chosen side.
        using (var hsi = new StartedInstrument("Side.P=" + side, "Side.Source=" + source)) {
            hsi.Feed(course + " 123", horizontal + " 1.5", vertical + " -0.5", toFrom + " 1");
            hsi.ReadAndAnimate();
            Assert.Equal(123, hsi.Value("crsPointer"), 6);
            Assert.Equal(1.5, hsi.Value("horizontalDeviationPointer"), 6);
            Assert.Equal(-0.5, hsi.Value("verticalDeviationPointer"), 6);
            Assert.Equal(1, hsi.Value("toFromPointer"));
        }
    }

    [Theory]
    [InlineData("SC", 0, 1)]
    [InlineData("SC", 1, 0)]
    [InlineData("XP", 1, 1)]
    public void GlideSlopeFlagIsInvertedOnlyWithSimulatorSC(string simulator, double flag, double shown) {
        using (var hsi = new StartedInstrument()) {
            // With SC a flag of 0 shows as 1 and a flag of 1 as 0. With XP the value passes
            // through.
            hsi.Feed("MiscData.Simulator " + simulator, "HSIData.GSPilot " + flag);
            hsi.ReadAndAnimate();
            Assert.Equal(shown, hsi.Value("glideSlopePointer"));
        }
    }

    [Theory]
    [InlineData(1, true, false)]
    [InlineData(2, false, true)]
    [InlineData(3, false, false)]
    public void ToFromStateShowsTheToOrFromNeedle(double state, bool to, bool from) {
        using (var hsi = new StartedInstrument()) {
            hsi.Feed("HSIData.TFPilot " + state);
            hsi.ReadAndAnimate();
            Assert.Equal(to, hsi.Element("toNeedle").Visible);
            Assert.Equal(from, hsi.Element("fromNeedle").Visible);
        }
    }

    [Theory]
    [InlineData("INTERNAL", 1, true, true, false)]
    [InlineData("EXTERNAL", 1, true, false, true)]
    [InlineData("INTERNAL", 0, true, false, false)]
    [InlineData("INTERNAL", 1, false, false, false)]
    public void DarknessShowsTheLightingGroupWhenNightModeIsEnabled(string lighting, double isDark, bool nightMode, bool night, bool daylight) {
        InstrumentSettings.instrumentLighting = lighting;
        InstrumentSettings.enableNightMode = nightMode;
        try {
            // These settings are static and outlive the test, so the finally block puts back the
            // values that Settings.cs starts with.
            using (var hsi = new StartedInstrument()) {
                hsi.Feed("EnviroData.IsDark " + isDark);
                hsi.ReadAndAnimate();
                // Night shows only for INTERNAL and daylight only for EXTERNAL, and either one
                // only when IsDark is 1 and night mode is on.
                Assert.Equal(night, hsi.Element("night").Visible);
                Assert.Equal(daylight, hsi.Element("daylight").Visible);
            }
        } finally {
            InstrumentSettings.instrumentLighting = "INTERNAL";
            InstrumentSettings.enableNightMode = true;
        }
    }

    [Theory]
    [InlineData("CRSP", "c1", 0.5, "CRSPilot359.5", "CRS DOWN PILOT")]
    [InlineData("CRSP", "c2", 359.5, "CRSPilot0.5", "CRS UP PILOT  ")]
    [InlineData("OBS1", "c3", 10, "N1OBSCoPilot9", "N1 OBS D COPI")]
    [InlineData("OBS2", "c4", 10, "N2OBSCoPilot11", "N2 OBS U COPI")]
    [InlineData("CRSP", "h1", 0.5, "HDGPilot359.5", "HDG DOWN BUG PILO")]
    [InlineData("CRSP", "h4", 359.5, "HDGCopilot0.5", "HDG UP BUG COPIL")]
    public void KnobCommandStepsOneDegreeWithWrapAndSendsValueAndCommand(string source, string command, double start, string value, string sent) {
        // Each command moves its slider one degree and wraps into the circle: c1 from 0.5 gives
        // 359.5, and c2 from 359.5 gives 0.5. By these rows, c1 and h1 step the pilot down, c2
        // steps the pilot up, c3 steps the copilot down, and c4 and h4 step the copilot up.
        using (var hsi = new StartedInstrument("Side.Source=" + source)) {
            ((Slider)hsi.Element(command.StartsWith("c") ? "crsPointer" : "headingBugPointer")).Value = start;
            hsi.Form.RunCommand(command);
            // Texts must match exactly, including CoPilot in OBS values against Copilot in HDG
            // values, and the trailing spaces in CRS UP PILOT.
            Assert.Equal(value, hsi.SentValue());
            Assert.Equal(sent, hsi.Command());
        }
    }

    [Fact]
    public void KnobCommandInSharedMemoryIsTakenOnlyByItsOwnSide() {
        using (var hsi = new StartedInstrument()) {
            hsi.Feed("ButtonData.ButtonPressed c4");
            hsi.ReadAndAnimate();
            // c4 is a copilot command, so on the default pilot side it sends nothing and is left
            // in the map.
            Assert.Null(hsi.Command());
            ButtonData.getButtonPress();
            Assert.Equal("c4", ButtonData.data.ButtonPressed);

            hsi.Feed("ButtonData.ButtonPressed c2");
            hsi.ReadAndAnimate();
            // c2 is taken: it steps the course from 0 up to 1 and zeroes the field, so the next
            // read gives an empty string.
            Assert.Equal("CRSPilot1", hsi.SentValue());
            Assert.Equal("CRS UP PILOT  ", hsi.Command());
            ButtonData.getButtonPress();
            Assert.Equal("", ButtonData.data.ButtonPressed);
        }
    }

    /// <summary>
    /// Each step differs from the others, so a result shows which one was used.
    /// </summary>
    private static readonly string[] EncoderSteps = {
        "MiscData.encoderSlowCRS 2", "MiscData.encoderMediumCRS 5", "MiscData.encoderFastCRS 10",
        "MiscData.encoderSlowBUG 1", "MiscData.encoderMediumBUG 6", "MiscData.encoderFastBUG 12" };

    [Fact]
    public void EncoderButtonInSharedMemorySendsTheBugMovedByThePublishedStep() {
        using (var hsi = new StartedInstrument()) {
            hsi.Feed(EncoderSteps);
            hsi.Feed("ButtonData.ButtonPressed BUG_P_Slow_Up");
            hsi.ReadAndAnimate();
            // BUG_P_Slow_Up moves the bug by 6, the medium BUG step, and the same text is sent
            // both as a value and as a command.
            Assert.Equal("HDGPilot6", hsi.SentValue());
            Assert.Equal("HDGPilot6", hsi.Command());
        }
    }

    [Theory]
    [InlineData("P", "CRSP", "CRS_P_Fast_Up", "CRSPilot10")]
    [InlineData("C", "OBS1", "CRS_P_Slow_Down", "N1OBSCoPilot355")]
    [InlineData("P", "OBS2", "CRS_P_Down", "N2OBSPilot358")]
    [InlineData("C", "CRSP", "BUG_P_Fast_Down", "HDGCopilot348")]
    [InlineData("P", "CRSP", "BUG_P_Up", "HDGPilot1")]
    public void EncoderButtonStepsBySpeedAndWrapsIntoTheCircle(string side, string source, string button, string sent) {
        using (var hsi = new StartedInstrument("Side.P=" + side, "Side.Source=" + source)) {
            hsi.Feed(EncoderSteps);
            hsi.ReadAndAnimate();
            // By these rows, a button with no speed word moves by the slow step, Slow by the
            // medium step and Fast by the fast step. For example, CRS_P_Down gives 358 (2),
            // CRS_P_Slow_Down gives 355 (5) and BUG_P_Fast_Down gives 348 (12). The side comes
            // from Side.P, not from the _P_ in the name.
            hsi.Call("ProcessEncoderButton", button);
            Assert.Equal(sent, hsi.SentValue());
            Assert.Equal(sent, hsi.Command());
        }
    }

    [Fact]
    public void DraggingTheCourseKnobTurnsItAndSendsTheCommand() {
        using (var hsi = new StartedInstrument()) {
            var knob = (Joint)hsi.Element("CRS/BUG_Encoder_CW");
            // Pressing the knob scales its radius by 1.3, and release restores 87.5. Moving while
            // pressed steps the course up by 1 and sends it.
            hsi.Mouse("Down", 260, 200);
            Assert.Equal(87.5 * 1.3, knob.Radius, 6);
            hsi.Mouse("Move", 330, 270);
            Assert.Equal("CRSPilot1", hsi.SentValue());
            Assert.Equal("CRS UP PILOT  ", hsi.Command());
            hsi.Mouse("Up", 330, 270);
            Assert.Equal(87.5, knob.Radius, 6);
        }
    }

    [Fact]
    public void HiddenKnobSliderGivesTheDirectionAcrossItsWrap() {
        using (var hsi = new StartedInstrument()) {
            var course = (Slider)hsi.Element("CRS/BUG_Encoder_CW_Hidden");
            // A jump of 50 reads as a step across the wrap, so 0 to 50 is down and 50 back to 0 is
            // up. Smaller moves keep their plain direction: 0 to 10 is up and 10 to 5 is down.
            course.Value = 50;
            Assert.Equal("CRS DOWN PILOT", hsi.Command());
            course.Value = 0;
            Assert.Equal("CRS UP PILOT  ", hsi.Command());
            course.Value = 10;
            Assert.Equal("CRS UP PILOT  ", hsi.Command());
            course.Value = 5;
            Assert.Equal("CRS DOWN PILOT", hsi.Command());
        }
        // On side C the counter-clockwise hidden slider sends the copilot's heading bug up.
        using (var hsi = new StartedInstrument("Side.P=C")) {
            ((Slider)hsi.Element("CRS/BUG_Encoder_CCW_Hidden")).Value = 10;
            Assert.Equal("HDG UP BUG COPIL", hsi.Command());
        }
    }

    [Fact]
    public void PointersHoldStillWhileAKnobIsPressed() {
        using (var hsi = new StartedInstrument()) {
            // While the knob is held, crsPointer and headingBugPointer stay at 0 even after new
            // values are read. After release, the next read moves them to 100 and 50.
            hsi.Mouse("Down", 60, 200);
            hsi.Feed("HSIData.CRSPilot 100", "AutoPilotData.HeadingSelectedPilot 50");
            hsi.ReadAndAnimate();
            Assert.Equal(0, hsi.Value("crsPointer"));
            Assert.Equal(0, hsi.Value("headingBugPointer"));
            hsi.Mouse("Up", 60, 200);
            hsi.ReadAndAnimate();
            Assert.Equal(100, hsi.Value("crsPointer"), 6);
            Assert.Equal(50, hsi.Value("headingBugPointer"), 6);
        }
    }
}
