/*
 * Moves a thrown bomb that tumbles and falls on each update. It explodes when it leaves the level,
 * hits a solid block, comes near the player or comes near a falling block. Explode then clears
 * nearby blocks, drops unsupported spikes and recalculates tiles in Level.S.Rows. Exploded keeps
 * that work to one run.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hover
{
	class Bomb : Sprite
	{
		const float playerKillDistSq = 18 * 18;
		const float shipKillDistSq = 50 * 50;
		public Vector2 Velocity;
		public bool Exploded = false;
		int throwTime = 0;
		int tumbleCount = 0;

		public Bomb()
			: base()
		{
			this.SourceRec = new Rectangle(64, 48, 16, 16);
			Origin = new Vector2(8, 8);
		}
		public override void Update()
		{
			// throwTime lets the player check skip the first 15 updates. Every third update the
			// sprite turns a quarter turn, and the modulo keeps the angle within 0 to 2π.
			throwTime++;
			tumbleCount++; if (tumbleCount >= 3)
			{
				tumbleCount = 0;
				Rotation += (float)Math.PI / 2;
				Rotation %= MathHelper.TwoPi;
			}

			// Fall speed gains 0.02 per update until it reaches about 1, and the move is scaled by
			// 5.
			if (Velocity.Y < 1f)
				Velocity.Y += 0.02f;
			Position += Velocity * 5f;

			// Rows are 32 units tall, counted from the first row's PosY. For example, PosY 40 and
			// Y 110 give 70/32, which is row 2. A row past the last one means the bomb fell out.
			int row = (int)((Position.Y - Level.S.Rows[0].PosY) / 32);
			if (row >= Level.S.Rows.Count)
			{
				Explode();
				return;
			}
			else
			{
				// Row 0 and negative rows skip both the column bounds check and the solid block
				// test.
				if (row > 0)
				{
					int col = (int)(Position.X / 32);
					if (col < 0 || col >= Level.S.Rows[0].Blocks.Length)
					{
						Explode();
						return;
					}
					else
					{
						Block b = Level.S.Rows[row].Blocks[col];
						if (b != null && b.Type == BlockType.Block)
						{
							Explode();
							return;
						}
					}
				}
				if (throwTime > 15)
				{
					Vector2 posP = Player.S.Position + new Vector2(5, 18);
					float distP = Vector2.DistanceSquared(posP, Position);
					if (distP < playerKillDistSq)
					{
						Explode();
						Player.S.Die(DeathReason.Bomb);
						Ward.SetLine("bomb", posP, Position, Color.Red);
					}
				}
				for (int i = 0; i < Block.FallingList.Count; i++)
				{
					Block block = Block.FallingList[i];

					Vector2 posB = block.Position + new Vector2(16, 16);
					float dist = Vector2.DistanceSquared(posB, Position);
					// 625 is 25 squared. A falling block centred within 25 units pulls the bomb to
					// its centre, sets off the explosion and is destroyed.
					if (dist < 625)
					{
						Position = posB;
						Explode();
						block.Die();
					}
				}
				base.Update();
			}
		}

		public override void Draw(SpriteBatch sb)
		{
			base.Draw(sb);
		}

		public void Explode()
		{
			if (Exploded)
				return;
			Exploded = true;
			Engine.Explode(Position - new Vector2(8, 8));

			int row = (int)((Position.Y - Level.S.Rows[0].PosY) / 32); //remove tiles in a 3x3 grid
			int col = (int)(Position.X / 32);
			for (int x = -1; x < 2; x++)
				for (int y = -1; y < 2; y++)
					tryRemoveBlock(col + x, row + y);

			// This runs after the 3x3 clearing, so spikes whose neighbours were just removed are
			// caught too.
			for (int x = -2; x < 3; x++) //remove spikes with nothing above and below them
				for (int y = -2; y < 3; y++)
					removeSoloSpikes(col + x, row + y);

			// Rows within two of the blast match the 5x5 spike pass. Row 0 is never recalculated.
			for (int y = -2; y < 3; y++) //calculate new tiles
			{
				int checkedRow = row + y;
				if (checkedRow >= 1 && checkedRow < Level.S.Rows.Count)
					Level.S.Rows[checkedRow].CalcTiles();
			}

			if (Engine.S.friend && Engine.S.chatIndex < Engine.helpTexts.Length)
			{
				float dist = Vector2.DistanceSquared(this.Position, Engine.S.friendPos);
				if (dist < 40 * 40)
				{
					Engine.S.friend = false;
					Engine.UnlockArtifact(11);
				}
			}

			Vector2 shipPos = new Vector2(488, 164);
			// The ship only counts while the bomb is above y 200. Each blast within 50 units adds
			// one damage, and the third hit starts shipExplode and unlocks artifact 13.
			if (Position.Y < 200)
			{
				float distS = Vector2.DistanceSquared(Position, shipPos);
				if (distS < shipKillDistSq && Engine.shipDamage < 3)
				{
					Engine.shipDamage += 1;
					if (Engine.shipDamage == 3)
					{
						Engine.shipExplode = 50;
						Engine.UnlockArtifact(13);
					}
				}
			}
		}
		void tryRemoveBlock(int x, int y)
		{
			if (x < 0 || x >= Level.S.Rows[0].Blocks.Length)  //x in bounds?
				return;
			// Rows 0 and 1 are never cleared.
			if (y < 2 || y >= Level.S.Rows.Count) //y in bounds?
				return;

			Level.S.Rows[y].Blocks[x] = null;
		}
		void removeSoloSpikes(int x, int y)
		{
			if (x < 0 || x >= Level.S.Rows[0].Blocks.Length)  //x in bounds?
				return;
			// A row below must exist to inspect, and y-1 stays at row 1 or more.
			if (y < 2 || y + 1 >= Level.S.Rows.Count) //y in bounds?
				return;

			Block b = Level.S.Rows[y].Blocks[x];
			if (b != null && (b.Type == BlockType.SpikesCeeling || b.Type == BlockType.SpikesFloor || b.Type == BlockType.Stalagtite)) //are there spikes?
			{
				if (Level.S.Rows[y - 1].Blocks[x] == null && Level.S.Rows[y + 1].Blocks[x] == null) //is there nothing above and below the spikes?
					Level.S.Rows[y].Blocks[x] = null; //then remove!
			}
		}
	}
}
