/*
 * Polls the keyboard, mouse and first gamepad each frame and turns them into game actions. The
 * previous frame's states are kept so that Jump and Bomb fire only on the frame a key or button
 * goes down, while the other actions follow held state. Update must run once per frame before the
 * flags are read; a second call in the same frame would make the previous and current states equal
 * and lose those edges.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Hover
{
    static class Input
    {
        public static bool JumpHold { get; private set; }
        public static bool Jump { get; set; }
        public static bool Left { get; set; }
        public static bool Right { get; set; }
        public static bool Run { get; private set; }
        public static bool Bomb { get; private set; }

        /// <summary>
        /// Trigger and stick values must exceed 0.1 in size to count, so slight stick drift reads
        /// as neutral.
        /// </summary>
        const float deadZone = 0.1f;
        public static bool Down { get; private set; }

        static public KeyboardState kb;
        static public KeyboardState kbLast;
        static public MouseState ms;
        static public MouseState msLast;
        static public GamePadState ps;
        static public GamePadState psLast;


        static public void Update()
        {
            kbLast = kb;
            kb = Keyboard.GetState();
            msLast = ms;
            ms = Mouse.GetState();
            psLast = ps;
            ps = GamePad.GetState(PlayerIndex.One);


            // Jump, JumpHold, Bomb, Run, Left and Right are cleared first so that they stay false
            // while Engine.editingName is set.
            Run =
            Bomb =
            Right =
            Left =
            JumpHold =
            Jump = false;

            if (Engine.editingName)
                return;

            Jump = (KeyPressed(Keys.Space) || KeyPressed(Keys.Up) || KeyPressed(Keys.W) ||
                (ps.Buttons.A == ButtonState.Pressed && psLast.Buttons.A == ButtonState.Released));

            JumpHold = (KeyDown(Keys.Space) || KeyDown(Keys.Up) || KeyDown(Keys.W) ||
                (ps.Buttons.A == ButtonState.Pressed));

            Bomb = (KeyPressed(Keys.LeftControl) || KeyPressed(Keys.Z) || KeyPressed(Keys.Tab) ||
                (ps.Buttons.B == ButtonState.Pressed && psLast.Buttons.B == ButtonState.Released));

            Run = KeyDown(Keys.LeftShift) ||
                KeyDown(Keys.RightShift) ||
                KeyDown(Keys.NumPad0) ||
                ps.Triggers.Right > deadZone;

            Left = KeyDown(Keys.Left) || KeyDown(Keys.A) ||
                ps.DPad.Left == ButtonState.Pressed ||
                ps.ThumbSticks.Left.X < -deadZone;

            Right = KeyDown(Keys.Right) || KeyDown(Keys.D) ||
                ps.DPad.Right == ButtonState.Pressed ||
                ps.ThumbSticks.Left.X > deadZone;

            Down = KeyDown(Keys.Down) || KeyDown(Keys.S) ||
                ps.DPad.Down == ButtonState.Pressed ||
                ps.ThumbSticks.Left.Y < -deadZone;
        }

        static public bool KeyDown(Keys key)
        {
            return kb.IsKeyDown(key);
        }
        static public bool KeyPressed(Keys key)
        {
            // True only on the frame the key goes from up to down, comparing kb with kbLast.
            return kb.IsKeyDown(key) && kbLast.IsKeyUp(key);
        }
    }
}
