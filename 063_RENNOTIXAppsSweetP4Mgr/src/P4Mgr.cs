/*
 * P4Mgr holds one P4API connection and its settings (port, user, password, client) behind a lock,
 * and collects failure messages in an Errors list instead of throwing from Run. Callers set the
 * settings, call Connect, then work through the helper objects it exposes (changelists,
 * clientspec, files, sync, users). Each helper keeps a back-reference to the manager and issues
 * commands through its Run or RunForm. Disconnect drops the connection and some helpers, and
 * Reconnect rebuilds everything through Initialize before connecting again. P4Sync judges sync
 * results, and P4Users reads fields from a user's form.
 */
using System;
using System.Collections.Generic;
using P4API;
using P4API.Exceptions;
namespace RENNOTIX.Apps.Sweet.P4Mgr {
	public class P4Mgr : IDisposable {
		/// <summary>
		/// Command names passed as the first argument to Run or RunForm; the public ones can also
		/// be compared by callers, for example against an action value.
		/// </summary>
		public const string kP4CMD_ADD       = "add";
		public const string kP4CMD_MOVEADD   = "move/add";
		public const string kP4CMD_BRANCH    = "branch";
		internal const string kP4CMD_CHANGE  = "change";
		internal const string kP4CMD_CHANGES = "changes";
		internal const string kP4CMD_CHANGELISTS = "changelists";
		
		internal const string kP4CMD_CLIENT = "client";
		internal const string kP4CMD_CLIENTS = "clients";
		
		public const string kP4CMD_DELETE    = "delete";
		public const string kP4CMD_MOVEDELETE = "move/delete";
		internal const string kP4CMD_DIFF = "diff";
		internal const string kP4CMD_DIRS    = "dirs";
		
		public const string kP4CMD_EDIT      = "edit";
		internal const string kP4CMD_FSTAT   = "fstat";
		internal const string kP4CMD_INTEGRATE = "integrate";
		internal const string kP4CMD_LOCK    = "lock";
		internal const string kP4CMD_OPENED  = "opened";
		
		internal const string kP4CMD_PRINT   = "print";
		internal const string kP4CMD_REOPEN  = "reopen";
		internal const string kP4CMD_RESOLVE = "resolve";
		internal const string kP4CMD_REVERT  = "revert";
		
		internal const string kP4CMD_SYNC    = "sync";
		internal const string kP4CMD_USER    = "user";
		internal const string kP4CMD_USERS   = "users";
		
		internal const string kP4CMD_WHERE   = "where";
		
		/// <summary>
		/// Field names used as keys when reading values from returned records and forms.
		/// </summary>
		public const string kP4FIELD_ACTION		= "action";
		internal const string kP4FIELD_CHANGE       = "change";
		internal const string kP4FIELD_CLIENTFILE   = "clientFile";
		internal const string kP4FIELD_DEPOTFILE    = "depotFile";
		internal const string kP4FIELD_DIR			= "dir";
		internal const string kP4FIELD_HAVEREV      = "haveRev";
		internal const string kP4FIELD_HEADREV      = "headRev";
		internal const string kP4FIELD_HEADACTION   = "headAction";
		internal const string kP4FIELD_ISMAPPED     = "isMapped"; // Whether or not the file is in our P4 client view
		internal const string kP4FIELD_PATH			= "path";
		internal const string kP4FIELD_REV          = "rev";
		internal const string kP4FIELD_TYPE         = "type";
		internal const string kP4FIELD_UNMAP        = "unmap"; // File is excluded in current P4 client view
		internal const string kP4FIELD_USER         = "user";
        internal const string kP4FIELD_CLIENT       = "client";

		internal const string kP4CMD_RENAME = "rename";
		/// <summary>
		/// Appended between a file path and a changelist number to pin a file argument to that
		/// changelist.
		/// </summary>
		internal const string kP4SYNTAX_FILEPARAM_AT = "@";
		internal const string kP4SYNTAX_FILEPARAM_ATEQ = "@=";

		internal const string kP4SYNTAX_DIRSEPARATOR = "/";
		internal const string kP4SYNTAX_GLOBAL_WILDCARD = "...";
		internal const string kP4SYNTAX_ROOTPREFIX = "//";
		internal const string kP4SYNTAX_WILDCARD = "*";
		
		internal const string kP4KWD_HEAD = "#head";

		/// <summary>
		/// Backslash separator of Windows local paths, kept apart from the slash used in depot
		/// syntax.
		/// </summary>
		internal const string kWINSYNTAX_DIRSEPARATOR = "\\";

