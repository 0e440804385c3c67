using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;

namespace Tests.ResourceServer
{
	[TestFixture, Apartment(ApartmentState.STA)]
	public class ErrorListViewTests
	{
		/// <summary>
		/// The server's window builds from its designer code and resources: the image list gets its
		/// six status images (the list and the filter boxes pick them by index).
		/// </summary>
		[Test]
		public void WindowBuildsWithItsSixStatusImages()
		{
			Assembly server = Assembly.LoadFrom(Path.Combine(TestContext.CurrentContext.TestDirectory, "resourceserver.exe"));
			Type viewType = server.GetType("resourceserver.ErrorListView", true);
			var jobs = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(server.GetType("resourceserver.UpdateJobInfo", true)));
			using (var view = (Form)Activator.CreateInstance(viewType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { null, null, jobs }, null))
			{
				view.CreateControl();
				var images = (ImageList)viewType.GetField("imageList1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view);
				Assert.AreEqual(6, images.Images.Count);
				Assert.AreEqual(5, images.Images.IndexOfKey("status_downloaded.png"));
			}
		}
	}
}
