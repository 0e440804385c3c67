// Stand-in for the Perforce server (p4d): the state of the local depot, kept in <root>/state.xml.
// File revisions are stored as <root>/files/<depot path>,v/<rev>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

namespace P4Depot
{
	/// <summary>
	/// Holds the whole depot as one DepotState serialized to state.xml: changes, file revisions
	/// (the last one being the head), opened files, have records, clients and users, each found by
	/// a linear search. Update locks state.lock exclusively, retrying every 50 ms and rethrowing
	/// after about 30 seconds of failures. It then loads the state or starts empty, runs the action
	/// and, only when the action reports a change, rewrites the file through a temporary copy.
	/// Unlike this stub, p4d keeps such metadata in its db tables.
	/// </summary>
	public sealed class RevisionState
	{
		[XmlAttribute] public int Rev;
		[XmlAttribute] public int Change;
		[XmlAttribute] public string Action;
		[XmlAttribute] public string Type;
		[XmlAttribute] public long Time;
		[XmlAttribute] public string Digest;
	}

	public sealed class FileState
	{
		[XmlAttribute] public string DepotPath;
		public List<RevisionState> Revisions = new List<RevisionState>();

		public RevisionState Head { get { return Revisions.Count == 0 ? null : Revisions[Revisions.Count - 1]; } }
	}

	public sealed class ChangeState
	{
		[XmlAttribute] public int Number;
		[XmlAttribute] public string Status;
		[XmlAttribute] public string User;
		[XmlAttribute] public string Client;
		[XmlAttribute] public long Time;
		public string Description;
	}

	public sealed class OpenedState
	{
		[XmlAttribute] public string DepotPath;
		[XmlAttribute] public string Client;
		[XmlAttribute] public string User;
		[XmlAttribute] public int Change;
		[XmlAttribute] public string Action;
		[XmlAttribute] public string Type;
		[XmlAttribute] public int BaseRev;
		[XmlAttribute] public bool Locked;
		[XmlAttribute] public string FromFile;
		/// <summary>The revision a sync moved the file to while it was opened: a resolve is scheduled
		/// against it (0: none).</summary>
		[XmlAttribute] public int ResolveRev;
	}

	public sealed class HaveState
	{
		[XmlAttribute] public string Client;
		[XmlAttribute] public string DepotPath;
		[XmlAttribute] public int Rev;
	}

	public sealed class ClientState
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Owner;
		[XmlAttribute] public string Host;
		[XmlAttribute] public string Root;
		[XmlAttribute] public string Options;
		[XmlAttribute] public string SubmitOptions;
		[XmlAttribute] public long Update;
		public string Description;
		public List<string> View = new List<string>();
	}

	public sealed class UserState
	{
		[XmlAttribute] public string Name;
		[XmlAttribute] public string Email;
		[XmlAttribute] public string FullName;
		[XmlAttribute] public long Update;
	}

	[XmlRoot("Depot")]
	public sealed class DepotState
	{
		public int NextChange = 1;
		public List<ChangeState> Changes = new List<ChangeState>();
		public List<FileState> Files = new List<FileState>();
		public List<OpenedState> Opened = new List<OpenedState>();
		public List<HaveState> Have = new List<HaveState>();
		public List<ClientState> Clients = new List<ClientState>();
		public List<UserState> Users = new List<UserState>();

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(DepotState));

		public FileState FindFile(string depotPath)
		{
			return Files.FirstOrDefault(f => f.DepotPath == depotPath);
		}

		public ChangeState FindChange(int number)
		{
			return Changes.FirstOrDefault(c => c.Number == number);
		}

		public ClientState FindClient(string name)
		{
			return Clients.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		public HaveState FindHave(string client, string depotPath)
		{
			return Have.FirstOrDefault(h => h.Client == client && h.DepotPath == depotPath);
		}

		public OpenedState FindOpened(string client, string depotPath)
		{
			return Opened.FirstOrDefault(o => o.Client == client && o.DepotPath == depotPath);
		}

		/// <summary>
		/// Runs an action on the state under an exclusive lock of the depot folder, so that several
		/// processes can share one depot. The state is written back when the action returns true.
		/// </summary>
		public static T Update<T>(string root, Func<DepotState, Tuple<bool, T>> action)
		{
			Directory.CreateDirectory(root);
			string lockPath = Path.Combine(root, "state.lock");
			string statePath = Path.Combine(root, "state.xml");
			FileStream lockStream = null;
			for (int attempt = 0; lockStream == null; attempt++)
			{
				try
				{
					lockStream = new FileStream(lockPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
				}
				catch (IOException)
				{
					if (attempt > 600)
					{
						throw;
					}
					Thread.Sleep(50);
				}
			}
			using (lockStream)
			{
				DepotState state;
				if (File.Exists(statePath))
				{
					using (var reader = File.OpenRead(statePath))
					{
						state = (DepotState)serializer.Deserialize(reader);
					}
				}
				else
				{
					state = new DepotState();
				}
				var result = action(state);
				if (result.Item1)
				{
					string temp = statePath + ".tmp";
					using (var writer = File.Create(temp))
					{
						serializer.Serialize(writer, state);
					}
					if (File.Exists(statePath))
					{
						File.Delete(statePath);
					}
					File.Move(temp, statePath);
				}
				return result.Item2;
			}
		}
	}
}
