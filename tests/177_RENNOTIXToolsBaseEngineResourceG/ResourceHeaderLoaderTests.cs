/*
 * The tests feed ResourceHeaderLoader one load request at a time through ResourceLoadedCallBack,
 * and the loader answers asynchronously through its ResourceHeaderLoaded event. Each test waits on
 * a handle for at most 30 seconds. A result holds either the parsed metrics, or null metrics with
 * an error message in Info, and the tests check both outcomes.
 */
using System;
using System.IO;
using System.Threading;
using NUnit.Framework;
using RENNOTIX.Base.Model.Budgets;
using RENNOTIX.Base.Model.EngineResourceGraph;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;
using RENNOTIX.ToolsBase.EngineResourceGraph.RuntimeResourceIO;

namespace Tests.RuntimeResourceIO
{
	[TestFixture]
	public class ResourceHeaderLoaderTests
	{
		/// <summary>
		/// The handler is attached before the request is made so that the answer cannot be missed.
		/// Disposing the loader waits until after the answer has been signalled, and the arguments
		/// the handler captured are returned.
		/// </summary>
		static ResourceHeaderLoadedEventArgs Load(string path)
		{
			ResourceHeaderLoadedEventArgs loaded = null;
			using (var done = new ManualResetEvent(false))
			using (var loader = new ResourceHeaderLoader())
			{
				loader.ResourceHeaderLoaded += args => { loaded = args; done.Set(); };
				loader.ResourceLoadedCallBack(new ResourceLoadedCallbackInfo("[assembly:/textures/wall.texture](AsColorMap).pc_tex".AsResourceID(), path, 0, null, null));
				Assert.IsTrue(done.WaitOne(30000));
			}
			return loaded;
		}

		/// <summary>
		/// A packed little-endian pc texture: the resource header, then the texture header.
		/// </summary>
		[Test]
		public void LoadsPoolAndTextureMetricsFromAPackedTexture()
		{
			string path = Path.GetTempFileName();
			using (var stream = File.Create(path))
			{
				// The System pool gets 4096 bytes. A video requirement of -1 leaves out the GPU
				// pool metric, as the assertions below show.
				var header = new ResourceHeader("TEXT", "pc") { SystemMemoryRequirement = 4096, VideoMemoryRequirement = -1 };
				header.WriteToStream(stream, true);
				var writer = new BinaryWriter(stream);
				writer.Write(1u);       // slices
				writer.Write(65536u);   // total size
				writer.Write(0u);       // flags
				// This value is read back as BITMAP_WIDTH.
				writer.Write((ushort)256);
				writer.Write((ushort)128);
				writer.Write((ushort)TextureHeader.RenderFormat.RENDER_FORMAT_BC1_UNORM);
				writer.Write((byte)9);  // mip levels
				writer.Write(new byte[3]);
				writer.Write(new byte[14 * 4 + 8]);
			}
			ResourceHeaderLoadedEventArgs loaded = Load(path);
			// The file is deleted only after Load has returned, because the loader has finished
			// with it by then.
			File.Delete(path);

			Assert.AreEqual(new StorageSize(4096), loaded.Metrics[Singleton<PoolMetrics>.Instance[PoolID.System]]);
			// With VideoMemoryRequirement set to -1, no GPU pool entry is added.
			Assert.IsFalse(loaded.Metrics.ContainsKey(Singleton<PoolMetrics>.Instance[PoolID.GPU]));
			Assert.AreEqual((ushort)256, loaded.Metrics[TextureMetricHelper.BITMAP_WIDTH]);
			Assert.AreEqual("RENDER_FORMAT_BC1_UNORM", loaded.Metrics[TextureMetricHelper.BITMAP_FORMAT]);
			Assert.AreEqual((byte)9, loaded.Metrics[TextureMetricHelper.BITMAP_MIP_LEVELS]);
		}

		[Test]
		public void ReportsAFileThatCannotBeRead()
		{
			// The file does not exist, so the load fails when the stream is opened.
			ResourceHeaderLoadedEventArgs loaded = Load(Path.Combine(Path.GetTempPath(), "no-such-resource.pc_tex"));
			Assert.IsNull(loaded.Metrics);
			StringAssert.StartsWith("Unable to read resource stream", loaded.Info.errorMessage);
		}

		[Test]
		public void ReportsAResourceOfAnUnknownPlatformAndGoesOn()
		{
			string path = Path.GetTempFileName();
			var loaded = new System.Collections.Generic.List<ResourceHeaderLoadedEventArgs>();
			// Each answer releases the semaphore once. Its maximum of 2 matches the two requests,
			// and there is one wait per answer.
			using (var done = new Semaphore(0, 2))
			using (var loader = new ResourceHeaderLoader())
			{
				loader.ResourceHeaderLoaded += args => { loaded.Add(args); done.Release(); };
				// An xbox_tex resource whose temp file is empty fails at the header. The second
				// request points at a missing file.
				loader.ResourceLoadedCallBack(new ResourceLoadedCallbackInfo("[assembly:/textures/wall.texture](AsColorMap).xbox_tex".AsResourceID(), path, 0, null, null));
				loader.ResourceLoadedCallBack(new ResourceLoadedCallbackInfo("[assembly:/textures/wall.texture](AsColorMap).pc_tex".AsResourceID(), Path.Combine(Path.GetTempPath(), "no-such-resource.pc_tex"), 0, null, null));
				Assert.IsTrue(done.WaitOne(30000));
				// A second answer shows that the first failure did not stop the loader.
				Assert.IsTrue(done.WaitOne(30000), "the load after it is still processed");
			}
			File.Delete(path);

			// The answers arrive in the same order as the requests.
			Assert.IsNull(loaded[0].Metrics);
			StringAssert.StartsWith("Unable to load resource header", loaded[0].Info.errorMessage);
			StringAssert.StartsWith("Unable to read resource stream", loaded[1].Info.errorMessage);
		}
	}
}
