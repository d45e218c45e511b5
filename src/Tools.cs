/*
 * Declarations only: option enums for the Mega-prefixed tools, covering axes, falloff,
 * interpolation, repeat and cache modes, colour and weight channels and material presets, plus one
 * struct bundling a modifier context. No methods or logic are defined.
 */
using UnityEngine;

public enum MegaAffect
{
	X,
	Y,
	Z,
	XY,
	XZ,
	YZ,
	XYZ,
	None
}

public enum MegaJobType
{
	Modifier,
	FaceNormalCalc,
	VertexNormalCalc,
	FaceTangentCalc,
	VertexTangentCalc
}

public enum MegaFallOff
{
	Gauss,
	Linear,
	Point
}

public enum MegaAlter
{
	Offset,
	Scale,
	Both
}

public enum MegaChannel
{
	Red,
	Green,
	Blue,
	Alpha
}

public enum MegaAxis
{
	X,
	Y,
	Z
}

public enum MegaInterpMethod
{
	None,
	Linear,
	Bez
}

public enum MegaRepeatMode
{
	Loop,
	Clamp,
	PingPong
}

public enum MegaHandleType
{
	Position,
	Free,
}

/// <summary>
/// Serializable, as is MegaCacheRepeatMode; none of the other enums here carries the attribute.
/// </summary>
[System.Serializable]
public enum MegaCacheData
{
	Mesh,
	File,
	Image
}

[System.Serializable]
public enum MegaCacheRepeatMode
{
	Loop,
	Clamp,
	PingPong,
}

public enum MegaEffectAxis
{
	X,
	Y,
	XY
}

public enum MegaHoseSmooth
{
    /// <summary>
    /// The explicit values 0 to 3 equal the declaration order, so int casts give the same results
    /// as implicit numbering would.
    /// </summary>
    SMOOTHALL = 0x0,
    SMOOTHNONE = 0x1,
    SMOOTHSIDES = 0x2,
    SMOOTHSEGS = 0x3
}

public enum MegaHoseType
{
    Round,
    Rectangle,
    DSection
}

public enum MegaVolumeType
{
	Box,
	Sphere
}

/// <summary>
/// Groups a bounding box, an offset, a MegaModifiers reference and the owning GameObject into one
/// value-type context.
/// </summary>
public struct MegaModContext
{
	public MegaBox3	bbox;
	public Vector3	Offset;
	public MegaModifiers	mod;
	public GameObject		go;
}

public enum MegaIntegrator
{
	Euler,
	Verlet,
	VerletTimeCorrected,
	MidPoint
}

public enum MegaNormalMethod
{
	Unity,
	Mega
}

public enum MegaDeformType
{
	Old,
	RayCast,
	NearPoint,
}

public enum MeshShapeType
{
	Fill,
	Tube,
	Box,
	Ribbon
}

public enum MegaWeightChannel
{
	Red,
	Green,
	Blue,
	Alpha,
	None
}

public enum MegaBlendAnimMode
{
	Replace,
	Additive
}

public enum MegaLinkSrc
{
	Position,
	LocalPosition,
	Rotation,
	LocalRotation,
	Scale,
	DotRotation,
	Angle,
	RotationXY,
	RotationXZ,
	RotationYZ
}

public enum MegaShapeEase
{
	Linear,
	Sine
}

public enum MegaMeltMat
{
	Ice,
	Glass,
	Jelly,
	Plastic,
	Custom
}

public enum MegaMorphAnimType
{
	Bezier,
	Hermite
}

public enum MegaNormType
{
	Normals,
	Vertices,
	Average
}

/// <summary>
/// Values are distinct powers of two, so channels can be OR-ed together; All is 32767, the low 15
/// bits set, which includes every flag listed.
/// </summary>
public enum MegaModChannel
{
	None = 0,
	Verts = 1,
	UV = 2,
	UV1 = 4,
	UV2 = 8,
	Normals = 16,
	Tris = 32,
    Col = 64,
	Selection = 128,
	All = 32767,
}

public enum MegaPaintMode
{
	Add,
	Subtract,
	Set,
	Multiply
}

public enum MegaAttractType
{
	Attract,
	Repulse,
	Rotate
}

public enum MegaHalfType
{
	Float16,
	Float32,
}

public enum MegaRubberType
{
	Custom,
	SoftRubber,
	HardRubber,
	Jelly,
	SoftLatex
}
