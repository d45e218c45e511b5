/// <summary>
/// Selects between two image formats, TGA and JPG; Tga is zero.
/// </summary>
public enum IMGFormat
{
	Tga,
	Jpg,
}
