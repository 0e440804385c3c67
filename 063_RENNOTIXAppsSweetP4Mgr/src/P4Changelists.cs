#region Using Directives

using System;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using P4API;

#endregion

namespace RENNOTIX.Apps.Sweet.P4Mgr
{
	/// <summary>
	/// This class manage all the perforce command regarding changelists
	/// </summary>
	public class P4Changelists
	{
		#region Private Constants

		private const string kP4CMD_DESCRIBE = "describe";

		private const string kP4CMD_SUBMIT = "submit";

		private const string kP4FIELD_CHANGE = "change";

		private const string kP4FIELD_CLIENT = "client";

		private const string kP4FIELD_DESC = "desc";

		private const string kP4FIELD_STATUS = "status";

		private const string kP4FIELD_SUBMITTEDCHANGE = "submittedChange";

		private const string kP4FIELD_TIME = "time";

		private const string kP4FIELD_USER = "user";

		private const string kP4FRMFIELD_DESCRIPTION = "Description";

		private const string kP4KWD_PENDING = "pending";

		private const string kP4KWD_SUBMITTED = "submitted";

		private const string kP4KWD_DEFAULTCHANGELIST = "default";

		private const string kP4RX_CLDELETED = @"Change\s\d+\sdeleted\.";

        private const string kP4RX_CLDONOTEXIST = @"Change\s\d+\sunknown\.";

		private const string kP4RX_CLUPDATED = @"Change\s\d+\supdated\.";

		#endregion


		#region Members

		private string m_lastSubmittedChangelist;

		private P4Mgr m_p4Mgr;

		// If we submited a pending Changelist that we created, this variable will permit easy access to it
		private P4PendingChangelist m_p4PendingCl;

        private List<AffectedFile> m_affectedFiles;

        #endregion


		#region Constructor

