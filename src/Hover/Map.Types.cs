/*
 * Declares the enums for map block kinds and for death causes.
 */
using Microsoft.Xna.Framework;


namespace Hover
{
	/// <summary>
	/// Artifact is an alias with the same value as Artifact1, and the fourteen artifact members
	/// follow it consecutively.
	/// </summary>
	internal enum BlockType { Block, SpikesFloor, SpikesCeeling, Stalagtite, Fuel, BombPack, Artifact1, Artifact2, Artifact3, Artifact4, Artifact5, Artifact6, Artifact7, Artifact8, Artifact9, Artifact10, Artifact11, Artifact12, Artifact13, Artifact14, Artifact = Artifact1 };
	
	public enum DeathReason { Fall, Spikes, Stalagtite, Bomb };
}
