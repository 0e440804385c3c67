// Stand-in for the Perforce server (p4d): spec forms (change, client, user) for "-o" and "-i".
using System;
using System.Collections.Generic;
using System.Linq;

namespace P4Depot
{
	internal sealed partial class CommandRun
	{
		public Form FetchForm(string command)
		{
			ParseArgs("-t");
			switch (command)
			{
				case "change":
				case "changelist":
					return FetchChangeForm();
				case "client":
				case "workspace":
					return FetchClientForm();
				case "user":
					return FetchUserForm();
			}
			Fail("Unknown command.  Try 'p4 help' for info.");
			return null;
		}

		private Form FetchChangeForm()
		{
			var form = new Form { Command = "change" };
			string arg = args.FirstOrDefault();
			int number;
			if (arg == null || arg == "new")
			{
				form.Fields["Change"] = "new";
				form.Fields["Client"] = Client;
				form.Fields["User"] = User;
				form.Fields["Status"] = "new";
				form.Fields["Description"] = "<enter description here>";
				form.Lists["Files"] = state.Opened.Where(o => o.Client == Client && o.Change == 0)
					.Select(o => o.DepotPath + "\t# " + o.Action).ToList();
				return form;
			}
			ChangeState c = int.TryParse(arg, out number) ? state.FindChange(number) : null;
			if (c == null)
			{
				Fail("Change {0} unknown.", arg);
				return null;
			}
			form.Fields["Change"] = c.Number.ToString();
			form.Fields["Date"] = DateTimeOffset.FromUnixTimeSeconds(c.Time).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");
			form.Fields["Client"] = c.Client;
			form.Fields["User"] = c.User;
			form.Fields["Status"] = c.Status;
			form.Fields["Description"] = c.Description;
			form.Lists["Files"] = c.Status == "pending"
				? state.Opened.Where(o => o.Change == c.Number).Select(o => o.DepotPath + "\t# " + o.Action).ToList()
				: state.Files.Where(f => f.Revisions.Any(r => r.Change == c.Number)).Select(f => f.DepotPath).ToList();
			return form;
		}

		private Form FetchClientForm()
		{
			string name = args.FirstOrDefault() ?? Client;
			ClientState client = state.FindClient(name);
			bool exists = client != null;
			if (!exists)
			{
				ClientState template = Has("-t") ? state.FindClient(Opt("-t")) : null;
				if (Has("-t") && template == null)
				{
					Fail("Client '{0}' doesn't exist.", Opt("-t"));
					return null;
				}
				client = NewClient(name, template);
			}
			var form = new Form { Command = "client" };
			form.Fields["Client"] = client.Name;
			if (exists)
			{
				form.Fields["Update"] = DateTimeOffset.FromUnixTimeSeconds(client.Update).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");
				form.Fields["Access"] = form.Fields["Update"];
			}
			form.Fields["Owner"] = client.Owner;
			form.Fields["Host"] = client.Host;
			form.Fields["Description"] = client.Description;
			form.Fields["Root"] = client.Root;
			form.Fields["Options"] = client.Options;
			form.Fields["SubmitOptions"] = client.SubmitOptions;
			// LineEnd is always given as local here, and SaveClientForm drops the LineEnd field of
			// a saved form; p4d stores the LineEnd written in the form and reports it back.
			form.Fields["LineEnd"] = "local";
			form.Lists["View"] = client.View.ToList();
			return form;
		}

		private Form FetchUserForm()
		{
			string name = args.FirstOrDefault() ?? User;
			UserState user = state.Users.FirstOrDefault(u => u.Name == name);
			var form = new Form { Command = "user" };
			form.Fields["User"] = name;
			form.Fields["Email"] = user != null ? user.Email : name + "@" + Environment.MachineName;
			if (user != null)
			{
				form.Fields["Update"] = DateTimeOffset.FromUnixTimeSeconds(user.Update).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss");
				form.Fields["Access"] = form.Fields["Update"];
			}
			form.Fields["FullName"] = user != null ? user.FullName : name;
			return form;
		}

		private static string Field(Form form, string name)
		{
			string value;
			return form.Fields.TryGetValue(name, out value) ? value : null;
		}

		public void SaveForm(Form form)
		{
			switch (form.Command)
			{
				case "change":
					SaveChangeForm(form);
					break;
				case "client":
					SaveClientForm(form);
					break;
				case "user":
					TouchUser();
					var user = state.Users.First(u => u.Name == User);
					if (Field(form, "User") != null && Field(form, "User") != User)
					{
						user = new UserState { Name = Field(form, "User"), Update = now };
						state.Users.Add(user);
					}
					user.Email = Field(form, "Email") ?? user.Email;
					user.FullName = Field(form, "FullName") ?? user.FullName;
					Info("User {0} saved.", user.Name);
					break;
				default:
					Fail("Unknown command.  Try 'p4 help' for info.");
					break;
			}
		}

		private void SaveChangeForm(Form form)
		{
			TouchUser();
			string number = Field(form, "Change");
			ChangeState change;
			bool created = number == null || number == "new";
			if (created)
			{
				change = new ChangeState { Number = state.NextChange++, Status = "pending", Client = Client, User = User, Time = now };
				state.Changes.Add(change);
			}
			else
			{
				int n;
				change = int.TryParse(number, out n) ? state.FindChange(n) : null;
				if (change == null)
				{
					Fail("Change {0} unknown.", number);
					return;
				}
				if (change.Status != "pending")
				{
					Fail("Change {0} is already committed.", number);
					return;
				}
			}
			string description = Field(form, "Description");
			change.Description = description == null ? "" : description.TrimEnd('\n', '\r');
			List<string> files;
			int moved = 0;
			// Only the files listed in the form are moved into this change. A file left out of the
			// list stays where it is in this stub, whereas p4d moves opened files that are removed
			// from a change's Files list back to the default change.
			if (form.Lists.TryGetValue("Files", out files))
			{
				foreach (string line in files)
				{
					string path = line.Split('\t', '#')[0].Trim();
					var opened = state.FindOpened(Client, path);
					if (opened != null)
					{
						opened.Change = change.Number;
						moved++;
					}
				}
			}
			Info(created ? (moved > 0 ? "Change {0} created with {1} open file(s)." : "Change {0} created.") : "Change {0} updated.", change.Number, moved);
		}

		private void SaveClientForm(Form form)
		{
			string name = Field(form, "Client");
			ClientState client = state.FindClient(name);
			bool exists = client != null;
			var saved = new ClientState
			{
				Name = name,
				Owner = Field(form, "Owner") ?? User,
				Host = Field(form, "Host") ?? "",
				Root = Field(form, "Root"),
				Options = Field(form, "Options") ?? "",
				SubmitOptions = Field(form, "SubmitOptions") ?? "submitunchanged",
				Description = Field(form, "Description") ?? "",
				Update = now,
			};
			List<string> view;
			if (form.Lists.TryGetValue("View", out view))
			{
				saved.View.AddRange(view);
			}
			if (exists && client.Owner == saved.Owner && client.Host == saved.Host && client.Root == saved.Root &&
				client.Options == saved.Options && client.SubmitOptions == saved.SubmitOptions &&
				client.Description == saved.Description && client.View.SequenceEqual(saved.View))
			{
				Info("Client {0} not changed.", name);
				return;
			}
			state.Clients.RemoveAll(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
			state.Clients.Add(saved);
			Modified = true;
			Info("Client {0} saved.", name);
		}
	}
}
