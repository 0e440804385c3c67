#region Using Directives

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using P4API;

#endregion

namespace RENNOTIX.Apps.Sweet.P4Mgr
{
	/// <summary>
	/// This class manage all the specific clientspec functions in perforce
	/// </summary>
	public class P4Clientspec
	{
        #region Private Constants

        private const string kP4FIELD_CLIENTNAME = "client";

        private const string kP4FIELD_DESCRIPTION = "Description";

        private const string kP4FIELD_HOST = "Host";

        private const string kP4FIELD_OPTIONS = "Options";

        private const string kP4FIELD_OWNER = "Owner";

        private const string kP4FIELD_ROOT = "Root";

        private const string kP4FIELD_SUBMITOPTIONS = "SubmitOptions";

        private const string kP4FIELD_VIEW = "View";

        // Perforce normal defaults
        private const string kP4OPT_DEFAULT = "noallwrite noclobber nocompress unlocked nomodtime normdir";

        private const string kP4SUBMITOPT_REVERTUNCHANGED = "revertunchanged";

        private const string kP4RX_CLIENTSAVED = @"Client .+ saved\.";

        private const string kP4RX_CLIENTNOTCHANGED = @"Client .+ not changed\.";

        #endregion 

		#region Members

		private P4Mgr m_p4Mgr;

		#endregion

		#region Constructors

		internal P4Clientspec(P4Mgr mgr)
		{
			m_p4Mgr = mgr;
		}

		#endregion

		#region Public Methods

        /// <summary>
        /// Create a client and register in the P4 server
        /// </summary>
        /// <param name="clientFields">The client fields and their values</param>
        /// <param name="template">Template client, if none then view must not be null</param>
        /// <param name="overwrite">To overwrite the existing client or not</param>
        /// <returns>True for success</returns>
        /// <!-- Clientspec::Create -->
        public bool Create(Dictionary<String, Object> clientFields, string template, bool overwrite)
        {
            // The name is read from clientFields; a missing key throws. FormatClientData always
            // provides that key.
            if (!overwrite && Exists((string)clientFields[kP4FIELD_CLIENTNAME], false))
            {
                m_p4Mgr.Errors.Add("Error creating client, client already exists.");
                return false;
            }
            //Assemble the necessary command.
            List<string> options = new List<string>();
            // With a template, the new client copies its view and options from the template.
            // Without one, a view must be supplied.
            if (template != null && template != "")
            {
                options.Add("-t");
                options.Add(template);
            }
            else if (!(clientFields[kP4FIELD_VIEW] != null))
            {
                m_p4Mgr.Errors.Add("Error creating client, no template or view provided.");
                return false;
            }
            // The client name must be the last argument so that -t applies to the template and not
            // to the new name.
            options.Add((string)clientFields[kP4FIELD_CLIENTNAME]);

            //Launch the command against the server.
            P4Form form = m_p4Mgr.RunForm(kP4FIELD_CLIENTNAME, options.ToArray());
            if (form == null)
                return false;

            //Change the fields
            form[kP4FIELD_DESCRIPTION] = (string)clientFields[kP4FIELD_DESCRIPTION];
            form[kP4FIELD_HOST]        = (string)clientFields[kP4FIELD_HOST];
            form[kP4FIELD_OWNER]       = (string)clientFields[kP4FIELD_OWNER];
            form[kP4FIELD_ROOT]        = (string)clientFields[kP4FIELD_ROOT];
            // Options, SubmitOptions and a non-empty View are only overwritten when there is no
            // template, so they are kept from the template otherwise; an empty View keeps the
            // server's default mapping. SubmitOptions is set only if the server form has that field.
            if (template == null || template == "")
            {
                form[kP4FIELD_OPTIONS]        = (string)clientFields[kP4FIELD_OPTIONS];
                if (((List<string>)clientFields[kP4FIELD_VIEW]).Count > 0)
                    form.ArrayFields[kP4FIELD_VIEW] = ((List<string>)clientFields[kP4FIELD_VIEW]).ToArray();
                if (form.Fields.ContainsKey(kP4FIELD_SUBMITOPTIONS))
                    form[kP4FIELD_SUBMITOPTIONS]  = (string)clientFields[kP4FIELD_SUBMITOPTIONS];
            }
            //save the form updated
            try
            {
                P4UnParsedRecordSet unParsedRecordSet = m_p4Mgr.Save_Form(form);
                // Only Messages[0] is checked. An unchanged client is reported separately, but
                // both cases return false.
                if (!Regex.IsMatch(unParsedRecordSet.Messages[0], kP4RX_CLIENTSAVED))
                {
                    if (Regex.IsMatch(unParsedRecordSet.Messages[0], kP4RX_CLIENTNOTCHANGED))
                        m_p4Mgr.Errors.Add("Error, client already exist and did not changed. No need to save.");
                    else
                        m_p4Mgr.Errors.Add("Error, unable to save client.");
                    return false;
                }

            }
            catch (P4API.Exceptions.P4APIExceptions e)
            {
                m_p4Mgr.Errors.Add(e.Message);
                return false;
            }
            return true;
        }

