/*
 * Supplies the texture-specific metrics for TEXT resources. It parses a TextureHeader from the
 * stream and exposes width, height, format name, slice count and mip level count. Each value sits
 * under its own MetricDescription in the Texture or Texture.Size column group.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO
{
	public sealed class TextureMetricHelper : IMetricHelper
	{
		public const string TEXTURE_COLUMN_GROUP_NAME = "Texture";
		public const string TEXTURE_SIZE_COLUMN_GROUP_NAME = "Texture.Size";

		/// <summary>
		/// Each description's declared type matches the boxed value LoadMetrics stores, e.g. UInt16
		/// for width and byte for mip levels.
		/// </summary>
		public static readonly MetricDescription BITMAP_WIDTH = new MetricDescription("BitmapWidth", "Width", typeof (UInt16), 
			"Bitmap width, in pixels.", TEXTURE_SIZE_COLUMN_GROUP_NAME);
		public static readonly MetricDescription BITMAP_HEIGHT = new MetricDescription("BitmapHeight", "Height", typeof (UInt16), 
			"Bitmap height, in pixels.", TEXTURE_SIZE_COLUMN_GROUP_NAME);
		public static readonly MetricDescription BITMAP_FORMAT = new MetricDescription("BitmapFormat", "Format", typeof (string),
			"Bitmap format.", TEXTURE_COLUMN_GROUP_NAME);
		public static readonly MetricDescription BITMAP_SLICES = new MetricDescription("BitmapSlices", "Slices", typeof(uint),
			"Bitmap slice count.", TEXTURE_COLUMN_GROUP_NAME);
		public static readonly MetricDescription BITMAP_MIP_LEVELS = new MetricDescription("BitmapMipLevels", "Mip levels", typeof (byte),
			"Bitmap mip level count.", TEXTURE_COLUMN_GROUP_NAME);

		public Dictionary<MetricDescription, object> LoadMetrics(Stream stream, ResourceHeader resourceHeader, bool littleEndian, 
			IErrorContext context)
		{
			TextureHeader textureHeader;
			try
			{
				textureHeader = TextureHeader.Load(stream, littleEndian);
			}
			catch (IOException e)
			{
				ErrorContextUtil.ReportError(context, "Unable to read texture header: {0}", e.Message);
				return null;
			}

			Dictionary<MetricDescription, object> metricValues = new Dictionary<MetricDescription, object>();
			metricValues[BITMAP_WIDTH] = textureHeader.Width;
			metricValues[BITMAP_HEIGHT] = textureHeader.Height;
			// Enum.GetName returns null for a format number the enum lacks, and
			// TypedNull<string>.Value is stored in place of a bare null. Unlike GetFriendlyName,
			// this keeps the raw member name, e.g. RENDER_FORMAT_BC1_UNORM.
			metricValues[BITMAP_FORMAT] = (object)Enum.GetName(typeof(TextureHeader.RenderFormat), textureHeader.Format) ?? TypedNull<string>.Value;
			metricValues[BITMAP_SLICES] = textureHeader.NumSlices;
			metricValues[BITMAP_MIP_LEVELS] = textureHeader.NumMipLevels;
			return metricValues;
		}
	}
}
