using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using System;
namespace RENNOTIX.Apps.Sweet.SweetDLL.Logan
{
    public static class LoganUtils
    {
        /// <summary>
        /// Checks if conversation contains any valid Logan Paths in it.
        /// </summary>
        [Obsolete("Logan path is obsolete, please use UniqueIDHumanReadable")]
        public static bool ConversationContainsSomeValidLoganPath(ConversationModel conversation)
        {
            if (conversation == null) return false;
            for (int i = 0; i < conversation.DialogItemCount; ++i)
            {
                var dialog = conversation[i];
                if (HasValidLoganPath(dialog)) return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if given DialogItemModel contains a valid LoganPath
        /// </summary>
        /// <param name="dialog">The DialogItemModel we want to check if it contains a valid Logan Path</param>
        /// <returns>`True` if it contains a valid Logan Path</returns>
        [Obsolete("Logan path is obsolete, please use UniqueIDHumanReadable")]
        private static bool HasValidLoganPath(DialogItemModel dialog)
        {
            // A dialog counts as valid when its UniqueHumanReadableId is neither null nor empty.
            return !string.IsNullOrEmpty(dialog.UniqueHumanReadableId);
        }
    }
}
