using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Particles drawn from one texture. Each update the enabled emitters spawn new particles, then
/// every particle ages by the time step, moves by its velocity and dies once its lifetime is over.
/// </summary>
class Particle2DSystem
{
	public List<Emitter2D> Emitters = new List<Emitter2D>();
	public event Particle2DEvent OnInitializeParticle;
	public event Particle2DEvent OnUpdateParticle;

	static Random rnd = new Random();
	string textureName;
	Texture2D texture;
	List<Particle2D> particles = new List<Particle2D>();

	public Particle2DSystem(string textureName)
	{
		this.textureName = textureName;
	}

	public void LoadContent(ContentManager content)
	{
		texture = content.Load<Texture2D>(textureName);
	}

	public void Update(float timeStep)
	{
		foreach (Emitter2D e in Emitters)
		{
			if (!e.SpawnEnable)
				continue;
			// Spawning carries the fraction over, so 25 a second at 0.016 s a step makes one
			// particle every two or three steps.
			for (e.spawnDue += e.SpawnPerSecond * timeStep; e.spawnDue >= 1; e.spawnDue--)
			{
				Particle2D p = new Particle2D();
				p.Emitter = e;
				p.Position = e.EmitterPosition;
				p.Color = Color.White;
				p.LifeTime = MathHelper.Lerp(e.LifeTimeMin, e.LifeTimeMax, (float)rnd.NextDouble());
				p.Velocity = new Vector2(MathHelper.Lerp(e.VelocityMin.X, e.VelocityMax.X, (float)rnd.NextDouble()),
					MathHelper.Lerp(e.VelocityMin.Y, e.VelocityMax.Y, (float)rnd.NextDouble()));
				particles.Add(p);
				if (OnInitializeParticle != null)
					OnInitializeParticle(p);
			}
		}
		for (int i = particles.Count - 1; i >= 0; i--)
		{
			Particle2D p = particles[i];
			p.Life += timeStep;
			if (p.Life >= p.LifeTime)
			{
				particles.RemoveAt(i);
				continue;
			}
			p.Position += p.Velocity;
			if (OnUpdateParticle != null)
				OnUpdateParticle(p);
		}
	}

	public void Draw(SpriteBatch sb)
	{
		foreach (Particle2D p in particles)
			sb.Draw(texture, p.Position, p.TexSource, p.Color);
	}
}

/// <summary>
/// Spawns SpawnPerSecond particles at EmitterPosition while SpawnEnable is set, each with a
/// lifetime in seconds and a velocity in pixels per update picked between the Min and Max values.
/// </summary>
class Emitter2D
{
	public Vector2 EmitterPosition;
	public bool SpawnEnable = true;
	public float SpawnPerSecond;
	public float LifeTimeMin, LifeTimeMax;
	public Vector2 VelocityMin, VelocityMax;
	internal float spawnDue;
}

/// <summary>
/// Life is the particle's age in seconds; it dies when Life reaches LifeTime.
/// </summary>
class Particle2D
{
	public Vector2 Position;
	public Vector2 Velocity;
	public Color Color;
	public Rectangle TexSource;
	public Emitter2D Emitter;
	public float Life;
	public float LifeTime;
}
