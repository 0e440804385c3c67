/*
 * Defines the jobs the scanner runs per resource. An AddScanJob is paired with a LoadResourceJob:
 * creating it queues a load of the resource's derived "pc_scan" resource, whose completion
 * callback records the scan file path and wakes the add job. When executed, the add job waits for
 * that signal, loads the scan data if a path arrived and passes the result to the scanner.
 * DeleteScanJob only tells the scanner to drop the resource.
 */
using System;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace ResourceScanner2.Scanner
{
	/// <summary>
	/// Jobs compare and hash by resource ID alone, so an AddScanJob and a DeleteScanJob for the
	/// same resource are equal.
	/// </summary>
	internal abstract class ScanJob
	{
		protected readonly ResourceID ID;
		
		public abstract void Execute(ResourceScanner scanner);
		
		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}            
		
		public override bool Equals(object obj)
		{
			ScanJob otherJob = obj as ScanJob;
			
			if(otherJob == null)
			{
				return false;
			}
			
			return ID.Equals(otherJob.ID);
		}
		
		protected ScanJob(ResourceID id)
		{
			this.ID = id;
		}
	}
	
	/// <summary>
	/// This job waits for the scan data of a resource and updates the resource in the scanner.
	/// </summary>
	internal sealed class AddScanJob : ScanJob
	{
		/// <summary>
		/// The scan time is taken at creation. When the scanner must run, the version is recorded
		/// and a load job is queued. Otherwise the version is 0, no path is ever set and the job is
		/// ready at once, so Execute passes null data.
		/// </summary>
		public static AddScanJob CreateNew(ResourceScanner scanner, ResourceID id, ResourceID parentID, DateTime earliestScanTime)
		{
			AddScanJob job = new AddScanJob(id, parentID)
			{
				scanTime = DateTime.Now
			};

			ResourceScanner.ScanInfo scanInfo = scanner.GetScannerInfo(id);
			if(scanInfo.RunScanner)
			{
				job.scannerVersion = scanInfo.ScannerVersion;
				scanner.AddNewLoadJob(new LoadResourceJob(id, earliestScanTime, info =>
				{
					job.filePath = info.path;
					job.ScanDataReady();
				}));
			}
			else
			{
			    job.scannerVersion = 0;
			    job.ScanDataReady();
			}
			
			return job;
		}
			
		public override void Execute(ResourceScanner scanner)
		{
			// Blocks the calling thread until the load callback has signalled.
			WaitForScanData();
			ResourceScanData data = null;
			if (filePath != null)
			{
				data = ResourceScanner.LoadScanData(filePath);
			}

			scanner.UpdateResourceFile(ID, parentID, scannerVersion, scanTime, data);
		}

		private DateTime scanTime = DateTime.Now;
		private string filePath;
		private int scannerVersion;
		private readonly ResourceID parentID;

		private readonly object scanDataReadyLockObj = new object();
		private bool scanDataReady;

		private AddScanJob(ResourceID id, ResourceID parentID)
			: base(id)
		{
			this.parentID = parentID;
		}


		/// <summary>
		/// The flag keeps a signal that arrives before WaitForScanData from being lost, because
		/// Pulse wakes only threads that are already waiting.
		/// </summary>
		private void ScanDataReady()
		{
			lock(scanDataReadyLockObj)
			{
				scanDataReady = true;
				System.Threading.Monitor.Pulse(scanDataReadyLockObj);
			}
		}

		private void WaitForScanData()
		{
			lock(scanDataReadyLockObj)
			{
				while(!scanDataReady)
				{
					System.Threading.Monitor.Wait(scanDataReadyLockObj);
				}
			}
		}
	}
	
	internal sealed class DeleteScanJob : ScanJob
	{
		public static DeleteScanJob CreateNew(ResourceID id)
		{
			return new DeleteScanJob(id);
		}
		
		public override void Execute(ResourceScanner scanner)
		{
			scanner.DeleteResourceFile(ID);
		}
		
		private DeleteScanJob(ResourceID id)
			: base(id)
		{
		}
	}

	internal sealed class LoadResourceJob
	{
		public readonly DateTime EarliestExecutionTime;
		public readonly ResourceID ID;
		private readonly Action<ResourceLoadedCallbackInfo> completeAction;

		public LoadResourceJob(ResourceID id, DateTime earliestExecutionTime, Action<ResourceLoadedCallbackInfo> completeAction)
		{
			ID = id;
			EarliestExecutionTime = earliestExecutionTime;
			this.completeAction = completeAction;
		}

		public void Execute()
		{
			// Loads the derived "pc_scan" resource of ID rather than ID itself, passing -100 and
			// handing the load info on to completeAction.
			Singleton<ResourceDatabase>.Instance.BeginLoadResource(ID.CreateDerivedResourceID("pc_scan"), info => completeAction(info), -100);
		}
	}
}