		private P4Connection m_p4api;
		private P4Clientspec m_p4ClientSpec;
		private P4Changelists m_p4Changelist;
		private P4Files m_p4Files;
		private P4Sync m_p4Sync;
		private P4Users m_p4Users;
		private bool m_disposed;
		private bool m_isConnected = false;
		private string m_p4Port = null;
		private string m_p4User = null;
		private string m_p4Client = null;
		private string m_p4Passwd = null;
		private List<string> m_errorsList = null;

		/// <summary>
		/// Every method that touches m_p4api locks on this object, so commands from several threads
		/// never share the connection at once. Reconnect calls Connect while already holding it,
		/// which works because C# locks are reentrant for the same thread.
		/// </summary>
		private object m_p4ApiLock = new object();

		public P4Mgr() {
			Initialize();
		}
		
		/// <summary>
		/// Only stores the settings; no connection is attempted until Connect is called.
		/// </summary>
		public P4Mgr( string port, string user, string passwd, string clientName ) {
			P4Port = port;
			P4User = user;
			P4Passwd = passwd;
			P4ClientName = clientName;
			Initialize();
		}
		
		/// <summary>
		/// Unlike the other constructors, this one applies port, user and client to the connection
		/// at once and sets IsConnected from a validity check. No password is applied here, and it
		/// creates an empty error list.
		/// </summary>
		public P4Mgr( string port, string user, string clientName ) {
			P4Port = port;
			P4User = user;
			P4ClientName = clientName;
			Initialize();
			m_p4api.Port = P4Port;
			m_p4api.User = P4User;
			m_p4api.Client = P4ClientName;
            IsConnected = m_p4api.IsValidConnection(true, true);
			m_errorsList = new List<string>();
		}

		/// <summary>
		/// m_disposed makes a second Dispose call do nothing.
		/// </summary>
		public void Dispose() {
			if (!m_disposed) {
				Disconnect();
				m_disposed = true;
			}
		}

		/// <summary>
		/// Builds the connection again if Disconnect cleared it, and copies only non-empty settings
		/// so empty ones leave the connection's own values. The error list is replaced first, so
		/// Errors afterwards holds only this attempt's messages. It returns false with a message on
		/// any failure, leaving IsConnected unchanged. IsConnected becomes true only after connect,
		/// the optional login and the validity check all succeed.
		/// </summary>
		public bool Connect( bool needToLogin, bool checkClient ) {

			lock( m_p4ApiLock ) {

                if (m_p4api == null)
                {
                    Initialize();
                }
                if (!String.IsNullOrEmpty(P4Port))
                {
                    m_p4api.Port = P4Port;
                }
                if (!String.IsNullOrEmpty(P4User))
                {
                    m_p4api.User = P4User;
                }
                if (!String.IsNullOrEmpty(P4Passwd))
                {
                    m_p4api.Password = P4Passwd;
                }
                if (!String.IsNullOrEmpty(P4ClientName))
                {
                    m_p4api.Client = P4ClientName;
                }
                m_errorsList = new List<string>();
                try
                {
                    m_p4api.Connect();
                    if (needToLogin)
                    {
                        m_p4api.Login(P4Passwd);
                    }
                    if (!m_p4api.IsValidConnection(true, checkClient))
                    {
                        Errors.Add("P4 reports that the connection is invalid. Check client name, user and password.\n(Check output of p4 info and p4 login -s for more information.)");
                        return false;
                    }
                }
                catch (PerforceInitializationError)
                {
                    Errors.Add(String.Format("Unable to connect to {0}. Check server and port!", P4Port));
                    return false;
                }
                catch (InvalidLogin)
                {
                    Errors.Add("Invalid login credentials. Check user and password!");
                    return false;
                }
                catch (P4APIExceptions e)
                {
                    Errors.Add(e.Message);
                    return false;
                }
                IsConnected = true;
                return true;
            }
        }

		/// <summary>
		/// Treats perforceTime as seconds since the Unix epoch. The starting DateTime has
		/// unspecified kind, which ToLocalTime reads as UTC; 3600, for example, gives one hour past
		/// the epoch, shifted to the local time zone.
		/// </summary>
		internal DateTime ConvertPerforceTimeToDateTime(int perforceTime)
		{
			DateTime dt = new DateTime(1970, 1, 1);
			dt = dt.AddSeconds(perforceTime);
			return (dt.ToLocalTime());
		}

		/// <summary>
		/// Closes the connection to P4API.
		/// </summary>
		public void Disconnect() {
			lock( m_p4ApiLock ) {
				if( m_p4api != null ) {
					m_p4api.Disconnect();
					// Dropping the connection and the error list means later calls see a null
					// Errors list until a new Connect or Run.
					m_p4api = null;
					m_errorsList = null;
					m_p4Changelist = null;
					m_p4ClientSpec = null;
					m_p4Files = null;
					IsConnected = false;
				}
			}
		}

