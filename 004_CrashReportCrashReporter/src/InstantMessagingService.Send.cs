using System;
using System.Runtime.InteropServices;
using CommunicatorAPI;
using Eidos.BaseDotnetExtentions;
using Microsoft.Lync.Model;

namespace CrashReport.CrashReporter
{
	internal partial class InstantMessagingService
	{
		/// <summary>
		/// Opens an instant-message conversation with the address and sends the body (the HTML
		/// body when one is given) once it is open: through Lync when a Lync client runs, else
		/// through Office Communicator.
		/// </summary>
		public void SendMessage(string address, string title, string body, string htmlBody)
		{
			_address = address;
			_body = body;
			_htmlBody = htmlBody;

			try
			{
				_lyncClient = LyncClient.GetClient();
				_lyncClient.ConversationManager.ConversationAdded += OnLyncConversationAdded;
				// OnLyncConversationAdded goes on from here once the client reports the conversation.
				_conversation = _lyncClient.ConversationManager.AddConversation();
				return;
			}
			catch (LyncClientException ex)
			{
				this.Log().Info("Lync is not available ({0}); trying Communicator", ex.Message);
				ReleaseLync();
			}
			catch (SystemException ex)
			{
				if (!IsLyncException(ex))
				{
					throw;
				}
				this.Log().Info("Lync is not available ({0}); trying Communicator", ex.Message);
				ReleaseLync();
			}

			try
			{
				_messenger = new Messenger();
				_messengerAdvanced = (IMessengerAdvanced)_messenger;
				_messenger.OnIMWindowCreated += OnMessengerWindowCreated;
				lock (_hwndLock)
				{
					// The window handle identifies the conversation window in OnMessengerWindowCreated.
					object hwnd = _messengerAdvanced.StartConversation(CONVERSATION_TYPE.CONVERSATION_TYPE_IM, new object[] { address }, null, title, "1", null);
					_conversationHwnd = Convert.ToInt64(hwnd);
				}
			}
			catch (Exception ex)
			{
				if (!(ex is COMException) && !(ex is InvalidCastException))
				{
					throw;
				}
				this.Log().Warn("Could not send instant message to '{0}': {1}", address, ex.Message);
				ReleaseMessenger();
			}
		}

		private void ReleaseMessenger()
		{
			if (_messenger != null)
			{
				_messenger.OnIMWindowCreated -= OnMessengerWindowCreated;
				_messenger = null;
			}
			_messengerAdvanced = null;
		}
	}
}
