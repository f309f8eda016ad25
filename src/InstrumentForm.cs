/*
 * Shows a borderless, always-on-top navigation instrument window that mirrors shared-memory flight
 * data and turns knob, encoder and button input into outgoing messages. ReadTimer_Tick reads the
 * memory maps that the Load handler opened and sets a target and a per-tick step for the compass
 * card, heading bug, course pointer and both deviation bars. AnimationTimer_Tick then moves each
 * pointer toward its target every 50 ms. Encoder drags, knob codes and encoder-button names taken
 * from the button map go through ProcessKnobCommand or ProcessEncoderButton, which pass the new
 * value to ValueSender and CommandSender. Position, zoom, lock and bezel choice persist in an
 * instrument ini file whose path the constructor picks before the Load handler first reads it.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices; 
using System.Threading;
using System.Windows.Forms;
using MemoryMap;
using Utility;
using PerpetuumSoft.Instrumentation.Model;
using PerpetuumSoft.Instrumentation.Windows.Forms;

/// <summary>
/// Both timers are Windows Forms timers, so their tick handlers, the mouse handlers and the menu
/// clicks all run on the UI thread one at a time and share the fields below without locking.
/// </summary>
public sealed class InstrumentForm : Form {

    /// <summary>
    /// Used with ReleaseCapture by Instrument_MouseDown to start dragging the borderless form.
    /// </summary>
    [DllImportAttribute("user32.dll")]
    public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

    [DllImportAttribute("user32.dll")]
    public static extern bool ReleaseCapture();

    /// <summary>
    /// Element 0 is the program path, and a count of 12 or more selects the launched mode in the
    /// constructor.
    /// </summary>
    public string[] commandLineArgs = Environment.GetCommandLineArgs();

    /// <summary>
    /// Multiplier on the 320-pixel base size; changed by the wheel, the keypad and Reset Zoom, and
    /// persisted under Zoom/Scale.
    /// </summary>
    private double zoomScale = 1.0;
    /// <summary>
    /// While true, wheel zoom and mouse dragging are refused; it mirrors the Lock Instrument check
    /// and the saved Position/Lock value.
    /// </summary>
    private bool instrumentLocked;

    /// <summary>
    /// Each step/steps pair holds the increment per animation tick and the ticks left.
    /// ReadTimer_Tick sets them and AnimationTimer_Tick uses them up, and the four pairs below
    /// follow the same pattern.
    /// </summary>
    private double compassStep;
    private int compassSteps;
    /// <summary>
    /// pilotSide is "P" for pilot data and commands or "C" for copilot; courseSource is "CRSP" for
    /// the HSIData course fields, or "OBS1"/"OBS2" for the NavigationData N1/N2 fields.
    /// </summary>
    private string pilotSide = "P";
    private string courseSource = "CRSP";

    private double headingBugStep;
    private int headingBugSteps;

    private double courseStep;
    private int courseSteps;

    private double horizontalStep;
    private int horizontalSteps;

    private double verticalStep;
    private int verticalSteps;

    /// <summary>
    /// Number of 50 ms animation ticks that each move is spread over; with a value of 10 a move
    /// takes half a second.
    /// </summary>
    private int stepping = InstrumentSettings.defaultStepping;
    /// <summary>
    /// The compass card slider holds the negated heading, so every read and write of it flips the
    /// sign.
    /// </summary>
    private Slider compassCardPointer;
    private Slider headingBugPointer;
    private Slider coursePointer;
    private Slider horizontalDeviationPointer;
    private Slider verticalDeviationPointer;
    private Slider toFromPointer;
    private Slider glideSlopePointer;
    private Needle fromNeedle;
    private Needle toNeedle;
    private Group bezelGroup;
    private Group nightGroup;
    private Group daylightGroup;

    /// <summary>
    /// Encoder step sizes in degrees, used until the first read tick replaces them with the
    /// MiscData values.
    /// </summary>
    private double slowCourseStep = 1.0;
    private double mediumCourseStep = 6.0;
    private double fastCourseStep = 12.0;
    private double slowBugStep = 1.0;
    private double mediumBugStep = 6.0;
    private double fastBugStep = 12.0;

    /// <summary>
    /// True while an encoder knob is held between MouseDown and MouseUp. ReadTimer_Tick then leaves
    /// the heading-bug and course targets alone so data reads do not pull those pointers back while
    /// the user turns the knob.
    /// </summary>
    private bool knobInUse;

    /// <summary>
    /// Each encoder has a visible joint, which is enlarged while pressed, and a hidden slider whose
    /// value changes are read as turns of the knob.
    /// </summary>
    private Joint ccwEncoderJoint;
    private Slider ccwEncoderSlider;
    private Joint cwEncoderJoint;
    private Slider cwEncoderSlider;

    /// <summary>
    /// Top of the hidden encoder slider range, copied from the scale maximum in LoadUserSettings
    /// and used to detect wraparound between 0 and the maximum.
    /// </summary>
    private double encoderMaximum;
    /// <summary>
    /// Previous hidden-slider value for each encoder; both start at 0.
    /// </summary>
    private double lastCwPosition;
    private double lastCcwPosition;

    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Timer animationTimer;
    private PerpetuumSoft.Instrumentation.Windows.Forms.Widget instrumentWidget;
    private System.Windows.Forms.Timer readTimer;
    private System.Windows.Forms.ContextMenuStrip instrumentContextMenu;
    private System.Windows.Forms.ToolStripMenuItem userInterfaceMenuItem;
    private System.Windows.Forms.ToolStripMenuItem lockInstrumentMenuItem;
    private System.Windows.Forms.ToolStripMenuItem bezelMenuItem;
    private System.Windows.Forms.ToolStripSeparator menuSeparator1;
    private System.Windows.Forms.ToolStripMenuItem resetZoomMenuItem;
    private System.Windows.Forms.ToolStripSeparator menuSeparator2;
    private System.Windows.Forms.ToolStripMenuItem closeInstrumentMenuItem;

    /// <summary>
    /// Chooses between launched mode, with settings from the command line, and standalone mode; it
    /// then sets the ini path, the network endpoints and the optional unlicensed timer.
    /// </summary>
    public InstrumentForm () {
        InitializeComponent();

        // Launched mode: StartUp.parseCommandLine fills InstrumentSettings from the arguments
        // before any of them are used below.
        if (commandLineArgs.Length >= 12) {
            StartUp.parseCommandLine(commandLineArgs);
            // The path combines the data folder, the panel name and the instrument number, so each
            // launched instrument keeps its own position, zoom and bezel entries.
            ApplicationSettings.iniPathInstrument = ApplicationSettings.dataFilePath + "\\_Instrument" + InstrumentSettings.panelName + StringTable.ar(1854702895) + InstrumentSettings.instrumentNumber + ".ini";

            // A launched instrument cannot be closed from its own menu, so the last separator is
            // hidden with the item.
            closeInstrumentMenuItem.Visible = false;
            menuSeparator2.Visible = false;
            // Both endpoints use the configured address, trimmed of whitespace; the value endpoint
            // uses the next port, e.g. 5000 for commands and 5001 for values.
            CommandSender.fq = IPAddress.Parse(InstrumentSettings.interfaceIPAddress.Trim());
            CommandSender.fp = InstrumentSettings.interfacePortNumber;
            CommandSender.fr = new IPEndPoint(CommandSender.fq, CommandSender.fp);
            ValueSender.af = IPAddress.Parse(InstrumentSettings.interfaceIPAddress.Trim());
            ValueSender.ae = InstrumentSettings.interfacePortNumber + 1;
            ValueSender.ag = new IPEndPoint(ValueSender.af, ValueSender.ae);

            // With the global lock set, the legacy ContextMenu is cleared here; the Load handler
            // also clears ContextMenuStrip.
            if (InstrumentSettings.lockInstrument) {
                instrumentWidget.ContextMenu = null;
            }
        } else {
            // Standalone mode uses one fixed ini file and rebuilds both endpoints from the address
            // and port values those classes already hold.
            ApplicationSettings.iniPathInstrument = ApplicationSettings.dataFilePath + "\\_InstrumentSettings.ini";
            CommandSender.fr = new IPEndPoint(CommandSender.fq, CommandSender.fp);
            ValueSender.ag = new IPEndPoint(ValueSender.af, ValueSender.ae);
        }

        // When unlicensed, a timer fires every 600000 ms (10 minutes) and hides the widget. It
        // stays enabled, so later ticks hide it again, while the form itself stays open.
        if(InstrumentSettings.instrumentLicensed == false) {
            System.Windows.Forms.Timer timerCopyRight = new System.Windows.Forms.Timer();
            timerCopyRight.Tick += new EventHandler(HideInstrument);
            timerCopyRight.Interval = 600000; //milliseconds
            timerCopyRight.Enabled = true;
        }      

        // The wheel handler is attached here rather than in InitializeComponent.
        instrumentWidget.MouseWheel += new MouseEventHandler(Instrument_MouseWheel);
    }

    /// <summary>
    /// Only the drawn instrument is hidden; the form, the timers and the network sends keep
    /// running.
    /// </summary>
    private void HideInstrument(object sender, EventArgs e) {
        instrumentWidget.Visible = false;
    }

    /// <summary>
    /// Sizes the form and widget to 320 × zoom, rounded, e.g. 1.25 gives 400 × 400 and 0.9 gives
    /// 288 × 288; the widget's own ZoomScale keeps the drawing in step with its size.
    /// </summary>
    private void ApplyZoom(double zoom) {
        Size = new Size((int)Math.Round(320 * zoom), (int)Math.Round(320 * zoom));
        instrumentWidget.Size = Size;
        instrumentWidget.ZoomScale = zoom;
    }

    /// <summary>
    /// Wheel zoom, refused while the instrument is locked.
    /// </summary>
    private void Instrument_MouseWheel(object sender, MouseEventArgs e) {
        if(instrumentLocked == false) {
            // One wheel notch of 120 gives 120 / 1000 / 16 = 0.0075, the same as one keypad press;
            // turning the other way gives -0.0075.
            double delta = e.Delta / 1000.0 / 16.0;
            zoomScale += delta;
            ApplyZoom(zoomScale);
            // Each zoom change is written to the ini file straight away, together with the
            // position and lock state.
            SavePosition();
        }
    }

    /// <summary>
    /// Keypad + and − zoom by 0.0075 and are not checked against the lock. Any other key leaves the
    /// delta at 0, but the zoom is still reapplied and saved.
    /// </summary>
    private void Instrument_KeyDown(object sender, KeyEventArgs e) {
        double delta = 0.0;
        if(e.KeyCode == Keys.Add) {
            delta = 0.0075;
        } else if(e.KeyCode == Keys.Subtract) {
            delta = -0.0075;
        }
        zoomScale += delta;
        ApplyZoom(zoomScale);
        SavePosition();
    }

    /// <summary>
    /// Stores the monitor index and the form offset from that monitor's top-left corner, plus the
    /// lock state and zoom, e.g. a form at X=2000 on a monitor starting at X=1920 stores X=80.
    /// </summary>
    private void SavePosition() {
        Screen currentMonitor = Screen.FromControl(this);
        int currentMonitorNumber = Array.IndexOf(Screen.AllScreens, currentMonitor);
        int currentMonitorX, currentMonitorY;
        currentMonitorX = currentMonitor.Bounds.X;
        currentMonitorY = currentMonitor.Bounds.Y;

        int currentFormX, currentFormY;
        currentFormX = Location.X - currentMonitorX;
        currentFormY = Location.Y - currentMonitorY;

        IniFiles.WriteInstrumentIni("Position","Monitor",currentMonitorNumber.ToString());
        IniFiles.WriteInstrumentIni("Position","X",currentFormX.ToString());
        IniFiles.WriteInstrumentIni("Position","Y",currentFormY.ToString());
        IniFiles.WriteInstrumentIni("Position", "Lock", lockInstrumentMenuItem.Checked.ToString());
        IniFiles.WriteInstrumentIni("Zoom", "Scale", zoomScale.ToString());
    }
    
    /// <summary>
    /// Restores position, lock and zoom only if an X value was saved; otherwise the form keeps its
    /// location and only the current zoomScale is applied.
    /// </summary>
    private void InitializePosition () {
        if(IniFiles.ReadInstrumentIni("Position","X") != null) {
            int monitorIndex = 0;
            if(IniFiles.ReadInstrumentIni("Position","Monitor") != null) {
                monitorIndex = int.Parse(IniFiles.ReadInstrumentIni("Position","Monitor"));
            }
            // A saved index beyond the last attached monitor, for example after a monitor is
            // removed, falls back to monitor 0.
            if (monitorIndex > Screen.AllScreens.Count() - 1) {
                monitorIndex = 0;
            }
            
            Screen currentMonitor = Screen.AllScreens[monitorIndex];
            int currentMonitorX = currentMonitor.Bounds.X;
            int currentMonitorY = currentMonitor.Bounds.Y;

            // Adds the monitor's origin back to the saved offsets, reversing SavePosition.
            int currentFormX = int.Parse(IniFiles.ReadInstrumentIni("Position","X")) + currentMonitorX;
            int currentFormY = int.Parse(IniFiles.ReadInstrumentIni("Position","Y")) + currentMonitorY;

            Location = new Point(currentFormX, currentFormY);

            if(IniFiles.ReadInstrumentIni("Position", "Lock") != null) {
                // The global lock setting forces locked even when the saved value is False.
                instrumentLocked = (bool.Parse(IniFiles.ReadInstrumentIni("Position", "Lock")) || InstrumentSettings.lockInstrument);
            } else {
                instrumentLocked = false;
            }
            lockInstrumentMenuItem.Checked = instrumentLocked;

            if(IniFiles.ReadInstrumentIni("Zoom", "Scale") != null) {
                zoomScale = double.Parse(IniFiles.ReadInstrumentIni("Zoom", "Scale"));
            }
        }
        // Runs in both branches so the form and widget size always match zoomScale after loading.
        ApplyZoom(zoomScale);
    }

    /// <summary>
    /// Looks up the named model objects. `as` gives null for a name that is missing or has another
    /// type, and the later member calls rely on every lookup succeeding.
    /// </summary>
    private void InstrumentForm_Load(object sender, EventArgs e) {
        compassCardPointer = instrumentWidget.Instrument.GetObject("outerBeaconIndicatorPointer") as Slider;
        headingBugPointer = instrumentWidget.Instrument.GetObject("headingBugPointer") as Slider;
        coursePointer = instrumentWidget.Instrument.GetObject("crsPointer") as Slider;
        verticalDeviationPointer = instrumentWidget.Instrument.GetObject("verticalDeviationPointer") as Slider;
        horizontalDeviationPointer = instrumentWidget.Instrument.GetObject("horizontalDeviationPointer") as Slider;
        toFromPointer = instrumentWidget.Instrument.GetObject("toFromPointer") as Slider;
        glideSlopePointer = instrumentWidget.Instrument.GetObject("glideSlopePointer") as Slider;
        fromNeedle = instrumentWidget.Instrument.GetObject("fromNeedle") as Needle;
        toNeedle = instrumentWidget.Instrument.GetObject("toNeedle") as Needle;
        bezelGroup = instrumentWidget.Instrument.GetObject("hsi") as Group;
        nightGroup = instrumentWidget.Instrument.GetObject("night") as Group;
        daylightGroup = instrumentWidget.Instrument.GetObject("daylight") as Group;
        ccwEncoderJoint = instrumentWidget.Instrument.GetObject("CRS/BUG_Encoder_CCW") as Joint;
        ccwEncoderSlider = instrumentWidget.Instrument.GetObject("CRS/BUG_Encoder_CCW_Hidden") as Slider;
        cwEncoderJoint = instrumentWidget.Instrument.GetObject("CRS/BUG_Encoder_CW") as Joint;
        cwEncoderSlider = instrumentWidget.Instrument.GetObject("CRS/BUG_Encoder_CW_Hidden") as Slider;

        // The hidden CW slider drives the course commands and the hidden CCW slider drives the
        // heading-bug commands (see the two ValueChanged handlers).
        ccwEncoderSlider.ValueChanged += new PerpetuumSoft.Framework.Model.PropertyEventHandler(CcwEncoder_ValueChanged);
        cwEncoderSlider.ValueChanged += new PerpetuumSoft.Framework.Model.PropertyEventHandler(CwEncoder_ValueChanged);

        // Both lighting overlays start hidden; each read tick then shows the one chosen by the
        // lighting setting.
        nightGroup.Visible = false;
        daylightGroup.Visible = false;

        // Order matters: LoadUserSettings sets encoderMaximum, pilotSide and courseSource, and
        // OpenMemoryMaps prepares the maps, all before the timers that depend on them are started
        // below.
        ApplyBezel();
        LoadUserSettings();
        InitializePosition();
        OpenMemoryMaps();

        // With the global lock, the whole menu is removed, so the lock cannot be turned off from
        // the instrument.
        if(InstrumentSettings.lockInstrument) {
            instrumentWidget.ContextMenuStrip = null;
        }

        // The read interval comes from the settings, while the animation interval is fixed at 50
        // ms in InitializeComponent.
        animationTimer.Enabled = true;
        readTimer.Interval = InstrumentSettings.valueReadInterval;
        readTimer.Enabled = true;
    }

    private void ApplyBezel() {
        // A saved bezel choice wins over the global default, and bezelMenuItem.Checked records
        // whether one is saved. In both cases the item text names what a click does, and
        // Bezel_Click reads it with the global default to decide what to store next.
        if (IniFiles.ReadInstrumentIni("ContextMenu", "Bezel") != null) {
            bezelGroup.Visible = System.Convert.ToBoolean(IniFiles.ReadInstrumentIni("ContextMenu", "Bezel"));
            if(!bezelGroup.Visible) {
                bezelMenuItem.Text = "Show Bezel";  
            } else {
                bezelMenuItem.Text = "Hide Bezel";
            }
            bezelMenuItem.Checked = true;
        } else {
            bezelGroup.Visible = InstrumentSettings.showBezel;
            if(!bezelGroup.Visible) {
                bezelMenuItem.Text = "Show Bezel";  
            } else {
                bezelMenuItem.Text = "Hide Bezel";
            }
            bezelMenuItem.Checked = false;
        }
        // Redraws the model so the bezel visibility change shows immediately.
        instrumentWidget.Instrument.Recalculate();
    }

    /// <summary>
    /// Opens or creates each of the seven shared-memory maps and then initializes it. All of this
    /// must finish before the read timer starts, because ReadTimer_Tick reads six of them and polls
    /// ButtonData for presses.
    /// </summary>
    private void OpenMemoryMaps() {
        FlightData.openOrCreate();
        FlightData.initialize();

        EnviroData.openOrCreate();
        EnviroData.initialize();

        HSIData.openOrCreate();
        HSIData.initialize();

        NavigationData.openOrCreate();
        NavigationData.initialize();

        AutoPilotData.openOrCreate();
        AutoPilotData.initialize();

        MiscData.openOrCreate();
        MiscData.initialize();

        ButtonData.openOrCreate();
        ButtonData.initialize();
    }

    /// <summary>
    /// Reloads the user-set values; it runs once at load and again after the settings dialog
    /// closes.
    /// </summary>
    private void LoadUserSettings() {
        Scale outerBeaconIndicator = instrumentWidget.Instrument.GetObject("scaleOuterBeaconIndicator") as Scale;
        Scale osc = instrumentWidget.Instrument.GetObject("scaleOSC") as Scale;

        // The same Zoom/Offset value becomes the maximum of both scales, defaulting to 50, and
        // that maximum also becomes the encoder wrap limit at the end of this method.
        if(IniFiles.ReadInstrumentIni("Zoom", "Offset") != null) {
            outerBeaconIndicator.Maximum = double.Parse(IniFiles.ReadInstrumentIni("Zoom", "Offset"));
            osc.Maximum = double.Parse(IniFiles.ReadInstrumentIni("Zoom", "Offset"));
        } else {
            outerBeaconIndicator.Maximum = 50;
            osc.Maximum = 50;
        }

        // Missing keys fall back to the pilot side and the HSI course source.
        if(IniFiles.ReadInstrumentIni("Side", "P") != null) {
            pilotSide = IniFiles.ReadInstrumentIni("Side", "P");
        } else {
            pilotSide = "P";
        }
        if(IniFiles.ReadInstrumentIni("Side", "Source") != null) {
            courseSource = IniFiles.ReadInstrumentIni("Side", "Source");
        } else {
            courseSource = "CRSP";
        }

        // Keeps encoderMaximum equal to the scale range, so the wrap tests in the encoder handlers
        // compare against the real top value.
        encoderMaximum = outerBeaconIndicator.Maximum;
    }

    /// <summary>
    /// Hit-tests the press. The two encoder knobs are enlarged and marked in use, and any other
    /// element starts a drag or shows a refusal cursor.
    /// </summary>
    private void Instrument_MouseDown(object sender, MouseEventArgs e) {
        PerpetuumSoft.Instrumentation.Model.Element element = instrumentWidget.GetElementAt(e.X, e.Y);
        // Presses away from either encoder: a left press moves the form unless it is locked.
        if (string.Compare(element.Name, "CRS/BUG_Encoder_CCW") != 0 && string.Compare(element.Name, "CRS/BUG_Encoder_CW") != 0) {
            if(e.Button == MouseButtons.Left) {
                if(instrumentLocked) {
                    Cursor.Current = System.Windows.Forms.Cursors.No;
                } else {
                    Cursor.Current = System.Windows.Forms.Cursors.Hand;
                    // Releasing the mouse capture and sending WM_NCLBUTTONDOWN (0xA1) with
                    // HTCAPTION (2) makes Windows treat the press as a press on a title bar, so
                    // the borderless form follows the mouse.
                    ReleaseCapture();
                    SendMessage(this.Handle, 0xA1, 0x2, 0);
                }
            }
        } else if (string.Compare(element.Name, "CRS/BUG_Encoder_CCW") == 0) {
            // A knob is enlarged only from its rest radius of 87.5, to 113.75, so a repeated press
            // does not grow it further.
            if (ccwEncoderJoint.Radius == 87.5) {
                ccwEncoderJoint.Radius = ccwEncoderJoint.Radius * 1.3;
                knobInUse = true;
            }
        } else if (string.Compare(element.Name, "CRS/BUG_Encoder_CW") == 0) {
            if (cwEncoderJoint.Radius == 87.5) {
                cwEncoderJoint.Radius = cwEncoderJoint.Radius * 1.3;
                knobInUse = true;
            }
        }
    }

    /// <summary>
    /// Saves on focus loss, so the final location after a drag is stored.
    /// </summary>
    private void InstrumentForm_Deactivate(object sender, EventArgs e) {
        SavePosition();
    }

    /// <summary>
    /// Any release shrinks an enlarged knob back by the same factor, restores the cursor and ends
    /// knob use.
    /// </summary>
    private void Instrument_MouseUp(object sender, MouseEventArgs e) {
        if(ccwEncoderJoint.Radius != 87.5) {
             ccwEncoderJoint.Radius = ccwEncoderJoint.Radius / 1.3;
        }
        if(cwEncoderJoint.Radius != 87.5) {
             cwEncoderJoint.Radius = cwEncoderJoint.Radius / 1.3;
        }
        Cursor.Current = System.Windows.Forms.Cursors.Default;
        knobInUse = false;
    }
    
    /// <summary>
    /// Opens the settings dialog modally, then reloads the settings so a changed side, source or
    /// offset applies at once.
    /// </summary>
    private void UserInterface_Click(object sender, EventArgs e) {
        SettingsDialog settingsDialog = new SettingsDialog();
        settingsDialog.ShowDialog();
        settingsDialog.Dispose();

        LoadUserSettings();
    }

    /// <summary>
    /// CheckOnClick has already flipped Checked before this runs, so the new state is saved and
    /// applied as it stands.
    /// </summary>
    private void LockInstrument_Click(object sender, EventArgs e) {
        IniFiles.WriteInstrumentIni("Position", "Lock", lockInstrumentMenuItem.Checked.ToString());
        instrumentLocked = lockInstrumentMenuItem.Checked;
    }

    /// <summary>
    /// Moves each pointer that still has steps left by one step; pointers with no steps left stay
    /// where they are.
    /// </summary>
    void AnimationTimer_Tick(object sender, EventArgs e) {
        double position;
        
        if (compassSteps > 0) {
            // Reverses the negation to get the heading, e.g. a value of -358 reads as 358; a step
            // of +4 gives 362, which wraps to 2 and is stored as -2.
            position = compassCardPointer.Value * -1;
            position += compassStep;

            // Wraps into the circle: 360 or more loses 360 and 0 or less gains 360, so exactly 0
            // becomes 360 and exactly 360 becomes 0.
            if (position >= 360.0) {
                compassCardPointer.Value = (position - 360) * -1;
            } else if (position <= 0.0) {
                compassCardPointer.Value = (360 + position) * -1;
            } else {
                compassCardPointer.Value = position * -1;
            }
            compassSteps--;
        }

        // Same wrapping as the compass, without the sign flip.
        if (headingBugSteps > 0) {
            position = headingBugPointer.Value;
            position += headingBugStep;

            if (position >= 360.0) {
                headingBugPointer.Value = position - 360;
            } else if (position <= 0.0) {
                headingBugPointer.Value = 360 + position;
            } else {
                headingBugPointer.Value = position;
            }
            headingBugSteps--;
        }

        if (courseSteps > 0) {
            position = coursePointer.Value;
            position += courseStep;

            if (position >= 360.0) {
                coursePointer.Value = position - 360;
            } else if (position <= 0.0) {
                coursePointer.Value = 360 + position;
            } else {
                coursePointer.Value = position;
            }
            courseSteps--;
        }

        // The deviation bars move linearly with no wrapping.
        if (horizontalSteps > 0) {
            horizontalDeviationPointer.Value += horizontalStep;
            horizontalSteps--;
        }

        if (verticalSteps > 0) {
            verticalDeviationPointer.Value += verticalStep;
            verticalSteps--;
        }
    }

    /// <summary>
    /// Public entry point that lets other code send the same knob codes that the encoders produce.
    /// </summary>
    public void RunCommand(string command) {
        ProcessKnobCommand(command);
    }

    /// <summary>
    /// Codes c1–c4 turn the course by 1°, and h1–h4 turn the heading bug. Odd codes go down and
    /// even codes go up; 1/2 are for the pilot and 3/4 for the copilot. The pointer moves locally
    /// before any send so the display reacts at once.
    /// </summary>
    private void ProcessKnobCommand(string command) {
        if(command == "c1") {
            // Down from 0.5 gives -0.5 and wraps to 359.5; up from 359.5 gives 360.5 and wraps to
            // 0.5, while up from exactly 359 keeps 360.
            if((coursePointer.Value - 1) < 0) {
                coursePointer.Value = coursePointer.Value - 1 + 360.0;
            } else {
                coursePointer.Value = coursePointer.Value - 1;
            }
            // Each branch passes a field name plus the new value to ValueSender.ah and a fixed
            // text to CommandSender.fs. A courseSource other than the three listed still moves the
            // pointer but sends nothing.
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("CRS DOWN PILOT");
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N1 OBS D PILO");
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N2 OBS D PILO");
            }
        } else if(command == "c2") {
            if((coursePointer.Value + 1) > 360) {
                coursePointer.Value = coursePointer.Value + 1 - 360.0;
            } else {
                coursePointer.Value = coursePointer.Value + 1;
            }
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("CRS UP PILOT  ");
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N1 OBS U PILOT");
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N2 OBS U PILOT");
            }
        } else if(command == "c3") {
            if((coursePointer.Value - 1) < 0) {
                coursePointer.Value = coursePointer.Value - 1 + 360.0;
            } else {
                coursePointer.Value = coursePointer.Value - 1;
            }
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSCopilot" + coursePointer.Value.ToString());
                CommandSender.fs("CRS D COPILOT");
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSCoPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N1 OBS D COPI");
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSCoPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N2 OBS D COPI");
            }
        } else if(command == "c4") {
            if((coursePointer.Value + 1) > 360) {
                coursePointer.Value = coursePointer.Value + 1 - 360.0;
            } else {
                coursePointer.Value = coursePointer.Value + 1;
            }
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSCopilot" + coursePointer.Value.ToString());
                CommandSender.fs("CRS U COPILOT ");
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSCoPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N1 OBS U COPI");
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSCoPilot" + coursePointer.Value.ToString());
                CommandSender.fs("N2 OBS U COPI");
            }
        } else if(command == "h1") {
            if((headingBugPointer.Value - 1) < 0) {
                headingBugPointer.Value = headingBugPointer.Value - 1 + 360.0;
            } else {
                headingBugPointer.Value = headingBugPointer.Value - 1;
            }
            ValueSender.ah("HDGPilot" + headingBugPointer.Value.ToString());
            CommandSender.fs("HDG DOWN BUG PILO");
        } else if(command == "h2") {
            if((headingBugPointer.Value + 1) > 360) {
                headingBugPointer.Value = headingBugPointer.Value + 1 - 360.0;
            } else {
                headingBugPointer.Value = headingBugPointer.Value + 1;
            }
            ValueSender.ah("HDGPilot" + headingBugPointer.Value.ToString());
            CommandSender.fs("HDG UP BUG PILOT");
        } else if(command == "h3") {
            if((headingBugPointer.Value - 1) < 0) {
                headingBugPointer.Value = headingBugPointer.Value - 1 + 360.0;
            } else {
                headingBugPointer.Value = headingBugPointer.Value - 1;
            }
            ValueSender.ah("HDGCopilot" + headingBugPointer.Value.ToString());
            CommandSender.fs("HDG DOWN BUG COPI");
        } else if(command == "h4") {
            if((headingBugPointer.Value + 1) > 360) {
                headingBugPointer.Value = headingBugPointer.Value + 1 - 360.0;
            } else {
                headingBugPointer.Value = headingBugPointer.Value + 1;
            }
            ValueSender.ah("HDGCopilot" + headingBugPointer.Value.ToString());
            CommandSender.fs("HDG UP BUG COPIL");
        }
    }

    /// <summary>
    /// Works out a new course or bug value from the current pointer and the step size in the button
    /// name, then sends it. The pointer is not changed here, so it only moves when later read ticks
    /// report the value.
    /// </summary>
    private void ProcessEncoderButton(string button) {
        // Set and cleared within this one call on the UI thread, so no other handler sees the true
        // value it sets.
        knobInUse = true;

        double courseDelta = 0.0,
                coursePosition = coursePointer.Value,
                bugDelta = 0.0,
                bugPosition = headingBugPointer.Value;

        // The "Fast_"/"Slow_" names are tested before the plain "Up"/"Down" that they also contain,
        // e.g. "BUG_P_Fast_Up" moves by fastBugStep, "BUG_P_Slow_Up" by mediumBugStep and
        // "BUG_P_Up" by slowBugStep.
        if (button.Contains("Fast_Up")) {
            courseDelta = this.fastCourseStep;
            bugDelta = this.fastBugStep;
        } else if (button.Contains("Fast_Down")) {
            courseDelta = this.fastCourseStep * -1;
            bugDelta = this.fastBugStep * -1;
        } else if (button.Contains("Slow_Up")) {
            courseDelta = this.mediumCourseStep;
            bugDelta = this.mediumBugStep;
        } else if (button.Contains("Slow_Down")) {
            courseDelta = this.mediumCourseStep * -1;
            bugDelta = this.mediumBugStep * -1;
        } else if (button.Contains("Up")) {
            courseDelta = this.slowCourseStep;
            bugDelta = this.slowBugStep;
        } else if (button.Contains("Down")) {
            courseDelta = this.slowCourseStep * -1;
            bugDelta = this.slowBugStep * -1;
        }

        // Only the target named in the button changes, e.g. bug 355 with a fast step of 12 gives
        // 367 and wraps to 7; course 3 with a medium step down of 6 gives -3 and wraps to 357. A
        // name without Up or Down keeps delta 0 and resends the current value.
        if (button.Contains("CRS_P")) {
            if ((coursePosition + courseDelta) < 0) {
                coursePosition = coursePosition + courseDelta + 360.0;
            } else if ((coursePosition + courseDelta) > 360) {
                coursePosition = coursePosition + courseDelta - 360.0;
            } else {
                coursePosition += courseDelta;
            }
        } else if (button.Contains("BUG_P")) {
            if ((bugPosition + bugDelta) < 0) {
                bugPosition = bugPosition + bugDelta + 360.0;
            } else if ((bugPosition + bugDelta) > 360) {
                bugPosition = bugPosition + bugDelta - 360.0;
            } else {
                bugPosition += bugDelta;
            }
        }
        
        // pilotSide picks the pilot or copilot field name, and the same string goes to both
        // senders. A side other than "P" or "C", or a name without CRS_P or BUG_P, sends nothing.
        if (button.Contains("CRS_P") && this.pilotSide == "P") {
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSPilot" + coursePosition.ToString());
                CommandSender.fs("CRSPilot" + coursePosition.ToString());
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSPilot" + coursePosition.ToString());
                CommandSender.fs("N1OBSPilot" + coursePosition.ToString());
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSPilot" + coursePosition.ToString());
                CommandSender.fs("N2OBSPilot" + coursePosition.ToString());
            }
        } else if (button.Contains("CRS_P") && this.pilotSide == "C") {
            if(courseSource == "CRSP") {
                ValueSender.ah("CRSCopilot" + coursePosition.ToString());
                CommandSender.fs("CRSCopilot" + coursePosition.ToString());
            } else if (courseSource == "OBS1") {
                ValueSender.ah("N1OBSCoPilot" + coursePosition.ToString());
                CommandSender.fs("N1OBSCoPilot" + coursePosition.ToString());
            } else if (courseSource == "OBS2") {
                ValueSender.ah("N2OBSCoPilot" + coursePosition.ToString());
                CommandSender.fs("N2OBSCoPilot" + coursePosition.ToString());
            }
        } else if (button.Contains("BUG_P") && this.pilotSide == "P") {
            ValueSender.ah("HDGPilot" + bugPosition.ToString());
            CommandSender.fs("HDGPilot" + bugPosition.ToString());
        } else if (button.Contains("BUG_P") && this.pilotSide == "C") {
            ValueSender.ah("HDGCopilot" + bugPosition.ToString());
            CommandSender.fs("HDGCopilot" + bugPosition.ToString());
        }

        knobInUse = false;
    }

    /// <summary>
    /// Turns a change of the hidden CW slider into one course step in the direction of the turn.
    /// </summary>
    private void CwEncoder_ValueChanged(object sender, EventArgs e) {
        double osc_position = cwEncoderSlider.Value;
        string knob = "NONE";
        
        // With a maximum of 50: a jump from 0 to 50 is a backward wrap (CCW), 50 to 0 a forward
        // wrap (CW), 20 to 21 CW and 21 to 20 CCW; an unchanged value sends nothing.
        if(osc_position == encoderMaximum && lastCwPosition == 0.0) {
            knob = "CCW";
        } else if(osc_position == 0.0 && lastCwPosition == encoderMaximum) {
            knob = "CW";
        } else if(lastCwPosition > osc_position) {
            knob = "CCW";
        } else if(lastCwPosition < osc_position) {
            knob = "CW";
        }

        // Stored before dispatch, so the next change is compared with this value even when nothing
        // was sent.
        lastCwPosition = osc_position;

        if(knob == "CCW" && this.pilotSide == "P") {
            // P-BACK
            ProcessKnobCommand("c1");
        } else if(knob == "CW" && this.pilotSide == "P") {
            // P-FORWARD
            ProcessKnobCommand("c2");
        } else if(knob == "CCW" && this.pilotSide == "C") {
            // CP-BACK
            ProcessKnobCommand("c3");
        } else if(knob == "CW" && this.pilotSide == "C") {
            // CP-FORWARD
            ProcessKnobCommand("c4");
        }
    }

    /// <summary>
    /// Same direction logic as the CW handler, but for the hidden CCW slider, and it sends
    /// heading-bug codes h1–h4.
    /// </summary>
    private void CcwEncoder_ValueChanged(object sender, EventArgs e) {
        double osc_position = ccwEncoderSlider.Value;
        string knob = "NONE";
        
        if(osc_position == encoderMaximum && lastCcwPosition == 0.0) {
            knob = "CCW";
        } else if(osc_position == 0.0 && lastCcwPosition == encoderMaximum) {
            knob = "CW";
        } else if(lastCcwPosition > osc_position) {
            knob = "CCW";
        } else if(lastCcwPosition < osc_position) {
            knob = "CW";
        }
        
        lastCcwPosition = osc_position;

        if(knob == "CCW" && this.pilotSide == "P") {
            // P-BACK
            ProcessKnobCommand("h1");
        } else if(knob == "CW" && this.pilotSide == "P") {
            // P-FORWARD
            ProcessKnobCommand("h2");
        } else if(knob == "CCW" && this.pilotSide == "C") {
            // CP-BACK
            ProcessKnobCommand("h3");
        } else if(knob == "CW" && this.pilotSide == "C") {
            // CP-FORWARD
            ProcessKnobCommand("h4");
        }
    }

    /// <summary>
    /// The reset zoom is not written to the ini file until the next SavePosition, on deactivation,
    /// a wheel turn or a key press.
    /// </summary>
    private void ResetZoom_Click(object sender, EventArgs e) {
        zoomScale = 1.0;
        ApplyZoom(zoomScale);
    }

    /// <summary>
    /// Reached only in standalone mode, where the constructor leaves the item visible.
    /// </summary>
    private void CloseInstrument_Click(object sender, EventArgs e) {
        Close();
    }

    /// <summary>
    /// Reads the maps, sets animation targets and direct indicator values, handles one queued
    /// button press, and switches the lighting overlay.
    /// </summary>
    private void ReadTimer_Tick(object sender, EventArgs e) {
        // A queued button press is handled only if it is in the list for the current side; the
        // StringTable entries are used as they stand.
        string[] pilotKnobCommands = {"h2", "h1", "c2", "c1"};
        string[] pilotEncoderButtons = {"BUG_P_Slow_Up", "BUG_P_Up", "BUG_P_Down", "BUG_P_Slow_Down",
            StringTable.ar(1854702162), StringTable.ar(1854702112), StringTable.ar(1854702126), StringTable.ar(1854702140),
            StringTable.ar(1854702090), StringTable.ar(1854702104), StringTable.ar(1854702310), StringTable.ar(1854702324)};
        string[] copilotKnobCommands = {"h4", "h3", "c4", "c3"};
        string[] copilotEncoderButtons = {"BUG_P_Fast_Up", "BUG_P_Fast_Down",
            StringTable.ar(1854702242), StringTable.ar(1854702258), StringTable.ar(1854702210), StringTable.ar(1854702226),
            StringTable.ar(1854702434), StringTable.ar(1854702450), StringTable.ar(1854702402), StringTable.ar(1854702418),
            StringTable.ar(1854702370), StringTable.ar(1854702386)};

        // Any exception ends the tick silently and skips the rest of the updates; the next tick
        // starts again from the top.
        try {
            FlightData.read();
            EnviroData.read();
            AutoPilotData.read();
            HSIData.read();
            NavigationData.read();
            MiscData.read();

            // The encoder step sizes are refreshed on every tick, so changes in MiscData take
            // effect without a restart.
            slowCourseStep = MiscData.data.encoderSlowCRS;
            mediumCourseStep = MiscData.data.encoderMediumCRS;
            fastCourseStep = MiscData.data.encoderFastCRS;
            slowBugStep = MiscData.data.encoderSlowBUG;
            mediumBugStep = MiscData.data.encoderMediumBUG;
            fastBugStep = MiscData.data.encoderFastBUG;

            // The copilot heading is used only when the side is "C" and the simulator is "SC"; in
            // every other case the pilot value is used.
            double databusData = 0.0;
            if (pilotSide == "P") {
                databusData = FlightData.data.VacuumHeadingPilot;
            } else if (MiscData.data.Simulator == "SC") {
                databusData = FlightData.data.VacuumHeadingCopilot;
            } else {
                databusData = FlightData.data.VacuumHeadingPilot;
            }
            double pointerValue = compassCardPointer.Value * -1;
            // Takes the short way round: pointer 350 and target 10 differ by more than 200, so the
            // step is (10 + 360 − 350) / steps, e.g. 20 / 10 = +2 per tick instead of −34. Each
            // tick that sees a difference restarts the count at stepping from the pointer's
            // current value.
            if (databusData != pointerValue) {
                compassSteps = stepping;
                if (databusData > pointerValue && (databusData - pointerValue) > 200) {
                    compassStep = (databusData - pointerValue - 360) / compassSteps;
                } else if (databusData < pointerValue && (pointerValue - databusData) > 200) {
                    compassStep = (databusData + 360 - pointerValue) / compassSteps;
                } else {
                    compassStep = (databusData - pointerValue) / compassSteps;
                }
            } else {
                compassSteps = 0;
                compassStep = 0.0;
            }

            // Skipped while a knob is held, so the bug stays where the user turned it.
            if(knobInUse == false) {
                if (pilotSide == "P") {
                    databusData = AutoPilotData.data.HeadingSelectedPilot;
                } else if (MiscData.data.Simulator == "SC") {
                    databusData = AutoPilotData.data.HeadingSelectedCopilot;
                } else {
                    databusData = AutoPilotData.data.HeadingSelectedPilot;
                }
                pointerValue = headingBugPointer.Value;
                if (databusData != pointerValue) {
                    headingBugSteps = stepping;
                    if (databusData > pointerValue && (databusData - pointerValue) > 200) {
                        headingBugStep = (databusData - pointerValue - 360) / headingBugSteps;
                    } else if (databusData < pointerValue && (pointerValue - databusData) > 200) {
                        headingBugStep = (databusData + 360 - pointerValue) / headingBugSteps;
                    } else {
                        headingBugStep = (databusData - pointerValue) / headingBugSteps;
                    }
                } else {
                    headingBugSteps = 0;
                    headingBugStep = 0.0;
                }
            }

            // For the course, the side alone chooses between the pilot and copilot fields, with no
            // simulator check.
            if(knobInUse == false) {
                if (courseSource == "CRSP") {
                    if (pilotSide == "P") {
                        databusData = HSIData.data.CRSPilot;
                    } else {
                        databusData = HSIData.data.CRSCopilot;
                    }
                } else if (courseSource == "OBS1") {
                    if (pilotSide == "P") {
                        databusData = NavigationData.data.N1OBSPilot;
                    } else {
                        databusData = NavigationData.data.N1OBSCopilot;
                    }
                } else if (courseSource == "OBS2") {
                    if (pilotSide == "P") {
                        databusData = NavigationData.data.N2OBSPilot;
                    } else {
                        databusData = NavigationData.data.N2OBSCopilot;
                    }
                }
                pointerValue = coursePointer.Value;
                if (databusData != pointerValue) {
                    courseSteps = stepping;
                    if (databusData > pointerValue && (databusData - pointerValue) > 200) {
                        courseStep = (databusData - pointerValue - 360) / courseSteps;
                    } else if (databusData < pointerValue && (pointerValue - databusData) > 200) {
                        courseStep = (databusData + 360 - pointerValue) / courseSteps;
                    } else {
                        courseStep = (databusData - pointerValue) / courseSteps;
                    }
                } else {
                    courseSteps = 0;
                    courseStep = 0.0;
                }
            }

            // The VDEF fields drive verticalDeviationPointer, with the glide-slope flag. The HDEF
            // fields further down drive horizontalDeviationPointer.
            if (courseSource == "CRSP") {
                if (pilotSide == "P") {
                    databusData = HSIData.data.VDEFPilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (HSIData.data.GSPilot == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = HSIData.data.GSPilot;
                    }
                } else {
                    databusData = HSIData.data.VDEFCopilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (HSIData.data.GSCopilot == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = HSIData.data.GSCopilot;
                    }
                }
            } else if (courseSource == "OBS1") {
                if (pilotSide == "P") {
                    databusData = NavigationData.data.N1VDEFPilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (NavigationData.data.N1GS == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = NavigationData.data.N1GS;
                    }
                } else {
                    // For OBS1 and OBS2 both sides read the same N1GS or N2GS flag; only the
                    // deviation field differs by side.
                    databusData = NavigationData.data.N1VDEFCopilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (NavigationData.data.N1GS == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = NavigationData.data.N1GS;
                    }
                }
            } else if (courseSource == "OBS2") {
                if (pilotSide == "P") {
                    databusData = NavigationData.data.N2VDEFPilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (NavigationData.data.N2GS == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = NavigationData.data.N2GS;
                    }
                } else {
                    databusData = NavigationData.data.N2VDEFCopilot;
                    if (MiscData.data.Simulator == "SC") {
                        if (NavigationData.data.N2GS == 0) {
                            glideSlopePointer.Value = 1;
                        } else {
                            glideSlopePointer.Value = 0;
                        }
                    } else {
                        glideSlopePointer.Value = NavigationData.data.N2GS;
                    }
                }
            }
            // Linear move with no wrapping, e.g. from 0 to 2 with stepping 10 gives 0.2 per tick.
            pointerValue = verticalDeviationPointer.Value;
            if (databusData != pointerValue) {
                verticalSteps = stepping;
                verticalStep = (databusData - pointerValue) / verticalSteps;
            } else {
                verticalSteps = 0;
                verticalStep = 0.0;
            }

            if (courseSource == "CRSP") {
                if (pilotSide == "P") {
                    databusData = HSIData.data.HDEFPilot;
                } else {
                    databusData = HSIData.data.HDEFCopilot;
                }
            } else if (courseSource == "OBS1") {
                if (pilotSide == "P") {
                    databusData = NavigationData.data.N1HDEFPilot;
                } else {
                    databusData = NavigationData.data.N1HDEFCopilot;
                }
            } else if (courseSource == "OBS2") {
                if (pilotSide == "P") {
                    databusData = NavigationData.data.N2HDEFPilot;
                } else {
                    databusData = NavigationData.data.N2HDEFCopilot;
                }
            }
            pointerValue = horizontalDeviationPointer.Value;
            if (databusData != pointerValue) {
                horizontalSteps = stepping;
                horizontalStep = (databusData - pointerValue) / horizontalSteps;
            } else {
                horizontalSteps = 0;
                horizontalStep = 0.0;
            }

            // The raw to/from value goes straight to its pointer; 1 shows only the to needle, 2
            // only the from needle, and any other value hides both.
            if (courseSource == "CRSP") {
                if (pilotSide == "P") {
                    toFromPointer.Value = HSIData.data.TFPilot;
                    fromNeedle.Visible = (HSIData.data.TFPilot == 2);
                    toNeedle.Visible = (HSIData.data.TFPilot == 1);
                } else if (pilotSide == "C") {
                    toFromPointer.Value = HSIData.data.TFCopilot;
                    fromNeedle.Visible = (HSIData.data.TFCopilot == 2);
                    toNeedle.Visible = (HSIData.data.TFCopilot == 1);
                }
            } else if (courseSource == "OBS1") {
                if (pilotSide == "P") {
                    toFromPointer.Value = NavigationData.data.N1TFPilot;
                    fromNeedle.Visible = (NavigationData.data.N1TFPilot == 2);
                    toNeedle.Visible = (NavigationData.data.N1TFPilot == 1);
                } else if (pilotSide == "C") {
                    toFromPointer.Value = NavigationData.data.N1TFCopilot;
                    fromNeedle.Visible = (NavigationData.data.N1TFCopilot == 2);
                    toNeedle.Visible = (NavigationData.data.N1TFCopilot == 1);
                }
            } else if (courseSource == "OBS2") {
                if (pilotSide == "P") {
                    toFromPointer.Value = NavigationData.data.N2TFPilot;
                    fromNeedle.Visible = (NavigationData.data.N2TFPilot == 2);
                    toNeedle.Visible = (NavigationData.data.N2TFPilot == 1);
                } else if (pilotSide == "C") {
                    toFromPointer.Value = NavigationData.data.N2TFCopilot;
                    fromNeedle.Visible = (NavigationData.data.N2TFCopilot == 2);
                    toNeedle.Visible = (NavigationData.data.N2TFCopilot == 1);
                }
            }

            // A press is removed only after it is handled, so a press that matches no list for the
            // current side stays in the map.
            ButtonData.getButtonPress();
            if(pilotEncoderButtons.Contains(ButtonData.data.ButtonPressed) && pilotSide == "P") {
                ProcessEncoderButton(ButtonData.data.ButtonPressed);
                ButtonData.removeButtonPress();
            } else if(copilotEncoderButtons.Contains(ButtonData.data.ButtonPressed) && pilotSide == "C") {
                ProcessEncoderButton(ButtonData.data.ButtonPressed);
                ButtonData.removeButtonPress();
            } else if(pilotKnobCommands.Contains(ButtonData.data.ButtonPressed) && pilotSide == "P") {
                ProcessKnobCommand(ButtonData.data.ButtonPressed);
                ButtonData.removeButtonPress();
            } else if(copilotKnobCommands.Contains(ButtonData.data.ButtonPressed) && pilotSide == "C") {
                ProcessKnobCommand(ButtonData.data.ButtonPressed);
                ButtonData.removeButtonPress();
            }

            // INTERNAL lighting drives the night overlay and EXTERNAL the daylight overlay; either
            // one shows only when IsDark is positive and night mode is enabled.
            if (InstrumentSettings.instrumentLighting == "INTERNAL") {
                nightGroup.Visible = (EnviroData.data.IsDark > 0 && InstrumentSettings.enableNightMode);
            } else if (InstrumentSettings.instrumentLighting == "EXTERNAL") {
                daylightGroup.Visible = (EnviroData.data.IsDark > 0 && InstrumentSettings.enableNightMode);
            }
        } catch { }
    }

    /// <summary>
    /// Reset Zoom is disabled while locked; the check change also fires when InitializePosition
    /// sets the saved lock state.
    /// </summary>
    private void LockInstrument_CheckedChanged(object sender, EventArgs e) {
        resetZoomMenuItem.Enabled = (!lockInstrumentMenuItem.Checked);
    }

    private void Bezel_Click(object sender, EventArgs e) {
        // CheckOnClick has already flipped Checked, so the choice is read from the item text: a
        // click that leaves the global default is saved.
        if (bezelMenuItem.Text == "Hide Bezel" && InstrumentSettings.showBezel) {
            IniFiles.WriteInstrumentIni("ContextMenu", "Bezel", false.ToString());
        } else if (bezelMenuItem.Text == "Show Bezel" && !InstrumentSettings.showBezel) {
            IniFiles.WriteInstrumentIni("ContextMenu", "Bezel", true.ToString());
        } else {
            // A click back to the global default clears the saved bezel entry through a null
            // key and value, so ApplyBezel falls back to that default.
            IniFiles.WriteInstrumentIni("ContextMenu", null, null);
        }
        // Reapplies straight away, so the bezel and item text reflect what was just stored or
        // cleared.
        ApplyBezel();
    }

    /// <summary>
    /// Disposes the designer container, which owns both timers and the context menu.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposing && (components != null)) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the controls. The animation runs at 50 ms, and the read interval is set at load.
    /// BackColor equals TransparencyKey, so the DarkSlateGray areas become see-through. The form is
    /// borderless, topmost and absent from the taskbar, and the key and mouse handlers are attached
    /// to both the widget and the form.
    /// </summary>
    private void InitializeComponent() {
        this.components = new System.ComponentModel.Container();
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InstrumentForm));

        this.animationTimer = new System.Windows.Forms.Timer(this.components);
        this.instrumentWidget = new PerpetuumSoft.Instrumentation.Windows.Forms.Widget();
        this.instrumentContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
        this.userInterfaceMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.lockInstrumentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.bezelMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.menuSeparator1 = new System.Windows.Forms.ToolStripSeparator();
        this.resetZoomMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.menuSeparator2 = new System.Windows.Forms.ToolStripSeparator();
        this.closeInstrumentMenuItem = new System.Windows.Forms.ToolStripMenuItem();
        this.readTimer = new System.Windows.Forms.Timer(this.components);
        this.instrumentContextMenu.SuspendLayout();
        this.SuspendLayout();

        // 
        // animationTimer
        // 
        this.animationTimer.Interval = 50;
        this.animationTimer.Tick += new System.EventHandler(this.AnimationTimer_Tick);
        // 
        // instrumentWidget
        // 
        this.instrumentWidget.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
        this.instrumentWidget.ContextMenuStrip = this.instrumentContextMenu;
        this.instrumentWidget.Cursor = System.Windows.Forms.Cursors.Default;
        this.instrumentWidget.HideFocusRectangle = true;
        this.instrumentWidget.InstrumentationStream = resources.GetString("ee.InstrumentationStream");
        this.instrumentWidget.Location = new System.Drawing.Point(0, 0);
        this.instrumentWidget.Name = "ee";
        this.instrumentWidget.Size = new System.Drawing.Size(320, 320);
        this.instrumentWidget.TabIndex = 1;
        this.instrumentWidget.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Instrument_KeyDown);
        this.instrumentWidget.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Instrument_MouseDown);
        this.instrumentWidget.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Instrument_MouseUp);
        // 
        // instrumentContextMenu
        // 
        this.instrumentContextMenu.Font = new System.Drawing.Font("Lucida Console", 9F);
        this.instrumentContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
        this.userInterfaceMenuItem,
        this.lockInstrumentMenuItem,
        this.bezelMenuItem,
        this.menuSeparator1,
        this.resetZoomMenuItem,
        this.menuSeparator2,
        this.closeInstrumentMenuItem});
        this.instrumentContextMenu.Name = "eg";
        this.instrumentContextMenu.Size = new System.Drawing.Size(186, 126);
        // 
        // userInterfaceMenuItem
        // 
        this.userInterfaceMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("eh.Image")));
        this.userInterfaceMenuItem.Name = "eh";
        this.userInterfaceMenuItem.Size = new System.Drawing.Size(185, 22);
        this.userInterfaceMenuItem.Text = "User Interface...";
        this.userInterfaceMenuItem.ToolTipText = "Opens window to change user specific settings";
        this.userInterfaceMenuItem.Click += new System.EventHandler(this.UserInterface_Click);
        // 
        // lockInstrumentMenuItem
        // 
        this.lockInstrumentMenuItem.CheckOnClick = true;
        this.lockInstrumentMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ei.Image")));
        this.lockInstrumentMenuItem.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
        this.lockInstrumentMenuItem.Name = "ei";
        this.lockInstrumentMenuItem.Size = new System.Drawing.Size(185, 22);
        this.lockInstrumentMenuItem.Text = "Lock Instrument";
        this.lockInstrumentMenuItem.ToolTipText = "Locks instrument in place";
        this.lockInstrumentMenuItem.CheckedChanged += new System.EventHandler(this.LockInstrument_CheckedChanged);
        this.lockInstrumentMenuItem.Click += new System.EventHandler(this.LockInstrument_Click);
        // 
        // bezelMenuItem
        // 
        this.bezelMenuItem.CheckOnClick = true;
        this.bezelMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("ej.Image")));
        this.bezelMenuItem.Name = "ej";
        this.bezelMenuItem.Size = new System.Drawing.Size(185, 22);
        this.bezelMenuItem.Text = "Show Bezel";
        this.bezelMenuItem.Click += new System.EventHandler(this.Bezel_Click);
        // 
        // menuSeparator1
        // 
        this.menuSeparator1.Name = "ek";
        this.menuSeparator1.Size = new System.Drawing.Size(182, 6);
        // 
        // resetZoomMenuItem
        // 
        this.resetZoomMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("el.Image")));
        this.resetZoomMenuItem.Name = "el";
        this.resetZoomMenuItem.Size = new System.Drawing.Size(185, 22);
        this.resetZoomMenuItem.Text = "Reset Zoom";
        this.resetZoomMenuItem.Click += new System.EventHandler(this.ResetZoom_Click);
        // 
        // menuSeparator2
        // 
        this.menuSeparator2.Name = "em";
        this.menuSeparator2.Size = new System.Drawing.Size(182, 6);
        // 
        // closeInstrumentMenuItem
        // 
        this.closeInstrumentMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("en.Image")));
        this.closeInstrumentMenuItem.Name = "en";
        this.closeInstrumentMenuItem.Size = new System.Drawing.Size(185, 22);
        this.closeInstrumentMenuItem.Text = "Close Instrument";
        this.closeInstrumentMenuItem.ToolTipText = "Close instrument";
        this.closeInstrumentMenuItem.Click += new System.EventHandler(this.CloseInstrument_Click);
        // 
        // readTimer
        // 
        this.readTimer.Tick += new System.EventHandler(this.ReadTimer_Tick);
        // 
        // InstrumentForm
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.DarkSlateGray;
        this.ClientSize = new System.Drawing.Size(320, 320);
        this.ControlBox = false;
        this.Controls.Add(this.instrumentWidget);
        this.DoubleBuffered = true;
        this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        this.ForeColor = System.Drawing.SystemColors.ControlText;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "instrument";
        this.ShowIcon = false;
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
        this.TopMost = true;
        this.TransparencyKey = System.Drawing.Color.DarkSlateGray;
        this.Deactivate += new System.EventHandler(this.InstrumentForm_Deactivate);
        this.Load += new System.EventHandler(this.InstrumentForm_Load);
        this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Instrument_KeyDown);
        this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Instrument_MouseDown);
        this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Instrument_MouseUp);
        this.instrumentContextMenu.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
