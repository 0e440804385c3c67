using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using CommunicatorAPI;
using Eidos.BaseDotnetExtentions;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.Lync.Model.Group;

namespace CrashReport.CrashReporter
{
	internal partial class InstantMessagingService
	{
		public InstantMessagingService()
		{
		}

		#region Okuna fields

		private string _address = null;
		private string _body = null;
		private string _htmlBody = null;
		private readonly object _hwndLock = new object();
		private Messenger _messenger;
		private IMessengerAdvanced _messengerAdvanced;
		private long _conversationHwnd = 0;

		#endregion Okuna fields

		#region Lync fields

		private LyncClient _lyncClient = null;
		private Conversation _conversation = null;
		private int _expectedParticipantCount = 0;
		private Object _expectedLock = new Object();

		#endregion Lync fields

		#region Okuna methods

		private void OnMessengerWindowCreated(
			object pImWindow)
		{
			IMessengerConversationWndAdvanced pImwnd =
				(IMessengerConversationWndAdvanced)pImWindow;

			lock (_hwndLock)
			{
				// Only the conversation window whose HWND was recorded gets the text. Any other
				// window opened meanwhile is ignored.
				if (_conversationHwnd == pImwnd.HWND)
				{
					pImwnd.SendText(_body);
					ReleaseMessenger();
				}
			}
		}

		#endregion Okuna methods

		#region Lync methods

		private void OnLyncConversationAdded(object sender,
			ConversationManagerEventArgs e)
		{
			// Reacts only to the conversation this service created, not to others that show up in
			// the same client.
			if (_conversation == e.Conversation)
			{
				_lyncClient.ContactManager.BeginSearch(_address,
					SearchProviders.Default,
					(SearchFields)32,
					SearchOptions.Default,
					20,
					OnLyncContactSearchCompleted,
					_lyncClient.ContactManager);
			}
		}

		private void OnLyncContactSearchCompleted(IAsyncResult ar)
		{
			ContactManager cm = (ContactManager)ar.AsyncState;
			SearchResults sr = cm.EndSearch(ar);

			_expectedParticipantCount = 1;
			// Counting starts at 1 for the local user, who is counted in Participants but never
			// triggers a send. The handler is subscribed before any AddParticipant call so that no
			// addition is missed.
			_conversation.ParticipantAdded +=
				new EventHandler<ParticipantCollectionChangedEventArgs>(
				OnLyncParticipantAdded);
			foreach (var group in sr.Groups)
			{
				DistributionGroup dg = group as DistributionGroup;
				if (dg != null)
				{
					lock (_expectedLock)
					{
						// Each group is counted as one member here before its expansion starts.
						// OnDistributionGroupExpanded swaps that placeholder for the real member
						// count, so the total cannot match too early while a group is still
						// pending.
						++_expectedParticipantCount;
					} // lock (_expectedLock)
					dg.BeginGetAllMembers(OnDistributionGroupExpanded, dg);
				}
			}
			lock (_expectedLock)
			{
				// Contacts are counted before any is added so that the first ParticipantAdded is
				// compared against the full expected total.
				_expectedParticipantCount += sr.Contacts.Count;
			} // lock (_expectedLock)
			foreach (var contact in sr.Contacts)
			{
				_conversation.AddParticipant(contact);
			}
		}

		private void OnDistributionGroupExpanded(IAsyncResult ar)
		{
			DistributionGroup dg = (DistributionGroup)ar.AsyncState;
			ContactCollection cc = dg.EndGetAllMembers(ar);

			lock (_expectedLock)
			{
				// Takes back the placeholder added for this group and adds its real members.
				// Example: a group of 5 adds 4; an empty group adds -1.
				_expectedParticipantCount += cc.Count - 1;
			} // lock (_expectedLock)
			foreach (var contact in cc)
			{
				// Even if DistributionGroup.IsExpanded is true, caller might
				// not be in the group so we can't just call WaitHandle.Set
				// here.
				_conversation.AddParticipant(contact);
			}
		}

		private void OnLyncParticipantAdded(object sender,
			ParticipantCollectionChangedEventArgs e)
		{
			if (e.Participant.IsSelf)
			{
				// Even if we're automatically added to the conversation, we
				// don't need to wait for ourselves to be in the conversation
				// to know we can expand distribution groups and then wait for
				// the conversation to settle down.  Still, save the trouble of
				// defining a factor (i.e. assume participants might resist
				// being added to chats (as they very well might)) by just
				// ignoring adding ourselves to the chat.
				return;
			}

			Conversation c = sender as Conversation;
			if (c == null)
			{
				return;
			}
			InstantMessageModality im = c.Modalities[ModalityTypes.InstantMessage]
				as InstantMessageModality;
			if (im == null)
			{
				return;
			}

			lock (_expectedLock)
			{
				// The message goes out only when the count matches exactly. If a group member is
				// already present or was never added, the count stays off and no message is sent.
				if (_expectedParticipantCount != c.Participants.Count)
				{
					// Not all participants have been added yet or maybe we got
					// more participants than we bargained for.  Either way,
					// stop blindly transmitting before conversation joiners
					// have even opened their message windows and can receive.
					return;
				}
			} // lock (_expectedLock)

			if (im.CanInvoke(ModalityAction.SendInstantMessage))
			{
				// Unsubscribing before the send makes later joins unable to send the message a
				// second time.
				c.ParticipantAdded -=
					new EventHandler<ParticipantCollectionChangedEventArgs>(
					OnLyncParticipantAdded);
				Dictionary<InstantMessageContentType, string> dict =
					new Dictionary<InstantMessageContentType, string>();
				// HTML takes precedence. The plain-text body is used only when no HTML body was
				// given.
				if (String.IsNullOrEmpty(_htmlBody))
				{
					dict.Add(InstantMessageContentType.PlainText, _body);
				}
				else
				{
					dict.Add(InstantMessageContentType.Html, _htmlBody);
				}
				im.BeginSendMessage(dict, SendMessageCallback, im);
			}
		}

		private void SendMessageCallback(IAsyncResult ar)
		{
			InstantMessageModality im = (InstantMessageModality)ar.AsyncState;

			try
			{
				im.EndSendMessage(ar);
			}
			catch (LyncClientException ex)
			{
				Debug.Assert(ex == null, ex.ToString());
				// Nothing to be done here.
				// IIRC, LyncClientException is the only exception from Lync,
				// in which case the crash report isn't going to be updated, at
				// least not yet.
				return;
			}
			finally
			{
				// Runs whether the send succeeds or throws, so the Lync handlers are always
				// detached after one send attempt.
				ReleaseLync();
			}
		}

		private void ReleaseLync()
		{
			if (_lyncClient != null)
			{
				_lyncClient.ConversationManager.ConversationAdded -=
					new EventHandler<ConversationManagerEventArgs>(
					OnLyncConversationAdded);
				_lyncClient = null;
			}
			if (_conversation != null)
			{
				_conversation.ParticipantAdded -=
					new EventHandler<ParticipantCollectionChangedEventArgs>(
					OnLyncParticipantAdded);
				_conversation = null;
			}
		}

		private bool IsLyncException(SystemException ex)
		{
			return ex is NotImplementedException ||
				ex is ArgumentException ||
				ex is NullReferenceException ||
				ex is NotSupportedException ||
				ex is IndexOutOfRangeException ||
				ex is InvalidOperationException ||
				ex is TypeLoadException ||
				ex is TypeInitializationException ||
				ex is System.Runtime.InteropServices.InvalidComObjectException ||
				ex is InvalidCastException;
		}

		#endregion Lync methods
	}
}
