/*
 * Enumerations of EXIF tag values. Each enum is typed to its tag's storage width, byte or ushort,
 * so raw tag values convert to them directly.
 */
using System;

namespace ExifLibrary
{
	public enum ColorSpace : ushort
	{
		sRGB = 0x0001,
		Uncalibrated = 0xFFFF
	}

	public enum Compression : ushort
	{
		Uncompressed = 0x0001,
		JPEGCompression = 0x0006
	}

	public enum Contrast : ushort
	{
		Normal = 0x0000,
		Soft = 0x0001,
		Hard = 0x0002
	}

	public enum CustomRendered : ushort
	{
		NormalProcess = 0x0000,
		CustomProcess = 0x0001
	}

	public enum ExposureMode : ushort
	{
		Auto = 0x0000,
		Manual = 0x0001,
		AutoBracket = 0x0002
	}

	public enum ExposureProgram : ushort
	{
		NotDefined = 0x0000,
		Manual = 0x0001,
		Normal = 0x0002,
		AperturePriority = 0x0003,
		ShutterPriority = 0x0004,
		Creative = 0x0005,
		Action = 0x0006,
		Portrait = 0x0007,
		Landscape = 0x0008
	}

	public enum FileSource : byte
	{
		DSC = 0x03
	}

	/// <summary>
	/// These are bit flags, so one raw value can combine several members; for example, 0x0019 is
	/// FlashFired, CompulsoryFlashMode and AutoMode together. FlashDidNotFire is 0, so it matches
	/// no set bit.
	/// </summary>
	[Flags]
	public enum Flash : ushort
	{
		FlashDidNotFire = 0x0000,
		StrobeReturnLightNotDetected = 0x0004,
		StrobeReturnLightDetected = 0x0002,
		FlashFired = 0x0001,
		CompulsoryFlashMode = 0x0008,
		AutoMode = 0x0010,
		NoFlashFunction = 0x0020,
		RedEyeReductionMode = 0x0040
	}

	public enum GPSAltitudeRef : byte
	{
		AboveSeaLevel = 0x00,
		BelowSeaLevel = 0x01
	}

	public enum GPSDifferential : ushort
	{
		MeasurementWithoutDifferentialCorrection = 0x0000,
		DifferentialCorrectionApplied = 0x0001
	}

	/// <summary>
	/// The GPS reference values are ASCII character codes: 0x54 is 'T' and 0x4D is 'M'.
	/// </summary>
	public enum GPSDirectionRef : byte
	{
		TrueDirection = 0x54,
		MagneticDirection = 0x4D
	}

	public enum GPSDistanceRef : byte
	{
		Kilometers = 0x4B,
		Miles = 0x4D,
		Knots = 0x4E
	}

	public enum GPSLatitudeRef : byte
	{
		North = 0x4E,
		South = 0x53
	}

	public enum GPSLongitudeRef : byte
	{
		West = 0x57,
		East = 0x45
	}

	/// <summary>
	/// These values are the ASCII codes of the digits '2' and '3'.
	/// </summary>
	public enum GPSMeasureMode : byte
	{
		TwoDimensional = 0x32,
		ThreeDimensional = 0x33
	}
}
