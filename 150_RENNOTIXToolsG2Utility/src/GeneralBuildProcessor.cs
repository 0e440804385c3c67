/*
 * Declares standalone enums with no behavior: byte order, color-map presence, TGA format kinds,
 * horizontal and vertical transfer order, first-pixel placement, packet kinds, spawner kinds,
 * relative position and surround output presets. Several of them reserve an UNKNOWN member, using
 * -1 where 0 is a real value.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Tools.G2Utility
{
	public enum Endianness
	{
		Big,
		Little,
		/// <summary>
		/// These aliases share the values of Big and Little, so a single switch cannot list both
		/// names as cases.
		/// </summary>
		BigEndian = Big,
		LittleEndian = Little
	}

	/// <summary>
	/// Backed by byte, so each value converts to exactly one byte.
	/// </summary>
	public enum ColorMapType : byte
	{
		NO_COLOR_MAP = 0,
		COLOR_MAP_INCLUDED = 1,
	}

	public enum TGAFormat
	{
		UNKNOWN = 0,
		ORIGINAL_TGA = 100,
		NEW_TGA = 200
	};

	public enum HorizontalTransferOrder
	{
		UNKNOWN = -1,
		RIGHT = 0,
		LEFT = 1,
	}

	public enum VerticalTransferOrder
	{
		UNKNOWN = -1,
		BOTTOM = 0,
		TOP = 1,
	}

	public enum FirstPixelDestination
	{
		UNKNOWN = 0x00,
		TOP_LEFT = 0x01,
		TOP_RIGHT = 0x02,
		BOTTOM_LEFT = 0x03,
		BOTTOM_RIGHT = 0x04,
	}

	public enum SpawnerType
	{
		DynamicEntity,
		ActivatableDynamicEntity,
		Spawner,
		Pool
	}

	public enum RelativePosition
	{
		Before,
		At
	}

	public enum RLEPacketType
	{
		RAW,
		RUN_LENGTH
	}

	public enum SurroundOutputPreset
	{
		None,
		CenterOnly,
		LeftRight,
		LeftCenterRight,
		AllProper,
		AllFull,
		LeftRightMonoDefault,
		ToneTest,
		IR,
		Mono_C25,
		Mono_C25_3W,
		Mono_3_7_11_50,
		Mono_0_0_0_50,
		Stereo_C25,
		Stereo_C25_3W,
		Stereo_3_7_11_50,
		Stereo_0_0_0_50,
		Centre,
		Surround51,
		Surround71,
		SurroundBroad51,
		SurroundBroad71,
		Headphone,
	}
}