		/// <summary>
		/// Determine if a clientspec exits
		/// </summary>
		/// <param name="clientName">Perforce clientspec (ie workspace) to be checked for existance</param>
		/// <param name="ignoreCase">If we should ignore the case of the clientspec or not</param>
		/// <returns>true if the clientspec exist</returns>
		/// <!-- Clientspec::Exists -->
		public bool Exists(string clientName, bool ignoreCase)
		{
			// All clients are listed and compared by name, so the cost grows with the number of
			// clients on the server.
			return FindClientName(clientName, ignoreCase) != null;
		}

        /// <summary>
        /// Assemble the client fields and their values for the Create function
        /// </summary>
        /// <returns>The client fields and their values</returns>
        public Dictionary<string, object> FormatClientData(string clientName, string owner, string host, string root, string desc, string opts, string submitOpts, List<string> view)
        {
            Dictionary<string, object> clientFields = new Dictionary<string, object>();
            clientFields.Add(kP4FIELD_CLIENTNAME,       clientName);
            clientFields.Add(kP4FIELD_DESCRIPTION,      desc);
            clientFields.Add(kP4FIELD_HOST,             host);
            clientFields.Add(kP4FIELD_OWNER,            owner);
            clientFields.Add(kP4FIELD_ROOT,             root);
            // An empty or null value falls back to the stated defaults, so both option keys are
            // always present for Create.
            if( opts != null && opts != "" )
                clientFields.Add(kP4FIELD_OPTIONS,      opts);
            else
                clientFields.Add(kP4FIELD_OPTIONS,      kP4OPT_DEFAULT);
            if( submitOpts != null && submitOpts != "" )
                clientFields.Add(kP4FIELD_SUBMITOPTIONS, submitOpts);
            else
                clientFields.Add(kP4FIELD_SUBMITOPTIONS, kP4SUBMITOPT_REVERTUNCHANGED);
            clientFields.Add(kP4FIELD_VIEW,             view);

            return clientFields;
        }

		/// <summary>
		/// Determine and return the owner of the clientspec.
		/// </summary>
		/// <returns>The owner of the clientspec, null if not found.</returns>
		/// <!-- Clientspec::GetOwner -->
		public string GetOwner(string clientName, bool ignoreClientNameCase)
		{
			// The existence check can ignore case; the form is then requested with the name
			// stored on the server.
			string storedName = FindClientName(clientName, ignoreClientNameCase);
			if (storedName != null)
			{
				P4Form p4frm = m_p4Mgr.RunForm(kP4FIELD_CLIENTNAME, new[] { storedName });
				if (p4frm[kP4FIELD_OWNER] != null && p4frm[kP4FIELD_OWNER] != "")
					return (p4frm[kP4FIELD_OWNER]);
			}
			return (null);
		}

        public string GetOwner()
        {
            return GetOwner(m_p4Mgr.P4ClientName, false);
        } 
        
        /// <summary>
        /// Return the root of the client
        /// </summary>
        /// <param name="clientName">The clientspec name</param>
        /// <param name="ignoreClientNameCase">Should we ignore the client name case</param>
        /// <returns>The root of the client, null if not found.</returns>
        public string GetRoot(string clientName, bool ignoreClientNameCase)
        {
            string storedName = FindClientName(clientName, ignoreClientNameCase);
            if (storedName != null)
            {
                P4Form p4frm = m_p4Mgr.RunForm(kP4FIELD_CLIENTNAME, new[] { storedName });
                if (p4frm[kP4FIELD_ROOT] != null && p4frm[kP4FIELD_ROOT] != "")
                    return (p4frm[kP4FIELD_ROOT]);
            }
            return (null);
        }

        public string GetRoot(bool ignoreClientNameCase)
        {
            return this.GetRoot(m_p4Mgr.P4ClientName, ignoreClientNameCase);
        }

        /// <summary>
        /// The client's name as stored on the server: the exact match, else with ignoreCase the
        /// first match ignoring case; null if there is none.
        /// </summary>
        private string FindClientName(string clientName, bool ignoreCase)
        {
            string match = null;
            P4RecordSet rs = m_p4Mgr.Run("clients", new string[] { });
            foreach (P4Record record in rs.Records)
            {
                string name = record[kP4FIELD_CLIENTNAME];
                if (string.Compare(name, clientName, false) == 0)
                    return name;
                if (ignoreCase && match == null && string.Compare(name, clientName, true) == 0)
                    match = name;
            }
            return match;
        }
		#endregion
	}
}