		/// <summary>
		/// Create an instance of the P4Changelists class.
		/// </summary>
		/// <param name="mgr">An instance of the P4Mgr object.</param>
		internal P4Changelists(P4Mgr mgr)
		{
			// We save our P4Mgr instance
			m_p4Mgr = mgr;
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// Take an changelist record from P4API.net and (using information 
		/// often found in that object), return a simpler FileDef.
		/// </summary>
		/// <param name="p4rec">The object to work from.</param>
		/// <returns>A new instance of FileDef representing the file.</returns>
		private FileDef CreateFileDef(P4Record p4rec, string clientName, bool retrieveClientFilePath)
		{
			FileDef def = new FileDef();

			// Parse out the individual elements that are useful ...
			def.action = p4rec.Fields["action"];
			def.changelist = p4rec.Fields[kP4FIELD_CHANGE];
			def.client = p4rec.Fields[kP4FIELD_CLIENT];
			// The retrieve of clientFilePath is disabled for optimization purposes
			if (retrieveClientFilePath)
			{
				// if no clientName, simply try to transform using the P4 command
				if (string.IsNullOrEmpty(clientName))
					def.clientFile = m_p4Mgr.Files.ConvertP4ClientToLocalPath(p4rec.Fields["clientFile"]);
				else
					def.clientFile = m_p4Mgr.Files.ConvertP4ClientToLocalPath(p4rec.Fields["clientFile"], clientName);
			}
			def.depotFile = p4rec.Fields["depotFile"];
			def.revision = Convert.ToInt32(p4rec.Fields["rev"]);
			def.type = p4rec.Fields["type"];
			def.user = p4rec.Fields[kP4FIELD_USER];

			// Return our transformed data ...
			return (def);
		}

		/// <summary>
		/// Take an changelist infos of a file and  return a FileDef.
		/// </summary>
		/// <returns>A new instance of FileDef representing the file.</returns>
		private FileDef CreateFileDef(string action, string changelist, string client, string depotFile, string type, string user, int rev)
		{
			FileDef def = new FileDef();

			// Parse out the individual elements that are useful ...
			def.action = action;
			def.changelist = changelist;
			def.client = client;
			def.depotFile = depotFile;
			def.revision = rev;
			def.type = type;
			def.user = user;

			// Return our transformed data ...
			return (def);
		}
		#endregion


		#region Public Methods
		/// <summary>
		/// Create a pending changelist
		/// This function return an Int that will be used to get the number
		/// of the changelist if the user decide later on to submit the
		/// files in this pending changelist The changelist number should be sent
		/// back to Perforce when submitting the files using the Submit function
		/// with the changelistNumber parameter filled
		/// </summary>
		/// <param name="desc">The description of the changelist</param>
		/// <returns>
		/// return the newly change list number</returns>
		/// <!-- Changelist::new -->
		public int CreatePendingChangelist(string desc)
		{
			// The created changelist is stored so it can be reached again after a submit.
			m_p4PendingCl = m_p4Mgr.CreatePendingChangelist(desc);
			return m_p4PendingCl.Number;
		}

		/// <summary>
		/// Delete a pending changelist
		/// </summary>
		/// <param name="changelist">The number of the changelist to be deleted</param>
		/// <returns>True if it worked</returns>
		/// <!-- Changelist::delete -->
		public bool DeleteChangelist(string changelist)
		{
			// Only P4API exceptions are caught and turned into a false result with an error entry;
			// other exceptions still propagate.
			try
			{
				List<string> cmd = new List<string>();
				cmd.Add("-d");
				cmd.Add(changelist);
                P4RecordSet rs = m_p4Mgr.Run(kP4FIELD_CHANGE, cmd.ToArray());
                //Hack so the command work everytime
                //Returns is success for success, kP4RX_CLDONOTEXIST if the
				//changelist doesn't exit or kP4RX_CLDELETED the change list is not
                //empty
                //If kP4RX_CLDONOTEXIST simply throw an exception
				if( !Regex.IsMatch(rs.Messages[0], kP4RX_CLDELETED) )
				{
					if( Regex.IsMatch(rs.Messages[0], kP4RX_CLDONOTEXIST) )
						m_p4Mgr.Errors.Add("Error, The changelist doesn't exit and can't be deleted");
					else
						m_p4Mgr.Errors.Add("Error, The changelist is not empty and can't be deleted");
					return false;
				}
			}
			catch(P4API.Exceptions.P4APIExceptions ex)
			{
				m_p4Mgr.Errors.Add(ex.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Describe the details of a changelist
		/// </summary>
		/// <param name="changelist">Number of the changelist to describe</param>
		/// <returns>The changelist description</returns>
		/// <returns>Return null if fail</returns>
		/// <!-- Changelist::Describe -->
		public ChangelistDef DescribeChangelist(string changelist)
		{
			// A null or empty number returns null before any command runs, so callers treat it
			// like an unknown changelist.
			if( string.IsNullOrEmpty(changelist) )
				return null;

			// The -s flag keeps the file list to names, types, actions and revisions without diff
			// text; exactly one record is expected.
			P4RecordSet rs = m_p4Mgr.Run(kP4CMD_DESCRIBE, new[] { "-s", changelist });
			if (rs == null || rs.Records.Length != 1) return (null);

			ChangelistDef def = new ChangelistDef();
			try
			{
				// A number field that cannot be parsed leaves ChangeNo at 0, while ChangeNoStr
				// below still keeps the raw text.
				def.ChangeNo = Convert.ToInt32(rs[0][kP4FIELD_CHANGE]);
			}
			catch (FormatException)
			{
				def.ChangeNo = 0;
			}
			def.ChangeNoStr = rs[0][kP4FIELD_CHANGE];
			def.Client = rs[0][kP4FIELD_CLIENT];
			// The time field must be numeric; unlike the change number, a bad value here throws
			// instead of falling back.
			def.Date = m_p4Mgr.ConvertPerforceTimeToDateTime(Convert.ToInt32(rs[0][kP4FIELD_TIME]));
			def.Description = rs[0][kP4FIELD_DESC];
			def.Submitted = (rs[0][kP4FIELD_STATUS] == kP4KWD_SUBMITTED);
			def.User = rs[0][kP4FIELD_USER];

            // AffectedFiles
            List<FileDef> tempFileDef = new List<FileDef>();
            // The per-file arrays are read by the same index, so depotFile, type, action and rev
            // must all have the same length. With no depotFile array, AffectedFiles stays null
            // rather than empty.
            if (rs[0].ArrayFields["depotFile"] != null)
            {
                for (int i = 0; i < rs[0].ArrayFields["depotFile"].Length; i++)
                {
                    String depotFile = rs[0].ArrayFields["depotFile"][i];
                    String type = rs[0].ArrayFields["type"][i];
                    String action = rs[0].ArrayFields["action"][i];
                    int rev = Convert.ToInt32(rs[0].ArrayFields["rev"][i]);
                    // Each file takes the changelist number, client and user of the changelist
                    // itself, because describe gives them once per changelist.
                    tempFileDef.Add(this.CreateFileDef(action, def.ChangeNoStr, def.Client, depotFile, type, def.User, rev));
                }

                def.AffectedFiles = tempFileDef;
            }

			return (def);
		}

		/// <summary>
		/// Determine if a changelist exist or not
		/// </summary>
		/// <param name="changelist">Number of the changelist to find</param>
		/// <returns>True if changelist exist</returns>
		/// <returns>False if changelist doesn't exist or if was not able to determine</returns>
		/// <!-- Changelist::Exist -->
		public bool Exists(string changelist)
		{
            ChangelistDef descChangelist = DescribeChangelist(changelist);
            // A pending changelist exists as well as a submitted one.
            if (descChangelist == null)
                return false;

            return true;
		}

		/// <summary>
		/// Describe the details of a changelist
		/// </summary>
		/// <param name="changelist">The changelist</param>
		/// <returns>The description of the changelist</returns>
		/// <returns>Return null if fail</returns>
		/// <!-- Changelist::GetDescription -->
		public string GetDescription(string changelist)
		{
            ChangelistDef descChangelist = DescribeChangelist(changelist);
            if (descChangelist == null)
                return null;

			return (descChangelist.Description);
		}


		/// <summary>
		/// Parse Perforce for Changelists matching the specific criteria and return
		/// them
		/// </summary>
		/// <param name="filepaths">Array of filepath to parse</param>
		/// <param name="startChangelist">Start unparsing pending changelists from this changelist</param>
		/// <param name="endChangelist">Stop unparsing pending changelists at this changelist</param>
		/// <param name="max">Max changelist to parse</param>
		/// <param name="changelistStatus">Status of the changelist pending or submitted</param>
		/// <param name="user">Perforce user to constrain this search to</param>
		/// <param name="clientspec">Perforce clientspec to consttrain this search to</param>
		/// <returns>List of the matching changelists, null on failure.</returns>
		/// <!-- Changelist::GetList -->
		private List<ChangelistDef> GetList(string[] filepaths, string startChangelist, string endChangelist, int max,
            string changelistStatus, string user, string clientspec)
		{
			try
			{
				// A start above the end is treated as an empty range and returns null without
				// querying. "#head" on either side skips this check, and a non-numeric bound also
				// returns null.
				if (startChangelist != null && endChangelist != null &&
					startChangelist != "#head" && endChangelist != "#head" &&
					Convert.ToInt32(startChangelist) > Convert.ToInt32(endChangelist))
				{
					return null;
				}
			}
			catch
			{
				return null;
			}

			List<string> options = new List<string>();
			// Every record must carry time and description fields, because the loop below reads
			// both for each changelist.
			options.Add("-t"); //show times
			options.Add("-l"); //show full text of descriptions
			options.Add("-s");
			options.Add(changelistStatus);

			// if these exist append
			if (!string.IsNullOrEmpty(user))
			{
				options.Add("-u");
				options.Add(user);
			}

			if ((!string.IsNullOrEmpty(clientspec)))
			{
				options.Add("-c");
				options.Add(clientspec);
			}

			// Limit number of changes returned. default to 0
			if (max > 0)
			{
				options.Add("-m");
				options.Add(Convert.ToString(max));
			}

			// Look only at the depot paths referenced
			if (filepaths != null && filepaths.Length > 0)
			{
				foreach (string path in filepaths)
				{
					string range = path;
					// The range only applies when a start is given; an end with no start is
					// ignored. For example "//a/..." with 10 and 20 becomes "//a/...@10,@20", and
					// with 10 and "#head" it becomes "//a/...@10,#head".
					if (startChangelist != null)
					{
						// "#head" is a revision marker that already carries its own prefix, so no
						// "@" is added in front of it.
						if (startChangelist == "#head")
							range = range + "" + startChangelist;
						else
							range = range + "@" + startChangelist;

						if (endChangelist != null)
						{
							if (endChangelist == "#head")
								range = range + "," + endChangelist;
							else
								range = range + ",@" + endChangelist;
						}
					}
					// Without paths no range is sent, so startChangelist and endChangelist only
					// take effect when filepaths has entries.
					options.Add(range); // add specific files such that we only look
					// at the files listed
				}
			}

			P4RecordSet rs = m_p4Mgr.Run("changelists", options.ToArray());
			if (rs == null)
				return null;

			List<ChangelistDef> changelist = new List<ChangelistDef>();
			ChangelistDef def = new ChangelistDef();
            foreach (P4Record record in rs)
            {
                //Prevent duplicate
                bool datExist = false;
                // Several paths can match the same changelist, so any number already in the list
                // is skipped. This is a linear scan, quadratic in the result size.
                foreach (ChangelistDef cd in changelist)
                {
                    try
                    {
                        if (cd.ChangeNo == Convert.ToInt32(record[kP4FIELD_CHANGE]))
                        {
                            datExist = true;
                            break;
                        }
                    }
                    catch (FormatException) { }
                }

                if (!datExist)
                {
                    def = new ChangelistDef();
				    try
				    {
					    def.ChangeNo = Convert.ToInt32(record[kP4FIELD_CHANGE]);
				    }
				    catch (FormatException)
				    {
					    def.ChangeNo = 0;
				    }
                    def.ChangeNoStr = record[kP4FIELD_CHANGE];
                    def.Client = record[kP4FIELD_CLIENT];
                    def.Date = m_p4Mgr.ConvertPerforceTimeToDateTime(Convert.ToInt32(record[kP4FIELD_TIME]));
                    def.Description = record[kP4FIELD_DESC];
				    // Status is taken from the query filter and not from the record, since every
				    // result matches the -s value.
				    def.Submitted = (changelistStatus == kP4KWD_SUBMITTED);
                    def.User = record[kP4FIELD_USER];

				    changelist.Add(def);
                }
            }
			return (changelist);
		}

		/// <summary>
		/// Parse Perforce for Pending Changelists matching the specific criteria and return
		/// them
		/// </summary>
		/// <param name="filepaths">Array of filepath to parse</param>
		/// <param name="startChangelist">Start unparsing pending changelists from this changelist</param>
		/// <param name="endChangelist">Stop unparsing pending changelists at this changelist</param>
		/// <param name="max">Max changelist to parse</param>
		/// <param name="user">Perforce user to constrain this search to</param>
		/// <param name="clientspec">Perforce clientspec to consttrain this search to</param>
		/// <returns>List of the matching pending changelists, null on failure.</returns>
		/// <!-- Changelist::GetListOfPendings -->
		public List<ChangelistDef> GetListOfPending(string[] filepaths, string startChangelist,
												   string endChangelist, int max, string user,
                                                   string clientspec)
		{
			return (GetList(filepaths, startChangelist, endChangelist, max, kP4KWD_PENDING, user, clientspec));
		}

		/// <summary>
		/// Parse Perforce for Submitted Changelists matching the specific criteria and return
		/// them
		/// </summary>
		/// <param name="filepaths">Array of filepath to parse</param>
		/// <param name="startChangelist">Start unparsing pending changelists from this changelist</param>
		/// <param name="endChangelist">Stop unparsing pending changelists at this changelist</param>
		/// <param name="max">Max changelist to parse</param>
		/// <param name="user">Perforce user to constrain this search to</param>
		/// <param name="clientspec">Perforce clientspec to consttrain this search to</param>
		/// <returns>List of the matching submitted changelists, null on failure.</returns>
		/// <!-- Changelist::GetListOfSubmitted -->
		public List<ChangelistDef> GetListOfSubmitted(string[] filepaths, string startChangelist,
												   string endChangelist, int max, string user,
                                                   string clientspec)
		{
			return (GetList(filepaths, startChangelist, endChangelist, max, kP4KWD_SUBMITTED, user, clientspec));
		}

		/// <summary>
		/// Return a list of files that Perforce states are "open", which we take to be
		/// files that are subject to be edited or checked in.
		/// </summary>
		/// <param name="changelistOrNull">Optional changelist to restrict our search to.</param>
		/// <param name="openedArgs">Optional arguments for the open command.</param>
		/// <returns>
		/// List of FileDef describing the opened files, null if there are none.
		/// </returns>
		/// <!-- Changelist::OpenedFiles -->
		public List<FileDef> GetOpenedFiles(string changelistOrNull, string clientName, bool retrieveClientFilePath, params string[] openedArgs)
		{
			// Setup our arguments ...
			List<string> args = new List<string>();
			if (!string.IsNullOrEmpty(changelistOrNull))
			{
				args.Add("-c");
				args.Add(changelistOrNull);
			}
			if (!string.IsNullOrEmpty(clientName))
			{
				args.Add("-C");
				args.Add(clientName);
			}
			if (openedArgs != null && openedArgs.Length > 0)
				args.AddRange(openedArgs);

			// Request that the "p4 opened" command be executed ...
			P4RecordSet rs = m_p4Mgr.Run("opened", args.ToArray());
			// An empty result gives null instead of an empty list, so callers must check for null.
			if (rs == null || rs.Records.Length == 0)
				return (null);
			List<FileDef> defs = new List<FileDef>();

			// Parse the results ...
			foreach( P4Record record in rs.Records)
			{
				defs.Add(this.CreateFileDef(record, clientName, retrieveClientFilePath));
			}

			return (defs);
		}

        public string GetOwner(string changelist)
        {
            ChangelistDef descChangelist = DescribeChangelist(changelist);
            if (descChangelist == null)
                return null;

            return (descChangelist.User);
        }

		/// <summary>
		/// Performs a "p4 changelist [changelist]" command and return the value
		/// </summary>
		/// <param name="changelist">The changelist to analyze and return the form</param>
		/// <returns>The changelist form on success; null otherwise.</returns>
		/// <!-- Changelist::Get -->
		private P4Form RetrieveChangelistForm(string changelist)
		{
			// We keep our return type variable
			P4Form p4frm = m_p4Mgr.RunForm(kP4FIELD_CHANGE, changelist);
			if (p4frm == null)
				return (null);
			return (p4frm);
		}

		/// <summary>
		/// Revert all checked out file that are unchanged in the passed
		/// changelist
		/// </summary>
		/// <param name="changelist">The changelist containing unchanged checked out files</param>
		/// <returns>True on successful revert else false</returns>
		/// <!-- Changelist::RevertUnchangedFiles -->
		public bool RevertUnchangedFiles(string changelist)
		{
			// Make sure the option are in the right order
			List<string> revertOptions = new List<string>();
			// The order matters: -a selects only unchanged files, and -c must come directly before
			// the changelist number.
			if (string.IsNullOrEmpty(changelist))
				return false;
			revertOptions.Add("-a");
			revertOptions.Add("-c");
			revertOptions.Add(changelist);

			//Run the perforce command
			P4RecordSet rs = m_p4Mgr.Run("revert", revertOptions.ToArray());
			// A null record set is treated as success, as is one with no errors.
			if (rs == null || rs.Errors.Length == 0)
				return true;
			return false;
		}

		/// <summary>
		/// Submit a pending changelist
		/// </summary>
		/// <param name="changelist">The number of the changelist to submit</param>
		/// <param name="submitArgs">Optional arguments to the submit command other then -c and -f</param>
		/// <returns>True on successful submission</returns>
		/// <!-- Changelist::submit -->
		public bool Submit(string changelist, bool retrieveClientPath, params string[] submitArgs)
		{
			if (string.IsNullOrEmpty(changelist))
				return (false);

			List<string> opts = new List<string>();
			if (submitArgs != null && submitArgs.Length > 0)
				opts.AddRange(submitArgs);
			// Caller arguments come first and -c with the number is added last, so the changelist
			// number is always the final argument.
			opts.Add("-c");
			opts.Add(changelist);
			return Submit(retrieveClientPath, opts.ToArray());
		}

        private bool Submit(bool retrieveClientPath, params string[] submitArgs)
        {
            // The results of the previous submit are cleared before running, so after a failure
            // LastSubmitted is null and AffectedFiles is empty.
            LastSubmitted = null;
            m_affectedFiles = new List<AffectedFile>();
            if (submitArgs == null)
                return (false);

            P4RecordSet rs = m_p4Mgr.Run(kP4CMD_SUBMIT, submitArgs);
            // An empty result counts as a failure; any warnings are joined into one error entry.
            if (rs == null || rs.Records.Length == 0)
            {
                if (rs != null)
                    m_p4Mgr.Errors.Add(string.Format(CultureInfo.InvariantCulture, "The following problem happened while trying to submit:\n{0}", string.Join("\n",rs.Warnings)));
                else
                    m_p4Mgr.Errors.Add("There was a problem while trying to submit.");
                return false;
            }

            //Log the last changelist submitted number
            //I think there was two different result return by the function
            foreach (P4Record record in rs)
            {
                // A submit returns two kinds of record: one carries the new changelist number and
                // the others describe the submitted files. Records matching neither are ignored.
                if (record.Fields.ContainsKey(kP4FIELD_SUBMITTEDCHANGE))
                {
                    LastSubmitted = record[kP4FIELD_SUBMITTEDCHANGE];
                }
                else if (record.Fields.ContainsKey("depotFile"))
                {
                    AffectedFile affectedFile = new AffectedFile();
                    affectedFile.action = record["action"];
                    affectedFile.depotFile = record["depotFile"];
                    affectedFile.revision = record["rev"];
                    if (retrieveClientPath)
                    {
                        // Only the depot path is returned by submit, so the local path is
                        // converted separately, which costs extra work and is opt-in.
                        affectedFile.clientFile = m_p4Mgr.Files.ConvertP4ToLocalPath(affectedFile.depotFile);
                    }
                    m_affectedFiles.Add(affectedFile);
                }
            }

            return true;
        }

		/// <summary>
		/// Submit the "default" Changelist
		/// </summary>
		/// <param name="desc">The description of the changelist we will submit</param>
		/// <param name="submitArgs">Optional arguments to the submit command other then -d and -f</param>
		/// <returns>True on successful submission</returns>
		/// <!-- Changelist::submitDefault -->
		public bool SubmitDefault(string desc, bool retrieveClientPath, params string[] submitArgs)
		{
			if (string.IsNullOrEmpty(desc))
				return (false);
			List<string> opts = new List<string>();
			if (submitArgs != null && submitArgs.Length > 0)
				opts.AddRange(submitArgs);
			opts.Add("-d");
			opts.Add(desc);
			return Submit(retrieveClientPath, opts.ToArray());
		}

		/// <summary>
		/// Submit the specified files to the "default" Changelist using the passed
		/// description
		/// </summary>
		/// <param name="desc">The description of the changelist we will submit</param>
		/// <param name="files">The files to submit</param>
		/// <param name="submitArgs">Optional arguments to the submit command other then -d and -f</param>
		/// <returns>True on successful submission</returns>
		/// <!-- Changelist::submitDefault -->
		public bool SubmitDefault(string desc, string[] files, bool retrieveClientPath, params string[] submitArgs)
		{
			if (string.IsNullOrEmpty(desc) || files == null || files.Length == 0)
				return (false);
			List<string> opts = new List<string>();
			if (submitArgs != null && submitArgs.Length > 0)
				opts.AddRange(submitArgs);
			opts.Add("-d");
			opts.Add(desc);
			// The file paths must come after -d and its description, since the description is the
			// value of -d.
			opts.AddRange(files);
			return Submit(retrieveClientPath, opts.ToArray());
		}

		/// <summary>
		/// Update the description of a pending changelist
		/// </summary>
		/// <param name="changelist">The changelist to update</param>
		/// <param name="desc">The new description of the Changelist</param>
		/// <returns>True on success false otherwise</returns>
		/// <!-- Changelist::UpdateDescription -->
		public bool UpdateDescription(string changelist, string desc)
		{
			// RetrieveChangelistForm returns null on failure, and that result is used here without
			// a check.
			P4Form p4frm = RetrieveChangelistForm(changelist);
			p4frm[kP4FRMFIELD_DESCRIPTION] = desc;

            P4UnParsedRecordSet rs = m_p4Mgr.Save_Form(p4frm);
			//Hack so the command work everytime
            //Returns is success for success, anything else for errors
            if (!Regex.IsMatch(rs.Messages[0], kP4RX_CLUPDATED))
            {
				//Print the error in case logging has been turned off by developper
                foreach( string msg in rs.Messages )
                    m_p4Mgr.Errors.Add( msg );
                return false;
            }
			return true;
		}

		#endregion

		#region Public Struct

		/// <summary>
		/// Details of a changelist, including the files it affects
		/// </summary>
        public class ChangelistDef : IComparable<ChangelistDef>
        {
            bool m_submitted;
            int m_changeNo;
            string m_changeNoStr;
            string m_client;
            string m_description;
            string m_user;
            DateTime m_date;
            List<FileDef> m_affectedFiles;

            public bool Submitted
            {
                get { return m_submitted; }
                set { m_submitted = value; }
            }
            public int ChangeNo
            {
                get { return m_changeNo; }
                set { m_changeNo = value; }
            }
            public string ChangeNoStr
            {
                get { return m_changeNoStr; }
                set { m_changeNoStr = value; }
            }
            public string Client
            {
                get { return m_client; }
                set { m_client = value; }
            }
            public string Description
            {
                get { return m_description; }
                set { m_description = value; }
            }
            public string User
            {
                get { return m_user; }
                set { m_user = value; }
            }
            public DateTime Date
            {
                get { return m_date; }
                set { m_date = value; }
            }
            public List<FileDef> AffectedFiles
            {
                get { return m_affectedFiles; }
                set { m_affectedFiles = value; }
            }

            #region IComparable<ChangelistDef> Members

            [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults")]
            public int CompareTo(ChangelistDef other)
            {
                // Ordering is by the numeric change number alone; changelists whose number could
                // not be parsed all compare as 0.
                if(Convert.ToInt32(m_changeNo) < Convert.ToInt32(other.m_changeNo))
                    return -1;
                
                if(Convert.ToInt32(m_changeNo) == Convert.ToInt32(other.m_changeNo))
                    return 0;

                return 1;
            }
            #endregion
        }

        public class FileDef
        {
            public int revision;
            public string action;
            public string changelist;
            public string client;
            public string clientFile;
            public string depotFile;
            public string user;
            public string type;
        }

		#endregion

        #region Public Properties

        /// <summary>
        /// This is filled by the most recent Submit call and is null until one has run.
        /// </summary>
        public List<AffectedFile> AffectedFiles
        {
            get { return m_affectedFiles; }
        }

		// Represent the default Changelist
		public static string Default { get { return (kP4KWD_DEFAULTCHANGELIST); } }
		
        /// <summary>
        /// The last submitted changelist number
        /// </summary>
        public string LastSubmitted
        {
            get { return m_lastSubmittedChangelist; }
            private set { m_lastSubmittedChangelist = value; }
        }
        #endregion
    }
}
