using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Hover
{
    /// <summary>
    /// Every font under Data/Fonts and sound under Data/Sfx, keyed by its path below that folder
    /// without the extension and with backslashes, as "font1" or "Audio\jump3". Sounds are .wav
    /// files that the content builder copies, read at run time.
    /// </summary>
    static class Data
    {
        public static Dictionary<string, SpriteFont> Font = new Dictionary<string, SpriteFont>();
        public static Dictionary<string, SoundEffect> Sfx = new Dictionary<string, SoundEffect>();

        public static void LoadAll(ContentManager content)
        {
            string root = Path.Combine(AppContext.BaseDirectory, content.RootDirectory);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "Fonts"), "*.xnb"))
                Font[Path.GetFileNameWithoutExtension(file)] = content.Load<SpriteFont>("Fonts/" + Path.GetFileNameWithoutExtension(file));

            string sfx = Path.Combine(root, "Sfx");
            foreach (string file in Directory.GetFiles(sfx, "*.wav", SearchOption.AllDirectories))
            {
                string name = Path.ChangeExtension(Path.GetRelativePath(sfx, file), null);
                Sfx[name.Replace('/', '\\')] = SoundEffect.FromFile(file);
            }
        }
    }
}
