/*
 * Logs on with the supplied credentials, duplicates the resulting token at impersonation level,
 * and impersonates it on the calling thread until disposed. The constructor does these steps in
 * order; Dispose or the finalizer undoes the impersonation and closes both token handles. A failed
 * step throws Win32Exception carrying the last Win32 error.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

namespace RENNOTIX.Tools.Base
{
	public class NetworkImpersonation : IDisposable
	{
		private readonly IntPtr _securityToken;
		private readonly IntPtr _tokenDuplicate;
		private readonly WindowsImpersonationContext _context;

		[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
		public NetworkImpersonation(NetworkCredential credentials)
		{
			_securityToken = IntPtr.Zero;
			_tokenDuplicate = IntPtr.Zero;

			if (!NativeMethods.LogonUser(credentials.UserName, credentials.Domain, credentials.Password, NativeMethods.LogonType.NewCredentials, NativeMethods.LogonProvider.Default, ref _securityToken))
			{
				// The error code is printed as eight hex digits, so 1326 appears as 0x0000052E.
				throw new Win32Exception(string.Format("Failed to impersonate user '{0}' from domain '{1}' using LogonUser (0x{2:X8})", credentials.UserName, credentials.Domain, Marshal.GetLastWin32Error()));
			}

			// The duplicate, not the logon token, is wrapped in the WindowsIdentity and
			// impersonated.
			if (!NativeMethods.DuplicateToken(_securityToken, NativeMethods.SecurityImpersonationLevel.Impersonation, out _tokenDuplicate))
			{
				throw new Win32Exception(string.Format("Failed to impersonate user '{0}' from domain '{1}' using DuplicateToken (0x{2:X8})", credentials.UserName, credentials.Domain, Marshal.GetLastWin32Error()));
			}

			WindowsIdentity identity = new WindowsIdentity(_tokenDuplicate);
			_context = identity.Impersonate();
		}

		~NetworkImpersonation()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both the Dispose and finalizer paths do the same work, since isDisposing is never
		/// consulted.
		/// </summary>
		protected virtual void Dispose(bool isDisposing)
		{
			if (_context != null)
			{
				// Undo runs first so the thread returns to its prior identity before the tokens
				// are closed.
				_context.Undo();
			}

			if (_securityToken != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(_securityToken);
			}

			if (_tokenDuplicate != IntPtr.Zero)
			{
				NativeMethods.CloseHandle(_tokenDuplicate);
			}
		}
	}
}
