// Stand-in for the Perforce server (p4d): the commands it answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace P4Depot
{
	internal sealed partial class CommandRun
	{
		private static bool IsDeleted(RevisionState rev)
		{
			return rev == null || rev.Action.EndsWith("delete");
		}

		private static string ChangeName(int change)
		{
			return change == 0 ? "default" : change.ToString();
		}

		private IEnumerable<OpenedState> OthersOpened(string depotPath)
		{
			return state.Opened.Where(o => o.DepotPath == depotPath && o.Client != Client);
		}

		private IEnumerable<string> FileArgs(string defaultArg)
		{
			return args.Count == 0 && defaultArg != null ? new[] { defaultArg } : args;
		}

		/// <summary>Checks a numbered pending change given with -c; false (and an error) if it is not ours.</summary>
		private bool CheckChange(int change)
		{
			if (change == 0)
			{
				return true;
			}
			ChangeState c = state.FindChange(change);
			if (c == null)
			{
				Fail("Change {0} unknown.", change);
				return false;
			}
			if (c.Status != "pending")
			{
				Fail("Change {0} is already committed.", change);
				return false;
			}
			if (!string.Equals(c.Client, Client, StringComparison.OrdinalIgnoreCase))
			{
				Fail("Change {0} belongs to client {1}.", change, c.Client);
				return false;
			}
			return true;
		}

		private void CmdInfo()
		{
			var r = Record();
			r["userName"] = User;
			r["clientName"] = Client;
			r["clientRoot"] = CurrentClient.Root;
			r["serverAddress"] = session.Port;
			r["serverRoot"] = session.Root;
			// serverVersion is a fixed text here, not the release and platform string that a
			// Perforce server reports.
			r["serverVersion"] = "P4Depot stand-in";
		}

		private void CmdWhere()
		{
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				var r = Record();
				r["depotFile"] = arg.DepotPattern;
				r["clientFile"] = ClientSyntaxOf(arg.DepotPattern);
				r["path"] = arg.Local ? FullLocalPath(arg.PathPart) : LocalOf(arg.DepotPattern);
			}
		}

		private void CmdFstat()
		{
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				int count = 0;
				foreach (string dp in Expand(arg).DefaultIfEmpty(arg.Wild ? null : arg.DepotPattern).Where(p => p != null))
				{
					FileState file = state.FindFile(dp);
					OpenedState ours = state.FindOpened(Client, dp);
					RevisionState rev = arg.High == null ? (file == null ? null : file.Head) : Select(file, arg);
					if (rev == null && ours == null)
					{
						continue;
					}
					count++;
					var r = Record();
					r["depotFile"] = dp;
					r["clientFile"] = LocalOf(dp);
					r["isMapped"] = "";
					if (rev != null)
					{
						r["headAction"] = rev.Action;
						r["headType"] = rev.Type;
						r["headTime"] = rev.Time.ToString();
						r["headRev"] = rev.Rev.ToString();
						r["headChange"] = rev.Change.ToString();
						// headModTime repeats the submit time here, whereas Perforce reports the
						// file's own modification time as it was when submitted.
						r["headModTime"] = rev.Time.ToString();
					}
					int have = HaveRev(dp);
					if (have > 0)
					{
						r["haveRev"] = have.ToString();
					}
					if (ours != null)
					{
						r["action"] = ours.Action;
						r["actionOwner"] = ours.User;
						r["change"] = ChangeName(ours.Change);
						r["type"] = ours.Type;
						r["workRev"] = WorkRev(ours).ToString();
						if (ours.Locked)
						{
							r["ourLock"] = "";
						}
					}
					int i = 0;
					foreach (var other in OthersOpened(dp))
					{
						r["otherOpen" + i] = other.User + "@" + other.Client;
						r["otherAction" + i] = other.Action;
						r["otherChange" + i] = ChangeName(other.Change);
						if (other.Locked)
						{
							r["otherLock0"] = other.User + "@" + other.Client;
							r["otherLock"] = "";
						}
						i++;
					}
					if (i > 0)
					{
						r["otherOpen"] = i.ToString();
					}
				}
				if (count == 0)
				{
					Warn("{0} - no such file(s).", raw);
				}
			}
		}

		private int WorkRev(OpenedState o)
		{
			if (o.Action == "add" || o.Action == "branch" || o.Action == "move/add")
			{
				FileState file = state.FindFile(o.DepotPath);
				return file == null ? 1 : file.Head.Rev + 1;
			}
			return o.BaseRev;
		}

		private void CmdFiles()
		{
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				int count = 0;
				foreach (string dp in Expand(arg))
				{
					RevisionState rev = Select(state.FindFile(dp), arg);
					if (rev == null)
					{
						continue;
					}
					count++;
					var r = Record();
					r["depotFile"] = dp;
					r["rev"] = rev.Rev.ToString();
					r["change"] = rev.Change.ToString();
					r["action"] = rev.Action;
					r["type"] = rev.Type;
					r["time"] = rev.Time.ToString();
				}
				if (count == 0)
				{
					Warn("{0} - no such file(s).", raw);
				}
			}
		}

		private void CmdOpened()
		{
			IEnumerable<OpenedState> opened = state.Opened;
			if (Has("-C"))
			{
				opened = opened.Where(o => string.Equals(o.Client, Opt("-C"), StringComparison.OrdinalIgnoreCase));
			}
			else if (!Has("-a"))
			{
				opened = opened.Where(o => o.Client == Client);
			}
			if (Has("-c"))
			{
				int change = ChangeOption();
				opened = opened.Where(o => o.Change == change);
			}
			if (Has("-u"))
			{
				opened = opened.Where(o => o.User == Opt("-u"));
			}
			if (args.Count > 0)
			{
				var patterns = args.Select(ParseFileArg).Where(a => !a.NotInView).Select(a => PatternRegex(a.DepotPattern)).ToList();
				opened = opened.Where(o => patterns.Any(p => p.IsMatch(o.DepotPath)));
			}
			var list = opened.OrderBy(o => o.DepotPath, StringComparer.Ordinal).ToList();
			if (list.Count == 0)
			{
				Warn(args.Count == 0 ? "File(s) not opened on this client." : string.Join(", ", args) + " - file(s) not opened on this client.");
			}
			foreach (var o in list)
			{
				ClientState client = state.FindClient(o.Client) ?? CurrentClient;
				bool excluded;
				var r = Record();
				r["depotFile"] = o.DepotPath;
				r["clientFile"] = DepotToClient(o.DepotPath, client, out excluded) ?? o.DepotPath;
				r["rev"] = WorkRev(o).ToString();
				r["haveRev"] = o.BaseRev > 0 ? o.BaseRev.ToString() : "none";
				r["action"] = o.Action;
				r["change"] = ChangeName(o.Change);
				r["type"] = o.Type;
				r["user"] = o.User;
				r["client"] = o.Client;
				if (o.Locked)
				{
					r["ourLock"] = "";
				}
			}
		}

		private void OpenRecord(string dp, int workRev, string action, string type)
		{
			var r = Record();
			r["depotFile"] = dp;
			r["clientFile"] = LocalOf(dp);
			r["workRev"] = workRev.ToString();
			r["action"] = action;
			r["type"] = type;
		}

		/// <summary>add, edit and delete: opens files in a change.</summary>
		private void CmdOpen(string action)
		{
			TouchUser();
			int change = ChangeOption();
			if (!CheckChange(change))
			{
				return;
			}
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				if (action == "add")
				{
					AddFiles(arg, change);
					continue;
				}
				var files = Expand(arg).Where(dp => state.FindFile(dp) != null && !IsDeleted(state.FindFile(dp).Head)).ToList();
				if (files.Count == 0)
				{
					Warn("{0} - no such file(s).", raw);
					continue;
				}
				foreach (string dp in files)
				{
					FileState file = state.FindFile(dp);
					OpenedState ours = state.FindOpened(Client, dp);
					if (ours != null)
					{
						Info("{0} - currently opened for {1}", dp, ours.Action);
						continue;
					}
					int have = HaveRev(dp);
					if (have == 0)
					{
						Warn("{0} - file(s) not on client.", dp);
						continue;
					}
					if (file.Head.Type.Contains("+l") && OthersOpened(dp).Any())
					{
						Info("{0} - can't {1} exclusive file already opened", dp, action);
						continue;
					}
					string type = Opt("-t") ?? file.Head.Type;
					state.Opened.Add(new OpenedState { DepotPath = dp, Client = Client, User = User, Change = change, Action = action, Type = type, BaseRev = have });
					string local = LocalOf(dp);
					if (action == "edit")
					{
						SetWritable(local, true);
					}
					else if (File.Exists(local))
					{
						SetWritable(local, true);
						File.Delete(local);
					}
					OpenRecord(dp, have, action, type);
					Info("{0}#{1} - opened for {2}", dp, have, action);
				}
			}
		}

		private void AddFiles(FileArg arg, int change)
		{
			var paths = new List<string>();
			// Wildcards in add are expanded here by walking the local folder under the pattern's
			// last fixed directory; Perforce refuses to add paths containing ... or * unless
			// forced, and then takes them as literal names.
			if (arg.Wild)
			{
				string local = LocalOf(arg.DepotPattern.Substring(0, arg.DepotPattern.LastIndexOf('/') + 1) + "x");
				string dir = Path.GetDirectoryName(local);
				var regex = PatternRegex(arg.DepotPattern);
				if (Directory.Exists(dir))
				{
					var client = CurrentClient;
					foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
					{
						bool excluded;
						string cp = LocalToClient(f, client);
						string dp = cp == null ? null : ClientToDepot(cp, client, out excluded);
						if (dp != null && regex.IsMatch(dp))
						{
							paths.Add(dp);
						}
					}
				}
			}
			else
			{
				paths.Add(arg.DepotPattern);
			}
			if (paths.Count == 0)
			{
				Warn("{0} - no such file(s).", arg.Raw);
			}
			foreach (string dp in paths.OrderBy(p => p, StringComparer.Ordinal))
			{
				string local = LocalOf(dp);
				FileState file = state.FindFile(dp);
				OpenedState ours = state.FindOpened(Client, dp);
				if (ours != null)
				{
					Warn("{0} - can't add (already opened for {1})", dp, ours.Action);
				}
				else if (file != null && !IsDeleted(file.Head))
				{
					Warn("{0} - can't add existing file", dp);
				}
				else if (local == null || !File.Exists(local))
				{
					Warn("{0} - file(s) not found.", local ?? arg.Raw);
				}
				else
				{
					string type = Opt("-t") ?? DetectType(File.ReadAllBytes(local));
					state.Opened.Add(new OpenedState { DepotPath = dp, Client = Client, User = User, Change = change, Action = "add", Type = type, BaseRev = 0 });
					SetWritable(local, true);
					int workRev = file == null ? 1 : file.Head.Rev + 1;
					OpenRecord(dp, workRev, "add", type);
					Info("{0}#{1} - opened for add", dp, workRev);
				}
			}
		}

		/// <summary>Our opened files that the file arguments (or, with none, -c) name.</summary>
		private List<OpenedState> OurOpened(bool allowNoArgs)
		{
			IEnumerable<OpenedState> ours = state.Opened.Where(o => o.Client == Client);
			if (Has("-c"))
			{
				int change = ChangeOption();
				ours = ours.Where(o => o.Change == change);
			}
			var result = new List<OpenedState>();
			if (args.Count == 0)
			{
				if (allowNoArgs)
				{
					result.AddRange(ours);
				}
				return result;
			}
			var list = ours.ToList();
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				var regex = arg.NotInView ? null : PatternRegex(arg.DepotPattern);
				var matching = regex == null ? new List<OpenedState>() : list.Where(o => regex.IsMatch(o.DepotPath)).ToList();
				if (matching.Count == 0)
				{
					Warn(arg.NotInView ? "{0} - file(s) not in client view." : "{0} - file(s) not opened on this client.", raw);
				}
				result.AddRange(matching.Where(o => !result.Contains(o)));
			}
			return result;
		}

		private bool IsUnchanged(OpenedState o)
		{
			string local = LocalOf(o.DepotPath);
			if (local == null || !File.Exists(local) || o.BaseRev == 0)
			{
				return false;
			}
			var file = state.FindFile(o.DepotPath);
			var rev = file == null ? null : file.Revisions.FirstOrDefault(r => r.Rev == o.BaseRev);
			return rev != null && rev.Digest == Digest(File.ReadAllBytes(local));
		}

		private void CmdRevert()
		{
			foreach (var o in OurOpened(Has("-a")))
			{
				if (Has("-a") && !(o.Action == "edit" && IsUnchanged(o)))
				{
					continue;
				}
				string local = LocalOf(o.DepotPath);
				if (!Has("-n"))
				{
					state.Opened.Remove(o);
					Modified = true;
					if (!Has("-k") && o.Action != "add" && o.Action != "branch" && o.Action != "move/add")
					{
						var file = state.FindFile(o.DepotPath);
						WriteWorkspaceFile(o.DepotPath, file == null ? null : file.Revisions.FirstOrDefault(r => r.Rev == (o.ResolveRev != 0 ? o.ResolveRev : o.BaseRev)));
					}
					else if (!Has("-k") && o.Action == "move/add" && File.Exists(local))
					{
						File.Delete(local);
					}
				}
				var r = Record();
				r["depotFile"] = o.DepotPath;
				r["clientFile"] = local;
				r["haveRev"] = o.BaseRev > 0 ? o.BaseRev.ToString() : "none";
				r["oldAction"] = o.Action;
				r["action"] = o.Action == "add" ? "abandoned" : "reverted";
				Info(o.Action == "add" ? "{0}#none - was add, abandoned" : "{0}#{1} - was {2}, reverted", o.DepotPath, o.BaseRev, o.Action);
			}
		}

		private void CmdSubmit()
		{
			TouchUser();
			int number;
			List<OpenedState> files;
			if (Has("-c"))
			{
				number = ChangeOption();
				if (!CheckChange(number))
				{
					return;
				}
				files = state.Opened.Where(o => o.Client == Client && o.Change == number).ToList();
			}
			else
			{
				number = 0;
				files = OurOpened(true).Where(o => o.Change == 0).ToList();
			}
			string submitOption = Opt("-f") ?? CurrentClient.SubmitOptions ?? "submitunchanged";
			if (submitOption.StartsWith("revertunchanged") || submitOption.StartsWith("leaveunchanged"))
			{
				foreach (var o in files.Where(o => o.Action == "edit" && IsUnchanged(o)).ToList())
				{
					files.Remove(o);
					if (submitOption.StartsWith("revert"))
					{
						state.Opened.Remove(o);
						SetWritable(LocalOf(o.DepotPath), false);
						Modified = true;
					}
				}
			}
			if (files.Count == 0)
			{
				Fail(number == 0 ? "No files to submit from the default changelist." : "No files to submit.");
				return;
			}
			foreach (var o in files)
			{
				var file = state.FindFile(o.DepotPath);
				var lockedByOther = OthersOpened(o.DepotPath).FirstOrDefault(other => other.Locked);
				string local = LocalOf(o.DepotPath);
				if (lockedByOther != null)
				{
					Fail("{0} - already locked by {1}@{2}", o.DepotPath, lockedByOther.User, lockedByOther.Client);
				}
				else if ((o.Action == "edit" || o.Action == "delete" || o.Action == "move/delete") && file != null && file.Head.Rev != o.BaseRev)
				{
					Fail("{0} - must resolve #{1} before submitting", o.DepotPath, file.Head.Rev);
				}
				else if (!o.Action.EndsWith("delete") && (local == null || !File.Exists(local)))
				{
					Fail("open for read: {0}: No such file or directory", local ?? o.DepotPath);
				}
			}
			if (Result.Failed)
			{
				Fail("Submit aborted -- fix problems then use 'p4 submit -c {0}'.", number);
				return;
			}
			ChangeState change;
			if (number == 0)
			{
				number = state.NextChange++;
				// A submit of the default change without -d gets an empty description here,
				// whereas Perforce refuses a submit whose description is missing.
				change = new ChangeState { Number = number, Client = Client, User = User, Description = Opt("-d") ?? "" };
				state.Changes.Add(change);
			}
			else
			{
				change = state.FindChange(number);
			}
			var first = Record();
			first["change"] = number.ToString();
			first["openFiles"] = files.Count.ToString();
			first["locked"] = files.Count.ToString();
			foreach (var o in files.OrderBy(o => o.DepotPath, StringComparer.Ordinal))
			{
				var file = state.FindFile(o.DepotPath);
				if (file == null)
				{
					file = new FileState { DepotPath = o.DepotPath };
					state.Files.Add(file);
				}
				int rev = file.Head == null ? 1 : file.Head.Rev + 1;
				string local = LocalOf(o.DepotPath);
				string digest = null;
				if (!o.Action.EndsWith("delete"))
				{
					byte[] data = File.ReadAllBytes(local);
					string store = StorePath(o.DepotPath, rev);
					Directory.CreateDirectory(Path.GetDirectoryName(store));
					File.WriteAllBytes(store, data);
					digest = Digest(data);
					SetWritable(local, false);
				}
				file.Revisions.Add(new RevisionState { Rev = rev, Change = number, Action = o.Action, Type = o.Type, Time = now, Digest = digest });
				SetHave(o.DepotPath, o.Action.EndsWith("delete") ? 0 : rev);
				state.Opened.Remove(o);
				var r = Record();
				r["depotFile"] = o.DepotPath;
				r["rev"] = rev.ToString();
				r["action"] = o.Action;
				Info("{0} {1}#{2}", o.Action, o.DepotPath, rev);
			}
			change.Status = "submitted";
			change.Time = now;
			Modified = true;
			var last = Record();
			last["submittedChange"] = number.ToString();
			Info("Change {0} submitted.", number);
		}

		private void CmdSync()
		{
			foreach (string raw in FileArgs("//" + Client + "/..."))
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				var files = Expand(arg).Where(dp => state.FindFile(dp) != null).ToList();
				if (files.Count == 0 || (arg.High != null && files.All(dp => Select(state.FindFile(dp), arg) == null && HaveRev(dp) == 0)))
				{
					bool atChange = arg.High != null && (arg.High.Kind == BoundKind.Change || arg.High.Kind == BoundKind.ChangeExact);
					Warn(atChange ? "{0} - no file(s) at that changelist number." : "{0} - no such file(s).", raw);
					continue;
				}
				int changed = 0;
				int max = Has("-m") ? int.Parse(Opt("-m")) : int.MaxValue;
				foreach (string dp in files)
				{
					if (changed >= max)
					{
						break;
					}
					FileState file = state.FindFile(dp);
					RevisionState target = arg.High == null ? file.Head : Select(file, arg);
					int targetRev = IsDeleted(target) ? 0 : target.Rev;
					int have = HaveRev(dp);
					OpenedState opened = state.FindOpened(Client, dp);
					if (opened != null)
					{
						changed++;
						if (targetRev == 0 || targetRev == have || opened.BaseRev == 0)
						{
							Info("{0} - is opened and not being changed", dp);
							continue;
						}
						// The workspace file stays; a resolve against the new revision is scheduled.
						if (!Has("-n"))
						{
							SetHave(dp, targetRev);
							opened.ResolveRev = targetRev;
						}
						Info("{0}#{1} - is opened for {2} - not changed", dp, targetRev, opened.Action);
						Info("... {0} - must resolve #{1} before submitting", dp, targetRev);
						continue;
					}
					if (have == targetRev && !Has("-f"))
					{
						continue;
					}
					changed++;
					string action = have == 0 ? "added" : targetRev == 0 ? "deleted" : "updated";
					string local = LocalOf(dp);
					if (!Has("-f") && !Has("-k") && File.Exists(local) && !new FileInfo(local).IsReadOnly
						&& (" " + CurrentClient.Options + " ").Contains(" noclobber "))
					{
						Fail("Can't clobber writable file {0}", local);
						continue;
					}
					if (!Has("-n"))
					{
						if (!Has("-k"))
						{
							WriteWorkspaceFile(dp, targetRev == 0 ? null : target);
						}
						SetHave(dp, targetRev);
					}
					var r = Record();
					r["depotFile"] = dp;
					r["clientFile"] = local;
					r["rev"] = targetRev.ToString();
					r["action"] = action;
					Info("{0}#{1} - {2} as {3}", dp, targetRev, action, local);
				}
				if (changed == 0)
				{
					Warn("{0} - file(s) up-to-date.", raw);
				}
			}
		}

		private void CmdPrint()
		{
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				int count = 0;
				foreach (string dp in Expand(arg))
				{
					FileState file = state.FindFile(dp);
					RevisionState rev = arg.High == null ? (file == null ? null : file.Head) : Select(file, arg);
					if (IsDeleted(rev))
					{
						continue;
					}
					count++;
					byte[] data = ReadRevision(dp, rev.Rev);
					var r = Record();
					r["depotFile"] = dp;
					r["rev"] = rev.Rev.ToString();
					r["change"] = rev.Change.ToString();
					r["action"] = rev.Action;
					r["type"] = rev.Type;
					r["time"] = rev.Time.ToString();
					r["fileSize"] = data.Length.ToString();
					if (Has("-o"))
					{
						string output = Path.GetFullPath(Opt("-o"));
						Directory.CreateDirectory(Path.GetDirectoryName(output));
						if (File.Exists(output))
						{
							SetWritable(output, true);
						}
						File.WriteAllBytes(output, data);
					}
					else
					{
						Result.Items.Add(new Output { Binary = rev.Type.StartsWith("binary"), Data = data });
					}
				}
				if (count == 0)
				{
					Warn("{0} - no such file(s).", raw);
				}
			}
		}

		private string DescriptionOf(int change)
		{
			var c = state.FindChange(change);
			return c == null ? "" : c.Description;
		}

		private void CmdFilelog()
		{
			int max = Has("-m") ? int.Parse(Opt("-m")) : int.MaxValue;
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				int count = 0;
				foreach (string dp in Expand(arg))
				{
					FileState file = state.FindFile(dp);
					if (file == null)
					{
						continue;
					}
					var revs = InRange(file, arg).Reverse().Take(max).ToList();
					if (revs.Count == 0)
					{
						continue;
					}
					count++;
					var r = Record();
					r["depotFile"] = dp;
					for (int i = 0; i < revs.Count; i++)
					{
						var c = state.FindChange(revs[i].Change);
						r["rev" + i] = revs[i].Rev.ToString();
						r["change" + i] = revs[i].Change.ToString();
						r["action" + i] = revs[i].Action;
						r["type" + i] = revs[i].Type;
						r["time" + i] = revs[i].Time.ToString();
						r["user" + i] = c == null ? "" : c.User;
						r["client" + i] = c == null ? "" : c.Client;
						r["desc" + i] = DescriptionOf(revs[i].Change);
					}
				}
				if (count == 0)
				{
					bool atChange = arg.High != null && (arg.High.Kind == BoundKind.Change || arg.High.Kind == BoundKind.ChangeExact);
					Warn(atChange ? "{0} - no file(s) at that changelist number." : "{0} - no such file(s).", raw);
				}
			}
		}

		private void ChangeRecord(ChangeState c, bool longDescription)
		{
			var r = Record();
			r["change"] = c.Number.ToString();
			r["time"] = c.Time.ToString();
			r["user"] = c.User;
			r["client"] = c.Client;
			r["status"] = c.Status;
			// Every change is reported as public here, whereas Perforce can also report restricted
			// changes.
			r["changeType"] = "public";
			string desc = c.Description ?? "";
			r["desc"] = longDescription || desc.Length <= 31 ? desc : desc.Substring(0, 31);
		}

		private void CmdChanges()
		{
			IEnumerable<ChangeState> changes = state.Changes;
			if (args.Count > 0)
			{
				var numbers = new HashSet<int>();
				foreach (string raw in args)
				{
					FileArg arg = ParseFileArg(raw);
					if (arg.NotInView)
					{
						continue;
					}
					var regex = PatternRegex(arg.DepotPattern);
					foreach (var file in state.Files.Where(f => regex.IsMatch(f.DepotPath)))
					{
						numbers.UnionWith(InRange(file, arg).Select(r => r.Change));
					}
					if (arg.High == null)
					{
						numbers.UnionWith(state.Opened.Where(o => o.Change != 0 && regex.IsMatch(o.DepotPath)).Select(o => o.Change));
					}
				}
				changes = changes.Where(c => numbers.Contains(c.Number));
			}
			if (Has("-s"))
			{
				changes = changes.Where(c => c.Status == Opt("-s"));
			}
			if (Has("-c"))
			{
				changes = changes.Where(c => string.Equals(c.Client, Opt("-c"), StringComparison.OrdinalIgnoreCase));
			}
			if (Has("-u"))
			{
				changes = changes.Where(c => c.User == Opt("-u"));
			}
			int max = Has("-m") ? int.Parse(Opt("-m")) : int.MaxValue;
			foreach (var c in changes.OrderByDescending(c => c.Number).Take(max).ToList())
			{
				ChangeRecord(c, Has("-l") || Has("-L"));
			}
		}

		private void CmdDescribe()
		{
			foreach (string raw in args)
			{
				int number;
				ChangeState c = int.TryParse(raw, out number) ? state.FindChange(number) : null;
				if (c == null)
				{
					Fail("Change {0} unknown.", raw);
					continue;
				}
				// A submitted change lists only its files and revisions here, with no diffs; p4
				// describe prints diffs unless -s is given.
				ChangeRecord(c, true);
				var r = Result.Records.Last();
				int i = 0;
				if (c.Status == "submitted")
				{
					foreach (var file in state.Files.OrderBy(f => f.DepotPath, StringComparer.Ordinal))
					{
						foreach (var rev in file.Revisions.Where(x => x.Change == c.Number))
						{
							r["depotFile" + i] = file.DepotPath;
							r["action" + i] = rev.Action;
							r["type" + i] = rev.Type;
							r["rev" + i] = rev.Rev.ToString();
							i++;
						}
					}
				}
				else
				{
					foreach (var o in state.Opened.Where(x => x.Change == c.Number).OrderBy(x => x.DepotPath, StringComparer.Ordinal))
					{
						r["depotFile" + i] = o.DepotPath;
						r["action" + i] = o.Action;
						r["type" + i] = o.Type;
						r["rev" + i] = WorkRev(o).ToString();
						i++;
					}
				}
			}
		}

		private void CmdChange()
		{
			if (Has("-d"))
			{
				foreach (string raw in args)
				{
					int number;
					ChangeState c = int.TryParse(raw, out number) ? state.FindChange(number) : null;
					if (c == null)
					{
						Fail("Change {0} unknown.", raw);
					}
					else if (c.Status == "submitted")
					{
						Fail("Change {0} is already committed.", number);
					}
					else
					{
						int open = state.Opened.Count(o => o.Change == number);
						if (open > 0)
						{
							Fail("Change {0} has {1} open file(s) associated with it and can't be deleted.", number, open);
						}
						else
						{
							state.Changes.Remove(c);
							Modified = true;
							Info("Change {0} deleted.", number);
						}
					}
				}
				return;
			}
			Form form = FetchChangeForm();
			if (form != null)
			{
				var r = Record();
				foreach (var field in form.Fields)
				{
					r[field.Key] = field.Value;
				}
				foreach (var list in form.Lists)
				{
					for (int i = 0; i < list.Value.Count; i++)
					{
						r[list.Key + i] = list.Value[i];
					}
				}
			}
		}

		private void CmdClients()
		{
			IEnumerable<ClientState> clients = state.Clients;
			if (Has("-u"))
			{
				clients = clients.Where(c => c.Owner == Opt("-u"));
			}
			foreach (var c in clients.OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase))
			{
				var r = Record();
				r["client"] = c.Name;
				r["Owner"] = c.Owner;
				r["Host"] = c.Host;
				r["Root"] = c.Root;
				r["Description"] = c.Description;
				r["Options"] = c.Options;
				r["SubmitOptions"] = c.SubmitOptions;
				r["Update"] = c.Update.ToString();
				// Access repeats the update time here, whereas Perforce reports when the client
				// was last used.
				r["Access"] = c.Update.ToString();
			}
		}

		private void CmdUsers()
		{
			foreach (var u in state.Users.OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase))
			{
				var r = Record();
				r["User"] = u.Name;
				r["Email"] = u.Email;
				r["FullName"] = u.FullName;
				r["Update"] = u.Update.ToString();
				// Access repeats the update time here as well, whereas Perforce reports when the
				// user last ran a command.
				r["Access"] = u.Update.ToString();
			}
		}

		private void CmdLock(bool lockFiles)
		{
			foreach (var o in OurOpened(false))
			{
				var other = OthersOpened(o.DepotPath).FirstOrDefault(x => x.Locked);
				if (lockFiles && other != null)
				{
					Info("{0} - already locked by {1}@{2}", o.DepotPath, other.User, other.Client);
					continue;
				}
				o.Locked = lockFiles;
				Modified = true;
				var r = Record();
				r["depotFile"] = o.DepotPath;
				r["clientFile"] = LocalOf(o.DepotPath);
				Info("{0} - {1}", o.DepotPath, lockFiles ? "locking" : "unlocking");
			}
		}

		private void CmdReopen()
		{
			int change = Has("-c") ? ChangeOption() : -1;
			if (change > 0 && !CheckChange(change))
			{
				return;
			}
			foreach (var o in OurOpened(false))
			{
				if (change >= 0)
				{
					o.Change = change;
				}
				if (Has("-t"))
				{
					o.Type = Opt("-t");
				}
				Modified = true;
				var r = Record();
				r["depotFile"] = o.DepotPath;
				r["clientFile"] = LocalOf(o.DepotPath);
				r["workRev"] = WorkRev(o).ToString();
				r["action"] = o.Action;
				r["change"] = ChangeName(o.Change);
				r["type"] = o.Type;
				Info("{0}#{1} - reopened; change {2}", o.DepotPath, WorkRev(o), ChangeName(o.Change));
			}
		}

		/// <summary>Resolves the opened files whose head a sync moved: -ay keeps the workspace file,
		/// -at takes the depot's revision, -am and -as take the side that changed and skip a file
		/// changed on both sides; -n only lists them, -o names the base of a text file.</summary>
		private void CmdResolve()
		{
			var pending = OurOpened(true).Where(o => o.ResolveRev != 0).ToList();
			if (pending.Count == 0)
			{
				Warn(args.Count == 0 ? "No file(s) to resolve." : string.Join(", ", args) + " - no file(s) to resolve.");
				return;
			}
			foreach (var o in pending)
			{
				string local = LocalOf(o.DepotPath);
				var file = state.FindFile(o.DepotPath);
				var theirs = file.Revisions.First(rev => rev.Rev == o.ResolveRev);
				var baseRev = file.Revisions.FirstOrDefault(rev => rev.Rev == o.BaseRev);
				var r = Record();
				r["clientFile"] = local;
				r["fromFile"] = o.DepotPath;
				r["startFromRev"] = o.BaseRev.ToString();
				r["endFromRev"] = o.ResolveRev.ToString();
				if (Has("-o") && theirs.Type.StartsWith("text"))
				{
					r["baseFile"] = o.DepotPath;
					r["baseRev"] = o.BaseRev.ToString();
				}
				Info("{0} - merging {1}#{2},#{3}", local, o.DepotPath, o.BaseRev + 1, o.ResolveRev);
				if (Has("-n"))
				{
					continue;
				}
				bool yoursChanged = !IsUnchanged(o);
				bool theirsChanged = baseRev == null || baseRev.Digest != theirs.Digest;
				bool takeTheirs;
				if (Has("-ay") || Has("-at"))
				{
					takeTheirs = Has("-at");
				}
				else if ((Has("-am") || Has("-as")) && !(yoursChanged && theirsChanged))
				{
					takeTheirs = !yoursChanged;
				}
				else
				{
					Warn("{0} - resolve skipped.", local);
					continue;
				}
				if (takeTheirs && local != null)
				{
					SetWritable(local, true);
					File.WriteAllBytes(local, ReadRevision(o.DepotPath, o.ResolveRev));
				}
				o.BaseRev = o.ResolveRev;
				o.ResolveRev = 0;
				Modified = true;
				Info("{0} - {1} {2}", local, takeTheirs ? "copy from" : "ignored", o.DepotPath);
			}
		}

		private void CmdDirs()
		{
			foreach (string raw in args)
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				int slash = arg.DepotPattern.LastIndexOf('/');
				string parent = arg.DepotPattern.Substring(0, slash + 1);
				var last = PatternRegex(arg.DepotPattern.Substring(slash + 1));
				var dirs = state.Files
					.Where(f => f.DepotPath.StartsWith(parent, StringComparison.Ordinal) && (Has("-D") || !IsDeleted(Select(f, arg))))
					.Select(f => f.DepotPath.Substring(parent.Length))
					.Where(rest => rest.Contains('/'))
					.Select(rest => rest.Substring(0, rest.IndexOf('/')))
					.Where(name => last.IsMatch(name))
					.Distinct()
					.OrderBy(name => name, StringComparer.Ordinal)
					.ToList();
				if (dirs.Count == 0)
				{
					Warn("{0} - no such file(s).", raw);
				}
				foreach (string name in dirs)
				{
					Record()["dir"] = parent + name;
				}
			}
		}

		private void CmdDiff()
		{
			foreach (string raw in FileArgs("//" + Client + "/..."))
			{
				FileArg arg = ParseFileArg(raw);
				if (arg.NotInView)
				{
					Warn("{0} - file(s) not in client view.", raw);
					continue;
				}
				foreach (string dp in Expand(arg))
				{
					OpenedState ours = state.FindOpened(Client, dp);
					int have = HaveRev(dp);
					string local = LocalOf(dp);
					bool missing = local == null || !File.Exists(local);
					bool listed;
					if (Has("-se") || Has("-sd"))
					{
						if (ours != null || have == 0)
						{
							continue;
						}
						listed = Has("-sd") ? missing : !missing && !IsUnchanged(new OpenedState { DepotPath = dp, BaseRev = have });
					}
					else if (Has("-sr"))
					{
						listed = ours != null && ours.Action == "edit" && IsUnchanged(ours);
					}
					else
					{
						listed = ours != null && (ours.Action != "edit" || !IsUnchanged(ours));
					}
					// Only one record per listed file is written here, with no diff text; plain p4
					// diff prints the differences themselves.
					if (listed)
					{
						var r = Record();
						r["depotFile"] = dp;
						r["clientFile"] = local;
						r["rev"] = have.ToString();
						r["type"] = ours != null ? ours.Type : state.FindFile(dp).Head.Type;
					}
				}
			}
		}

		/// <summary>Maps a source file to its target under a from/to pattern pair.</summary>
		private static string TargetPath(string source, FileArg from, FileArg to)
		{
			if (from.DepotPattern.EndsWith("...") && to.DepotPattern.EndsWith("..."))
			{
				string fromPrefix = from.DepotPattern.Substring(0, from.DepotPattern.Length - 3);
				return to.DepotPattern.Substring(0, to.DepotPattern.Length - 3) + source.Substring(fromPrefix.Length);
			}
			return to.DepotPattern;
		}

		private void CopyToWorkspace(byte[] data, string dp)
		{
			string local = LocalOf(dp);
			Directory.CreateDirectory(Path.GetDirectoryName(local));
			SetWritable(local, true);
			File.WriteAllBytes(local, data);
		}

		private void CmdIntegrate()
		{
			TouchUser();
			int change = ChangeOption();
			if (args.Count != 2 || !CheckChange(change))
			{
				if (args.Count != 2)
				{
					Fail("Usage: integrate [ -c changelist# ] fromFile toFile");
				}
				return;
			}
			FileArg from = ParseFileArg(args[0]);
			FileArg to = ParseFileArg(args[1]);
			if (from.NotInView || to.NotInView)
			{
				Warn("{0} - file(s) not in client view.", from.NotInView ? args[0] : args[1]);
				return;
			}
			int count = 0;
			foreach (string source in Expand(from))
			{
				FileState file = state.FindFile(source);
				RevisionState rev = file == null ? null : (from.High == null ? file.Head : Select(file, from));
				if (IsDeleted(rev))
				{
					continue;
				}
				string target = TargetPath(source, from, to);
				if (state.FindOpened(Client, target) != null)
				{
					Warn("{0} - can't integrate from {1}#{2} (already opened on this client)", target, source, rev.Rev);
					continue;
				}
				FileState targetFile = state.FindFile(target);
				bool exists = targetFile != null && !IsDeleted(targetFile.Head);
				string action = exists ? "integrate" : "branch";
				// For a target that already exists, the source content is copied over the
				// workspace file at once and no resolve is scheduled; Perforce schedules a resolve
				// for an integrate and leaves the merge to it.
				state.Opened.Add(new OpenedState { DepotPath = target, Client = Client, User = User, Change = change, Action = action, Type = rev.Type, BaseRev = exists ? HaveRev(target) : 0, FromFile = source });
				CopyToWorkspace(ReadRevision(source, rev.Rev), target);
				count++;
				var opened = state.FindOpened(Client, target);
				var r = Record();
				r["depotFile"] = target;
				r["clientFile"] = LocalOf(target);
				r["workRev"] = WorkRev(opened).ToString();
				r["action"] = action;
				r["fromFile"] = source;
				// startFromRev is always none here, even when earlier source revisions were
				// already integrated; Perforce reports the first revision not yet integrated.
				r["startFromRev"] = "none";
				r["endFromRev"] = rev.Rev.ToString();
				Info("{0}#{1} - {2} from {3}#{4}", target, WorkRev(opened), exists ? "integrate" : "branch/sync", source, rev.Rev);
			}
			if (count == 0)
			{
				Warn("{0} - no such file(s).", args[0]);
			}
		}

		private void CmdMove()
		{
			TouchUser();
			int change = ChangeOption();
			if (args.Count != 2 || !CheckChange(change))
			{
				if (args.Count != 2)
				{
					Fail("Usage: move [ -c changelist# ] fromFile toFile");
				}
				return;
			}
			FileArg from = ParseFileArg(args[0]);
			FileArg to = ParseFileArg(args[1]);
			if (from.NotInView || to.NotInView)
			{
				Warn("{0} - file(s) not in client view.", from.NotInView ? args[0] : args[1]);
				return;
			}
			int count = 0;
			foreach (string source in Expand(from))
			{
				FileState file = state.FindFile(source);
				OpenedState ours = state.FindOpened(Client, source);
				if ((file == null || IsDeleted(file.Head)) && (ours == null || ours.Action != "add"))
				{
					continue;
				}
				string target = TargetPath(source, from, to);
				if (state.FindOpened(Client, target) != null || (state.FindFile(target) != null && !IsDeleted(state.FindFile(target).Head)))
				{
					Warn("{0} - can't move to an existing file", target);
					continue;
				}
				string type = Opt("-t") ?? (ours != null ? ours.Type : file.Head.Type);
				int have = HaveRev(source);
				if (ours != null && ours.Action == "add")
				{
					state.Opened.Remove(ours);
				}
				else if (ours != null)
				{
					ours.Action = "move/delete";
				}
				else
				{
					state.Opened.Add(new OpenedState { DepotPath = source, Client = Client, User = User, Change = change, Action = "move/delete", Type = type, BaseRev = have });
				}
				state.Opened.Add(new OpenedState { DepotPath = target, Client = Client, User = User, Change = ours != null ? ours.Change : change, Action = ours != null && ours.Action == "add" ? "add" : "move/add", Type = type, FromFile = source });
				string sourceLocal = LocalOf(source);
				string targetLocal = LocalOf(target);
				if (!Has("-k") && File.Exists(sourceLocal))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(targetLocal));
					SetWritable(sourceLocal, true);
					File.Move(sourceLocal, targetLocal);
				}
				count++;
				var r = Record();
				r["depotFile"] = target;
				r["clientFile"] = targetLocal;
				r["workRev"] = "1";
				r["action"] = "move/add";
				r["fromFile"] = source;
				Info("{0}#1 - moved from {1}#{2}", target, source, have);
			}
			if (count == 0)
			{
				Warn("{0} - no such file(s).", args[0]);
			}
		}
	}
}