		public void DiscardErrors() {
			m_errorsList = new List<string>();
		}

		/// <summary>
		/// A null list, as after Disconnect, counts as no error.
		/// </summary>
		public bool HasError() {
			if( m_errorsList != null && m_errorsList.Count > 0 ) {
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creates a new connection and new helper objects, each given this manager. It is called
		/// by the constructors, by Connect when the connection is null, and by Reconnect.
		/// </summary>
		private void Initialize() {
			m_p4api = new P4Connection();
			m_p4Changelist = new P4Changelists( this );
			m_p4ClientSpec = new P4Clientspec( this );
			m_p4Files = new P4Files( this );
			m_p4Sync = new P4Sync( this );
			m_p4Users = new P4Users( this );
		}
		
		/// <summary>
		/// Closes and then reopens the connection to P4API.
		/// </summary>
		public bool Reconnect( bool tryToLogin, bool checkClient ) {
			lock( m_p4ApiLock ) {
				if( m_p4api != null ) {
					m_p4api.Disconnect();
					IsConnected = false;
					Initialize();
					return Connect( tryToLogin, checkClient );
				}
			}
			return false;
		}
		
		/// <summary>
		/// Runs a P4 command.
		/// </summary>
		/// <param name="p4cmd">A string containing the name of the command to execute.</param>
		/// <param name="p4Args">Some number of strings.</param>
		/// <returns>A P4RecordSet containing returned Records from the command.</returns>
		public P4RecordSet Run( string p4cmd, params string[] p4Args) {
			P4RecordSet records;

			lock( m_p4ApiLock ) {
				records = null;
				if( m_errorsList == null ) {
					m_errorsList = new List<string>();
				}
				try {
					records = m_p4api.Run( p4cmd, p4Args );
				} catch( P4APIExceptions e ) {
					Errors.Add( e.Message );
				} catch( Exception e ) {
					Errors.Add( e.Message );
				}
				
			}
			return( records );
		}
		
		/// <summary>
		/// Fetches a command's form, such as a user spec, and returns null if P4API throws. The
		/// message is added to Errors.
		/// </summary>
		protected internal P4Form RunForm( string p4cmd, params string[] p4Args) {
			P4Form p4Form = null;
			lock( m_p4ApiLock ) {
				p4Form = null;
				try {
					p4Form = m_p4api.Fetch_Form( p4cmd, p4Args );
				}
				catch( P4APIExceptions e ) {
					Errors.Add( e.Message );
				}
			}
			return( p4Form );
		}

		/// <summary>
		/// No exceptions are caught here or in Save_Form, so P4API failures reach the caller
		/// directly.
		/// </summary>
		internal P4PendingChangelist CreatePendingChangelist(string description )
		{
			P4PendingChangelist p4pL;

			lock( m_p4ApiLock ) {
				p4pL = m_p4api.CreatePendingChangelist( description );
			}
			return( p4pL );
		}

		public P4UnParsedRecordSet Save_Form( P4Form p4Form )
		{
			P4UnParsedRecordSet p4PUPRS;

			lock( m_p4ApiLock ) {
				p4PUPRS = m_p4api.Save_Form( p4Form );
			}
			return( p4PUPRS );
		}

		public P4Changelists Changelists {
			get { return( m_p4Changelist ); }
			}

		public P4Clientspec Clientspec {
			get { return( m_p4ClientSpec ); }
		}

		public P4Files Files {
			get { return (m_p4Files); }
		}

		public P4Sync Sync {
			get { return( m_p4Sync ); }
		}

		public P4Users Users {
			get { return( m_p4Users ); }
		}

		/// <summary>
		/// Returns the live list rather than a copy. It stays null under the parameterless
		/// constructor until Connect, Run or DiscardErrors creates one.
		/// </summary>
		public List<string> Errors {
			get { return (m_errorsList); }
		}

		/// <summary>
		/// Set only inside this class, by the three-argument constructor, Connect, Disconnect and
		/// Reconnect.
		/// </summary>
		public bool IsConnected {
			get { return (m_isConnected); }
			private set { m_isConnected = value; }
		}

		public string P4ClientName {
			get { return (m_p4Client); }
			set { m_p4Client = value; }
		}

		public string P4Passwd {
			get { return (m_p4Passwd); }
			set { m_p4Passwd = value; }
		}

		public string P4Port {
			get { return (m_p4Port); }
			set { m_p4Port = value; }
		}

		public string P4User {
			get { return (m_p4User); }
			set { m_p4User = value; }
		}
	}
	
	/// <summary>
	/// Plain property holder for one file's client-view, depot and local paths, with no behaviour
	/// of its own.
	/// </summary>
	public class P4Where {
		private string m_clientViewPath;
		private string m_depotPath;
		private string m_localPath;
	
		public string ClientViewPath {
			get { return (m_clientViewPath); }
			set { m_clientViewPath = value; }
		}
		
		public string DepotPath {
			get { return (m_depotPath); }
			set { m_depotPath = value; }
		}
		
		public string LocalPath {
			get { return (m_localPath); }
			set { m_localPath = value; }
		}
	}
	
	public class P4Sync {
        /// <summary>
        /// Ending of the warning text that sync returns when a file needs no transfer.
        /// </summary>
        private const string kP4MSG_UPTODATE = "- file(s) up-to-date.";
        private P4Mgr m_p4Mgr;
		
		internal P4Sync( P4Mgr mgr ) {
			m_p4Mgr = mgr;
		}

        /// <summary>
        /// True when every warning ends with the up-to-date text, and also when there are no
        /// warnings at all.
        /// </summary>
        private bool IsUpToDate(P4RecordSet syncResults)
        {
            foreach (string warning in syncResults.Warnings)
            {
                if (!warning.EndsWith(kP4MSG_UPTODATE))
                {
                    return (false);
                }
            }
            return (true);
        }
		
		/// <summary>
		/// Returns false for empty arguments or a changelist that Changelists does not find, before
		/// any sync is run. Path "//depot/proj/..." with changelist "1234" becomes the single
		/// argument "//depot/proj/...@1234".
		/// </summary>
		public bool ToChangelist( string path, string changelist )
		{
			if (String.IsNullOrEmpty(path) || String.IsNullOrEmpty(changelist))
			{
				return (false);
			}
			if (false == m_p4Mgr.Changelists.Exists(changelist))
			{
				return (false);
			}
			List<string> files = new List<string>();
			files.Add(path + "@" + changelist);
			P4RecordSet syncResults = m_p4Mgr.Run(P4Mgr.kP4CMD_SYNC, files.ToArray());
            // Success requires a result with no errors, plus either at least one synced record or
            // only up-to-date warnings. A path that is already current therefore counts as
            // success.
            if ((syncResults == null) || (syncResults.Errors.GetLength(0) != 0) || ((syncResults.Records.GetLength(0) == 0) && IsUpToDate(syncResults) == false))
			{
				return (false);
			}
			return (true);
		}

		/// <summary>
		/// Syncs the path with no revision suffix, and judges the result by the same rule as
		/// ToChangelist.
		/// </summary>
		public bool ToHead( string path ) {
			if (String.IsNullOrEmpty(path))
			{
				return (false);
			}
			List<string> files = new List<string>();
			files.Add(path);
			P4RecordSet syncResults = m_p4Mgr.Run(P4Mgr.kP4CMD_SYNC, files.ToArray());
            if ((syncResults == null) || (syncResults.Errors.GetLength(0) != 0) || ((syncResults.Records.GetLength(0) == 0) && IsUpToDate(syncResults) == false))
			{
				return (false);
			}
			return (true);
		}
	}
	
	public class P4Users {
		private const string kP4FIELD_EMAIL = "Email";
		private const string kP4FIELD_FULLNAME = "FullName";
		private const string kP4FIELD_UPDATE = "Update";
		private const string kP4FIELD_USER = "User";
		
		private P4Mgr m_p4Mgr;

		internal P4Users( P4Mgr mgr ) {
			m_p4Mgr = mgr;
		}

		/// <summary>
		/// Fetches the user's form and counts the user as existing only when a form came back and
		/// its Update field is not null.
		/// </summary>
		public bool Exists( string user ) {
			return( Exists( RetrieveUser( user ) ) );
		}
		
		private bool Exists( P4Form p4frm )
		{
			if (null == p4frm)
			{
				return (false);
			}
			if (null == p4frm[kP4FIELD_UPDATE])
			{
				return (false);
			}
			return (true);
		}
		
		private P4Form RetrieveUser( string user )
		{
			P4Form p4frm;
			
			p4frm = m_p4Mgr.RunForm( P4Mgr.kP4CMD_USER, user );
			return( p4frm );
		}

		/// <summary>
		/// Returns null when the user is not found or the form has no Email field.
		/// </summary>
		public string RetrieveEmail( string user )
		{
			P4Form p4frm = RetrieveUser( user );
			
			if (!Exists(p4frm) || !p4frm.Fields.ContainsKey(kP4FIELD_EMAIL))
			{
				return (null);
			}
			return (p4frm[kP4FIELD_EMAIL]);
		}
	}

	/// <summary>
	/// Plain value type with public fields describing one file touched by a change; revision is
	/// kept as a string.
	/// </summary>
	public struct AffectedFile
	{
		public string action;
		public string clientFile;
		public string depotFile;
		public string revision;
	}
}
