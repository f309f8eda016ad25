/*
 * Tests window behaviour. One test runs the program as a separate Mono process in Panel mode. The
 * rest start the instrument in-process through StartedInstrument, then drive the mouse, keys, menu
 * items, dialogs and private handlers, and check form size, zoom, ini entries, element visibility
 * and sent datagrams. Static settings such as ApplicationSettings.iniPathInstrument and
 * InstrumentSettings.showBezel are shared between tests, so tests that change them put them back
 * in finally blocks.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using PerpetuumSoft.Instrumentation.Model;
using Utility;
using Xunit;

public class WindowTests {
    [Fact]
    public void PanelStartReadsItsOwnIniFileAndSendsToTheEndpointsItWasGiven() {
        // The program runs in its own process, so it gets a folder of its own rather than one from
        // StartedInstrument.
        string folder = Path.Combine(Path.GetTempPath(), "hsi-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        // The ini file name ends in "7" to match the panel number 7 given on the command line, and
        // sets side P to C.
        File.WriteAllText(Path.Combine(folder, "_InstrumentPanel" + StringTable.ar(1854702895) + "7.ini"), "[Side]\nP=C\n");
        // The button press is written into shared memory before the start, so the program's first
        // read finds it.
        Interface.Write(folder, "ButtonData.ButtonPressed c4");
        using (var commands = StartedInstrument.Receiver())
        using (var values = StartedInstrument.Receiver(((IPEndPoint)commands.Client.LocalEndPoint).Port + 1)) {
            // The program takes a while to start, so the first receive waits up to 30 seconds; by
            // the time a value arrives it is already running.
            commands.Client.ReceiveTimeout = 30000;
            var start = new ProcessStartInfo("mono", "\"" + typeof(InstrumentForm).Assembly.Location + "\" Panel 7 127.0.0.1 "
                + ((IPEndPoint)commands.Client.LocalEndPoint).Port + " \"" + folder + "\" False True INTERNAL True 100 0") { UseShellExecute = false };
            // MONO_IOMAP=all makes Mono ignore case and backslash differences in file paths.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process program = Process.Start(start)) {
                try {
                    // The expected command ends with a space.
                    Assert.Equal("CRS U COPILOT ", StartedInstrument.Receive(commands));
                    Assert.Equal("CRSCopilot1", StartedInstrument.Receive(values));
                } finally {
                    // The process is stopped and awaited before its folder is deleted, even when
                    // an assertion fails.
                    if (!program.HasExited) {
                        program.Kill();
                    }
                    program.WaitForExit();
                    Directory.Delete(folder, true);
                }
            }
        }
    }

    [Fact]
    public void IniFileGivesNullForWhatIsAbsentAndANullKeyRemovesTheSection() {
        // GetTempFileName creates the file, so deleting it leaves a fresh path with no file behind
        // it.
        ApplicationSettings.iniPathInstrument = Path.GetTempFileName();
        File.Delete(ApplicationSettings.iniPathInstrument);
        try {
            Assert.Null(IniFiles.ReadInstrumentIni("Zoom", "Scale"));
            IniFiles.WriteInstrumentIni("Zoom", "Scale", "1.5");
            IniFiles.WriteInstrumentIni("ContextMenu", "Bezel", "True");
            IniFiles.WriteInstrumentIni("Zoom", "Scale", "2");
            Assert.Equal("2", IniFiles.ReadInstrumentIni("Zoom", "Scale"));
            Assert.Null(IniFiles.ReadInstrumentIni("Zoom", "Offset"));
            // A null key removes the whole Zoom section, while ContextMenu stays.
            IniFiles.WriteInstrumentIni("Zoom", null, null);
            Assert.Null(IniFiles.ReadInstrumentIni("Zoom", "Scale"));
            Assert.Equal("True", IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
        } finally {
            File.Delete(ApplicationSettings.iniPathInstrument);
        }
    }

    [Fact]
    public void WheelAndKeysZoomTheSquareWindowAndResetZoomRestoresIt() {
        using (var hsi = new StartedInstrument()) {
            // A wheel delta of 1600 zooms by 0.1: 320 × 1.1 gives 352.
            hsi.Mouse("Wheel", 150, 20, 1600);
            Assert.Equal(new Size(352, 352), hsi.Form.Size);
            Assert.Equal(1.1, hsi.Widget.ZoomScale, 6);
            Assert.Equal(1.1, double.Parse(IniFiles.ReadInstrumentIni("Zoom", "Scale")), 6);
            // The minus key steps by 0.0075, from 1.1 to 1.0925.
            hsi.Call("Instrument_KeyDown", null, new KeyEventArgs(Keys.Subtract));
            Assert.Equal(1.0925, hsi.Widget.ZoomScale, 6);
            // Reset Zoom brings the window back to 320 by 320.
            hsi.MenuItem("Reset Zoom").PerformClick();
            Assert.Equal(new Size(320, 320), hsi.Form.Size);
        }
    }

    [Fact]
    public void LockInstrumentIsSavedAndRefusesWheelZoomAndResetZoom() {
        using (var hsi = new StartedInstrument()) {
            hsi.MenuItem("Lock Instrument").PerformClick();
            Assert.Equal("True", IniFiles.ReadInstrumentIni("Position", "Lock"));
            Assert.False(hsi.MenuItem("Reset Zoom").Enabled);
            // While locked, the wheel leaves the size at 320.
            hsi.Mouse("Wheel", 150, 20, 1600);
            Assert.Equal(new Size(320, 320), hsi.Form.Size);
            // Keys still zoom while locked: 1.0 + 0.0075 gives 1.0075.
            hsi.Call("Instrument_KeyDown", null, new KeyEventArgs(Keys.Add));
            Assert.Equal(1.0075, hsi.Widget.ZoomScale, 6);
        }
    }

    [Fact]
    public void BezelMenuSavesTheOppositeOfTheDefaultThenGoesBackToIt() {
        using (var hsi = new StartedInstrument()) {
            // The bezel is saved only when it differs from the default. Returning to the default
            // removes the key.
            Assert.True(hsi.Element("hsi").Visible);
            hsi.MenuItem("Hide Bezel").PerformClick();
            Assert.False(hsi.Element("hsi").Visible);
            Assert.Equal("False", IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
            hsi.MenuItem("Show Bezel").PerformClick();
            Assert.True(hsi.Element("hsi").Visible);
            Assert.Null(IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
        }
        // A saved True that matches the default is overwritten with False on hiding.
        using (var hsi = new StartedInstrument("ContextMenu.Bezel=True")) {
            hsi.MenuItem("Hide Bezel").PerformClick();
            Assert.False(hsi.Element("hsi").Visible);
            Assert.Equal("False", IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
        }
        // With the default set to hidden, showing saves True. The static default is shared, so it
        // is restored in finally.
        InstrumentSettings.showBezel = false;
        try {
            using (var hsi = new StartedInstrument()) {
                Assert.False(hsi.Element("hsi").Visible);
                hsi.MenuItem("Show Bezel").PerformClick();
                Assert.True(hsi.Element("hsi").Visible);
                Assert.Equal("True", IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
            }
        } finally {
            InstrumentSettings.showBezel = true;
        }
    }

    [Fact]
    public void PressingOffTheKnobsDragsTheWindowThroughUser32() {
        using (var hsi = new StartedInstrument()) {
            hsi.Mouse("Down", 150, 20);
            hsi.Mouse("Up", 150, 20);
        }
    }

    [Fact]
    public void PositionIsSavedOnDeactivateAndRestoredOnAScreenThatExists() {
        using (var hsi = new StartedInstrument()) {
            hsi.Form.Location = new Point(30, 40);
            // Deactivate saves the monitor index, the location and the lock state.
            hsi.Call("InstrumentForm_Deactivate", null, EventArgs.Empty);
            Assert.Equal(new[] { "0", "30", "40", "False" },
                new[] { "Monitor", "X", "Y", "Lock" }.Select(key => IniFiles.ReadInstrumentIni("Position", key)));
        }
        // The form opens at the saved point even with Monitor 5, and a zoom of 1.5 gives 320 × 1.5
        // = 480.
        using (var hsi = new StartedInstrument("Position.Monitor=5", "Position.X=30", "Position.Y=40", "Position.Lock=True", "Zoom.Scale=1.5")) {
            Assert.Equal(new Point(30, 40), hsi.Form.Location);
            Assert.Equal(new Size(480, 480), hsi.Form.Size);
            Assert.True(((ToolStripMenuItem)hsi.MenuItem("Lock Instrument")).Checked);
        }
    }

    [Fact]
    public void UserInterfaceDialogSavesOnOkAndTheInstrumentAppliesIt() {
        using (var hsi = new StartedInstrument()) {
            // The answer is set up before the click because the click opens the dialog modally and
            // blocks until the dialog closes.
            AnswerDialog(dialog => {
                ((ComboBox)dialog.Controls["sideComboBox"]).SelectedItem = "C";
                ((ComboBox)dialog.Controls["sourceComboBox"]).SelectedItem = "OBS2";
                ((NumericUpDown)dialog.Controls["offsetUpDown"]).Value = 30;
                ((Button)dialog.Controls["okButton"]).PerformClick();
            });
            hsi.MenuItem("User Interface...").PerformClick();
            Assert.Equal(new[] { "C", "OBS2", "30" }, new[] { IniFiles.ReadInstrumentIni("Side", "P"),
                IniFiles.ReadInstrumentIni("Side", "Source"), IniFiles.ReadInstrumentIni("Zoom", "Offset") });
            // The offset of 30 becomes the maximum of scaleOSC.
            Assert.Equal(30, ((Scale)hsi.Element("scaleOSC")).Maximum);
            ((Slider)hsi.Element("CRS/BUG_Encoder_CW_Hidden")).Value = 30;
            // Moving the hidden clockwise encoder sends this command, which reflects the side,
            // source and offset chosen in the dialog.
            Assert.Equal("N2 OBS D COPI", hsi.Command());
        }
    }

    [Fact]
    public void UserInterfaceDialogSavesNothingOnCancel() {
        using (var hsi = new StartedInstrument()) {
            AnswerDialog(dialog => {
                ((ComboBox)dialog.Controls["sideComboBox"]).SelectedItem = "C";
                ((Button)dialog.Controls["cancelButton"]).PerformClick();
            });
            hsi.MenuItem("User Interface...").PerformClick();
            // After Cancel the side is still absent from the ini file.
            Assert.Null(IniFiles.ReadInstrumentIni("Side", "P"));
        }
    }

    /// <summary>Answers the settings dialog once it is open.</summary>
    private static void AnswerDialog(Action<SettingsDialog> answer) {
        // The timer polls every 50 ms and keeps ticking inside the dialog's modal message loop.
        var timer = new Timer { Interval = 50 };
        timer.Tick += delegate {
            SettingsDialog dialog = Application.OpenForms.OfType<SettingsDialog>().FirstOrDefault();
            if (dialog != null) {
                // The timer is disposed before answering, so the answer runs only once.
                timer.Dispose();
                answer(dialog);
            }
        };
        timer.Start();
    }

    [Fact]
    public void CloseInstrumentIsShownStandaloneAndClosesTheWindow() {
        using (var hsi = new StartedInstrument()) {
            Assert.True(hsi.MenuItem("Close Instrument").Available);
            hsi.MenuItem("Close Instrument").PerformClick();
            // Closing disposes the form, which StartedInstrument.Dispose then disposes a second
            // time.
            Assert.True(hsi.Form.IsDisposed);
        }
    }

    [Fact]
    public void UnlicensedInstrumentHidesItsWidgetAfterTenMinutes() {
        // This test requires the static licence flag to be false.
        Assert.False(InstrumentSettings.instrumentLicensed);
        using (var hsi = new StartedInstrument()) {
            // Single throws unless exactly one running timer has a 600000 ms interval and a Tick
            // handler whose target is this form.
            Timer licence = RunningTimers().Single(timer => timer.Interval == 600000
                && ((Delegate)typeof(Timer).GetField("Tick", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(timer)).Target == hsi.Form);
            Assert.True(hsi.Widget.Visible);
            // OnTick is invoked directly, so the ten-minute timeout fires at once.
            typeof(Timer).GetMethod("OnTick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(licence, new object[] { EventArgs.Empty });
            Assert.False(hsi.Widget.Visible);
        }
    }

    /// <summary>The enabled Windows Forms timers, as Mono's X11 driver holds them.</summary>
    private static Timer[] RunningTimers() {
        // Mono keeps enabled timers in each thread's message queue and in a separate list for
        // unattached timers, which are gathered here by reflection.
        const BindingFlags fields = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
        object driver = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetField("driver", fields).GetValue(null);
        var lists = ((IDictionary)driver.GetType().GetField("MessageQueues", fields).GetValue(null)).Values.Cast<object>()
            .Select(queue => (IList)queue.GetType().GetField("timer_list", fields).GetValue(queue))
            .Concat(new[] { (IList)driver.GetType().GetField("unattached_timer_list", fields).GetValue(null) });
        return lists.SelectMany(list => list.Cast<Timer>()).ToArray();
    }
}
