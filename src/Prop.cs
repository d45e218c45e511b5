/*
 * Integer codes for the block's orientation and for map tile types, compared as plain ints against
 * map grid values.
 */
using UnityEngine;

public static class BloxState
{
	public const int Horizontal = 0;
	public const int Vertical = 1;
	public const int Flat = 2;
}

/// <summary>
/// Tile type codes stored in the map grid.
/// </summary>
public static class BloxType
{
	public const int Empty = 0;
	public const int GroundPad = 1;
	public const int StartPad = 2;
	public const int EndPad = 3;
	public const int GlassPad = 4;
	public const int BridgeButton = 5;
	public const int BridgePad = 6;
	public const int TeleportButton = 7;
	public const int TeleportPad = 8;
	/// <summary>
	/// Numbering skips 9; Stage matches grid values against these exact numbers, and its addBlox
	/// gives any type without its own branch the ground pad prefab.
	/// </summary>
	public const int MoverButton = 10;
	public const int MoverPad = 11;
	public const int Star = 12;
	public const int StarTimeout = 13;
}
