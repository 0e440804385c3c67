using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;

namespace resourceserver
{
	/// <summary>
	/// The server's window: shows the ErrorListView, feeds it the build jobs, counts and status
	/// lines the server reports, and ends the program when it is closed.
	/// </summary>
	internal sealed class Gui
	{
		private readonly ResourceServer server;
		private readonly List<UpdateJobInfo> jobs = new List<UpdateJobInfo>();
		private readonly ErrorListView errorList;

		public Gui(ResourceServer server)
		{
			this.server = server;
			errorList = new ErrorListView(server, this, jobs);
			server.UpdateJobStarted += jobInfo =>
			{
				lock (jobs)
					jobs.Add(jobInfo);
				errorList.AddItems(new List<UpdateJobInfo> { jobInfo }, false);
			};
			server.UpdateJobEnded += jobInfo => errorList.JobFinished(jobInfo);
			server.ResourceCountEvent += errorList.OnResourceCountChanged;
			server.StatusBarUpdateEvent += errorList.SetStatusText;
		}

		public void Run()
		{
			errorList.SetOptions(server.OptionSaveBounds, server.OptionFollowTail);
			Application.Run(errorList);
		}

		public void ErrorListClosed()
		{
			Application.ExitThread();
		}

		/// <summary>
		/// Opens the folder holding the resource's file.
		/// </summary>
		public void ShowResourceInExplorer(ResourceID id)
		{
			string path = server.ConvertResourceIDToFilePath(id);
			if (!string.IsNullOrEmpty(path))
				Process.Start(Path.GetDirectoryName(path));
		}
	}
}
