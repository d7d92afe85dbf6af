/*
 * Runs the player character each frame. Update first updates and throws bombs, then applies jump,
 * short-hop cut, jetpack thrust with fuel drain, gravity and speed limits, and picks an animation
 * frame. It then sets horizontal speed from input and lets Level.S.Collide correct the velocity
 * before moving and clamping to the screen. Alive gates input and animation. Die turns it off and
 * fills Engine's score-submission fields; Start turns it on. Two exhaust sprites grow or shrink
 * one step per frame with thrust.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Hover
{
    class Player : Sprite
    {
        #region Fields

        public static Player S;

        public bool Alive { get; private set; }
        public Vector2 Size;
        public DeathReason DeathReason { get; private set; }

        private static Vector2 StartPos = new Vector2(233, 163);
        /// <summary>
        /// Incremented once per Update. A jump is accepted only while it is below 3, and a jump
        /// sets it to 100. The walk frame, the fuel top-up and LookDown all require it to be 0.
        /// </summary>
        public int GroundSafe = 99;
        public int DeadTime = -10;
        public int Bombs;

        private const float gravity = .28f;
        public const float gravityItems = .2f;
        private float jumpVel = -4.6f;
        private float jumpVelHold = -.5f;
        private bool jumpReleased = false;
        private const float boost = 2.0f;
        public const float maxDown = 4;
        public const float maxDownItem = 3;
        private const float moveSpeed = 1.9f;
        private const float runMultiplier = 1.8f;
        private const float moveFalloff = .8f;
        public Vector2 Velocity;
        private bool right;
        private bool hasjetpacked;
        public float fallStart = 0;
        public int fallWarning = 160;
        public bool LookDown;
        private float jumpheight;
        private float jumpmin;

        public const int fallDeath = 224;

        public const float ItemDistSq = 144;

        /// <summary>
        /// Thrust costs fuelTick (3) every third frame, so a full tank of 180 gives 60 deductions,
        /// about 178 frames of thrust.
        /// </summary>
        public int fuel = fuelMax;
        public int fuelCounter;
        public const int fuelMax = 180;
        public const int fuelMin = 6;
        public const int fuelRefill = 60;
        public const int fuelTick = 3;
        public Color fuelColor;

        private const int walkFrames = 12;
        private const int walkFirst = 4;
        private List<Bomb> bombs = new List<Bomb>();

        public Rectangle recDead = new Rectangle(42, 193, 29, 29);
        private Rectangle recAlive = new Rectangle(0, 194, 16, 31);
        private Rectangle recFall = new Rectangle(17, 194, 20, 31);
        private Rectangle recWalk = new Rectangle(0, 225, 17, 31);
        private int walkFrame = 0;
        private int walkCount = 0;
        private int walkFrameSpeed = 4;



        private Sprite fire1;
        private Sprite fire2;
        private int fire1i;
        private int fire2i;
        /// <summary>
        /// fire1i and fire2i stay between 0 and 4 and index both exhaust and exhaustOffset.
        /// </summary>
        private Rectangle[] exhaust;
        private int[] exhaustOffset;
        private SoundEffectInstance fireSfx;

        #endregion

        public Player()
        {
            S = this;
            Alive = false;
            SourceRec = recAlive;
            // The hitbox is 10 by 28. The -3 draw offset centres the 16-wide frame over it
            // horizontally and lines up their bottoms.
            Size = new Vector2(SourceRec.Width - 6, SourceRec.Height - 3);
            DrawOffset = new Vector2(-3, -3);
            exhaust = new Rectangle[]
            {
                new Rectangle(0, 40, 2, 2),
                new Rectangle(0, 32, 7, 8),
                new Rectangle(8, 32, 9, 12),
                new Rectangle(18, 32, 11, 16),
                new Rectangle(30, 32, 13, 18),
                new Rectangle(44, 32, 13, 19)
            };
            exhaustOffset = new int[]
            {
                3, 4, 5, 6, 6
            };
            fire1 = new Sprite();
            fire2 = new Sprite();
            fire1.SourceRec = exhaust[0];
            fire2.SourceRec = exhaust[0];
            fire1i = 0;
            fire2i = 0;
        }

        public override void Update()
        {
            throwBomb();
            if (DeadTime < 100) DeadTime++;
            // With GroundSafe at 0, fuel is raised to at least fuelMin; 6 fuel pays for two
            // deductions, four frames of thrust.
            if (GroundSafe == 0 && fuel < fuelMin) fuel = fuelMin;

            // Player input drives vertical motion only while Engine.S.fade is below 1; otherwise
            // only gravity applies.
            if (Engine.S.fade < 1)
            {
                //Jumplogic
                jumpVel = -4.6f;
                jumpVelHold = .52f;

                // Tracks the highest point (smallest Y) since the last jump, feeding the
                // jumpheight watch value.
                if (Position.Y < jumpmin)
                    jumpmin = Position.Y;
                Ward.Watch("jumpheight", jumpheight - jumpmin);

                if (Input.Jump && GroundSafe < 3 && Alive)
                {
                    jumpheight = Position.Y;
                    jumpmin = 100000;

                    GroundSafe = 100;
                    jumpReleased = false;
                    hasjetpacked = false;
                    Velocity.Y += jumpVel;

                    if (Engine.Rnd.NextDouble() > .5) Engine.PlaySound("jump3");
                    else if (Engine.Rnd.NextDouble() > .5) Engine.PlaySound("jump4");
                    else Engine.PlaySound("jump5");
                }

                if (!Input.JumpHold) jumpReleased = true;

                // Releasing the button while still rising adds 0.52 on top of gravity's 0.28 each
                // frame, cutting the jump short. This stops once the jetpack has been used during
                // this jump.
                if (!Input.JumpHold && Velocity.Y < 0 && !hasjetpacked)
                {
                    Velocity.Y += jumpVelHold;
                }
                // Thrust needs the button released and pressed again after a jump, so holding it
                // through the jump gives none.
                if (Input.JumpHold && jumpReleased && fuel > 0 && Alive && Engine.S.fade < 0.9f)
                {
                    hasjetpacked = true;
                    fuelCounter++;
                    if (fuelCounter >= fuelTick)
                    {
                        fuel -= fuelTick;
                        fuel = Math.Max(fuel, 0);
                        fuelCounter = 0;
                    }
                    // Thrust does not accelerate: it sets upward speed to at least 2 and skips
                    // gravity for that frame.
                    if (Velocity.Y > -2) Velocity.Y = -2;

                    if (fire1i < 4) fire1i++;
                    if (fire2i < 4) fire2i++;

                    // The looping sound is created once and then paused and resumed; its volume is
                    // read only at creation.
                    if (fireSfx == null)
                    {
                        fireSfx = Data.Sfx["jet1"].CreateInstance();
                        fireSfx.Volume = Engine.S.sfxVolume;
                        fireSfx.IsLooped = true;
                    }
                    fireSfx.Play();
                }
                else
                {
                    // Setting the counter to fuelTick makes the first frame of the next burst cost
                    // 3 fuel at once.
                    fuelCounter = fuelTick;
                    Velocity.Y += gravity;
                    if (fire1i > 0) fire1i--;
                    if (fire2i > 0) fire2i--;
                    if (fireSfx != null && fireSfx.State == SoundState.Playing) fireSfx.Pause();
                }
            }
            else Velocity.Y += gravity;

            fire1.SourceRec = exhaust[fire1i];
            fire2.SourceRec = exhaust[fire2i];

            // When dead the flames also shrink here, so while fade is below 1 they drop two steps
            // per frame.
            if (!Alive)
            {
                if (fire1i > 0) fire1i--;
                if (fire2i > 0) fire2i--;
                if (fireSfx != null && fireSfx.State == SoundState.Playing) fireSfx.Pause();
            }

            Velocity.Y = MathHelper.Max(Velocity.Y, jumpVel);
            Velocity.Y = MathHelper.Min(Velocity.Y, maxDown);

            //Source Rec
            if (Alive)
            {
                if (GroundSafe == 0)
                {
                    SourceRec = recWalk;
                    // Walk frames sit 18 pixels apart: walkFrame 5 reads X = 90.
                    SourceRec.X = ((recWalk.Width + 1) * walkFrame);
                }
                else SourceRec = recAlive;
                // The falling frame shows at top speed once the player is 160 or more below
                // fallStart.
                if (Velocity.Y >= maxDown && Position.Y - fallStart >= fallWarning) SourceRec = recFall;
            }

            //Run
            float movemodifier = moveSpeed * (Input.Run ? runMultiplier : 1);

            //Velocities
            if (Input.Left && Alive)
            {
                // Speed is set outright, not accelerated: 1.9, or 3.42 when running; Left wins if
                // both are held.
                Velocity.X = -movemodifier;
                // Turning restarts the cycle at frame 0, and it then loops 4 to 11, so frames 0 to
                // 3 show only after a turn.
                if (right) 
                { 
                    walkFrame = 0;
                    walkCount = 0;
                }
                right = false;
                walkCount++;
            }
            else if (Input.Right && Alive)
            {
                Velocity.X = movemodifier;
                if (!right) 
                { 
                    walkFrame = 0;
                    walkCount = 0;
                }
                right = true;
                walkCount++;
            }
            else
            {
                Velocity.X *= moveFalloff;
                walkFrame = walkFirst;
            }

            if (walkCount >= walkFrameSpeed)
            {
                walkCount = 0;
                walkFrame++;
                if (walkFrame >= walkFrames) walkFrame = walkFirst;
            }

            //Adjust for Row current
            GroundSafe++;
            // Collision corrects Velocity before it is added to Position, so the move below uses
            // the corrected value.
            Level.S.Collide(this, ref Velocity);

            // fallStart follows Y whenever vertical speed is 0.1 or less, so it marks where the
            // current fall began.
            if (Velocity.Y <= 0.1) fallStart = Position.Y;

            //Update Position
            Position += Velocity;
            Effects = right ? SpriteEffects.None : SpriteEffects.FlipHorizontally;

            //Left NegativeBound
            if (Position.X < 0)
            {
                Position.X = 0;
                Velocity.X = 0;
            }
            //Right NegativeBound
            if (Position.X > Engine.GameRes.X - SourceRec.Width)
            {
                Position.X = Engine.GameRes.X - SourceRec.Width;
                Velocity.X = 0;
            }

            int or = right ? -12 : 0;
            int ol = right ? -6 : 0;
            // Facing right shifts the flames left by 12 and 6, and larger flames shift further by
            // their offset. For example, fire1 at step 4 facing right sits at X -7.
            fire1.Position = Position + new Vector2(11 + or - exhaustOffset[fire1i], 23);
            fire2.Position = Position + new Vector2(8 + ol - exhaustOffset[fire2i], 21);

            // Thresholds are 18 and 90: red at 0, orange 1 to 17, yellow 18 to 89, green from 90.
            if (fuel <= 0) fuelColor = Color.Red;
            else if (fuel < (fuelMax / 10)) fuelColor = Color.Orange;
            else if (fuel < (fuelMax / 2)) fuelColor = Color.Yellow;
            else fuelColor = Color.LightGreen;

            LookDown = Alive && Input.Down && GroundSafe == 0 && Math.Abs(Velocity.X) < 0.1f && Math.Abs(Velocity.Y) < 0.1f;

            base.Update();		
        }

        public override void Draw(SpriteBatch sb)
        {
            fire2.Draw(sb);
            fire1.Draw(sb);
            base.Draw(sb);
            foreach(Bomb b in bombs) b.Draw(sb);
        }

        public void Die(DeathReason reason)
        {
            if (!Alive) return;
            Alive = false;
            SourceRec = recDead;
            DeathReason = reason;
            Velocity = Vector2.Zero;
            // die1 plays half the time, die2 and die3 a quarter each; the jump sounds use the same
            // split.
            if (Engine.Rnd.NextDouble() > .5) Engine.PlaySound("die1");
            else if (Engine.Rnd.NextDouble() > .5) Engine.PlaySound("die2");
            else Engine.PlaySound("die3");
            DeadTime = -40;

            Engine.lastGameLength = DateTime.Now - Engine.gameStartTime;
            Engine.subName = Engine.GetName();
            Engine.subScore = Engine.Score.ToString();
            // Six digits HHMMSS from the Hours, Minutes and Seconds parts, so 1 min 5 s gives
            // 000105; whole days are dropped.
            Engine.subTime = Engine.lastGameLength.Hours.ToString("00") + Engine.lastGameLength.Minutes.ToString("00") + Engine.lastGameLength.Seconds.ToString("00");
            artiHelper af = artiHelper.none;
            // Artifact n sets bit 2^n: artifacts 0 and 2 found give 1 | 4 = 5.
            for (int arm = 0; arm < Engine.artifactsFound.Length; arm++) if (Engine.artifactsFound[arm]) af |= (artiHelper)Math.Pow(2, arm);
            Engine.subCustom = ((int)af).ToString();
            Engine.submitScore = true;
        }

        public void Start()
        {
            Alive = true;
            SourceRec = recAlive;
            Velocity = Vector2.Zero;
            Position = StartPos;
            fallStart = StartPos.Y;
            fuel = fuelMax;
            Bombs = 3;
        }

        public void throwBomb()
        {
            for (int i = 0; i < bombs.Count; i++)
            {
                bombs[i].Update();
                // The i-- keeps the element that slides into slot i from being skipped.
                if (bombs[i].Exploded) bombs.RemoveAt(i--);
            }

            if (Input.Bomb && Bombs > 0)
            {
                Bombs--;
                Bomb newBomb = new Bomb();
                bombs.Add(newBomb);
                newBomb.Position = this.Position + new Vector2(5, 16);
                // Moving left or right throws sideways at speed 1 with a small lift; otherwise the
                // bomb goes straight up at 0.6.
                if (Input.Right) newBomb.Velocity = new Vector2(1, -.3f);
                else if (Input.Left) newBomb.Velocity = new Vector2(-1, -.3f);
                else newBomb.Velocity = new Vector2(0, -.6f);
            }
        }
    }
}
