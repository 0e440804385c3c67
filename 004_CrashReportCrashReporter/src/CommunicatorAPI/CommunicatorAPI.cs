/*
 * Declares the COM interop types used to drive an instant-messaging client's automation interface:
 * a conversation-type enum, a window-created event delegate, and two interfaces that extend base
 * messenger interfaces. Each type carries TypeIdentifier, and the interfaces carry Guid and
 * ComImport, so the runtime matches them to the registered type library by identity instead of by
 * this assembly.
 */
#pragma warning disable 1591

namespace CommunicatorAPI
{

    using System.Runtime.InteropServices;

    [TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.CONVERSATION_TYPE")]
    public enum CONVERSATION_TYPE
    {
        /// <summary>
        /// Each value is a distinct power of two and occupies its own bit.
        /// </summary>
        CONVERSATION_TYPE_IM = 1,
        CONVERSATION_TYPE_PHONE = 2,
        CONVERSATION_TYPE_LIVEMEETING = 4,
        CONVERSATION_TYPE_AUDIO = 8,
        CONVERSATION_TYPE_VIDEO = 16,
        CONVERSATION_TYPE_PSTN = 32,
    }

    [TypeIdentifier("2b317e1d-50e5-4f5e-a3a4-fb85206eda48", "CommunicatorAPI.DMessengerEvents_OnIMWindowCreatedEventHandler")]
    public delegate void DMessengerEvents_OnIMWindowCreatedEventHandler([In] [MarshalAs(UnmanagedType.IDispatch)] object pIMWindow);

    [Guid("DA0635E8-09AF-480C-88B2-AA9FA1D9DB27")]
    [ComImport]
    [TypeIdentifier]
    public interface IMessengerAdvanced : IMessenger3
    {

        /// <summary>
        /// The new modifier hides the inherited StartConversation, so calls through this interface
        /// use this DispId. Every optional argument is marshalled as a VARIANT.
        /// </summary>
        [DispId(0x60050000)]
        [return: MarshalAs(UnmanagedType.Struct)]
        new object StartConversation([In] CONVERSATION_TYPE ConversationType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vParticipants, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vContextualData, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vSubject, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vConversationIndex, [In][Optional][MarshalAs(UnmanagedType.Struct)] object vConversationData);
    }

    [Guid("7C613A61-0633-4C69-AFF0-5BA9F1D28887")]
    [TypeIdentifier]
    [ComImport]
    public interface IMessengerConversationWndAdvanced : IMessengerConversationWnd
    {

        /// <summary>
        /// The message is marshalled as a BSTR.
        /// </summary>
        [DispId(0x60030000)]
        void SendText([In][MarshalAs(UnmanagedType.BStr)] string bstrTextMessage);

        /// <summary>
        /// This is a read-only property that exposes the conversation window's native handle as an
        /// int.
        /// </summary>
        [DispId(0x800)]
        int HWND { [DispId(0x800)]get; }
    }

}
