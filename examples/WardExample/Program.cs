// An example of Ward, the debug overlay: F1 shows it, F12 with F2 to F10 shows and hides its panels,
// F12 with Up and Down picks a watch and with Left and Right edits it (or drag a watch's row with
// the mouse). The Speed watch is kept in the registry, so an edited speed is there after a restart.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Tools;

class WardExample : Game
{
    public float Angle;

    GraphicsDeviceManager graphics;
    SpriteBatch sb;
    Ward.xWatchFloat speed;
    Ward.Timer updateTimer;
    Vector2 center, boxPosition;
    Color boxColor;

    public WardExample()
    {
        graphics = new GraphicsDeviceManager(this);
        Content.RootDirectory = "Data";
        IsMouseVisible = true;
    }

    protected override void Initialize()
    {
        sb = new SpriteBatch(GraphicsDevice);
        Components.Add(new Ward.SpritebatchComponent(this, sb, GraphicsDevice, "Fonts/font1"));
        Ward.SetGraph("Example", 16, 150, 60, false, Color.Transparent);
        updateTimer = Ward.CreateTimer("Example", "Update");

        speed = Ward.Watch("Speed", 1f, 0, 5, "0.00", true);
        Ward.WatchVariable("Example", this, "Angle", 0, MathHelper.TwoPi);
        center = new Vector2(GraphicsDevice.Viewport.Width / 2, GraphicsDevice.Viewport.Height / 2);
        boxPosition = center + Randomize.Vector2(-150, 150);
        boxColor = Randomize.Color(0, 200, 160);
        Ward.Set2DCamera(Matrix.Identity);
        Ward.Log("The example started; press F1 for the overlay.");
        Ward.Log("The box is " + boxColor, Ward.LogType.GeneralEvent);
        base.Initialize();
    }

    protected override void Update(GameTime gameTime)
    {
        updateTimer.Start();
        Angle = (Angle + speed * (float)gameTime.ElapsedGameTime.TotalSeconds) % MathHelper.TwoPi;
        Vector2 tip = center + new Vector2((float)Math.Cos(Angle), (float)Math.Sin(Angle)) * 100;
        Ward.Count("Updates");
        if (Randomize.Int(100) == 0)
            Ward.Log("A rare update: " + Randomize.Letter(), true);
        Ward.SetLine("spoke", center, tip, Color.Yellow);
        Ward.SetRect("box", boxPosition, new Vector2(60, 40), boxColor, Angle);
        Ward.SetPoint("tip", tip, Color.Red);
        updateTimer.Stop();
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.DarkSlateGray);
        base.Draw(gameTime);
    }

    static void Main()
    {
        using (WardExample example = new WardExample())
            example.Run();
    }
}
