/*
 * Runs a static in-game debug overlay for an XNA-style game. SpritebatchComponent forwards
 * construction, Initialize, LoadContent, Update and Draw to static methods. These open registry
 * keys, read keyboard and mouse, refresh counters, watches and timer graphs while active, and draw
 * text panels in two screen columns plus labelled shapes. Watches wrap a value or getter/setter
 * delegates, are stepped with arrow keys while F12 is held or by mouse drag, and may persist to
 * the registry, as do panel visibility and hide/show patterns. Order matters: SetVisible needs
 * Initialize, graphs need the component's graphics device, drawing needs LoadContent's font.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Win32;
using System.Reflection;

/// <summary>
/// All state is static, so there is one overlay per process; the component constructor throws if a
/// second SpritebatchComponent is created.
/// </summary>
public static class Ward
{
    /// <summary>
    /// Invoked by Log after the message has been appended to the log list, with the message text
    /// and its LogType.
    /// </summary>
    public static LogEvent OnLog;
    
      ////////////////////////
     // DRAWABLE COMPONENT //
    // Main Class To Use ///
    public class SpritebatchComponent : DrawableGameComponent // USE ME
    {
        /// <summary>
        /// The SpriteBatch handed in by the game is reused for every overlay draw; the component
        /// never creates or disposes its own.
        /// </summary>
        SpriteBatch sb;

        /// <summary>
        /// compConstructor validates the arguments, stores the device and font path and runs
        /// Initialize with registryPath unless that already happened. It checks
        /// InstanceSpritebatchComponent before this constructor assigns it, so a second
        /// construction throws.
        /// </summary>
        public SpritebatchComponent(Game game, SpriteBatch spritebatch, GraphicsDevice gd, string fontPath = "Common/Fonts/default", string registryPath = "Software\\prirotra\\Debug\\")
            : base(game)
        {
            compConstructor(gd, fontPath, registryPath);
            InstanceSpritebatchComponent = this;
            sb = spritebatch;
        }
        /// <summary>
        /// compInitialize must run before the first Update or Draw, because the update and draw
        /// timers it creates are started by those calls.
        /// </summary>
        public override void Initialize()
        {
            compInitialize();
            base.Initialize();
        }
        protected override void LoadContent()
        {
            try
            {
                // The font is loaded through the game's content manager from the path given to the
                // constructor.
                font = Game.Content.Load<SpriteFont>(fontPath);
            }
            catch (Exception)
            {
                // Any load failure is replaced by an exception naming the expected content path;
                // the original exception is dropped.
                throw new Exception("\nCreate a font at [Content folder]/" + fontPath + " or change font WARD font directory. (Choose a small font)");
            }
            // Runs after the font is loaded because it measures the font to set the line height
            // used for all layout.
            compLoadContent();
            base.LoadContent();
        }
        public override void Update(GameTime gameTime)
        {
            // Total game seconds feed the per-frame average column of the counters panel.
            compUpdate((float)gameTime.TotalGameTime.TotalSeconds);
            base.Update(gameTime);
        }
        public override void Draw(GameTime gameTime)
        {
            // The component's own SpriteBatch is used; drawWard calls Begin and End itself, so the
            // batch must not already be open here.
            drawWard(sb);
            base.Draw(gameTime);
        }
    }
    /// <summary>
    /// Set by the component constructor; a non-null value is what makes a second construction
    /// throw.
    /// </summary>
    public static SpritebatchComponent InstanceSpritebatchComponent {get; private set;}

      //////////////////////
     // General WARD API //
    // Use This!!!!!!!! //
    
    public static void SetVisible(Items item, bool visible)
    {
        // Needs Initialize to have run first, because regKey is only opened there. The bool is
        // written to the registry in its string form, which Initialize reads back with
        // Convert.ToBoolean.
        ItemVisible[(int)item] = visible;
        regKey.SetValue(item.ToString(), visible);
        // Showing the overlay reactivates it, but hiding it leaves Active unchanged.
        if (item == Items.Ward && visible)
            active = true;
    }
    /// <summary>
    /// Unlike SetVisible, this setter changes only memory and does not write the registry.
    /// </summary>
    public static bool Visible { get { return ItemVisible[(int)Items.Ward]; } set { ItemVisible[(int)Items.Ward] = value; if (value) active = true; } }
    /// <summary>
    /// While false, update work, shape setters and removers, and Count(name, value) are skipped;
    /// input handling still runs so the hotkeys keep working.
    /// </summary>
    public static bool Active { get { return active; } set { active = value; } }
    /// <summary>
    /// Parses with the current culture first and, only if that fails, again with every '.' replaced
    /// by ','. If both fail, for example on "abc" or an empty string, the result is 0.
    /// </summary>
    public static float InputNumeric { get { float f; if(float.TryParse(InputText, out f) || float.TryParse(InputText.Replace('.', ','), out f)) return f; return 0.0f; } }
    /// <summary>
    /// A 1x1 white texture made in compInitialize; tinting and stretching it draws sliders, lines,
    /// boxes and points.
    /// </summary>
    public static Texture2D Pixel { get; private set; }
    /// <summary>
    /// The HKEY_CURRENT_USER subkey under which watch values are stored by watch name.
    /// </summary>
    public static string RegistryPath { get; private set; }
    internal static bool Initialized { get; private set; }
    /// <summary>
    /// Opened in Initialize; until then TryLoadReg does nothing, so watches created earlier load
    /// their stored values when Initialize retries them.
    /// </summary>
    internal static RegistryKey regKeyWatches;

    /// <summary>
    /// Held as a modifier: panel toggles, watch editing and list scrolling only react while it is
    /// down.
    /// </summary>
    const Keys FunctionKey = Keys.F12;
    /// <summary>
    /// Only acts together with FunctionKey; on its own the same key toggles overlay visibility.
    /// </summary>
    const Keys WardDisable = Keys.F1;

    static bool active = false;
    /// <summary>
    /// Number of Items values (ten); ItemVisible, LastItemCounts, ItemKeys and ItemStr are all
    /// indexed by the Items value.
    /// </summary>
    public static int ItemCount = Enum.GetValues(typeof(Items)).Length;
    /// <summary>
    /// Indexed by Items: entry 0 toggles the whole overlay without the modifier, entries 1 to 9
    /// toggle the matching panel with FunctionKey held.
    /// </summary>
    static Keys[] ItemKeys = new Keys[] {    Keys.F1,
                                             Keys.F2,                                         
                                             Keys.F3,
                                             Keys.F4, 
                                             Keys.F5,
                                             Keys.F6,
                                             Keys.F7,
                                             Keys.F8,
                                             Keys.F9,
                                             Keys.F10,};
    /// <summary>
    /// Prefix such as "F12+" used to build the hotkey hints in the panel headers.
    /// </summary>
    static string fs = FunctionKey + "+"; 
    /// <summary>
    /// Header text per panel, in Items order; the first one lists the global hotkeys and the others
    /// show their own toggle key.
    /// </summary>
    static string[] ItemStr = new string[] { "WARD || Disable: " + WardDisable + " || Hide: " + ItemKeys[0] + " || Objects: " + fs + ItemKeys[8], 
                                             "Watches (" + fs + ItemKeys[1] + "): ", 
                                             "Counters Total/AvgFrame/Frame (" + fs + ItemKeys[2] + "): ", 
                                             "Log (" + fs + ItemKeys[3] + "): ",  
                                             "Timers (" + fs + ItemKeys[4] + "): ",  
                                             "Memory (" + fs + ItemKeys[5] + "): ",    
                                             "Load & Threading (" + fs + ItemKeys[6] + "): ",    
                                             "World Info (" + fs + ItemKeys[7] + ")",
                                             "Ward Objects (" + fs + ItemKeys[8] + ")",
                                             "Network Objects (" + fs + ItemKeys[9] + "): ",};
    
    /// <summary>
    /// Loaded from the registry in Initialize; index 0 is the overlay as a whole and gates all
    /// drawing.
    /// </summary>
    static bool[] ItemVisible = new bool[ItemCount];
    /// <summary>
    /// Last watch, counter and log counts seen by DrawItem, compared each draw to notice a change
    /// in size.
    /// </summary>
    static int[] LastItemCounts = new int[ItemCount];

    /// <summary>
    /// Built by OnCharEntered and cleared by Delete; the overlay header shows its tail and string
    /// watches take it on EditAdd.
    /// </summary>
    public static string InputText = "";
    /// <summary>
    /// Pixel thickness passed to both 2D and 3D line drawing.
    /// </summary>
    public static float LineThickness = 1;
    public static float PointSize = 3;
    public static int LogViewLength = 20;

    /// <summary>
    /// Placeholder line height until compLoadContent measures the real font.
    /// </summary>
    static float fontHeight = 15;
    static GraphicsDevice graphics = null;
    static TimeSpan InputReset = TimeSpan.FromSeconds(1);
    /// <summary>
    /// Panel width 500 is used to right-align the right column; the height is replaced for every
    /// panel except Timers.
    /// </summary>
    static Vector2 itemStringBarDefaultSize = new Vector2(500, 20);
    /// <summary>
    /// Lowercase substrings matched against lowercase watch names; a watch matching any of them is
    /// hidden unless it also matches a show pattern.
    /// </summary>
    static List<string> watchHides = new List<string>();
    /// <summary>
    /// Lowercase substrings that force a watch visible even when a hide pattern also matches it.
    /// </summary>
    static List<string> watchShows = new List<string>();
    static string fontPath;
    /// <summary>
    /// Pixel width of a slider at SliderValue 1; the selected watch gets 100 px more.
    /// </summary>
    static int sliderWidth = 200;

    /// <summary>
    /// One log entry: text plus the type that picks its colour through LogTypeColor.
    /// </summary>
    struct LogMsg
    {
        public LogType Type;
        public string Msg;
        public LogMsg(string msg, LogType type)
        {
            Msg = msg;
            Type = type;
        }
    }

    /// <summary>
    /// Every logged message is kept; the log panel only shows the newest LogViewLength of them.
    /// </summary>
    static List<LogMsg> log = new List<LogMsg>();
    /// <summary>
    /// Every message ever logged is recorded here, whatever the flag, so ignoreDuplicates
    /// suppresses any text that was logged before.
    /// </summary>
    static Dictionary<string, bool> logDupes = new Dictionary<string, bool>();

    /// <summary>
    /// Called once per update before panels refresh. Key and mouse changes are found by comparing
    /// ks and ms against the previous update's states, which compUpdate stores after this returns.
    /// </summary>
    static void handleInput()
    {
        // Without FunctionKey the first item key toggles overlay visibility; with FunctionKey it
        // is left to the disable branch below.
        if (keyPressed(ItemKeys[0]) && !keyDown(FunctionKey))
            SetVisible(Items.Ward, !ItemVisible[(int)Items.Ward]);

        // Everything below reacts only while the overlay is visible, even if it is inactive.
        if (Visible)
        {
            if (keyDown(FunctionKey))
            {
                // Starts at 1 because index 0 is the overlay itself, handled above.
                for (int i = 1; i < ItemCount; i++)
                    if (keyPressed(ItemKeys[i]))
                        SetVisible((Items)i, !ItemVisible[i]);

                // Disabling both deactivates and hides the overlay, and the hidden state is saved
                // to the registry through SetVisible.
                if (keyPressed(WardDisable))
                {
                    Active = false;
                    SetVisible(Items.Ward, false);
                }

                // Scrolling only applies when the list is longer than one page.
                if (NetObjList != null && NetObjList.Count > NetObjDrawLen)
                {
                    if (ms.ScrollWheelValue != msPrev.ScrollWheelValue)
                    {
                        // Wheel movement is scaled by the page length; a wheel change of 120 with
                        // a page of 20 moves 120 / 400 * 20 = 6 rows. Positive wheel movement
                        // raises NetObjScroll, which counts rows hidden after the page, so it
                        // moves toward older entries.
                        NetObjScroll += (int)((ms.ScrollWheelValue - msPrev.ScrollWheelValue) / 400.0f * NetObjDrawLen);
                        netUptNext = true;
                    }
                    // Jumps to the first page when the list first grows past a page, and keeps the
                    // view on the first page when it was there before the count changed.
                    if (lastNetObjCount < NetObjDrawLen || (lastNetObjCount != NetObjList.Count && NetObjScroll == lastNetObjCount - NetObjDrawLen))
                        NetObjScroll = NetObjList.Count - NetObjDrawLen;

                    // Keeps the scroll between 0 (last page) and Count - NetObjDrawLen (first
                    // page).
                    NetObjScroll = MathHelper.Clamp(NetObjScroll, 0, NetObjList.Count - NetObjDrawLen);
                    lastNetObjCount = NetObjList.Count;
                }

                // Picks a new editable watch when Up or Down is pressed or when editIndex no
                // longer points into WatchesSorted.
                if (keyPressed(editDown) || keyPressed(editUp) || xWatch.editIndex < 0 || xWatch.editIndex >= WatchesSorted.Count
                    || (WatchesSorted.Count <= xWatch.editIndex && WatchesSorted[xWatch.editIndex].Editable))
                {
                    for (int i = 0; i < WatchesSorted.Count; i++)
                    {
                        // Down and the no-key case step forward, Up steps backward. Example with 5
                        // watches: editIndex 0 and Up gives 0, then -1, which wraps to 4;
                        // editIndex 4 and Down gives 4 (skipped as the current row), then 5 % 5 =
                        // 0.
                        int ind = xWatch.editIndex + (keyPressed(editUp) ? i * -1 : i);
                        // One addition suffices because i never exceeds Count - 1 and editIndex is
                        // at least -1 here.
                        if (ind < 0)
                            ind += WatchesSorted.Count;
                        ind %= WatchesSorted.Count;
                        xWatch w = WatchesSorted[ind];
                        if (w == null)
                            continue;
                        // The current row is skipped, so the first other editable watch in the
                        // walk direction becomes selected.
                        if (w.Editable && w.SortedIndex != xWatch.editIndex)
                        {
                            xWatch.editIndex = ind;
                            break;
                        }
                    }
                }
                // Right and Left are checked with keyDown, so holding them edits the selected
                // watch once per update, not once per press.
                if (xWatch.editIndex >= 0 && xWatch.editIndex < WatchesSorted.Count)
                {
                    xWatch w = WatchesSorted[xWatch.editIndex];
                    if (keyDown(editIncr))
                        w.EditAdd();
                    if (keyDown(editDecr))
                        w.EditSubtract();
                }
            }
            // Mouse dragging works whenever the overlay is visible, without FunctionKey.
            if (ms.LeftButton == ButtonState.Pressed)
            {
                if (msPrev.LeftButton == ButtonState.Released)
                {
                    // Only presses in the left 400 px start a drag; elsewhere the start is reset
                    // to the origin.
                    if (ms.X < 400)
                        mouseStart = new Point(ms.X, ms.Y);
                    else
                        mouseStart = Point.Zero;
                }
                else
                {
                    float f = mouseStart.Y - lastWatchLeftBot - fontHeight * 2.0f - 1.0f;
                    f /= fontHeight;
                    // The row comes from the press point, not the current cursor, so a sideways
                    // drag keeps editing the same watch.
                    int i = (int)f;

                    if (i >= 0 && i < WatchesSorted.Count)
                    {
                        xWatch w = WatchesSorted.ElementAt(i);
                        if (w.Editable)
                        {
                            // Each pixel of horizontal movement is one EditAdd or EditSubtract
                            // call; moving 5 px right on a float watch with range 0 to 10 adds 5 *
                            // 10 * 0.002 = 0.1.
                            int x = ms.X - mouseStart.X;
                            if (x > 0)
                            {
                                for (int j = 0; j < x; j++)
                                    w.EditAdd();
                            }
                            else
                            {
                                for (int j = 0; j < -x; j++)
                                    w.EditSubtract();
                            }
                            // Resetting the start X means each pixel of movement is applied once.
                            mouseStart.X = ms.X;
                        }
                    }
                }
            }
            if (keyPressed(Keys.Delete))
                InputText = "";
        }
    }

    /// <summary>
    /// Runs once; later calls return true at once. It opens or creates the two registry keys,
    /// restores panel visibility and the watch hide/show lists, and lets watches created beforehand
    /// load their stored values.
    /// </summary>
    public static bool Initialize(string registryPath = "Software\\prirotra\\Debug\\")
    {
        if (Initialized)
            return true;
        // An empty path is rejected because the watch key is created directly from it.
        if (string.IsNullOrEmpty(registryPath))
            throw new ArgumentNullException("registryPath");
        RegistryPath = registryPath;
        regKeyWatches = Registry.CurrentUser.CreateSubKey(registryPath);
        
        // Panel visibility and the hide/show lists live under a fixed subkey, independent of
        // registryPath.
        regKey = Registry.CurrentUser.CreateSubKey("Software\\prirotra\\Ward\\");
        // Without stored values every panel starts visible except the overlay itself, which starts
        // hidden.
        for (int i = 0; i < ItemCount; i++)
            ItemVisible[i] = Convert.ToBoolean(regKey.GetValue(((Items)i).ToString(), i == 0 ? false : true));
        // An overlay left visible in the registry starts active.
        if (ItemVisible[(int)Items.Ward])
            active = true;
        // Patterns are stored space-separated; empty pieces from repeated spaces are skipped.
        object obj = regKey.GetValue("watchHides");
        if (obj != null)
        {
            string[] split = obj.ToString().Split(' ');
            for (int i = 0; i < split.Length; i++)
            {
                if (split[i].Length > 0)
                    watchHides.Add(split[i]);
            }
        }

        obj = regKey.GetValue("watchShows");
        if (obj != null)
        {
            string[] split = obj.ToString().Split(' ');
            for (int i = 0; i < split.Length; i++)
            {
                if (split[i].Length > 0)
                    watchShows.Add(split[i]);
            }
        }
        // Watches registered before this point found regKeyWatches null and skipped loading;
        // TryLoadReg marks them loaded so this cannot load twice.
        foreach (KeyValuePair<string, xWatch> kv in Watches)
            kv.Value.TryLoadReg();
        Initialized = true;
        return true;
    }

    /// <summary>
    /// Shared setup behind the component constructor: one instance only, a non-empty font path and
    /// a device are required.
    /// </summary>
    static void compConstructor(GraphicsDevice gd, string FontPath, string registryPath)
    {
        if (InstanceSpritebatchComponent != null)
            throw new Exception("Instance of SpritebatchComponent already created!");
        if (string.IsNullOrEmpty(FontPath))
            throw new ArgumentNullException("FontPath");
        if (gd == null)
            throw new ArgumentNullException("gd");
        // graphics is needed by compInitialize and by every TimerGraph texture, so SetGraph can
        // only work after this.
        graphics = gd;
        fontPath = FontPath;
        if(!Initialized)
            Initialize(registryPath);
    }
    static void compInitialize()
    {
        // A white pixel so that the colour passed to Draw becomes the drawn colour.
        Pixel = new Texture2D(graphics, 1, 1);
        Color[] data = new Color[1];
        data[0] = Color.White;
        Pixel.SetData<Color>(data);

        // Two non-additive graphs, 150 updates wide and 80 px tall, where 16 ms fills the full
        // height.
        SetGraph("Component Update", 16.0f, 150, 80, false, Color.Transparent);
        SetGraph("Component Draw", 16.0f, 150, 80, false, Color.Transparent);

        // Both self-timers use CoolColor 0 and time the overlay's own update and draw.
        wtUpd = CreateTimer("Component Update", "Ward", 0);
        wtDraw = CreateTimer("Component Draw", "Ward", 0);
    }
    static void compLoadContent()
    {
        // LoadContent assigns font before calling this, so a null font means that load did not
        // happen.
        if (font == null)
            throw new ArgumentNullException("font");
        // Subtracting a one-line measurement from a two-line one gives the font's step from one
        // line to the next, truncated to whole pixels.
        fontHeight = (int)(font.MeasureString("Ij\nIj").Y - font.MeasureString("Ij").Y);
    }
    /// <summary>
    /// Input is read and handled on every update, active or not, so the hotkeys can turn the
    /// overlay back on. Panel data refreshes only while active and only for visible panels.
    /// </summary>
    static void compUpdate(float totalTimeSeconds)
    {
        if (active)
            wtUpd.Start();

        ks = Keyboard.GetState();
        ms = Mouse.GetState();

        handleInput();

        if (active)
        {
            // Once a second the update and draw counts of the last second become the displayed
            // rates; fpsCounterD is incremented in drawWard.
            if (DateTime.Now - fpsLastUpdate >= TimeSpan.FromSeconds(1))
            {
                fpsLast = fpsCounter;
                fpsLastD = fpsCounterD;
                fpsLastUpdate = DateTime.Now;
                fpsCounter = fpsCounterD = 0;
            }
            fpsCounter++;

            if (ItemVisible[(int)Items.Counters])
            {
                CountersSorted.Clear();
                // Each line is "name : total / average / since last draw". The average is total
                // per second times 1/60; for example 600 counts after 10 s gives 60 per second,
                // shown as 1.00.
                foreach (KeyValuePair<string, TwoInts> kv in Counters)
                     CountersSorted.Add(kv.Key + " : " + kv.Value.One + " / " + (kv.Value.One / totalTimeSeconds * 0.0166667).ToString("#####0.00") + " / " + kv.Value.Two);
                // The lines start with the counter name, so sorting the whole strings orders them
                // by name.
                sortCounters();
            }
            if (ItemVisible[(int)Items.Watch])
            {
                // Delegate-backed watches refresh their stored value here, and sortWatches
                // rebuilds the visible order used for drawing and editing.
                foreach (KeyValuePair<string, xWatch> kv in Watches)
                    kv.Value.UpdateValue();
                sortWatches();
            }
            if (ItemVisible[(int)Items.Timers])
            {
                foreach (KeyValuePair<string, TimerGraph> kv in Timers)
                {
                    kv.Value.Update();
                }
            }
        }
        // Saved after handling so the next update can detect press and release edges.
        ksPrev = ks;
        msPrev = ms;
        if (active)
            wtUpd.Stop();
    }

    /// <summary>
    /// Culture-sensitive string comparison of the complete line.
    /// </summary>
    static void sortCounters()
    {
        CountersSorted.Sort((a, b) =>
        {
            return a.CompareTo(b);
        });
    }
    /// <summary>
    /// Rebuilt from the dictionary on every update while the watch panel is visible.
    /// </summary>
    static void sortWatches()
    {
        WatchesSorted = Watches.Values.ToList();
        // Runs backwards so RemoveAt does not shift entries not yet checked; hidden watches get
        // SortedIndex -1 so none of them ever matches editIndex.
        for (int i = WatchesSorted.Count - 1; i >= 0; i--)
            if (!WatchesSorted[i].Visible)
            {
                WatchesSorted[i].SortedIndex = -1;
                WatchesSorted.RemoveAt(i);
            }
        // Sorted by full name with a culture-sensitive comparison.
        WatchesSorted.Sort((a, b) =>
        {
            return a.Name.CompareTo(b.Name);
        });
        // SortedIndex is the row number that editIndex, slider drawing and ToString compare
        // against.
        for (int i = 0; i < WatchesSorted.Count; i++)
            WatchesSorted[i].SortedIndex = i;
    }

    /// <summary>
    /// Takes typed characters. Backspace (code 8) removes the last character, other control
    /// characters are ignored, and the rest are appended to InputText.
    /// </summary>
    public static void OnCharEntered(char c)
    {
        if (c == 8) // Backspace
        {
            if (InputText.Length > 0)
                InputText = InputText.Substring(0, InputText.Length - 1);
        }
        else if (!char.IsControl(c))
            InputText += c.ToString();

        lastInput = DateTime.Now;

        // With FunctionKey held the character also goes to the selected watch; only string watches
        // act on it.
        if (Visible && keyDown(FunctionKey) && xWatch.editIndex >= 0 && xWatch.editIndex < WatchesSorted.Count)
            WatchesSorted[xWatch.editIndex].EditChar(c);
    }

      ///
     /// Keyboard input functions
    ///
    static KeyboardState ks;
    static KeyboardState ksPrev;
    /// <summary>
    /// True only on the update where the key goes from up to down.
    /// </summary>
    static bool keyPressed(Keys key) { return ks.IsKeyDown(key) && ksPrev.IsKeyUp(key); }
    static bool keyDown(Keys key) { return ks.IsKeyDown(key); }

      /////////////
     // Logging //
    // API    ///
    public static void Log(string Msg, bool ignoreDuplicates = false) { Log(Msg, LogType.Default, ignoreDuplicates); }
    /// <summary>
    /// The message is recorded for duplicate checks before the empty check, then appended to the
    /// log and passed to OnLog.
    /// </summary>
    public static void Log(string Msg, LogType Type, bool ignoreDuplicates = false)
    {
        if (ignoreDuplicates && logDupes.ContainsKey(Msg))
            return;
        logDupes[Msg] = true;
        if (string.IsNullOrEmpty(Msg))
            throw new ArgumentNullException("Msg");
        log.Add(new LogMsg(Msg, Type));

        if (OnLog != null)
            OnLog.Invoke(Msg, Type);
    }

    /// <summary>
    /// Errors and the abuse warning are pink, IO types yellow-green, connection and join events
    /// light green, disconnection and leave events orange, net object events blue; every other
    /// type, including Default and the events listed before default, uses the given RGB, white
    /// unless overridden.
    /// </summary>
    public static Color LogTypeColor(LogType type, byte defaultR = 255, byte defaultG = 255, byte defaultB = 255)
    {
        switch (type)
        {
            case LogType.Cmd: return Color.Yellow;
            case LogType.CmdReturn: return Color.Orange;
            case LogType.GeneralError: 
            case LogType.NetworkError:
            case LogType.ClientError: 
            case LogType.ServerError: 
            case LogType.LoadError: 
            case LogType.GenerationError: 
            case LogType.GameError: 
            case LogType.PlayerError: 
            case LogType.InputError: 
            case LogType.OutputError: 
            case LogType.UpdateError: 
            case LogType.DrawError: 
            case LogType.AbuseWarning: return Color.Pink;
            case LogType.IO:
            case LogType.IOError: return Color.YellowGreen;
            case LogType.NetConnection:
            case LogType.PlayerJoined: return Color.LightGreen;
            case LogType.NetDisconnection:
            case LogType.PlayerLeft: return Color.Orange;
            case LogType.NetObjCreation: return Color.SkyBlue;
            case LogType.NetObjChange: return Color.LightBlue;
            case LogType.LoadEvent:
            case LogType.GeneralEvent:
            case LogType.ObjectEvent:
            case LogType.PlayerEvent:
            case LogType.NetPeerEvent:
            default: return new Color(defaultR, defaultG, defaultB);
        }
    }

    
      /////////////
     // Drawing //
    // Special //
    public enum Items
    {
        /// <summary>
        /// Values index ItemKeys, ItemStr and ItemVisible, and drawWard draws panels in this order.
        /// </summary>
        Ward = 0,
        Watch,
        Counters,
        Log,
        Timers,
        Memory,
        LoadingThreading,
        World,
        WardObjects,
        NetworkObj
    }
    public enum LogType
    {
        /// <summary>
        /// The type chosen by the Log overload without a LogType.
        /// </summary>
        Default = 0,
        GeneralError,    
        NetworkError,    
        ClientError,     
        ServerError,     
        LoadError,       
        LoadEvent,        
        GenerationError,
        GenerationEvent,
        GameError,       
        GeneralEvent,    
        ObjectEvent,      
        PlayerEvent,      
        PlayerError,     
        InputError,      
        OutputError,     
        UpdateError,     
        DrawError,       
        IO,              
        IOError,
        NetConnection,
        NetDisconnection,
        NetObjCreation,
        NetObjChange,
        NetPeerEvent,
        PlayerJoined,
        PlayerLeft,
        Cmd,
        CmdReturn,
        AbuseWarning
    }

    /// <summary>
    /// Keyed by the exact, case-sensitive name; a new watch of another type under the same name
    /// replaces the old one.
    /// </summary>
    static Dictionary<string, xWatch> Watches = new Dictionary<string, xWatch>();
    /// <summary>
    /// Keyed by lowercase name, so Count("Hits") and Count("hits") share a counter.
    /// </summary>
    static Dictionary<string, TwoInts> Counters = new Dictionary<string, TwoInts>();
    /// <summary>
    /// Visible watches in name order; rebuilt only while the watch panel is visible.
    /// </summary>
    static List<xWatch> WatchesSorted = new List<xWatch>();
    static List<string> CountersSorted = new List<string>();
    /// <summary>
    /// Labelled shapes keyed by name; the Set methods replace an entry of the same name, so a shape
    /// stays until replaced or removed.
    /// </summary>
    static Dictionary<string, LineLabeled> Lines = new Dictionary<string, LineLabeled>();
    static Dictionary<string, Line3DLabeled> Lines3D = new Dictionary<string, Line3DLabeled>();
    static Dictionary<string, BoxLabeled> Boxes = new Dictionary<string, BoxLabeled>();
    static Dictionary<string, PointLabeled> Points = new Dictionary<string, PointLabeled>();
    static Dictionary<string, Point3DLabeled> Points3D = new Dictionary<string, Point3DLabeled>();
    /// <summary>
    /// Timer graphs keyed by name; SetGraph never replaces an existing one.
    /// </summary>
    static Dictionary<string, TimerGraph> Timers = new Dictionary<string, TimerGraph>();

    static Timer wtUpd;
    static Timer wtDraw;
    /// <summary>
    /// Shared text buffer for DrawItem and the hide/show methods; each use clears it first.
    /// </summary>
    static StringBuilder Sb = new StringBuilder();
    /// <summary>
    /// Number of network objects shown per page.
    /// </summary>
    static int NetObjDrawLen = 20;
    /// <summary>
    /// Rows hidden after the visible page, counted from the end of the list; 0 shows the last page.
    /// </summary>
    static int NetObjScroll = 1;

    /// <summary>
    /// Supplied by the game; each element is drawn through its ToString, and a null or empty list
    /// hides the panel.
    /// </summary>
    public static ICollection NetObjList;
    static int lastNetObjCount = 0;
    static bool netUptNext = false;

    /// <summary>
    /// view3D and proj3D project the 3D shapes to the screen; view2D is the SpriteBatch transform
    /// for the world-space pass.
    /// </summary>
    static Matrix view3D = Matrix.Identity;
    static Matrix proj3D = Matrix.Identity;
    static Matrix view2D = Matrix.Identity;

    static SpriteFont font;
    static RegistryKey regKey;
    static DateTime lastInput;

    static int fpsLast;
    static int fpsLastD;
    static int fpsCounter;
    static int fpsCounterD;
    static DateTime fpsLastUpdate;

    static Point mouseStart;
    /// <summary>
    /// Top of the watch panel in the last draw; mouse editing maps rows using the previous frame's
    /// layout.
    /// </summary>
    static float lastWatchLeftBot;
    static MouseState ms;
    static MouseState msPrev;

    /// <summary>
    /// Running offsets of the two text columns, reset each draw; ColumnLeft chooses which one
    /// itemPos and itemEnd advance.
    /// </summary>
    static int leftBot = 0;
    static int rightBot = 0;
    static bool ColumnLeft;
    /// <summary>
    /// Used only to pick a colour when CreateTimer gets no colour id.
    /// </summary>
    static Random rnd = new Random();

    static Keys editUp = Keys.Up;
    static Keys editDown = Keys.Down;
    static Keys editIncr = Keys.Right;
    static Keys editDecr = Keys.Left;
    static bool isdecimal = false;

    /// <summary>
    /// Advances the current column by a line's spacing plus its height.
    /// </summary>
    static void itemDrawn(Point size)
    {
        if (ColumnLeft)
            leftBot += LineSpacing + size.Y;
        else
            rightBot += LineSpacing + size.Y;
    }
    /// <summary>
    /// Adds the gap that separates one panel from the next in the current column.
    /// </summary>
    static void itemEnd()
    {
        if (ColumnLeft)
            leftBot += ItemSpacing;
        else
            rightBot += ItemSpacing;
    }
    /// <summary>
    /// Returns the panel position with Y negated, so callers flip it back before drawing.
    /// Right-column panels are right-aligned: viewport width 1280, indent 20 and width 500 give X
    /// 760.
    /// </summary>
    static Vector2 itemPos(float indent, Vector2 size)
    {
        Vector2 ret;
        if (ColumnLeft)
        {
            ret = new Vector2(indent, -leftBot);
            leftBot += LineSpacing + (int)size.Y;
            return ret;
        }
        else
        {
            ret = new Vector2(graphics.Viewport.Width - indent - size.X, -rightBot);
            rightBot += LineSpacing + (int)size.Y;
            return ret;
        }
    }
    const int LineSpacing = 4;
    const int ItemSpacing = 20;
    const string Indent = "    ";
    const int IndentWidth = 50;
    
    /// <summary>
    /// The draw counter and draw timer run on every Draw, even when the overlay is hidden.
    /// </summary>
    static void drawWard(SpriteBatch sb)
    {
        fpsCounterD++;

        wtDraw.Start();
        if (active && ItemVisible[(int)Items.Ward])
        {
            sb.Begin();
            // Both columns restart below a top gap of ItemSpacing each frame.
            leftBot = ItemSpacing;
            rightBot = ItemSpacing;
            // Screen-space pass: the WardObjects panel here gets worldSpace false, so only its 3D
            // shapes are drawn in this pass.
            for (int i = 0; i < ItemCount; i++)
                DrawItem(sb, (Items)i, false);

            sb.End();
            // Second pass draws WardObjects with the 2D camera transform; its 2D shapes appear
            // only here, and the 3D shapes are drawn again here too.
            if (ItemVisible[(int)Items.WardObjects])
            {
                sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.AnisotropicClamp, DepthStencilState.Default, RasterizerState.CullCounterClockwise, null, view2D);
                DrawItem(sb, Items.WardObjects, true);
                sb.End();
            }
        }
        wtDraw.Stop();
    }

    /// <summary>
    /// Builds one panel's text in Sb, sizes it by its line count, places it in its column and draws
    /// it with a one-pixel black shadow. Timers and WardObjects draw themselves and return early,
    /// as does an empty network list.
    /// </summary>
    static void DrawItem(SpriteBatch sb, Items Item, bool worldSpace)
    {
        if (!ItemVisible[(int)Item])
            return;
        
        // Every panel starts in the left column; Log and NetworkObj switch to the right.
        ColumnLeft = true;
        string stringBar = "";
        Vector2 sbSize = itemStringBarDefaultSize;
        Vector2 pos = Vector2.Zero;
        Sb.Clear();
        switch (Item)
        {
            case Items.Ward:
                Sb.Clear();
                Sb.Append(ItemStr[(int)Item]);
                Sb.Append(" || Upd/Draw " + fpsLast + "/" + fpsLastD);
                Sb.Append(" || Input: ");
                // Long input shows only its last 30 characters; 45 typed characters become "..."
                // plus characters 16 to 45.
                if (InputText.Length <= 30)
                    Sb.Append(InputText);
                else
                {
                    Sb.Append("...");
                    Sb.Append(InputText.Substring(InputText.Length - 30, 30));
                }
                stringBar = Sb.ToString();
                break;
            case Items.Watch:
                // Recorded for handleInput, which maps mouse rows from this offset.
                lastWatchLeftBot = leftBot;
                Sb.AppendLine(ItemStr[(int)Item]);
                Sb.AppendLine();
                if (WatchesSorted.Count > 0)
                {
                    for (int i = 0; i < WatchesSorted.Count; i++)
                    {
                        xWatch w = WatchesSorted[i];
                        Sb.Append(Indent);
                        // The last watch has no trailing newline so the line count matches the
                        // drawn rows.
                        if (i + 1 < WatchesSorted.Count)
                            Sb.AppendLine(w.ToString());
                        else
                            Sb.Append(w.ToString());
                        if (w.DrawsSlider)
                        {
                            int add = 0;
                            // The selected row's slider is drawn 100 px longer to mark the
                            // selection. The bar sits at X 40, below the header and blank line,
                            // one line per row; SliderValue 0.5 gives 100 px.
                            if (i == xWatch.editIndex)
                                add = 100;
                            if (sb != null)
                                sb.Draw(Pixel, new Rectangle(40, (int)(leftBot + fontHeight * 2 + i * fontHeight + 1), (int)(sliderWidth * w.SliderValue) + (add), (int)fontHeight - 2), CoolColor(i));
                        }
                    }                    
                }

                if (LastItemCounts[(int)Item] != Watches.Count)
                {
                    sbSize = new Vector2(sbSize.X, 10000.0f); // has to be - bug with spritebatch
                    stringBar = Sb.ToString();
                    LastItemCounts[(int)Item] = Watches.Count;
                }
                else
                    stringBar = Sb.ToString();
                break;
            case Items.Counters:
                Sb.AppendLine(ItemStr[(int)Item]);
                Sb.AppendLine();
                if (CountersSorted.Count > 0)
                {
                    for (int i = 0; i < CountersSorted.Count - 1; i++)
                    {
                        Sb.Append(Indent);
                        Sb.AppendLine(CountersSorted[i]);
                    }
                    Sb.Append(Indent);
                    Sb.Append(CountersSorted[CountersSorted.Count - 1]);
                }

                if (LastItemCounts[(int) Item] != Counters.Count)
                {
                    sbSize = new Vector2(sbSize.X, 10000.0f); // has to be - bug with spritebatch
                    stringBar = Sb.ToString();
                    LastItemCounts[(int)Item] = Counters.Count;
                }
                else
                    stringBar = Sb.ToString();
                // Clears each counter's since-last-draw count, so the third column counts between
                // draws of this panel.
                foreach (KeyValuePair<string, TwoInts> kv in Counters)
                    kv.Value.Two = 0;
                break;
            case Items.Log:
                // The log is drawn in the right column.
                ColumnLeft = false;
                Sb.AppendLine(ItemStr[(int)Item]);
                Sb.AppendLine();
                // Shows the newest LogViewLength log lines, newest first.
                for (int i = log.Count - 1; i >= Math.Max(0, log.Count - LogViewLength); i--)
                {
                    Sb.Append(Indent);
                    Sb.AppendLine(log[i].Msg);
                }
                // The trailing indent leaves an empty last line under the newest messages.
                Sb.Append(Indent);
                stringBar = Sb.ToString();

                if (LastItemCounts[(int)Item] != log.Count)
                    LastItemCounts[(int)Item] = log.Count;
                break;
            case Items.Timers:
                Sb.Append(ItemStr[(int)Item]);
                stringBar = Sb.ToString();
                // Timers use the left column directly: the header is drawn, then each graph is
                // placed below it at X 24, with leftBot advanced by each graph's returned height.
                pos = itemPos(20, sbSize);
                pos.Y *= -1;
                if (sb != null)
                {
                    sb.DrawString(font, stringBar, pos, Color.White);
                    foreach (KeyValuePair<string, TimerGraph> kv in Timers)
                    {
                        kv.Value.Position = new Vector2(24, 4 + leftBot);
                        Point p = kv.Value.Draw(sb, font);
                        leftBot += LineSpacing + p.Y;
                    }
                }
                itemEnd();
                return;
            // Memory, LoadingThreading and World have no text, but when visible they still take
            // one line plus spacing in the left column.
            case Items.Memory:
                break;
            case Items.LoadingThreading:
                break;
            case Items.World:
                break;
            case Items.WardObjects:
                // 2D lines, boxes and points are drawn only in the world-space pass, using
                // LineThickness and PointSize.
                if (worldSpace)
                {
                    foreach (KeyValuePair<string, LineLabeled> kv in Lines)
                        kv.Value.Draw(sb, font, Pixel, LineThickness);
                    foreach (KeyValuePair<string, BoxLabeled> kv in Boxes)
                        kv.Value.Draw(sb, font, Pixel);
                    foreach (KeyValuePair<string, PointLabeled> kv in Points)
                        kv.Value.Draw(sb, font, Pixel, PointSize);
                }
                // 3D lines and points are projected with view3D, proj3D and the device viewport in
                // every pass that reaches this panel.
                foreach (KeyValuePair<string, Line3DLabeled> kv in Lines3D)
                    kv.Value.Draw(sb, font, view3D, proj3D, graphics, Pixel, LineThickness);
                foreach (KeyValuePair<string, Point3DLabeled> kv in Points3D)
                    kv.Value.Draw(sb, font, view3D, proj3D, graphics, Pixel, PointSize);
                return;
            case Items.NetworkObj:
                if (NetObjList == null || NetObjList.Count == 0)
                    return;
                ColumnLeft = false;
                // Starts negative by the number of leading objects to skip; each object raises it
                // by one, and output stops once it reaches the page length.
                int ind = NetObjScroll - NetObjList.Count + NetObjDrawLen - 1;

                Sb.Append(ItemStr[(int)Item]);
                Sb.Append(" (");
                // One-based display range. For example, with 50 objects, scroll 30 and page 20 the
                // label reads "1 to 20 of 50".
                Sb.Append(Math.Max(0, NetObjList.Count - NetObjScroll - NetObjDrawLen) + 1);
                Sb.Append(" to ");
                Sb.Append(NetObjList.Count - NetObjScroll);
                Sb.Append(" of ");
                Sb.Append(NetObjList.Count);
                Sb.AppendLine(")");
                Sb.AppendLine();
                foreach (object obj in NetObjList)
                {
                    if (ind++ < 0)
                        continue;

                    if (ind >= NetObjDrawLen)
                        break;
                    Sb.AppendLine(obj.ToString());
                }
                stringBar = Sb.ToString();

                if (netUptNext)
                {
                    netUptNext = false;
                }
                break;
            default:
                break;
        }
        // Lines are newlines plus one; a header, blank line and three watches have four newlines,
        // so at line height 15 the panel is 75 px tall.
        int count = 1;
        for (int i = 0; i < stringBar.Length; i++)
            if (stringBar[i] == '\n')
                count++;
        sbSize.Y = (int)(fontHeight * count);
        pos = itemPos(20, sbSize);
        if (sb != null)
        {
            pos.Y *= -1;
            // Shadow copy offset by one pixel, drawn before the white text so it sits underneath.
            sb.DrawString(font, stringBar, new Vector2(pos.X + 1, pos.Y + 1), Color.Black);
            sb.DrawString(font, stringBar, pos, Color.White);
        }
        itemEnd();
    }

    /// <summary>
    /// Matches the lowercase watch name against each pattern as a substring. A show match wins over
    /// any hide match; with hide "player" and show "player.health", "Player.Health" stays visible
    /// and "Player.Speed" is hidden.
    /// </summary>
    static void checkWatchVisible(xWatch watch)
    {
        watch.Visible = true;
        string l = watch.Name.ToLower();
        foreach (string str in watchShows)
            if (l.Contains(str)) { return; }
        foreach (string str in watchHides)
            if (l.Contains(str)) { watch.Visible = false; return; }
    }

    /// <summary>
    /// Patterns are stored lowercase; repeating a pattern already hidden does nothing.
    /// </summary>
    public static void HideWatch(string match)
    {
        match = match.ToLower();
        if (watchHides.Contains(match) || string.IsNullOrEmpty(match))
            return;
        // Hiding a pattern that is in the show list only removes it from that list and does not
        // add it to the hide list. Visibility is then re-evaluated.
        if (watchShows.Contains(match))
        {
            watchShows.Remove(match);
            Sb.Clear();
            // Saved space-separated, the same format Initialize splits on load, then every watch's
            // visibility is re-evaluated.
            for (int i = 0; i < watchShows.Count; i++)
            {
                Sb.Append(watchShows[i]);
                if (i + 1 < watchShows.Count)
                    Sb.Append(" ");
            }
            regKey.SetValue("watchShows", Sb.ToString());
            foreach (KeyValuePair<string, xWatch> kv in Watches)
                checkWatchVisible(kv.Value);
        }
        else
        {
            watchHides.Add(match);
            Sb.Clear();
            for (int i = 0; i < watchHides.Count; i++)
            {
                Sb.Append(watchHides[i]);
                if (i + 1 < watchHides.Count)
                    Sb.Append(" ");
            }
            regKey.SetValue("watchHides", Sb.ToString());
            foreach (KeyValuePair<string, xWatch> kv in Watches)
                checkWatchVisible(kv.Value);
        }
    }

    /// <summary>
    /// Does nothing for an empty pattern or one already in the show list.
    /// </summary>
    public static void ShowWatch(string match)
    {
        if (string.IsNullOrEmpty(match))
            return;
        match = match.ToLower();
        // Showing a pattern that is in the hide list only removes it from that list. Watches are
        // then re-checked.
        if (watchHides.Contains(match))
        {
            watchHides.Remove(match);
            Sb.Clear();
            for (int i = 0; i < watchHides.Count; i++)
            {
                Sb.Append(watchHides[i]);
                if (i + 1 < watchHides.Count)
                    Sb.Append(" ");
            }
            regKey.SetValue("watchHides", Sb.ToString());
            foreach (KeyValuePair<string, xWatch> kv in Watches)
                checkWatchVisible(kv.Value);
        }
        else if (!watchShows.Contains(match))
        {
            watchShows.Add(match);
            Sb.Clear();
            for (int i = 0; i < watchShows.Count; i++)
            {
                Sb.Append(watchShows[i]);
                if (i + 1 < watchShows.Count)
                    Sb.Append(" ");
            }
            regKey.SetValue("watchShows", Sb.ToString());
            foreach (KeyValuePair<string, xWatch> kv in Watches)
                checkWatchVisible(kv.Value);
        }
    }

    /// <summary>
    /// Looks up a watch of the same name and value type. When found it rebinds the delegates (plain
    /// value calls pass null, turning a delegate watch back into a value watch) and, without a
    /// getter, assigns the new value through Value, which runs Set and any registry save. Returns
    /// null when absent or of another type, and the callers then create a new watch that replaces
    /// the old entry.
    /// </summary>
    static xWatch tryWatch<T>(string name, T defaultValue, xWatchT<T>.TReturnEvent Get = null, xWatchT<T>.TEvent Set = null) where T : IEquatable<T>
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");
        xWatch ret;
        if (Watches.TryGetValue(name, out ret))
            if (typeof(T) != ret.Type)
                ret = null;
        if (ret != null) // watch already exists
        {
            (ret as xWatchT<T>).SetEvents(Get, Set);
            if (Get == null)
                (ret as xWatchT<T>).Value = defaultValue;
        }
        return ret;
    }

    /// <summary>
    /// Later calls with the same name reuse the watch and update range and format, so it can be
    /// called every frame.
    /// </summary>
    public static xWatchFloat WatchDynamic(string name, xWatchT<float>.TReturnEvent Get, xWatchT<float>.TEvent Set = null, float min = 0, float max = 0, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<float>(name, 0, Get, Set);
        if(watch == null)
            watch = Watches[name] = new xWatchFloat(name, Get, min, max, valueFormat, Set, saveLoadToRegistry);
        else
        {
            (watch as xWatchFloat).min = min;
            (watch as xWatchFloat).max = max;
            (watch as xWatchFloat).valueFormat = valueFormat;
        }
        return watch as xWatchFloat;
    }
    /// <summary>
    /// Meant for calling every frame with the current value; the first call creates the watch,
    /// later calls assign the value and update range and format.
    /// </summary>
    public static xWatchFloat Watch(string name, float value, float min = 0, float max = 0, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<float>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchFloat(name, value, min, max, valueFormat, saveLoadToRegistry);
        else
        {
            (watch as xWatchFloat).min = min;
            (watch as xWatchFloat).max = max;
            (watch as xWatchFloat).valueFormat = valueFormat;
        }
        return watch as xWatchFloat;
    }

    /// <summary>
    /// String watches have no range or format; a reused watch keeps its settings.
    /// </summary>
    public static xWatchString WatchDynamic(string name, xWatchT<string>.TReturnEvent Get, xWatchT<string>.TEvent Set = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<string>(name, null, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchString(name, Get, Set, saveLoadToRegistry);
        return watch as xWatchString;
    }
    public static xWatchString Watch(string name, string value, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<string>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchString(name, value, saveLoadToRegistry);
        return watch as xWatchString;
    }

    /// <summary>
    /// Byte watches always show a 0 to 255 slider.
    /// </summary>
    public static xWatchByte WatchDynamic(string name, xWatchT<byte>.TReturnEvent Get, xWatchT<byte>.TEvent Set = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<byte>(name, 0, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchByte(name, Get, Set, saveLoadToRegistry);
        return watch as xWatchByte;
    }
    public static xWatchByte Watch(string name, byte value, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<byte>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchByte(name, value, saveLoadToRegistry);
        return watch as xWatchByte;
    }


    /// <summary>
    /// Range parameters also drive the slider and the edit step for int watches.
    /// </summary>
    public static xWatchInt WatchDynamic(string name, xWatchT<int>.TReturnEvent Get, xWatchT<int>.TEvent Set = null, int min = 0, int max = 0, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<int>(name, 0, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchInt(name, Get, min, max, Set, saveLoadToRegistry);
        else
        {
            (watch as xWatchInt).min = min;
            (watch as xWatchInt).max = max;
        }
        return watch as xWatchInt;
    }
    public static xWatchInt Watch(string name, int value, int min = 0, int max = 0, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<int>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchInt(name, value, min, max, saveLoadToRegistry);
        else
        {
            (watch as xWatchInt).min = min;
            (watch as xWatchInt).max = max;
        }
        return watch as xWatchInt;
    }


    /// <summary>
    /// Bool watches are edited by setting true (Right) or false (Left).
    /// </summary>
    public static xWatchBool WatchDynamic(string name, xWatchT<bool>.TReturnEvent Get, xWatchT<bool>.TEvent Set = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<bool>(name, false, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchBool(name, Get, Set, saveLoadToRegistry);
        return watch as xWatchBool;
    }
    public static xWatchBool Watch(string name, bool value, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<bool>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchBool(name, value, saveLoadToRegistry);
        return watch as xWatchBool;
    }


    /// <summary>
    /// A null format makes the components print in general numeric format.
    /// </summary>
    public static xWatchVector2 WatchDynamic(string name, xWatchT<Vector2>.TReturnEvent Get, xWatchT<Vector2>.TEvent Set = null, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Vector2>(name, Vector2.Zero, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchVector2(name, Get, valueFormat, Set, saveLoadToRegistry);
        else
            (watch as xWatchVector2).valueFormat = valueFormat;
        return watch as xWatchVector2;
    }
    public static xWatchVector2 Watch(string name, Vector2 value, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Vector2>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchVector2(name, value, valueFormat, saveLoadToRegistry);
        else
            (watch as xWatchVector2).valueFormat = valueFormat;
        return watch as xWatchVector2;
    }


    public static xWatchVector3 WatchDynamic(string name, xWatchT<Vector3>.TReturnEvent Get, xWatchT<Vector3>.TEvent Set = null, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Vector3>(name, Vector3.Zero, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchVector3(name, Get, valueFormat, Set, saveLoadToRegistry);
        else
            (watch as xWatchVector3).valueFormat = valueFormat;
        return watch as xWatchVector3;
    }
    public static xWatchVector3 Watch(string name, Vector3 value, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Vector3>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchVector3(name, value, valueFormat, saveLoadToRegistry);
        else
            (watch as xWatchVector3).valueFormat = valueFormat;
        return watch as xWatchVector3;
    }

    public static xWatchPoint WatchDynamic(string name, xWatchT<Point>.TReturnEvent Get, xWatchT<Point>.TEvent Set = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Point>(name, Point.Zero, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchPoint(name, Get, Set, saveLoadToRegistry);
        return watch as xWatchPoint;
    }
    /// <summary>
    /// Point watches only reuse name, value and the registry flag.
    /// </summary>
    public static xWatchPoint Watch(string name, Point value, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Point>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchPoint(name, value, saveLoadToRegistry);
        return watch as xWatchPoint;
    }

    public static xWatchPoint2 WatchDynamic(string name, xWatchT<Point2>.TReturnEvent Get, xWatchT<Point2>.TEvent Set = null, bool saveLoadToRegistry = false)
    {
        xWatch watch = tryWatch<Point2>(name, Point2.Zero, Get, Set);
        if (watch == null)
            watch = Watches[name] = new xWatchPoint2(name, Get, Set, saveLoadToRegistry);
        return watch as xWatchPoint2;
    }
    /// <summary>
    /// Same pattern as the Point overloads, with the registry flag before the format.
    /// </summary>
    public static xWatchPoint2 Watch(string name, Point2 value, bool saveLoadToRegistry = false, string valueFormat = null)
    {
        xWatch watch = tryWatch<Point2>(name, value);
        if (watch == null)
            watch = Watches[name] = new xWatchPoint2(name, value, saveLoadToRegistry);
        return watch as xWatchPoint2;
    }

    /// <summary>
    /// Finds a public property by name first, then a public field, and throws when neither exists.
    /// The created watch is named "name.member" and reads and writes the member live through
    /// reflection.
    /// </summary>
    public static xWatch WatchVariable(string name, object obj, string fieldOrPropertyName, float min = 0, float max = 0, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        Type type;
        MemberInfo member;
        member = obj.GetType().GetProperty(fieldOrPropertyName);
        if (member == null)
        {
            member = obj.GetType().GetField(fieldOrPropertyName);
            // The conditional access leaves type null when no field exists either, which the next
            // check turns into the exception.
            type = (member as FieldInfo)?.FieldType;
        }
        else
            type = (member as PropertyInfo).PropertyType;

        if (member == null)
            throw new Exception("No property or field found with name '" + name + "' in object '" + obj + ".");
        return watchFromType(type, member, name, obj, fieldOrPropertyName, min, max, valueFormat, saveLoadToRegistry);
    }

    static void memberType(MemberInfo member)
    {
    }
    /// <summary>
    /// Assigns only when the value's runtime type equals the member's type exactly; otherwise
    /// nothing is written, so a string edit never reaches an int member.
    /// </summary>
    static void memberSet(MemberInfo member, object obj, object value)
    {
        if (member is PropertyInfo)
        {
            if ((member as PropertyInfo).PropertyType != value.GetType())
                return;
            (member as PropertyInfo).SetValue(obj, value, null);
        }
        else
        {
            if ((member as FieldInfo).FieldType != value.GetType())
                return;
            (member as FieldInfo).SetValue(obj, value);
        }
    }
    /// <summary>
    /// Reads a property through its getter or a field directly; used by every reflection-backed
    /// watch getter.
    /// </summary>
    static object memberGet(MemberInfo member, object obj)
    {
        if (member is PropertyInfo)
        {
            return (member as PropertyInfo).GetValue(obj, null);
        }
        else
        {
            return (member as FieldInfo).GetValue(obj);
        }
    }

    /// <summary>
    /// Picks the watch kind from the member type. The getters and setters are closures over member
    /// and obj, so each update reads the object's current value. Types not listed become string
    /// watches through Convert.ToString, and their edits only reach string-typed members.
    /// </summary>
    static xWatch watchFromType(Type type, MemberInfo member, string name, object obj, string fieldOrPropertyName, float min = 0, float max = 0, string valueFormat = null, bool saveLoadToRegistry = false)
    {
        name = name + "." + fieldOrPropertyName;
        if (type == typeof(float))
            return WatchDynamic(name, () => (float)memberGet(member, obj), (f) => memberSet(member, obj, f), min, max, valueFormat, saveLoadToRegistry);
        else if (type == typeof(int))
            return WatchDynamic(name, () => (int)memberGet(member, obj), (f) => memberSet(member, obj, f), (int)min, (int)max, saveLoadToRegistry);
        else if (type == typeof(byte))
            return WatchDynamic(name, () => (byte)memberGet(member, obj), (f) => memberSet(member, obj, f), saveLoadToRegistry);
        else if (type == typeof(bool))
            return WatchDynamic(name, () => (bool)memberGet(member, obj), (f) => memberSet(member, obj, f), saveLoadToRegistry);
        else if (type == typeof(Point))
            return WatchDynamic(name, () => (Point)memberGet(member, obj), (f) => memberSet(member, obj, f), saveLoadToRegistry);
        else if (type == typeof(Point2))
            return WatchDynamic(name, () => (Point2)memberGet(member, obj), (f) => memberSet(member, obj, f), saveLoadToRegistry);
        else if (type == typeof(Vector2))
            return WatchDynamic(name, () => (Vector2)memberGet(member, obj), (f) => memberSet(member, obj, f), valueFormat, saveLoadToRegistry);
        else if (type == typeof(Vector3))
            return WatchDynamic(name, () => (Vector3)memberGet(member, obj), (f) => memberSet(member, obj, f), valueFormat, saveLoadToRegistry);
        else
            return WatchDynamic(name, () => Convert.ToString(memberGet(member, obj)), (f) => memberSet(member, obj, f), saveLoadToRegistry);

    }

    /// <summary>
    /// Creates one watch per public property and per public field, each named "name.member", with
    /// zero range so numeric members get no slider.
    /// </summary>
    public static void WatchObject(string name, object obj, bool saveLoadToRegistry = false)
    {
        PropertyInfo[] prop = obj.GetType().GetProperties();
        FieldInfo[] field = obj.GetType().GetFields();
        foreach (PropertyInfo prop2 in prop)
        {
            watchFromType(prop2.PropertyType, prop2, name, obj, prop2.Name, 0, 0, null, saveLoadToRegistry);
        }
        foreach (FieldInfo field2 in field)
        {
            watchFromType(field2.FieldType, field2, name, obj, field2.Name, 0, 0, null, saveLoadToRegistry);
        }
    }

    /// <summary>
    /// Removes by exact name; the visible list drops it at the next rebuild, and any value stored
    /// in the registry is left in place.
    /// </summary>
    public static void RemoveWatch(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");
        Watches.Remove(name);
    }

    /// <summary>
    /// Adds one to both the running total and the since-last-draw count, creating the counter at 1.
    /// Unlike the overload with a value, this one counts even while the overlay is inactive.
    /// </summary>
    public static void Count(string name)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");
        TwoInts value;
        if (Counters.TryGetValue(name.ToLower(), out value))
        {
            value.One++;
            value.Two++;
        }
        else
            Counters[name.ToLower()] = new TwoInts(1, 1);
    }
    /// <summary>
    /// Adds an arbitrary amount to both totals, for example bytes sent; skipped while the overlay
    /// is inactive.
    /// </summary>
    public static void Count(string name, int value)
    {
        if (string.IsNullOrEmpty(name))
            throw new ArgumentNullException("name");
        if (!active)
            return;
        TwoInts o;
        if (Counters.TryGetValue(name.ToLower(), out o))
        {
            o.One += value;
            o.Two += value;
        }
        else
            Counters.Add(name.ToLower(), new TwoInts(value, value));
    }

    /// <summary>
    /// Groups timers into one graph. Each update sums their latest times, rates the ranked text
    /// list, writes one graph column and smooths the total; Draw prints the total and the top
    /// entries beside the graph.
    /// </summary>
    private class TimerGraph
    {
        Graph graph;
        /// <summary>
        /// Milliseconds that map to the full graph height and to 100% in the labels.
        /// </summary>
        float FullHeight;
        /// <summary>
        /// Optional timer around the whole measured span; its gap to the sum of the other timers is
        /// listed as "Missing".
        /// </summary>
        public Timer ActualTotal;
        TextColorValue ActualSlow;

        public bool Addative { get; private set; }
        public string Name { get; private set; }
        public Vector2 Position { get { return graph.Position; } set { graph.Position = value; } }

        List<Timer> Timers = new List<Timer>();
        /// <summary>
        /// Additive graphs halve every value, so the stacked total can reach twice FullHeight
        /// before clipping, and a white line at half height marks FullHeight.
        /// </summary>
        float DrawMultiplier = 1;
        float Total = 0;
        /// <summary>
        /// Smoothed total shown in the header.
        /// </summary>
        float TotalInnertia = 0;
        List<TextColorValue> SlowList = new List<TextColorValue>();
        StringBuilder Sb = new StringBuilder();
        float total;

        /// <summary>
        /// The graph is GraphHistoryCount pixels wide, one column per update, and graphHeight
        /// pixels tall.
        /// </summary>
        public TimerGraph(string Name, float fullHeightMs, int GraphHistoryCount, int graphHeight, Color bgColor, bool addative, GraphicsDevice gd)
        {
            this.Name = Name;
            this.graph = new Graph(GraphHistoryCount, graphHeight, bgColor, gd);
            FullHeight = fullHeightMs;
            if (addative)
            {
                DrawMultiplier = 2.0f;
                Addative = true;
            }
        }
        /// <summary>
        /// An existing timer with the same name is returned as is; the colour argument is then
        /// ignored.
        /// </summary>
        public Timer CreateTimer(string TimerName, Color color)
        {
            Timer timer;
            foreach (Timer t in Timers)
                if (t.Name == TimerName)
                    return t;
            Timers.Add(timer = new Timer(this, TimerName, color));
            return timer;
        }

        public void Update()
        {
            Total = 0;
            foreach (Timer t in Timers)
                Total += t.LatestTime;

            if (ActualTotal != null)
            {
                // The "Missing" entry is created in grey the first time a total timer is present.
                if (ActualSlow == null)
                    SlowList.Add(ActualSlow = new TextColorValue("Missing", new Color(100, 100, 100), ActualTotal.LatestTime, 0, 0));
                // This frame's summed timer time is taken off the entry before it is rated against
                // the total timer.
                ActualSlow.Value -= Total;
                if(ActualTotal.LatestTime > 0)
                    RateSlow(ActualTotal, ActualSlow);
                else
                    ActualSlow.Value = 0;
            }
            foreach (Timer t in Timers)
            {
                if (t.SlowList == null)
                    SlowList.Add(t.SlowList = new TextColorValue(t.Name, t.Color, t.LatestTime, 0, t.LatestTime / FullHeight > 0.2f ? 30 : -10));
                RateSlow(t, t.SlowList);
            }
            SortList();

            // total accumulates the stacked heights written by writeTimer and is reset before each
            // column.
            total = 0;
            foreach (Timer t in Timers)
                writeTimer(t.LatestTime, t.Color);
            if (ActualTotal != null)
                writeTimer(ActualSlow.Value, ActualTotal.Color);
            
            // Jumps to the new total when it differs from the smoothed value by more than 80% of
            // the total, otherwise moves 2% toward it. Example: smoothed 10, total 12 gives a
            // difference of 0.17 and a new smoothed value of 10.04.
            float d = Math.Abs((Total - TotalInnertia) / Total);
            if(d > 0.8f)
                TotalInnertia = Total;
            TotalInnertia += (Total - TotalInnertia) * 0.02f;

            // The graph column only advances while the LoadingThreading panel is visible;
            // otherwise new writes land in the same column.
            if (ItemVisible[(int)Items.LoadingThreading])
                graph.Update();

            if(DrawMultiplier > 1)
                graph.Write(1.0f / DrawMultiplier, Color.White);
        }
        /// <summary>
        /// Value3 acts as a display score: it falls by 2 while the entry is under 0.01 ms and above
        /// -8, otherwise rises by 1 up to 100; Draw skips negative scores. Value snaps to the
        /// latest time when it differs from it by more than 80%, and Value2 counts updates up to
        /// 200 since the entry last moved.
        /// </summary>
        void RateSlow(Timer timer, TextColorValue text)
        {

            if (text.Value < 0.01f && text.Value3 > -8f)
                text.Value3 -= 2;
            else if (text.Value3 < 100)
                text.Value3++;
            float f = Math.Abs((timer.LatestTime - text.Value) / timer.LatestTime);
            if (f > 0.8f)
                text.Value = timer.LatestTime;
            text.ChangeValue(timer.LatestTime, 0.016f);
            if (text.Value2 < 200)
                text.Value2++;
        }
        /// <summary>
        /// Additive graphs write the running stacked height, others each timer at its own height.
        /// Example, additive with 16 ms full height: 4 ms then 8 ms give 0.25 and 0.75, halved to
        /// 0.125 and 0.375 of the graph.
        /// </summary>
        void writeTimer(float value, Color color)
        {
            float val = value / FullHeight;
            total += val;
            if (Addative)
                graph.Write(total / DrawMultiplier, color);
            else
                graph.Write(val / DrawMultiplier, color);
        }
        /// <summary>
        /// One bubble pass: an entry moves up one place only when its value exceeds the one above
        /// and it has been stable for more than 60 updates; both moved entries restart their
        /// counters, so the order changes slowly.
        /// </summary>
        void SortList()
        {
            for(int i = 1; i < SlowList.Count; i++)
            { 
                if (SlowList[i].Value2 > 60 && SlowList[i].Value > SlowList[i - 1].Value)
                {
                    TextColorValue temp = SlowList[i];
                    SlowList[i] = SlowList[i - 1];
                    SlowList[i - 1] = temp;
                    SlowList[i].Value2 = 0;
                    SlowList[i - 1].Value2 = 0;
                }
            }
            // Additive graphs write timers in ascending order of latest time, so the smallest is
            // stacked at the bottom.
            if (Addative)
                Timers.Sort((a, b) =>
                {
                    return a.LatestTime.CompareTo(b.LatestTime);
                });
        }
        /// <summary>
        /// Prints the smoothed total as a share of FullHeight and in milliseconds, then up to six
        /// ranked entries with a non-negative score in their own colours. 4 ms of 16 prints as
        /// "25.0%". Returns the graph size for the caller's layout.
        /// </summary>
        public Point Draw(SpriteBatch sb, SpriteFont font)
        {           
            int count = 0;
            Sb.Clear();
            Sb.Append(Name);
            Sb.Append(" ");
            Sb.Append(Math.Round(TotalInnertia / FullHeight, 5).ToString("00.0%"));
            Sb.Append(" (");
            Sb.Append(Math.Round(TotalInnertia, 1).ToString("0.0"));
            Sb.Append("ms)");
            sb.DrawString(font, Sb, Position + new Vector2(graph.Width + 4, 0), Color.White);
            int index = 0;
            foreach (TextColorValue tcv in SlowList)
            {
                if (index++ > 5)
                    break;
                if (tcv.Value3 < 0)
                    continue;
                double per = tcv.Value / FullHeight;
                Sb.Clear();
                Sb.Append(tcv.Text);
                Sb.Append(" ");
                Sb.Append(per.ToString("00.0%"));
                Sb.Append(" (");
                Sb.Append(tcv.Value.ToString("0.0"));
                Sb.Append("ms)");
                count++;
                sb.DrawString(font, Sb, Position + new Vector2(graph.Width + 4, count * font.LineSpacing), tcv.Color);
            }
            // The graph texture is drawn only while the LoadingThreading panel is visible, but its
            // size is returned either way.
            if(ItemVisible[(int)Items.LoadingThreading])
                graph.Draw(sb);
            return new Point(graph.Width, graph.Height);
        }
    }
    /// <summary>
    /// A texture used as a ring buffer: writes mark pixels in the current column, and Update fills
    /// that column, uploads it and moves to the next, clearing it to the background.
    /// </summary>
    private class Graph
    {
        public Texture2D Texture { get; private set; }
        public Vector2 Position;
        public int Width { get; private set; }
        public int Height { get; private set; }
        protected Color[] texData;
        int index;
        Color BgColor;
        GraphicsDevice gd;
        public Graph(int width, int height, Color bgColor, GraphicsDevice graphics)
        {
            gd = graphics;
            Texture = new Texture2D(gd, width, height);
            Width = width;
            Height = height;
            BgColor = bgColor;
            texData = new Color[Width * Height];
            for (int i = 0; i < texData.Length; i++)
                texData[i] = bgColor;
        }

        /// <summary>
        /// Converts a fraction of the height to pixels; 0.25 on an 80 px graph is 20 px.
        /// </summary>
        public void Write(float heightPercentige, Color color) { Write((int)(heightPercentige * Height), color); }
        public void Write(int heightPixels, Color color)
        {
            // Rows count from the top, so heights are flipped and clamped; 20 px on an 80 px graph
            // lands in row 60, and values above the top stay in row 0.
            heightPixels = Height - heightPixels;
            heightPixels = MathHelper.Clamp(heightPixels, 0, Height - 1);
            texData[heightPixels * Width + index] = color;
        }

        /// <summary>
        /// Walks the current column from top to bottom and gives background pixels the last colour
        /// seen, so each written mark extends down as a bar to the next mark. A new colour is
        /// blended half-and-half with the one above; white pixels are kept as they are.
        /// </summary>
        public void Update()
        {
            Color latest = texData[index];
            for (int i = 0; i < Height; i++)
            {
                int index2 = i * Width + index;
                Color curr = texData[index2];
                if (curr == Color.White)
                {
                    texData[index2] = curr;
                }
                else if (curr != latest && curr != BgColor)
                {
                    texData[index2] = new Color((latest.R + curr.R) / 2, (latest.G + curr.G) / 2, (latest.B + curr.B) / 2);
                    latest = curr;
                }
                else
                    texData[index2] = latest;
            }
            // Clears sampler slot 0 before uploading, since XNA-style devices refuse SetData on a
            // texture that is still set on the device.
            gd.Textures[0] = null;
            Texture.SetData<Color>(texData);
            index++;
            // Wraps to the first column, so the newest data moves across the texture instead of
            // scrolling.
            if (index >= Width)
                index = 0;
            // The next column is cleared now so that writes before the next Update start from
            // background.
            for (int i = 0; i < Height; i++)
                texData[i * Width + index] = BgColor;
        }
        public void Draw(SpriteBatch sb)
        {
            sb.Draw(Texture, Position, Color.White);
        }
    }
    /// <summary>
    /// Measures elapsed milliseconds between Start and Stop with DateTime.Now. A timer created
    /// without a graph never changes LatestTime on Stop.
    /// </summary>
    public class Timer
    {
        public string Name { get; set; }
        public Color Color { get; private set; }
        public float LatestTime { get; set; }

        private int index = 0;
        private TimerGraph Graph;

        /// <summary>
        /// This timer's entry in its graph's ranked list; TimerGraph.Update creates it on first
        /// use.
        /// </summary>
        public TextColorValue SlowList;

        DateTime start;
        /// <summary>
        /// The graph parameter is an object because TimerGraph is private; anything other than null
        /// or a TimerGraph throws.
        /// </summary>
        public Timer(object graph, string Name, Color color)
        {
            if (graph != null)
            {
                if (graph is TimerGraph)
                    Graph = graph as TimerGraph;
                else
                    throw new Exception("Type must be Ward.TimerGraph! ie. Use Ward.CreateGraph(), and then Ward.Timer() instead of creating this class.");
            }
            this.Name = Name;
            Color = color;
        }
        public Timer(object graph, string Name, Color color, float InitialTime)
            : this(graph, Name, color)
        {
            LatestTime = InitialTime;
        }
        public void Start()
        {
            start = DateTime.Now;
        }
        public void Stop()
        {
            if (Graph == null)
                return;
            LatestTime = (float)((DateTime.Now - start).TotalMilliseconds);
        }
        /// <summary>
        /// With Append true several Start/Stop pairs in one frame add up; a Stop(false) or plain
        /// Stop starts the sum again.
        /// </summary>
        public void Stop(bool Append)
        {
            if (Graph == null)
                return;
            if (Append)
                LatestTime = LatestTime + (float)((DateTime.Now - start).TotalMilliseconds);
            else
                LatestTime = (float)((DateTime.Now - start).TotalMilliseconds);
        }
    }

    public static Color CoolColor(int id) //bright colte
    {
        // Ids repeat every 21; 23 gives colour 2. A negative id keeps its sign under %, so it
        // falls to the default colour.
        id = id % 21;
        switch (id)
        {
            case 0: return new Color(100, 179, 247); //blue
            case 1: return new Color(107, 233, 73); //gren
            case 2: return new Color(241, 217, 104); //yell
            case 3: return new Color(248, 112, 58); //ora
            case 4: return new Color(248, 58, 143);
            case 5: return new Color(193, 108, 247);
            case 6: return new Color(69, 116, 251); //dark blue
            case 7: return new Color(126, 215, 199);
            case 8: return new Color(74, 178, 89); //dark gren
            case 9: return new Color(157, 192, 37);
            case 10: return new Color(169, 25, 15); //red
            case 11: return new Color(156, 15, 169); //pink
            case 12: return new Color(68, 64, 150); //dark purple
            case 13: return new Color(72, 138, 81);
            case 14: return new Color(160, 89, 14);
            case 15: return new Color(165, 207, 228);
            case 16: return new Color(235, 165, 223);
            case 17: return new Color(165, 223, 235);
            case 18: return new Color(196, 235, 165);
            case 19: return new Color(235, 205, 165);
            case 20: return new Color(218, 165, 235);
            default: return new Color(190, 228, 165);
        }
    }

    public static Timer CreateTimer(string GraphName, string TimerName, int CoolColorID = -1)
    {
        // A negative id picks one of the 21 colours at random.
        if (CoolColorID < 0)
            CoolColorID = rnd.Next(21);
        return CreateTimer(GraphName, TimerName, CoolColor(CoolColorID));
    }

    /// <summary>
    /// A null graph name gives a detached timer; an unknown graph name throws; a timer name already
    /// in the graph returns that timer.
    /// </summary>
    public static Timer CreateTimer(string GraphName, string TimerName, Color color)
    {
        if (string.IsNullOrEmpty(TimerName))
            throw new ArgumentNullException("TimerName");
        if (GraphName == null)
        {
            return new Timer(null, TimerName, color);
        }
        TimerGraph timeG;
        if(!Timers.TryGetValue(GraphName, out timeG))
            throw new Exception("You need to create a graph named '" + GraphName + "' first, or specify GraphName as null");
        return timeG.CreateTimer(TimerName, color);
    }

    /// <summary>
    /// The graph must already exist; the given timer becomes its reference total for the "Missing"
    /// entry.
    /// </summary>
    public static void SetGraphTotal(string GraphName, Timer timer)
    {
        if (string.IsNullOrEmpty(GraphName))
            throw new ArgumentNullException("GraphName");
        TimerGraph timeG;
        if (!Timers.TryGetValue(GraphName, out timeG))
            throw new Exception("You need to create a graph named '" + GraphName + "' first");
        timeG.ActualTotal = timer;
    }

    /// <summary>
    /// Validates the sizes and creates the graph only if the name is new; calling again with other
    /// settings leaves the existing graph unchanged. The device must already be known from the
    /// component constructor.
    /// </summary>
    public static void SetGraph(string GraphName, float HeightMs, int Width, int Height, bool Addative, Color bgColor)
    {
        if (string.IsNullOrEmpty(GraphName))
            throw new ArgumentNullException("GraphName");
        if (HeightMs <= 0)
            throw new Exception("HeightMs must be above 0");
        if (Width <= 0)
            throw new Exception("Width must be above 0");
        if (Height <= 0)
            throw new Exception("Height must be above 0");

        TimerGraph g;
        if (!Timers.TryGetValue(GraphName, out g))
            Timers.Add(GraphName, new TimerGraph(GraphName, HeightMs, Width, Height, bgColor, Addative, graphics));
    }
    public static void SetGraph(string GraphName, float HeightMs, int Width, int Height, bool Addative, byte ColorR, byte ColorG, byte ColorB, byte ColorA)
    {
        SetGraph(GraphName, HeightMs, Width, Height, Addative, new Color(ColorR, ColorG, ColorB, ColorA));
    }

    /// <summary>
    /// Used by the next draw to project all 3D lines and points.
    /// </summary>
    public static void Set3DMatrices(Matrix projection, Matrix view)
    {
        proj3D = projection; view3D = view;
    }

    public static void Set2DCamera(Matrix view)
    {
        view2D = view;
    }

    /// <summary>
    /// Ignored while inactive; otherwise replaces any line of the same name, and the line stays
    /// until replaced or removed.
    /// </summary>
    public static void SetLine(string name, Vector2 pos1, Vector2 pos2, Color color)
    {
        if (!active)
            return;
        LineLabeled l = new LineLabeled(pos1, pos2, color, name);
        if (Lines.ContainsKey(name))
            Lines[name] = l;
        else
            Lines.Add(name, l);
    }
    /// <summary>
    /// Same replace-by-name rule as SetLine, with size and rotation kept for the box drawing.
    /// </summary>
    public static void SetRect(string name, Vector2 position, Vector2 size, Color color, float rotation)
    {
        if (!active)
            return;
        BoxLabeled l = new BoxLabeled(position, size, color, rotation, name);
        if (Boxes.ContainsKey(name))
            Boxes[name] = l;
        else
            Boxes.Add(name, l);
    }
    public static void SetPoint(string name, Vector2 position, Color color)
    {
        if (!active)
            return;
        PointLabeled l = new PointLabeled(position, color, 0, name);
        if (Points.ContainsKey(name))
            Points[name] = l;
        else
            Points.Add(name, l);
    }

    public static void SetPoint3D(string name, Vector3 position, Color color)
    {
        if (!active)
            return;
        Point3DLabeled l = new Point3DLabeled(position, color, name);
        if (Points3D.ContainsKey(name))
            Points3D[name] = l;
        else
            Points3D.Add(name, l);
    }
    public static void SetLine3D(string name, Vector3 start, Vector3 end, Color color)
    {
        if (!active)
            return;
        Line3DLabeled l = new Line3DLabeled(start, end, color, name);
        if (Lines3D.ContainsKey(name))
            Lines3D[name] = l;
        else
            Lines3D.Add(name, l);
    }

    /// <summary>
    /// Removal is also ignored while inactive, so shapes set earlier stay until the overlay is
    /// active again.
    /// </summary>
    public static void RemoveLine(string name)
    {
        if (!active)
            return;
        Lines.Remove(name);
    }
    public static void RemoveBox(string name)
    {
        if (!active)
            return;
        Boxes.Remove(name);
    }
    public static void RemovePoint(string name)
    {
        if (!active)
            return;
        Points.Remove(name);
    }
    public static void RemovePoint3D(string name)
    {
        if (!active)
            return;
        Points3D.Remove(name);
    }
    public static void RemoveLine3D(string name)
    {
        if (!active)
            return;
        Lines3D.Remove(name);
    }

    /// <summary>
    /// Base for all watches: name, visibility, row in the sorted list, and the static selection
    /// shared by every watch.
    /// </summary>
    public abstract class xWatch
    {
        public string Name { get; private set; }
        public bool Visible = true;
        public bool Editable = true;

        public virtual bool DrawsSlider { get { return false; } }
        public virtual float SliderValue { get { return 0; } }
        public bool LoadedFromRegistry { get; protected set; }
        /// <summary>
        /// Text after the first '.', so "player.Speed" gives "Speed"; a name without a dot is
        /// returned whole.
        /// </summary>
        public string FriendlyName { get { return Name.Substring(Name.IndexOf('.') + 1); } }

        /// <summary>
        /// Row in WatchesSorted, or -1 while hidden.
        /// </summary>
        public int SortedIndex;
        /// <summary>
        /// A row number, not a watch; after a re-sort the selection stays on the same row.
        /// </summary>
        public static int editIndex = -1;

        public abstract Type Type { get; }
        protected abstract string valueString();
        public abstract void UpdateValue();
        public abstract void TryLoadReg();
        protected abstract void loadFromReg(object obj);

        protected bool wantsToloadFromReg;
        public xWatch(string Name, bool loadRegistry)
        {
            wantsToloadFromReg = loadRegistry;
            this.Name = Name;
            // Visibility is decided once at construction and again whenever HideWatch or ShowWatch
            // runs; before Initialize the pattern lists are empty, so new watches start visible.
            checkWatchVisible(this);
        }

        public override string ToString()
        {
            // The selected watch is marked by upper-casing its name.
            if (editIndex == SortedIndex)
                return Name.ToUpper() + " : " + valueString();
            return Name + " : " + valueString();
        }

        public abstract void EditAdd();
        public abstract void EditSubtract();

        /// <summary>
        /// Only string watches use typed characters; the other types ignore them.
        /// </summary>
        public virtual void EditChar(char c)
        {

        }
    }
    public abstract class xWatchT<T> : xWatch where T: IEquatable<T>
    {
        TEvent Set;
        TReturnEvent Get;
        protected T val;

        /// <summary>
        /// Reads come from the getter when one is bound, else from the stored value. Writes store
        /// the value, forward it to Set and save to the registry once the watch has loaded from it.
        /// </summary>
        public T Value 
        { 
            get 
            {
                if (Get != null)
                    return Get.Invoke();
                return val;
            }
            set
            {
                val = value;
                if(Set != null)
                    Set.Invoke(value);
                // The loaded check keeps the constructor's first assignment from overwriting a
                // stored value before TryLoadReg reads it.
                if (wantsToloadFromReg && LoadedFromRegistry)
                    saveToReg(regKeyWatches);
            }
        }
        public T Default { get; private set; }

        public override Type Type { get { return typeof(T); } }
        public delegate void TEvent(T value);
        public delegate T TReturnEvent();
        /// <summary>
        /// The initial value is assigned before TryLoadReg, so a stored value wins, while Default
        /// keeps the value given here.
        /// </summary>
        protected xWatchT(string name, T Value, bool saveLoadToRegistry = false)
            : base(name, saveLoadToRegistry)
        {
            this.Value = Value;
            Default = Value;
            TryLoadReg();
        }
        /// <summary>
        /// UpdateValue and Default run before the delegates are attached, so Default is default(T)
        /// here. TryLoadReg runs after them, so a stored value is pushed through Set into the
        /// watched member.
        /// </summary>
        public xWatchT(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, saveLoadToRegistry)
        {
            UpdateValue();
            Default = Value;
            SetEvents(Get, Set);
            TryLoadReg();
        }

        public  void SetEvents(TReturnEvent Get, TEvent Set)
        {
            this.Get = Get;
            this.Set = Set;
        }

        /// <summary>
        /// Loads at most once, only when registry saving was requested and the key is open; a
        /// missing value reaches loadFromReg as null, which the subclasses ignore.
        /// </summary>
        public override void TryLoadReg()
        {
            if (wantsToloadFromReg && !LoadedFromRegistry && regKeyWatches != null)
            {
                loadFromReg(regKeyWatches.GetValue(Name));
                LoadedFromRegistry = true;
            }
        }

        protected override string valueString()
        {
            if (Value == null)
                return "NULL";
            return Value.ToString();
        }
        public override void UpdateValue()
        {
            if (Get != null)
            {
                T value = Get.Invoke();
                // Compared boxed with the kept value (reading Value would call the getter again),
                // so only a changed value is kept and saved, without being set back.
                if (!object.Equals(val, value))
                {
                    val = value;
                    if (LoadedFromRegistry)
                        saveToReg(regKeyWatches);
                }
            }
        }
        /// <summary>
        /// Stores the value's ToString form; subclasses override this where parsing needs a fixed
        /// format.
        /// </summary>
        protected virtual void saveToReg(RegistryKey key)
        {
            if(!object.Equals(Value, null))
                key.SetValue(Name, Value.ToString());
        }
        protected abstract T editAdd();
        /// <summary>
        /// Goes through the Value setter so edits reach Set and the registry.
        /// </summary>
        public override void EditAdd()
        {
            Value = editAdd();
        }
        protected abstract T editSubtract();
        public override void EditSubtract()
        {
            Value = editSubtract();
        }
    }

    /// <summary>
    /// String watch: Right replaces the text with InputText, Left clears it, and typed characters
    /// edit it directly while selected.
    /// </summary>
    public class xWatchString : xWatchT<string>
    {
        internal xWatchString(string name, string Value, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { }

        internal xWatchString(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { }
        public override void EditChar(char c)
        {
            string value = Value;
            if (c == 8) // Backspace
            {
                if (value.Length > 0)
                value = value.Substring(0, value.Length - 1);
            }
            else if (!char.IsControl(c))
                value += c.ToString();
            Value = value;
        }
        protected override string editAdd()
        {
            return InputText;
        }
        protected override string editSubtract()
        {
            return "";
        }

        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            Value = obj.ToString();
        }
        public static implicit operator string(xWatchString Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Float watch whose slider and edit step come from min and max: with range 0 to 10, value 5
    /// fills half the slider and each edit step is 0.02. With min equal to max there is no slider
    /// and edits do not change the value; nothing clamps the value to the range.
    /// </summary>
    public class xWatchFloat : xWatchT<float>
    {
        public static float IncreasePerFrame = 0.002f;

        public float min;
        public float max;
        public string valueFormat;
        public override bool DrawsSlider { get { return min != max; } }
        public override float SliderValue { get { return Value / (max - min); } }
        public xWatchFloat(string name, float Value, float min = 0, float max = 0, string valueFormat = "0.000", bool saveLoadToRegistry = false) 
            : base(name, Value, saveLoadToRegistry)
        { this.min = min; this.max = max; this.valueFormat = valueFormat; }
        public xWatchFloat(string name, TReturnEvent Get, float min = 0, float max = 0, string valueFormat = "0.000", TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry)
        { this.min = min; this.max = max; this.valueFormat = valueFormat; }

        protected override string valueString()
        {
            return Value.ToString(valueFormat);
        }
        protected override float editAdd()
        {
            return Value + (max - min) * IncreasePerFrame;
        }
        protected override float editSubtract()
        {
            return Value - (max - min) * IncreasePerFrame;
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            // Invariant culture matches the format saveToReg writes.
            Value = Convert.ToSingle(obj, System.Globalization.CultureInfo.InvariantCulture);
        }
        protected override void saveToReg(RegistryKey key)
        {
            key.SetValue(Name, Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        public static implicit operator float(xWatchFloat Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Int watch; the edit step is 0.3% of the range but at least 1, so range 1000 steps by 3 and
    /// range 100 by 1.
    /// </summary>
    public class xWatchInt : xWatchT<int>
    {
        public static float IncreasePerFrame = 0.003f;

        public int min;
        public int max;
        public override bool DrawsSlider { get { return min != max; } }
        public override float SliderValue { get { return Value / (float)(max - min); } }
        public xWatchInt(string name, int Value, int min = 0, int max = 0, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry)
        { this.min = min; this.max = max; }
        public xWatchInt(string name, TReturnEvent Get, int min = 0, int max = 0, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry)
        { this.min = min; this.max = max; }

        protected override int editAdd()
        {
            return Value + Math.Max(1, (int)((max - min) * IncreasePerFrame));
        }
        protected override int editSubtract()
        {
            return Value - Math.Max(1, (int)((max - min) * IncreasePerFrame));
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            // Reads back the default ToString form written by the base saveToReg.
            Value = Convert.ToInt32(obj);
        }
        public static implicit operator int(xWatchInt Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Byte watch with a fixed 0 to 255 slider; steps of 1 wrap at the ends in the default
    /// unchecked context, 255 + 1 giving 0.
    /// </summary>
    public class xWatchByte : xWatchT<byte>
    {
        public override bool DrawsSlider { get { return true; } }
        public override float SliderValue { get { return Value / 255.0f; } }
        public xWatchByte(string name, byte Value, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { }
        public xWatchByte(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { }

        protected override byte editAdd()
        {
            return (byte)(Value + 1);
        }
        protected override byte editSubtract()
        {
            return (byte)(Value - 1);
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            // Clamped before the cast so an out-of-range stored number cannot wrap.
            Value = (byte)MathHelper.Clamp(Convert.ToInt32(obj), 0, 255);
        }
    }
    /// <summary>
    /// Bool watch stored as 1 or 0 and read back as any nonzero number meaning true.
    /// </summary>
    public class xWatchBool : xWatchT<bool>
    {
        public xWatchBool(string name, bool Value, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { }
        public xWatchBool(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { }
        protected override bool editAdd()
        {
            return true;
        }
        protected override bool editSubtract()
        {
            return false;
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            Value = Convert.ToInt16(obj) != 0;
        }
        protected override void saveToReg(RegistryKey key)
        {
            key.SetValue(Name, (Value ? 1 : 0));
        }
        public static implicit operator bool(xWatchBool Var)
        {
            return Var.Value;
        }
    }

    /// <summary>
    /// Point watch: edits move both coordinates by 1, and the registry form is "X Y"; any other
    /// part count is ignored on load.
    /// </summary>
    public class xWatchPoint : xWatchT<Point>
    {
        public xWatchPoint(string name, Point Value, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { }
        public xWatchPoint(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { }
        protected override Point editAdd()
        {
            Point returnM = Value;
            returnM.X++;
            returnM.Y++;
            return returnM;
        }
        protected override Point editSubtract()
        {
            Point returnM = Value;
            returnM.X--;
            returnM.Y--;
            return returnM;
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            string[] split = obj.ToString().Split(' ');
            if (split.Length != 2)
                return;
            Value = new Point(Convert.ToInt32(split[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(split[1], System.Globalization.CultureInfo.InvariantCulture));
        }
        protected override void saveToReg(RegistryKey key)
        {
            if (!object.Equals(Value, null))
                key.SetValue(Name, Value.X + " " + Value.Y);
        }
        public static implicit operator Point(xWatchPoint Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Vector2 watch: edits add or subtract 0.003 on both components, independent of any range.
    /// Watch and WatchDynamic pass their own format, null by default, so the "0.00" default applies
    /// only when constructed directly.
    /// </summary>
    public class xWatchVector2 : xWatchT<Vector2>
    {
        public static float IncreasePerFrame = 0.003f;
        public string valueFormat;
        public xWatchVector2(string name, Vector2 Value, string valueFormat = "0.00", bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { this.valueFormat = valueFormat; }
        public xWatchVector2(string name, TReturnEvent Get, string valueFormat = "0.00", TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { this.valueFormat = valueFormat; }

        protected override string valueString()
        {
            return Value.X.ToString(valueFormat) + ", " + Value.Y.ToString(valueFormat);
        }
        protected override Vector2 editAdd()
        {
            return Value + new Vector2(IncreasePerFrame);
        }
        protected override Vector2 editSubtract()
        {
            return Value - new Vector2(IncreasePerFrame);
        }

        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            string[] split = obj.ToString().Split(' ');
            if (split.Length != 2)
                return;
            // Both parts use invariant culture to match saveToReg.
            Value = new Vector2(Convert.ToSingle(split[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(split[1], System.Globalization.CultureInfo.InvariantCulture));
        }

        protected override void saveToReg(RegistryKey key)
        {
            key.SetValue(Name, Value.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Value.Y.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static implicit operator Vector2(xWatchVector2 Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Vector3 watch with the same step and format rules as the Vector2 watch, stored as three
    /// space-separated invariant numbers.
    /// </summary>
    public class xWatchVector3 : xWatchT<Vector3>
    {
        public static float IncreasePerFrame = 0.003f;
        public string valueFormat;
        public xWatchVector3(string name, Vector3 Value, string valueFormat = "0.00", bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { this.valueFormat = valueFormat; }
        public xWatchVector3(string name, TReturnEvent Get, string valueFormat = "0.00", TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { this.valueFormat = valueFormat; }

        protected override string valueString()
        {
            return Value.X.ToString(valueFormat) + ", " + Value.Y.ToString(valueFormat) + ", " + Value.Z.ToString(valueFormat);
        }
        protected override Vector3 editAdd()
        {
            return Value + new Vector3(IncreasePerFrame);
        }
        protected override Vector3 editSubtract()
        {
            return Value - new Vector3(IncreasePerFrame);
        }

        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            string[] split = obj.ToString().Split(' ');
            if (split.Length != 3)
                return;
            Value = new Vector3(Convert.ToSingle(split[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToSingle(split[1], System.Globalization.CultureInfo.InvariantCulture),
                Convert.ToSingle(split[2], System.Globalization.CultureInfo.InvariantCulture));
        }

        protected override void saveToReg(RegistryKey key)
        {
            key.SetValue(Name, Value.X.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Value.Y.ToString(System.Globalization.CultureInfo.InvariantCulture) + " " + Value.Z.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        public static implicit operator Vector3(xWatchVector3 Var)
        {
            return Var.Value;
        }
    }
    /// <summary>
    /// Same editing and "X Y" registry scheme as the Point watch.
    /// </summary>
    public class xWatchPoint2 : xWatchT<Point2>
    {
        public xWatchPoint2(string name, Point2 Value, bool saveLoadToRegistry = false)
            : base(name, Value, saveLoadToRegistry) { }
        public xWatchPoint2(string name, TReturnEvent Get, TEvent Set = null, bool saveLoadToRegistry = false)
            : base(name, Get, Set, saveLoadToRegistry) { }
        protected override Point2 editAdd()
        {
            Point2 returnM = Value;
            returnM.X++;
            returnM.Y++;
            return returnM;
        }
        protected override Point2 editSubtract()
        {
            Point2 returnM = Value;
            returnM.X--;
            returnM.Y--;
            return returnM;
        }
        protected override void loadFromReg(object obj)
        {
            if (obj == null)
                return;
            string[] split = obj.ToString().Split(' ');
            if (split.Length != 2)
                return;
            Value = new Point2(Convert.ToInt32(split[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToInt32(split[1], System.Globalization.CultureInfo.InvariantCulture));
        }
        protected override void saveToReg(RegistryKey key)
        {
            if (!object.Equals(Value, null))
                key.SetValue(Name, Value.X + " " + Value.Y);
        }
        public static implicit operator Point2(xWatchPoint2 Var)
        {
            return Var.Value;
        }
    }
}
