/*
 * Describes and parses the fixed-layout texture header that follows a texture resource's generic
 * header, and turns its enum values into display names. Load reads the fields in declaration order
 * from the stream's current position through an EndianBitConverter. The read-only properties cast
 * the stored raw bytes and words to the nested enums. The GetFriendlyName overloads share
 * GetFriendlyEnumValueName, which strips each enum's name prefix. Render formats listed in a
 * lookup table also get a DXT label.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	// ReSharper disable InconsistentNaming
	// ReSharper disable FieldCanBeMadeReadOnly.Global
	public struct TextureHeader
	{
		/// <summary>
		/// Bit flags; the Flags property only exposes the low byte of the stored value, so bits
		/// above 1 &lt;&lt; 7 are never seen.
		/// </summary>
		[System.Flags]
		public enum TextureFlags
		{
			TEXF_SWIZZLED = 1 << 0,
			TEXF_DEFERRED = 1 << 1,
			TEXF_MEMORY_READY_XBOX360 = 1 << 2,
			TEXF_GAMMA = 1 << 3,
			TEXF_EMISSIVE = 1 << 4,
		};

		public enum DimensionType
		{
			DIMENSIONS_2D,
			DIMENSIONS_CUBE,
			DIMENSIONS_VOLUME
		};

		/// <summary>
		/// Stored in the header as a 16-bit number and cast directly, so member order fixes each
		/// format's value: RENDER_FORMAT_NONE is 0, R32G32B32A32_TYPELESS is 1, and so on.
		/// </summary>
		public enum RenderFormat
		{
			RENDER_FORMAT_NONE,
			RENDER_FORMAT_R32G32B32A32_TYPELESS,
			RENDER_FORMAT_R32G32B32A32_FLOAT,
			RENDER_FORMAT_R32G32B32A32_UINT,
			RENDER_FORMAT_R32G32B32A32_SINT,
			RENDER_FORMAT_R32G32B32_TYPELESS,
			RENDER_FORMAT_R32G32B32_FLOAT,
			RENDER_FORMAT_R32G32B32_UINT,
			RENDER_FORMAT_R32G32B32_SINT,
			RENDER_FORMAT_R16G16B16A16_TYPELESS,
			RENDER_FORMAT_R16G16B16A16_FLOAT,
			RENDER_FORMAT_R16G16B16A16_UNORM,
			RENDER_FORMAT_R16G16B16A16_UINT,
			RENDER_FORMAT_R16G16B16A16_SNORM,
			RENDER_FORMAT_R16G16B16A16_SINT,
			RENDER_FORMAT_R32G32_TYPELESS,
			RENDER_FORMAT_R32G32_FLOAT,
			RENDER_FORMAT_R32G32_UINT,
			RENDER_FORMAT_R32G32_SINT,
			RENDER_FORMAT_R32G8X24_TYPELESS,
			RENDER_FORMAT_D32_FLOAT_S8X24_UINT,
			RENDER_FORMAT_R32_FLOAT_X8X24_TYPELESS,
			RENDER_FORMAT_X32_TYPELESS_G8X24_UINT,
			RENDER_FORMAT_R10G10B10A2_TYPELESS,
			RENDER_FORMAT_R10G10B10A2_UNORM,
			RENDER_FORMAT_R10G10B10A2_UINT,
			RENDER_FORMAT_R11G11B10_FLOAT,
			RENDER_FORMAT_R8G8B8A8_TYPELESS,
			RENDER_FORMAT_R8G8B8A8_UNORM,
			RENDER_FORMAT_R8G8B8A8_UNORM_SRGB,
			RENDER_FORMAT_R8G8B8A8_UINT,
			RENDER_FORMAT_R8G8B8A8_SNORM,
			RENDER_FORMAT_R8G8B8A8_SINT,
			RENDER_FORMAT_R16G16_TYPELESS,
			RENDER_FORMAT_R16G16_FLOAT,
			RENDER_FORMAT_R16G16_UNORM,
			RENDER_FORMAT_R16G16_UINT,
			RENDER_FORMAT_R16G16_SNORM,
			RENDER_FORMAT_R16G16_SINT,
			RENDER_FORMAT_R32_TYPELESS,
			RENDER_FORMAT_D32_FLOAT,
			RENDER_FORMAT_R32_FLOAT,
			RENDER_FORMAT_R32_UINT,
			RENDER_FORMAT_R32_SINT,
			RENDER_FORMAT_R24G8_TYPELESS,
			RENDER_FORMAT_D24_UNORM_S8_UINT,
			RENDER_FORMAT_R24_UNORM_X8_TYPELESS,
			RENDER_FORMAT_X24_TYPELESS_G8_UINT,
			RENDER_FORMAT_R9G9B9E5_SHAREDEXP,
			RENDER_FORMAT_R8G8_B8G8_UNORM,
			RENDER_FORMAT_G8R8_G8B8_UNORM,
			RENDER_FORMAT_R8G8_TYPELESS,
			RENDER_FORMAT_R8G8_UNORM,
			RENDER_FORMAT_R8G8_UINT,
			RENDER_FORMAT_R8G8_SNORM,
			RENDER_FORMAT_R8G8_SINT,
			RENDER_FORMAT_R16_TYPELESS,
			RENDER_FORMAT_R16_FLOAT,
			RENDER_FORMAT_D16_UNORM,
			RENDER_FORMAT_R16_UNORM,
			RENDER_FORMAT_R16_UINT,
			RENDER_FORMAT_R16_SNORM,
			RENDER_FORMAT_R16_SINT,
			RENDER_FORMAT_B5G6R5_UNORM,
			RENDER_FORMAT_B5G5R5A1_UNORM,
			RENDER_FORMAT_R8_TYPELESS,
			RENDER_FORMAT_R8_UNORM,
			RENDER_FORMAT_R8_UINT,
			RENDER_FORMAT_R8_SNORM,
			RENDER_FORMAT_R8_SINT,
			RENDER_FORMAT_A8_UNORM,
			RENDER_FORMAT_R1_UNORM,
			RENDER_FORMAT_BC1_TYPELESS,
			RENDER_FORMAT_BC1_UNORM,
			RENDER_FORMAT_BC1_UNORM_SRGB,
			RENDER_FORMAT_BC2_TYPELESS,
			RENDER_FORMAT_BC2_UNORM,
			RENDER_FORMAT_BC2_UNORM_SRGB,
			RENDER_FORMAT_BC3_TYPELESS,
			RENDER_FORMAT_BC3_UNORM,
			RENDER_FORMAT_BC3_UNORM_SRGB,
			RENDER_FORMAT_BC4_TYPELESS,
			RENDER_FORMAT_BC4_UNORM,
			RENDER_FORMAT_BC4_SNORM,
			RENDER_FORMAT_BC5_TYPELESS,
			RENDER_FORMAT_BC5_UNORM,
			RENDER_FORMAT_BC5_SNORM,
			RENDER_FORMAT_R16G16B16_FLOAT,
			RENDER_FORMAT_INDEX_32,
			RENDER_FORMAT_INDEX_16,
			RENDER_FORMAT_LE_X2R10G10B10_UNORM,
			RENDER_FORMAT_LE_X8R8G8B8_UNORM,
		};

		public enum RenderResourceMipInterpolation
		{
			eRENDER_RESOURCE_MIP_INTERPOLATION_NONE,
			eRENDER_RESOURCE_MIP_INTERPOLATION_POINT,
			eRENDER_RESOURCE_MIP_INTERPOLATION_LINEAR,
			eRENDER_RESOURCE_MIP_INTERPOLATION_COUNT
		};

		public enum Interpretation
		{
			INTERPRET_AS_COLOR,
			INTERPRET_AS_NORMAL,
			INTERPRET_AS_HEIGHT
		};

		/// <summary>
		/// Declared in the order Load reads them: three 32-bit words, three 16-bit words, four
		/// bytes, fourteen 32-bit mip sizes and two 32-bit words, 86 bytes in all.
		/// </summary>
		private uint numSlices;
		private uint totalSize;
		private uint flags;
		private ushort width;
		private ushort height;
		private ushort format;
		private byte numMipLevels;
		private byte interpretAs;
		private byte dimensions; // DimensionType
		private byte mipInterpolation; // RenderResourceMipInterpolation
		/// <summary>
		/// Load allocates 14 entries; a default-constructed header leaves it null.
		/// </summary>
		private uint[] anMipSizes; // Size == TEXTURE_MAX_MIPS
		private uint iaDataSize;
		private uint iaDataOffset;

		public uint NumSlices
		{
			get { return numSlices; }
		}
		public DimensionType Dimensions
		{
			get { return (DimensionType)dimensions; }
		}
		public TextureFlags Flags
		{
			// Masks to the low 8 bits before the cast, e.g. a stored 0x109 reads as TEXF_SWIZZLED
			// | TEXF_GAMMA.
			get { return (TextureFlags)(flags & 0xff); }
		}
		public RenderFormat Format
		{
			// Numbers outside the enum are not rejected; the cast keeps the raw value.
			get { return ((RenderFormat)format); }
		}
		public ushort Height
		{
			get { return height; }
		}
		public uint IADataOffset
		{
			get { return iaDataOffset; }
		}

		public uint IADataSize
		{
			get { return iaDataSize; }
		}
		public Interpretation InterpretAs
		{
			get { return (Interpretation)interpretAs; }
		}

		public RenderResourceMipInterpolation MipInterpolation
		{
			get { return ((RenderResourceMipInterpolation)mipInterpolation); }
		}

		public byte NumMipLevels
		{
			get { return numMipLevels; }
		}
		public uint TotalSize
		{
			get { return totalSize; }
		}
		public ushort Width
		{
			get { return width; }
		}

		/// <summary>
		/// Adds a DXT label for the BC1 to BC3 formats; every other format shows only its
		/// prefix-stripped name.
		/// </summary>
		private static readonly Dictionary<RenderFormat,string> standardRenderFormatNames = new Dictionary
			<RenderFormat,string>
		{
			{RenderFormat.RENDER_FORMAT_BC1_TYPELESS, "DXT1"},
			{RenderFormat.RENDER_FORMAT_BC1_UNORM, "DXT1"},
			{RenderFormat.RENDER_FORMAT_BC1_UNORM_SRGB, "DXT1"},
			{RenderFormat.RENDER_FORMAT_BC2_TYPELESS, "DXT3"},
			{RenderFormat.RENDER_FORMAT_BC2_UNORM, "DXT3"},
			{RenderFormat.RENDER_FORMAT_BC2_UNORM_SRGB, "DXT3"},
			{RenderFormat.RENDER_FORMAT_BC3_TYPELESS, "DXT5"},
			{RenderFormat.RENDER_FORMAT_BC3_UNORM, "DXT5"},
			{RenderFormat.RENDER_FORMAT_BC3_UNORM_SRGB, "DXT5"},
		};

		public static string GetFriendlyName(RenderFormat renderFormat)
		{
			// For RENDER_FORMAT_BC1_UNORM the base name is built from "BC1 UNORM", and the result
			// reads "DXT1 (base name)"; formats missing from the table return the base name alone.
			string baseName = GetFriendlyEnumValueName("RENDER_FORMAT_", renderFormat);
			string standardName;
			if (!standardRenderFormatNames.TryGetValue(renderFormat, out standardName))
				return baseName;
			return string.Format("{0} ({1})", standardName, baseName);	
		}

		public static string GetFriendlyName(RenderResourceMipInterpolation mipInterpolation)
		{
			return GetFriendlyEnumValueName("eRENDER_RESOURCE_MIP_INTERPOLATION_", mipInterpolation);
		}

		public static string GetFriendlyName(TextureFlags textureFlags)
		{
			return GetFriendlyEnumValueName("TEXF_", textureFlags);
		}

		public static string GetFriendlyName(DimensionType dimensionType)
		{
			return GetFriendlyEnumValueName("DIMENSIONS_", dimensionType);
		}
		
		public static string GetFriendlyName(Interpretation interpretation)
		{
			return GetFriendlyEnumValueName("INTERPRET_AS_", interpretation);
		}

		public static TextureHeader Load(Stream stream, bool littleEndian)
		{
			// The reader is not disposed, so the caller's stream stays open after Load returns.
			BinaryReader reader = new BinaryReader(stream);
			EndianBitConverter converter = new EndianBitConverter(!littleEndian);

			// The mip size table is sized to the 14 entries the loop below fills.
			TextureHeader header = new TextureHeader {anMipSizes = new uint[14]};
			// Each Read consumes exactly its field's width, so the call order is the file layout;
			// reordering or retyping a field shifts every later value.
			Read(reader, converter, out header.numSlices);
			Read(reader, converter, out header.totalSize);
			Read(reader, converter, out header.flags);
			Read(reader, converter, out header.width);
			Read(reader, converter, out header.height);
			Read(reader, converter, out header.format);
			Read(reader, converter, out header.numMipLevels);
			Read(reader, converter, out header.interpretAs);
			Read(reader, converter, out header.dimensions);
			Read(reader, converter, out header.mipInterpolation);
			for (uint i = 0; i < 14; i++)
			{
				uint v;
				Read(reader, converter, out v);
				header.anMipSizes[i] = v;
			}
			// These two words end the header, and the stream is left just past them.
			Read(reader, converter, out header.iaDataSize);
			Read(reader, converter, out header.iaDataOffset);
			return header;
		}

		private static void Read(BinaryReader reader, EndianBitConverter converter, out uint value)
		{
			// BinaryReader decodes little-endian, so the converter's ConditionalSwap is the step
			// that adapts the value to the resource's byte order.
			value = converter.ConditionalSwap(reader.ReadUInt32());
		}

		private static void Read(BinaryReader reader, EndianBitConverter converter, out ushort value)
		{
			value = converter.ConditionalSwap(reader.ReadUInt16());
		}

		private static void Read(BinaryReader reader, EndianBitConverter converter, out byte value)
		{
			value = converter.ConditionalSwap(reader.ReadByte());
		}

		private static string GetFriendlyEnumValueName<T>(string prefix, T value)
		{
			// E.g. TEXF_SWIZZLED | TEXF_GAMMA gives "TEXF_SWIZZLED, TEXF_GAMMA". This is split in
			// two and each part loses TEXF_, giving "SWIZZLED, GAMMA". Underscores then become
			// spaces, and the result goes to StringUtil.Capitalize.
			string enumString = value.ToString();
			// Enum.ToString() uses ", " to separate flags.
			string[] strings = enumString.Split(new[] { ", " }, System.StringSplitOptions.None);
			// Parts without the prefix pass through unchanged, such as the bare number
			// Enum.ToString gives for a value outside the enum.
			enumString = StringUtil.Join(", ", strings.Select(part => part.StartsWith(prefix) ? part.Substring(prefix.Length) : part));
			enumString = enumString.Replace('_', ' ');
			return StringUtil.Capitalize(enumString);
		}
	}
}
