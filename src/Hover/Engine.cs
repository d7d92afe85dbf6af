/*
 * Runs the game as an XNA-style Game subclass whose static fields (camera, score, textures,
 * artifact tables, name and highscore flags) are read and written by other classes through
 * Engine.S and the statics. LoadContent builds the particle systems, the player, the music and the
 * first level. Update then handles input, eases the camera, scores depth, unlocks artifacts and
 * edits the player name. Draw renders a world pass and then a screen-space pass into a fixed-size
 * render target that the bloom component is given. Two background workers poll the submitScore and
 * fetchScore flags every 150 ms, talk to the highscore server over HTTP, and hand results back
 * through string fields and a locked message list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.ComponentModel;
using System.Threading;
using System.Text.RegularExpressions;
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;

namespace Hover
{
    class Engine : Game
    {
        /// <summary>
        /// Internal resolution everything is drawn at; Scale divides the viewport size by it, so a
        /// 1024 by 520 viewport gives a scale of 2 by 2.
        /// </summary>
        public static Point2 GameRes = new Point2(512, 260);
        /// <summary>
        /// Also the row height used to turn depth into score in Update.
        /// </summary>
        public const int TileSize = 32;
        public const bool PixelClampPositions = false;

        public static bool TEST = false;
        public static Random Rnd = new Random();

        /// <summary>
        /// Volume given to each instance PlaySound creates; the music instance keeps its default
        /// volume.
        /// </summary>
        public float sfxVolume = 0.2f;

        /// <summary>
        /// Set first thing in the constructor; PlaySound, Explode and other static helpers reach
        /// instance state through it, so they cannot run before construction.
        /// </summary>
        public static Engine S;
        /// <summary>
        /// Reset to 0 by StartLevel; Draw shows the ship sprite and runs its smoke and spark
        /// emitters only while this is below 3.
        /// </summary>
        public static int shipDamage = 0;
        /// <summary>
        /// Read fresh from the viewport on each access, so it follows window resizes and fullscreen
        /// toggles.
        /// </summary>
        public static Vector2 Res { get { return new Vector2(graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height); } }
        public static Vector2 Scale { get { return Res / GameRes; } }

        public static GraphicsDeviceManager graphics;
        public static SpriteBatch sb;
        public static Vector2 CamPos;
        public static int Score = 0;
        /// <summary>
        /// Holds the GameTime of the latest Update for code that has no parameter for it.
        /// </summary>
        public static GameTime gt;

        public static Texture2D Pixel;
        public static Texture2D Spritesheet;
        public static Texture2D Tile1;
        public static Texture2D Logo;
        public static Texture2D bars;
        public static SpriteFont font1, font2;

        /// <summary>
        /// Shown on screen and edited with F2; GetName strips it before it goes into server
        /// queries.
        /// </summary>
        public static string SetName = System.Environment.MachineName;
        public static string Version = "1.04";
        /// <summary>
        /// Sent to the server with stats requests and score submissions.
        /// </summary>
        public static int VersionHS = 4;
        public static bool editingName = false;

        /// <summary>
        /// Replaced by a fresh instance in Update whenever it stops while not muted, which also
        /// restarts the track after it ends.
        /// </summary>
        SoundEffectInstance music;
        bool mute = false;

        #region Game World
        /// <summary>
        /// Holds the Player added in LoadContent; each entry is updated and drawn every frame.
        /// </summary>
        List<Sprite> actors = new List<Sprite>();
        Level level;
        Vector2 camTarg = new Vector2();

        BackgroundWorker fetchWorker;
        BackgroundWorker submitWorker;
        /// <summary>
        /// Fraction of the remaining distance the camera moves per update; 0 at level start keeps
        /// the camera still until the player moves.
        /// </summary>
        float camInertia = 0.00f;
        /// <summary>
        /// Added to camInertia each update after growing by 10%; from 0.00001 the sum reaches the
        /// 0.07 target after about 68 updates.
        /// </summary>
        float camInertiaBuildup = camInertiaBuildupStart;
        const float camInertiaTarget = 0.07f;
        const float camInertiaBuildupStart = 0.00001f;
        /// <summary>
        /// highscore holds ranks 1 to 5 and highscore2 the rest; both are rebuilt by the fetch
        /// worker and read by Draw.
        /// </summary>
        string highscore = "";
        string highscore2 = "";
        string highscoreper = "";
        /// <summary>
        /// Replaced by the fetch worker; Draw reads entries 1 to 6 as totals, with entries 1 and 4
        /// formatted as seconds.
        /// </summary>
        string[] hsStats = new string[7];
        bool camStart = false;
        /// <summary>
        /// Becomes true once the player passes the third row and stays so until StartLevel,
        /// switching the camera to follow from closer above.
        /// </summary>
        bool camDown = false;
        bool showHelp = false;
        /// <summary>
        /// Frames left for the F1 hint; any movement or F1 sets it to 0.
        /// </summary>
        int showStartup = 350;
        public bool friend = true;
        /// <summary>
        /// World position where the stranded companion sprite is drawn.
        /// </summary>
        public Vector2 friendPos = new Vector2(340, 167);
        /// <summary>
        /// Consecutive updates spent pushing left at the top-left edge; reaching 201 unlocks
        /// artifact 14.
        /// </summary>
        int mapquest = 0;
        /// <summary>
        /// Set once the player has been below Y 700; coming back up to the surface then unlocks
        /// artifact 15.
        /// </summary>
        bool ringDepth = false;

        /// <summary>
        /// Last depth row already paid out; starting at 4 means Update adds increments only past
        /// row 4.
        /// </summary>
        int lastScoreRow = 4;

        /// <summary>
        /// Set by StartLevel; Update ignores movement for camera start during the first 50 ms after
        /// it.
        /// </summary>
        public static DateTime gameStartTime;
        public static TimeSpan lastGameLength;

        /// <summary>
        /// Frames left on the current companion line; chatIndex selects the line in helpTexts.
        /// </summary>
        int chatTime = 20;
        public int chatIndex = 0;

        /// <summary>
        /// Sprite-sheet source rectangles for the 16 artifacts, matched by index with
        /// artifactNames, artifactComments, artifactDepths and artifactsFound.
        /// </summary>
        public static Rectangle[] artifactRects = new Rectangle[]{new Rectangle(80, 192, 16, 16), new Rectangle(96, 192, 16, 16), new Rectangle(112, 192, 16, 16),
            new Rectangle(128, 192, 16, 16), new Rectangle(144, 192, 16, 16), new Rectangle(80, 208, 16, 16), new Rectangle(96, 208, 16, 16),
            new Rectangle(112, 208, 16, 16), new Rectangle(128, 208, 16, 16), new Rectangle(144, 208, 16, 16), new Rectangle(160, 192, 16, 16),
            new Rectangle(160, 208, 16, 16), new Rectangle(176, 208, 16, 16), new Rectangle(192, 208, 16, 16), new Rectangle(208, 208, 16, 16),
            new Rectangle(240, 240, 16, 16)};
        public static string[] artifactNames = new string[]{"Alien Skeleton", "Neil Armstrongs Flag", "UFO",
            "Alien Head", "Lunar Lander", "Holy Grail", "Achilles Heel", "Schrodingers Box", "Scepter", "Top Secret Gravity Weapon", "The Cake", 
            "Heartless Bastard", "Jennys Loveletter", "Ship Computer", "Treasure Map", "Giant Diamond Ring"};
        /// <summary>
        /// One list of possible remarks per artifact; UnlockArtifact picks one at random.
        /// </summary>
        public static List<string>[] artifactComments = new List<string>[]{
            new List<string>(){"This is proof of life in outer space!", "I can't I'm the one to make this discovery", "Looks like a monkey, that means... wait..", "A small step for man..", "It says 'made in china'", "'property of ridley scott'"},
            new List<string>(){"The original stale flag, and here I thought it was a hoax", "A small step for man..", "I still don't believe they went to the moon", "It looked bigger on tv", "One giant step for ME!", "To think they actually did go to the moon", "It's still hard", "Can't.. bend...", "100% titanium", "But I liked that conspiracy theory!"},
            new List<string>(){"I wonder what technology lies inside", "I guess aliens are small", "I wonder if this is remote control", "It says 'uses AAA batteries", "Area 51 must have hid this here!", "Aliens must be tiny"},
            new List<string>(){"It's still warm!", "Who said aliens are green?", "Where did the body go?", "I know what I'm wearing for holloween", "Looks fake"},
            new List<string>(){"I've always wanted one of these", "The battery is dead", "I'm taking this home", "'batteries not included'", "It's built with legos!", "I'm gonna sell this on ebay"},
            new List<string>(){"Ah so this is where it was! No wonder nobody ever found it before", "Now to find some water", "Lets see if this works.. now where are some spikes", "Up yours Indiana!", "I'm gonna be rich"},
            new List<string>(){"How did this even get here?", "A heel? Seriously how could this save the world?", "You'd think this would be rotten by now", "Who would chop this off?", "If found, return to achilles at 1-800-CANTTOUCHTHIS"},
            new List<string>(){"I wonder whats inside", "I always wanted a cat, or did I?", "Do you think it's still alive?", "I found the box, and didn't!", "I finally get to open it!"},
            new List<string>(){"Seems to lead to a secret place, dropped by Anubis. wait what?", "Controls life and death", "Need to keep the robot locked to bring the plasma to city of gold", "Seems out of this world!"},
            new List<string>(){"This secret weapon seems out of this world! It may very well be humanities last hope!", "I should really try the PFG game", "Looks a lot like a portal gun"},
            new List<string>(){"It wasn't a lie after all", "I don't even like whipped cream", "Did you think it was a lie?", "I can't even eat gluten", "I'm vegan"},
            new List<string>(){"He got what was coming to him", "Shut up", "I know the rest..", "Rest in pieces", "Die already", "I've heard this before", "Stop talking!", "Drama queen!"},
            new List<string>(){"I promise I won't read it", "I didn't know we had a pen onboard", "Who is Jenny?", "It's not for me?"},
            new List<string>(){"Maybe this is why the ship crashes", "It's the ships computer", "Wierd that its just one glowing red dot", "It was supposed to fly our ship for us", "We called it HAL"},
            new List<string>(){"I guess it's for people who get lost easily", "It's supposed to lead to a treasure", "I completed the mapquest, woho!", "It says 'just go down already!'", "Oh look there was something there!", "There really wasn't anything over there"},
            new List<string>(){"I came back for this!", "Taken from the set of the titanic movie", "Gotta sell this fast before they discover the moon to be 98% dimond"}};
        /// <summary>
        /// Sized from artifactRects and never cleared by StartLevel, so finds persist across levels
        /// for the life of the process.
        /// </summary>
        public static bool[] artifactsFound = new bool[Engine.artifactRects.Length];
        public static int[] artifactDepths = new int[]{15, 25, 40, 65, 85, 100, 140, 200, 300, 400, 2000, 10000, 11000, 12000, 13000, 14000};
        /// <summary>
        /// Frames left for the ARTIFACT FOUND banner, counted down in Draw; artifactIDlast picks
        /// the sprite it shows.
        /// </summary>
        public static int artifactTime = 0;
        public static int artifactIDlast = 0;
        /// <summary>
        /// An out-of-range id does nothing. Otherwise the artifact is marked found, a random remark
        /// runs for 200 frames and the banner for 300. Ids 0 to 9 add (id + 1) * 10 points, so id 9
        /// gives 100, and ids 10 to 15 add none. Nothing stops a repeat unlock, which would pay
        /// again, so the callers here check artifactsFound first.
        /// </summary>
        public static void UnlockArtifact(int id)
        {
            if (id < 0 || id >= Engine.artifactNames.Length) return;
            artifactsFound[id] = true;
            PlaySound("artifact");
            commentText = Engine.artifactComments[id][Rnd.Next(Engine.artifactComments[id].Count)];
            commentTime = 200;
            artifactTitle = Engine.artifactNames[id];
            artifactTime = 300;
            artifactIDlast = id;
            if (id <= 9) Score += (id + 1) * 10;
        }

        /// <summary>
        /// Updates left before eExplosion stops spawning; Explode sets it to 20.
        /// </summary>
        public int explodeTime = 0;
        /// <summary>
        /// While positive, Update counts it down, keeps the ship explosion emitter on and plays a
        /// bomb sound on about one update in ten.
        /// </summary>
        public static int shipExplode = 0;

        public static string artifactTitle;
        /// <summary>
        /// Frames left for the remark above the player, counted down in Draw.
        /// </summary>
        public static int commentTime = 0;
        public static string commentText;

        /// <summary>
        /// Lines the companion speaks in order, one per 140 frames; empty entries draw nothing
        /// visible and skip the talk sound, acting as pauses.
        /// </summary>
        public static string[] helpTexts = new string[] { "help...", "what happened?", "it.. it must have " +
            "something to do with that hole... ",
            "you must go deep down and get the artifacts", "I fear it's all lost already", "we were earths last hope",
            "so... cold...",
            "", "", "", "", "", "", "", "", "",
            "", "", "", "", "", "", "", "", "", "", "", "", 
            "*grumble*", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
            "", "", "I'm still alive", "Have you found anything to eat?", "", "", "", "", "",
            "Tell Jenny I...", "that I...", "I..."
        };
        #endregion

        #region Particles
        /// <summary>
        /// Scene target at GameRes size, created in LoadContent because the graphics device is not
        /// ready in the constructor.
        /// </summary>
        RenderTarget2D target;
        List<Particle2DSystem> particles = new List<Particle2DSystem>();
        Particle2DSystem pSmoke, pExplosion;
        public Emitter2D eSmoke1, eSmoke2, eExplosion, eShipMiniExpl, eShipExpl;
        #endregion

        /// <summary>
        /// msgs is the game thread's copy of msgsThreaded for this frame. hsFail counts fetch
        /// passes that threw since the last success: above 20 the death screen shows an error, and
        /// stats show only at 0.
        /// </summary>
        private List<OnlineMessage> msgs = new List<OnlineMessage>(); int hsFail = 0;
        private List<OnlineMessage> msgsThreaded = new List<OnlineMessage>();
        #region Bloom
        /// <summary>
        /// Added to Components, so base.Draw draws it after the scene has been rendered into
        /// target.
        /// </summary>
        BloomComponent bloom;

        #endregion

        /// <summary>
        /// S is set before anything that may use it, and the device manager must exist before
        /// ToggleFullscreen sets back-buffer sizes. If the window starts bordered, that first call
        /// switches to borderless fullscreen. Both workers start here and loop forever; fetchScore
        /// starts true, so a fetch begins before content loads. target is still null at this point,
        /// and LoadContent hands the real target to bloom.
        /// </summary>
        public Engine()
        {
            S = this;

            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Data";
            Window.AllowUserResizing = true;
            IsMouseVisible = true;
            ToggleFullscreen();

            fetchWorker = new BackgroundWorker();
            fetchWorker.DoWork += new DoWorkEventHandler(fetchHighscores);
            fetchWorker.RunWorkerAsync();
            submitWorker = new BackgroundWorker();
            submitWorker.DoWork += new DoWorkEventHandler(submitHighscores);
            submitWorker.RunWorkerAsync();

            bloom = new BloomComponent(this);
            bloom.sceneRenderTarget = target;
            Components.Add(bloom);

            bloom.Settings = new BloomSettings(null,
                0.50f, 2, 1.00f, 1, 1, 1);
        }

        /// <summary>
        /// The SpriteBatch is made here because the device exists by now, and base.Initialize goes
        /// on to call LoadContent, which needs sb.
        /// </summary>
        protected override void Initialize()
        {
            sb = new SpriteBatch(GraphicsDevice);
            base.Initialize();
        }

        protected override void LoadContent()
        {
            target = new RenderTarget2D(graphics.GraphicsDevice, GameRes.X, GameRes.Y);
            bloom.sceneRenderTarget = target;

            // Must run before the Data.Font and Data.Sfx lookups below.
            Data.LoadAll(Content);
            Spritesheet = Content.Load<Texture2D>("Textures/sprites");
            Tile1 = Content.Load<Texture2D>("Textures/tile1");
            Logo = Content.Load<Texture2D>("Textures/logo");
            bars = Content.Load<Texture2D>("Textures/bars");
            // A 1 by 1 white texture that is scaled and tinted to draw filled rectangles and the
            // fuel bar.
            Pixel = new Texture2D(graphics.GraphicsDevice, 1, 1);
            Pixel.SetData(new[] { Color.White });

            font1 = Data.Font["font1"];
            font2 = Data.Font["font2"];

            #region Particles
            pSmoke = new Particle2DSystem("Textures/sprites");
            particles.Add(pSmoke);
            pSmoke.OnInitializeParticle += delegate(Particle2D p)
            {
                // Picks one of four 13 by 13 frames along the row at y 51: x 0, 13, 26 or 39.
                p.TexSource = new Rectangle(Rnd.Next(4) * 13, 51, 13, 13);
                p.Color = Color.White;
            };
            pSmoke.OnUpdateParticle += delegate(Particle2D p)
            {
                // Each update darkens the particle by 1 in all four channels. The check stops the
                // byte from wrapping from 0 to 255, so a fully faded particle stays invisible.
                byte o = p.Color.R;
                if (o >= 1)
                    o -= 1;
                p.Color = new Color(o, o, o, o);
            };
            eSmoke1 = new Emitter2D();
            eSmoke2 = new Emitter2D();
            pSmoke.Emitters.Add(eSmoke1);
            pSmoke.Emitters.Add(eSmoke2);
            eSmoke1.EmitterPosition = new Vector2(447, 144);
            eSmoke2.EmitterPosition = new Vector2(463, 129);
            eSmoke2.LifeTimeMin = eSmoke1.LifeTimeMin =3;
            eSmoke2.LifeTimeMax = eSmoke1.LifeTimeMax = 5;
            eSmoke2.VelocityMin = eSmoke1.VelocityMin = new Vector2(-0.2f, -0.6f);
            eSmoke2.VelocityMax = eSmoke1.VelocityMax = new Vector2(0.2f, -0.1f);
            eSmoke2.SpawnPerSecond = eSmoke1.SpawnPerSecond = 50;

            pExplosion = new Particle2DSystem("Textures/sprites");
            particles.Add(pExplosion);
            pExplosion.OnInitializeParticle += delegate(Particle2D p)
            {
                // Each explosion particle starts up to 5 pixels off the emitter in each axis.
                p.Position = new Vector2(p.Position.X + (float)Rnd.NextDouble() * 10 - 5, p.Position.Y + (float)Rnd.NextDouble() * 10 - 5);
                p.TexSource = new Rectangle(176, 192, 16, 16);
                // Every spark re-rolls its emitter's rate to between 0.2 and 3.2 per second, so
                // the sparks on the ship come at irregular intervals.
                if (p.Emitter == eShipMiniExpl)
                    eShipMiniExpl.SpawnPerSecond = (float)Rnd.NextDouble() * 3.0f + 0.2f;
                // Ship explosion particles get a further offset of up to 30, spreading them over
                // about 70 pixels.
                if (p.Emitter == eShipExpl)
                    p.Position = new Vector2(p.Position.X + (float)Rnd.NextDouble() * 60 - 30, p.Position.Y + (float)Rnd.NextDouble() * 60 - 30);
            };
            pExplosion.OnUpdateParticle += delegate(Particle2D p)
            {
                // The frame follows Life: 208 at 0.2 and above, 192 below 0.2 and 176 below 0.1,
                // so a particle spawned with a life of 0.3 steps through all three as its life
                // falls.
                if(p.Life < 0.1f) p.TexSource = new Rectangle(176, 192, 16, 16);
                else if (p.Life < 0.2f) p.TexSource = new Rectangle(192, 192, 16, 16);
                else p.TexSource = new Rectangle(208, 192, 16, 16);

            };
            eExplosion = new Emitter2D();
            pExplosion.Emitters.Add(eExplosion);
            eExplosion.LifeTimeMax = eExplosion.LifeTimeMin = 0.3f;
            eExplosion.SpawnPerSecond = 25f;
            // Stays off until Explode turns it on, and Update turns it off again.
            eExplosion.SpawnEnable = false;
            eExplosion.VelocityMin = new Vector2(-0.1f, -0.1f);
            eExplosion.VelocityMax = new Vector2(0.1f, 0.1f);
            eShipMiniExpl = new Emitter2D();
            pExplosion.Emitters.Add(eShipMiniExpl);
            eShipMiniExpl.EmitterPosition = new Vector2(442, 141);
            eShipMiniExpl.LifeTimeMax = eShipMiniExpl.LifeTimeMin = 0.3f;
            // On from the start; Draw turns it off once shipDamage reaches 3.
            eShipMiniExpl.SpawnEnable = true;
            eShipMiniExpl.SpawnPerSecond = 1.5f;
            eShipMiniExpl.VelocityMin = eExplosion.VelocityMin;
            eShipMiniExpl.VelocityMax = eExplosion.VelocityMax;
            eShipExpl = new Emitter2D();
            pExplosion.Emitters.Add(eShipExpl);
            eShipExpl.SpawnEnable = false;
            eShipExpl.SpawnPerSecond = 300;
            eShipExpl.EmitterPosition = new Vector2(468, 154);
            eShipExpl.LifeTimeMax = eShipExpl.LifeTimeMin = 0.3f;
            eShipExpl.VelocityMin = new Vector2(-0.1f, -0.1f);
            eShipExpl.VelocityMax = new Vector2(0.1f, 0.1f);

            // Each system loads its texture from the content manager before the warm-up runs.
            foreach (Particle2DSystem p in particles)
                p.LoadContent(Content);

            // Warm-up of 200 steps of 0.016 s, about 3.2 seconds of simulation, so smoke is
            // already rising on the first frame.
            for (int i = 0; i < 200; i++)
                foreach (Particle2DSystem p in particles)
                    p.Update(0.016f);
            #endregion

            #region Game World
            // StartLevel calls Player.S.Start, so the player has to be created first.
            actors.Add(new Player());

            music = Data.Sfx["gravity"].CreateInstance();
            music.Play(); 

            // Runs last in the world setup, after music and the player exist.
            StartLevel();
            #endregion

            base.LoadContent();
        }

        /// <summary>
        /// A seed of 0 means choose a random one. Resets the per-run state (camera, score, chat,
        /// timers, ship damage, falling blocks), but leaves artifactsFound and the name alone.
        /// </summary>
        public void StartLevel(int seed = 0)
        {
            if(seed == 0)
                seed = Rnd.Next();
            // Level.S used throughout Update and Draw refers to the level in play.
            level = new Level(seed);
            Player.S.Start();
            Score = 0;

            camInertia = 0.00f;
            camInertiaBuildup = camInertiaBuildupStart;
            // Camera begins 50 pixels above the origin and, with inertia 0, holds there until the
            // player moves.
            CamPos = new Vector2(0, -50);
            camStart = false;
            camDown = false;
            chatIndex = 0;
            chatTime = 20;
            lastScoreRow = 4;
            // Read by Update to keep the camera still during the first 50 ms after a start or
            // restart.
            gameStartTime = DateTime.Now;
            shipDamage = 0;
            ringDepth = false;
            commentTime = artifactTime = 0;

            Block.FallingList.Clear();
        }

        /// <summary>
        /// Loops forever on its worker thread, waking every 150 ms but working only while
        /// fetchScore is set. Each pass makes three requests: the top list, the personal best, and
        /// the stats with messages. Any exception increments hsFail and leaves fetchScore set, so
        /// the pass retries 150 ms later.
        /// </summary>
        private void fetchHighscores(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (fetchScore)
                    {
                        // Rows are newline-separated with tab-separated fields; only rows with
                        // more than 5 fields count.
                        string url = highscoreUrl + "index.php?showscores=" + gamename + "&getlist&limit=10&max";
                        string response = GetWebResponse(url);
                        string[] s = response.Split('\n');
                        highscore = "";
                        highscore2 = "";
                        int b = 1;
                        foreach (string i in s)
                        {
                            string[] st = i.Split('\t');
                            if (st.Length > 5) {
                                string h = b++ + ": " + st[0] + "  " + st[1] + "\n";
                                // b is incremented before this test, so ranks 1 to 5 go to
                                // highscore and ranks 6 to 10 to highscore2.
                                if (b <= 6) highscore += h;
                                else highscore2 += h;
                            }
                        }
                        highscoreper = "";
                        // Takes fields 1 and 2 of the first full row only and then stops.
                        url = highscoreUrl + "index.php?showscores=" + gamename + "&getlist&best=" + GetName();
                        response = GetWebResponse(url);
                        s = response.Split('\n');
                        foreach (string i in s)
                        {
                            string[] st = i.Split('\t');
                            if (st.Length > 5) {
                                highscoreper += string.Format("{0} ({1})", st[1], st[2]); break;
                            }
                        } 
                        url = highscoreUrl + "index.php?stats=" + gamename + "&name=" + GetName() + "&version=" + VersionHS;
                        response = GetWebResponse(url);
                        // Parts are separated by <br>, with empty parts dropped. Part 0 is text,
                        // parts 1 to 6 must be integers or become "...", and part 7, if present,
                        // holds messages. A reply with fewer than seven parts throws at the loops
                        // below and counts as a failed pass.
                        s = response.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                        s[0] = s[0].Replace("\t", " ");
                        for (int i = 0; i <= 6; i++)
                            s[i] = s[i].Replace("\t", "");
                        for (int i = 1; i <= 6; i++)
                        {
                            int z = 0;
                            if (!int.TryParse(s[i], out z)) s[i] = "...";
                        }

                        // Replaced as a whole array, so Draw never sees one half-edited.
                        hsStats = s;

                        // msgsThreaded is filled on this worker thread and copied into msgs by
                        // Draw on the game thread, each under its lock.
                        lock (msgsThreaded)
                        {
                            msgsThreaded.Clear();
                            if (s.Length >= 8)
                            {
                                // Message fields come in groups of five, and a partial group at
                                // the end is dropped: 12 fields give 2 messages and ignore the
                                // last 2.
                                s = s[7].Split('\t');
                                for (int i = 0; i + 4 < s.Length; i += 5)
                                    msgsThreaded.Add(new OnlineMessage(s[i], s[i + 1], s[i + 2], s[i + 3], s[i + 4]));
                            }
                        }

                        // Clearing fetchScore parks the loop until the submit worker or other code
                        // sets it again.
                        hsFail = 0;
                        fetchScore = false;
                    }
                }
                catch (Exception) { 
                    hsFail++;
                }
                System.Threading.Thread.Sleep(150);
            }
        }

        /// <summary>
        /// Also loops forever every 150 ms. The flag is cleared before the request, so a request
        /// that throws is not retried and fetchScore is not set by it. A successful insert asks the
        /// fetch worker to refresh the lists.
        /// </summary>
        private void submitHighscores(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (submitScore)
                    {
                        submitScore = false;
                        // The sub fields are put into the query exactly as other code set them;
                        // mode is always 0.
                        string url = highscoreUrl + "index.php?insertscore=" + gamename + "&version=" + VersionHS + "&mode=" + (0) + "&name=" + subName + "&score=" + subScore + "&custom=" + subCustom + "&time=" + subTime;
                        GetWebResponse(url);
                        fetchScore = true;
                    }
                }
                catch (Exception)
                {
                }
                System.Threading.Thread.Sleep(150);
            }
        }

        /// <summary>
        /// Input is read, then the level, particles and actors are updated, then the camera, score,
        /// artifact checks and name editing run. The name lock uses fade from the previous Draw.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (Input.KeyPressed(Keys.F1))
            {
                showHelp = !showHelp;
                showStartup = 0;
            }
            // Any movement also hides the F1 hint.
            if (Input.Jump || Input.Right || Input.Left) { showStartup = 0; }
            if (Input.KeyPressed(Keys.F11)) ToggleFullscreen();
            if (Input.KeyPressed(Keys.M)) mute = !mute;

            // Muting stops the current instance; unmuting, or a track that has ended, gets a new
            // instance from the start.
            if (mute && music.State == SoundState.Playing)
                music.Stop();
            if (!mute && music.State != SoundState.Playing)
            {
                music = Data.Sfx["gravity"].CreateInstance();
                music.Play();
            }
            gt = gameTime;
            // Computed before Input.Update, so it uses the previous mouse state: window pixels
            // divided by Scale plus CamPos. At a scale of 2, mouse x 200 with CamPos.X 0 gives
            // world x 100. It is only used by the debug watches.
            Vector2 mousePos = new Vector2(Input.ms.X / Scale.X + CamPos.X, Input.ms.Y / Scale.Y + CamPos.Y);
            Input.Update();
            level.Update();

            foreach (Particle2DSystem p in particles) p.Update(0.016f);
            // Restarts on E, on gamepad Y, or on Jump once the dead player's DeadTime is not
            // negative.
            if (Input.KeyPressed(Keys.E) || Input.ps.Buttons.Y == ButtonState.Pressed || (!Player.S.Alive && Input.Jump && Player.S.DeadTime >= 0)) StartLevel();
            foreach (Sprite spr in actors) spr.Update();

            Ward.Watch("Mouse-Player.Dist", Vector2.Distance(Player.S.Position, mousePos));
            Ward.Watch("Player Pos", Player.S.Position);
            Ward.SetLine("d", Player.S.Position, mousePos, Color.Yellow);
            Ward.Watch("Fallinglist count", Block.FallingList.Count);

            // X recomputes every row's tiles and C forces a garbage collection.
            if (Input.KeyPressed(Keys.X))
            {
                foreach (Row row in level.Rows)
                    row.CalcTiles();
            }
            if (Input.KeyPressed(Keys.C)) System.GC.Collect();
            // Movement within the first 50 ms of StartLevel, such as the jump that restarted the
            // level in this same update, does not start the camera.
            if ((Input.Jump || Input.Left || Input.Right) && DateTime.Now - gameStartTime > TimeSpan.FromMilliseconds(50))
                camStart = true;
            if (camStart && camInertia < camInertiaTarget)
            {
                camInertiaBuildup *= 1.1f;
                camInertia = Math.Min(camInertia + camInertiaBuildup, camInertiaTarget);
            }

            // Before camDown, the player sits 200 pixels below the screen top. After it the gap is
            // 100 pixels, or 20 while looking down.
            if (Level.S.Rows.Count > 2 && Player.S.Position.Y > Level.S.Rows[2].PosY) camDown = true;
            if (camDown)
                camTarg = new Vector2(0, Player.S.Position.Y - 100 + (Player.S.LookDown ? 80 : 0));
            else camTarg = new Vector2(0, Player.S.Position.Y - 200);
            // Only Y tracks the player; camTarg.X is always 0.
            CamPos = Inertia(CamPos, camTarg, camInertia);

            // Whole rows below ScoreStart. Each new deepest row adds 1 to Score on top of any
            // artifact points, and the Max keeps Score at least rowsDown. Example: with 10 bonus
            // points at row 5, reaching row 6 gives 16.
            int rowsDown = (int)((Player.S.Position.Y - Level.S.ScoreStart) / TileSize);
            if (lastScoreRow < rowsDown && Player.S.Alive)
            {
                Score += rowsDown - lastScoreRow;
                lastScoreRow = rowsDown;
            }
            if (Player.S.Alive) Score = MathHelper.Max(Score, rowsDown);
            // Explode's 20-update burst ends here by turning the emitter off.
            if (explodeTime > 0)
            {
                explodeTime--;
                if (explodeTime == 0) eExplosion.SpawnEnable = false;
            }
            if (shipExplode > 0)
            {
                shipExplode--;
                eShipExpl.SpawnEnable = true;
                if (Rnd.NextDouble() > 0.9f) PlaySound("bomb4");
            }
            else eShipExpl.SpawnEnable = false ;

            // Holding Left at or beyond the left edge at surface height for over 200 consecutive
            // updates unlocks artifact 14; any other update resets the count.
            if (Player.S.Position.Y <= 164 && Player.S.Position.X <= 0 && Input.Left)
            {
                mapquest++;
                if (mapquest > 200 && !artifactsFound[14]) UnlockArtifact(14);
            }
            else mapquest = 0;

            // ringDepth is not cleared until StartLevel, so any later return to Y 164 or above
            // unlocks artifact 15.
            if (Player.S.Position.Y > 700) ringDepth = true;
            if(Player.S.Position.Y <= 164 && ringDepth && !artifactsFound[15])
            {
                UnlockArtifact(15);
            }

            // nameLocked stays true while help is shown or play is under way (fade == 0); then the
            // name cannot be edited, and an empty name falls back to the machine name below.
            bool nameLocked = true;
            // Renaming is only possible while the intro or death screen is visible, as fade is
            // not zero there.
            if (!showHelp && fade != 0)
            {
                nameLocked = false;
                if (Input.kb.IsKeyDown(Keys.F2) && Input.kbLast.IsKeyUp(Keys.F2))
                {
                    editingName = true;
                    SetName = "";
                }
                if (editingName)
                {
                    // Keys are read only on frames where the keyboard state changed, and only
                    // those just pressed, so a held key adds one character rather than one per
                    // frame or one per other key pressed.
                    if (Input.kb != Input.kbLast)
                    {
                        Keys[] pressedKeys = Input.kb.GetPressedKeys();
                        foreach (Keys k in pressedKeys)
                        {
                            // Keys already down last frame are skipped, so only new presses add
                            // characters.
                            if (Input.kbLast.IsKeyDown(k)) continue;
                            string kstr = k.ToString();
                            // Single-character key names are letters, upper case only while
                            // LeftShift is held; D0 to D9 add their digit. The name is capped at
                            // 16 characters, and Back deletes the last one.
                            if (kstr.Length == 1 && SetName.Length < 16)
                                SetName += Input.kb.IsKeyDown(Keys.LeftShift) ? kstr : kstr.ToLower();
                            else if (kstr.Length == 2 && kstr[0] == 'D' && SetName.Length < 16)
                                SetName += kstr[1];
                            else if (k == Keys.Back && SetName.Length > 0)
                                SetName = SetName.Substring(0, SetName.Length - 1);
                            else if (k == Keys.Enter)
                                editingName = false;
                        }
                    }
                }
            }
            if (nameLocked || !editingName)
            {
                // An empty name, such as one cleared by F2 and then confirmed or abandoned, falls
                // back to the machine name.
                if (string.IsNullOrEmpty(Engine.SetName)) Engine.SetName = System.Environment.MachineName;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Moves source the given fraction of the way toward targ. With source 0, target 100 and
        /// inertia 0.07 the result is 7, so each call closes 7% of the remaining gap; an inertia of
        /// 0 returns source unchanged.
        /// </summary>
        public Vector2 Inertia(Vector2 source, Vector2 targ, float inertia)
        {
            return new Vector2(source.X + (targ.X - source.X) * inertia, source.Y + (targ.Y - source.Y) * inertia);
        }

        /// <summary>
        /// Turns a count of seconds into "Xh Ym Zs", with a day prefix when needed: "90061" gives
        /// "1d 1h 1m 1s". Text that does not parse, such as "...", comes back unchanged.
        /// </summary>
        string timeString(string str)
        {
            float x = 0;
            if (float.TryParse(str, out x))
            {
                TimeSpan time = TimeSpan.FromSeconds(x);
                string timeStr = string.Format("{0}h {1}m {2}s", time.Hours, time.Minutes, time.Seconds);
                if (time.Days > 0)
                    timeStr = string.Format("{0}d {1}", time.Days, timeStr);
                return timeStr;
            }
            return str;
        }

        /// <summary>
        /// The first pass draws the world with the camera matrix, the second draws the HUD, help
        /// and death screen in screen space, and both go into target. Several timers (chat,
        /// comments, startup hint, artifact banner) and some artifact unlocks advance here, so they
        /// tick per drawn frame rather than per update.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            graphics.GraphicsDevice.SetRenderTarget(target);
            GraphicsDevice.Clear(Color.Black);
            Matrix camMatrix = Matrix.CreateTranslation(new Vector3(-CamPos, 0));
            Ward.Set2DCamera(camMatrix);
            sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone, null, camMatrix);
            level.Draw(sb);

            foreach (Particle2DSystem p in particles)
                p.Draw(sb);

            sb.Draw(Spritesheet, new Vector2(0, 160), new Rectangle(96, 96, Engine.TileSize, Engine.TileSize), Color.White);
            // Ship emitters are switched here each frame from shipDamage, overriding any state set
            // elsewhere.
            if (shipDamage < 3)
            {
                eSmoke1.SpawnEnable = eSmoke2.SpawnEnable = eShipMiniExpl.SpawnEnable = true;
                sb.Draw(Spritesheet, new Vector2(GameRes.X - 128, 128), new Rectangle(128, 64, 128, 64), Color.White);
            }
            else
            {
                eSmoke1.SpawnEnable= eSmoke2.SpawnEnable= eShipMiniExpl.SpawnEnable = false;
            }
            if(friend)sb.Draw(Spritesheet, friendPos, Player.S.recDead, Color.White);
            // World-space text far above the start, visible only if the camera is taken up there.
            sb.DrawString(font2, "THE CAKE IS A LIE", new Vector2(30, -580), new Color(30, 30, 30), 0, Vector2.Zero, 4, SpriteEffects.None, 1);

            //CHAT
            if (chatIndex < helpTexts.Length && chatTime > 15 && friend)
            {
                Vector2 textSize = font1.MeasureString(helpTexts[chatIndex]);
                chatText(helpTexts[chatIndex], new Vector2(350 - textSize.X / 2, 150), Color.Yellow);
            }
            // The countdown starts once the player is right of 270 above the scoring area, and
            // after the first line advances it runs wherever the player is.
            if ((Player.S.Position.X > 270 && Player.S.Position.Y < Level.S.ScoreStart) || chatIndex > 0) chatTime--;
            // Each line then lasts 140 frames, shown while chatTime is above 15, leaving a
            // 15-frame gap. Reaching the last line near the companion unlocks artifact 12.
            if (chatTime <= 0 && chatIndex < helpTexts.Length && friend) { chatIndex++; chatTime = 140;
                if (Player.S.Position.X > 270 && Player.S.Position.Y < Level.S.ScoreStart)
                {
                    if (chatIndex + 1 == Engine.helpTexts.Length && !artifactsFound[12])
                        Engine.UnlockArtifact(12);
                    if (chatIndex < Engine.helpTexts.Length)
                        if (Engine.helpTexts[chatIndex].Length > 0)
                            if(Player.S.Position.X > 270 && Player.S.Position.Y < Level.S.ScoreStart) PlaySound("talk");
                }
            }

            // Unlocks artifact 10 once the player climbs above Y -390.
            if (Player.S.Position.Y < -390 && !artifactsFound[10]) UnlockArtifact(10);

            //Comments
            if (Player.S.Position.Y < Level.S.ScoreStart)
            {
                // Far right, the remark is reset to 180 frames on every frame, so it stays while
                // the player is there and for 180 frames after. Far left sets a long remark only
                // when none is showing.
                if (Player.S.Position.X > 400)
                {
                    commentTime = 180; commentText = "The last thing I remember was a strange\ndisturbance in the moons gravity field"; }
                if (Player.S.Position.X < 10 && !(commentTime > 0)) { commentTime = 10000; commentText = "Nothing over here.."; }

            }

            if (commentTime > 0)
            {
                commentTime--;
                Vector2 textSize = font1.MeasureString(commentText);
                int halfWidth = (int)(textSize.X / 2);
                // Centres the remark over the player and clamps it to the screen width. With the
                // player's centre at 500 and text 100 wide, pos.X is 450; its right edge at 550
                // passes 512, so pos.X becomes 412.
                Vector2 pos = new Vector2(Player.S.Position.X + Player.S.Size.X / 2 - halfWidth, Player.S.Position.Y - textSize.Y - 5);
                if (pos.X + halfWidth * 2 > GameRes.X) pos.X = GameRes.X - halfWidth * 2;
                if (pos.X < 0) pos.X = 0;
                chatText(commentText, pos, Color.Orange);
            }

            foreach (Sprite spr in actors)
                spr.Draw(sb);

            // fade runs from 1 at the start of a level down to 0 once camera inertia reaches its
            // target, so it fades the logo, online news and name hint as play begins; with
            // camInertia 0.035 and target 0.07, fade is 0.5.
            fade = (camInertiaTarget - camInertia) / camInertiaTarget;
            fadeColor = new Color(fade, fade, fade, fade);
            // A dead player always gets fade = 1, which shows the full name prompt, allows F2
            // renaming in Update, and hides the fuel bar and score HUD.
            if (!Player.S.Alive) fade = 1;
            if (!showHelp)
            {
                // The logo is drawn in world space at the origin, so it scrolls away as well as
                // fading with fadeColor.
                sb.Draw(Logo, Vector2.Zero, null, fadeColor, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                if (showStartup > 0)
                {
                    showStartup--;
                    // Alpha is showStartup times 3, capped at 255, so the hint is solid until 85
                    // frames remain and then fades out.
                    textShadowed("Press F1 for help", new Vector2(GameRes.X / 2, 150), new Color(0, 0, 0, MathHelper.Clamp(showStartup * 3, 0, 255)), center: true);
                }
                if (fadeColor.A > 0)
                {
                    // The messages are copied under the same lock the fetch worker uses, so the
                    // list is never read while it is being refilled.
                    msgs.Clear();
                    lock (msgsThreaded)
                        msgs.AddRange(msgsThreaded);
                    if (msgs.Count > 0)
                    {
                        // At most two messages, at world Y -20 and -8. The first opens its link
                        // with F3 and the second with F4, labels and keys both being offset by the
                        // index.
                        for (int i = 0; i < Math.Min(2, msgs.Count); i++)
                        {
                            OnlineMessage h = msgs[i];
                            Vector2 start = new Vector2(10, -20);
                            int p = i + 3;
                            textShadowed(h.Title + " ", start + new Vector2(0, i * 12), Color.DarkGreen, 1);
                            start.X += (int)font1.MeasureString(h.Title).X + 5;
                            textShadowed(h.Message, start + new Vector2(0, i * 12), Color.Black, 1);
                            // A message with an empty link gets no key label or key handling.
                            if (h.Link.Length > 0 && p <= 10)
                            {
                                start.X += (int)font1.MeasureString(h.Message).X;
                                textShadowed(string.Format(" (Press F{0})", p), start + new Vector2(0, i * 12), Color.Black, 1);
                                if (Input.kb.IsKeyDown(Keys.F3 + i) && Input.kbLast.IsKeyUp(Keys.F3 + i))
                                    OpenLink(h.Link);
                            }

                        }
                    }
                }
            }
            sb.End();
            // The second pass has no camera matrix, so positions here are screen pixels at
            // GameRes.
            sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.Default, RasterizerState.CullNone);

            if (showHelp)
            {
                // Help dims the scene with 200 alpha black, then lists controls and tips.
                sb.Draw(Pixel, new Rectangle(0, 0, GameRes.X, GameRes.Y), new Color(0, 0, 0, 200));
                sb.Draw(Logo, Vector2.Zero, null, Color.White, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                textShadowed("Controls:\n   Gamepad:\n     Move/Look: Left Stick\n     Jump/Jetpack: A\n     Bomb: B" +
                    "\n     Speed: Left Trigger\n   Keyboard:\n     Move/Look: Arrows or WASD\n     Jump/Jetpack: Space or Up" +
                    "\n     Bomb: Control or Z     Speed: Shift or 0\n\n     Mute: M\n     Toggle Fullscreen: F11", new Vector2(40, 100), Color.Black);
                textShadowed("Tips:\n  * Hit stalagnites from the side to destroy them\n  * Dab the jetpack, don't hold it in.\n  * Have fun!" +
                    "\n\nGame originally created in 48h for Ludum Dare 29\nby Brarerix Lordelio. Thanks for playing!" +
                    "\nwww.prirotra.com\nprirotra@gmail.com" +
                    "\n\nIf the highscore is offline, get the latest version at:" +
                    "\nprirotra.com or ludumdare.com/compo/author/prirotra", new Vector2(280, 100), Color.Black);
            }
            else
            {
                // The HUD shows only in active play: alive and with fade back at 0.
                if (fade == 0 && Player.S.Alive)
                {
                    // The fuel bar width scales from fuel out of fuelMax; full fuel fills the screen
                    // width less 40 pixels. The black copy one pixel off is its shadow.
                    sb.Draw(Pixel, new Vector2(GameRes.X / 2 + 1, GameRes.Y - 20 + 1), null, Color.Black, 0, new Vector2(0.5f, 0.5f), new Vector2((GameRes.X - 40) * (Player.S.fuel / (float)Player.fuelMax), 4), 0, 1);
                    sb.Draw(Pixel, new Vector2(GameRes.X / 2, GameRes.Y - 20), null, Player.S.fuelColor, 0, new Vector2(0.5f, 0.5f), new Vector2((GameRes.X - 40) * (Player.S.fuel / (float)Player.fuelMax), 4), 0, 1);
                    textShadowed("SCORE: " + Score + "\nBOMBS: " + Player.S.Bombs, new Vector2(10, 27), Color.Black, 1, font: font2);
                    if (artifactTime > 0)
                    {
                        artifactTime--;
                        int halfres = GameRes.X / 2;
                        textShadowed("ARTIFACT FOUND!", new Vector2(halfres, 210), new Color(166, 131, 47), 1, true, font2);
                        textShadowed(artifactTitle, new Vector2(halfres, 245), Color.Black, 1, true);
                        // A 32 by 32 green square, with the 16 by 16 artifact sprite drawn at
                        // scale 2 to fill it.
                        sb.Draw(Pixel, new Rectangle(halfres - TileSize / 2, 170, TileSize, TileSize), Color.LightGreen);
                        sb.Draw(Engine.Spritesheet, new Vector2(halfres - TileSize / 2, 170),
                        Engine.artifactRects[artifactIDlast], Color.White, 0.0f, Vector2.Zero, 2, SpriteEffects.None, 1f);
                    }
                }
                else
                {
                    textShadowed("Version: " + Version, new Vector2(GameRes.X - 58, GameRes.Y - 12), Color.Black);
                }
                if (!Player.S.Alive)
                {
                    sb.Draw(Pixel, new Rectangle(0, 0, GameRes.X, GameRes.Y), new Color(0, 0, 0, 160));
                    int halfres = GameRes.X / 2;
                    textShadowed("YOU DIED", new Vector2(halfres, 20), Color.DarkRed, 4, true, font2);
                    textShadowed("SCORE: " + Score, new Vector2(halfres, 80), Color.DarkRed, 2, true, font2);
                    textShadowed("PERSONAL BEST: " + highscoreper, new Vector2(halfres, 112), Color.DarkBlue, 1, true);

                    textShadowed("ARTIFACTS", new Vector2(halfres, 125), new Color(166, 131, 47), 1, true);
                    for (int i = 0; i < Engine.artifactRects.Length; i++)
                    {
                        // 16 slots 24 pixels apart, centred: the first box starts at x 67 and the
                        // last ends at 445, leaving 67 pixels on each side of 512.
                        Point2 pos = new Point2(halfres - artifactRects.Length / 2 * 24 + 3 + i * 24, 140);
                        sb.Draw(Pixel, new Rectangle(pos.X, pos.Y, 24 - 6, 24 - 6), artifactsFound[i] ? Color.LightGreen
                            : new Color(94, 4, 4));
                        sb.Draw(Engine.Spritesheet, new Vector2(pos.X + 1, pos.Y + 1), Engine.artifactRects[i], 
                            artifactsFound[i] ? Color.White : Color.Black);
                    }
                    // An error shows once more than 20 passes in a row have failed; otherwise the
                    // download note shows while a fetch is pending.
                    textShadowed(hsFail > 20 ? "Highscore server error. Get latest version at: prirotra.com" : fetchScore ? "-downloading highscores-" : "GLOBAL HIGHSCORE", 
                        new Vector2(halfres, 168), Color.DarkBlue, 1, true, font2);
                    textShadowed(highscore + "", new Vector2(200, 185), Color.Black);
                    textShadowed(highscore2 + "", new Vector2(350, 185), Color.Black);
                    // Totals show only while the latest fetch pass succeeded.
                    if (hsStats.Length >= 7 && hsFail == 0)
                    {
                        int left = 30, top = 185;
                        textShadowed("YOUR TOTAL TIME: " + timeString(hsStats[1]), new Vector2(left, top), Color.Black);
                        textShadowed("YOUR TOTAL SCORE: " + hsStats[2], new Vector2(left, top + 10), Color.Black);
                        textShadowed("YOUR TOTAL PLAYS: " + hsStats[3], new Vector2(left, top + 20), Color.Black);
                        textShadowed("TOTAL TIME ALL: " + timeString(hsStats[4]), new Vector2(left, top + 30), Color.Black);
                        textShadowed("TOTAL SCORE ALL: " + hsStats[5], new Vector2(left, top + 40), Color.Black);
                        textShadowed("TOTAL PLAYS ALL: " + hsStats[6], new Vector2(left, top + 50), Color.Black);
                    }
                    textShadowed("Press Jump", new Vector2(halfres, GameRes.Y - 18), Color.Black, 1, true, font2);
                }

                Vector2 nmpos = new Vector2(10, 10);
                // The hint shows F2 only when fade is 1, which matches the frames where Update
                // allows renaming, apart from the help screen.
                if (editingName) textShadowed("NAME (enter to confirm): " + SetName, nmpos, Color.DarkRed, 1, font: font2);
                else if (fade == 1) textShadowed("NAME (F2 to change): " + SetName, nmpos, Color.Black, 1, font: font2);
                else textShadowed("NAME: " + SetName, nmpos, Color.Black, 1, font: font2);
                // Overlays the bars texture at its own height across the full width, tinted very
                // faint.
                sb.Draw(bars, new Rectangle(0, 0, GameRes.X, bars.Height), new Color(25, 25, 25, 25));

            }
            sb.End();
            // Switches back to the back buffer before base.Draw draws the registered components,
            // bloom among them.
            graphics.GraphicsDevice.SetRenderTarget(null);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Draws eight light grey copies offset by scale in every direction, then the text on top,
        /// so the outline thickens with scale. With center set, the origin is half the measured
        /// width truncated to an integer: a 75-pixel string gets an origin of 37 and is centred on
        /// pos.X.
        /// </summary>
        void textShadowed(string str, Vector2 pos, Color color, float scale = 1, bool center = false, SpriteFont font = null) {
            if (font == null) font = font1;
            Vector2 center2 = Vector2.Zero;
            if (center) center2 = new Vector2(font.MeasureString(str).X / 2, 0);
                    center2 = new Vector2((int)center2.X, (int)center2.Y);
            Color shadow = new Color(190, 190, 190);
            sb.DrawString(font, str, pos +
                new Vector2(-scale, -scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(scale, -scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(-scale, scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(scale, scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(-scale, 0), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(scale, 0), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(0, -scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos +
                new Vector2(0, scale), shadow, 0, center2, scale, SpriteEffects.None, 1);
            sb.DrawString(font, str, pos, color, 0, center2, scale, SpriteEffects.None, 1);
        }

        /// <summary>
        /// Only absolute http or https addresses are opened, through the shell; anything else is
        /// ignored.
        /// </summary>
        private static void OpenLink(string link)
        {
            Uri uri;
            if (Uri.TryCreate(link, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                System.Diagnostics.Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
        }

        /// <summary>
        /// Text with a one-pixel black drop shadow, always in font1.
        /// </summary>
        void chatText(string str, Vector2 pos, Color color)
        {
            sb.DrawString(font1, str, pos + new Vector2(1, 1), Color.Black);
            sb.DrawString(font1, str, pos, color);
        }

        /// <summary>
        /// From borderless, it returns to a GameRes-sized window centred on the display. Otherwise
        /// it goes borderless at the display size, with the position set after ApplyChanges.
        /// </summary>
        public void ToggleFullscreen()
        {
            int displayWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            int displayHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            if (Window.IsBorderless)
            {
                Window.Position = new Point(displayWidth / 2 - GameRes.X / 2, displayHeight / 2 - GameRes.Y / 2);
                Window.IsBorderless = false;
                graphics.PreferredBackBufferWidth = GameRes.X;
                graphics.PreferredBackBufferHeight = GameRes.Y;
                graphics.ApplyChanges();
                
            }
            else
            {
                Window.IsBorderless = true;
                graphics.PreferredBackBufferWidth = displayWidth;
                graphics.PreferredBackBufferHeight = displayHeight;
                graphics.ApplyChanges();
                Window.Position = new Point(0, 0);
            }
        }

        /// <summary>
        /// Blocks until the whole body is read; any error propagates to the calling worker's catch.
        /// It is called only from the worker threads here.
        /// </summary>
        public string GetWebResponse(string url)
        {
            WebRequest req = WebRequest.Create(url);

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream resStream = resp.GetResponseStream();

            StreamReader sr = new StreamReader(resStream);
            string result = sr.ReadToEnd();

            sr.Close();

            resStream.Close();
            resp.Close();
            return result;
        }

        /// <summary>
        /// Keys are looked up under the "Audio\\" prefix, and unknown names are ignored. Each call
        /// makes its own instance, so sounds overlap instead of cutting each other off.
        /// </summary>
        public static void PlaySound(string name)
        {
            SoundEffect sfx;
            if (Data.Sfx.TryGetValue("Audio\\" + name, out sfx))
            {
                var instance = sfx.CreateInstance();
                instance.Volume = Engine.S.sfxVolume;
                instance.Play();
            }
        }

        /// <summary>
        /// The single shared emitter moves to the new position, so a second explosion within 20
        /// updates moves the burst and restarts its count.
        /// </summary>
        public static void Explode(Vector2 position)
        {
            Engine.S.eExplosion.EmitterPosition = position;
            Engine.S.eExplosion.SpawnEnable = true;
            Engine.S.explodeTime = 20;
            PlaySound("bomb4");
        }

        /// <summary>
        /// The highscore server's address, ending in a slash; the environment variable
        /// HOVER_HIGHSCORE_URL points it at another server.
        /// </summary>
        internal static string highscoreUrl = Environment.GetEnvironmentVariable("HOVER_HIGHSCORE_URL") ?? "http://highscores.prirotra.com/";
        /// <summary>
        /// Identifies this game in each server query.
        /// </summary>
        const string gamename = "hover";


        /// <summary>
        /// Set by other code and read by the submit worker; the sub fields are put into the insert
        /// query as they stand.
        /// </summary>
        public static bool submitScore = false;
        public static string subName = "", subScore = "", subTime = "", subCustom = "";
        /// <summary>
        /// Starts true so the first fetch runs at startup; the submit worker sets it again after
        /// each insert.
        /// </summary>
        public static bool fetchScore = true;

        /// <summary>
        /// Removes everything but ASCII letters, digits, spaces and hyphens, so "ab_c!" becomes
        /// "abc".
        /// </summary>
        public static Regex CleanName = new Regex("[^a-zA-Z0-9 -]");
        public static string GetName()
        {
            return CleanName.Replace(SetName, "");
        }

        /// <summary>
        /// Written in Draw and read by Update for the name lock; it is 0 until the first Draw, so
        /// renaming waits for that frame.
        /// </summary>
        public float fade;
        Color fadeColor;
    }
}
