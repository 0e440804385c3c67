/*
 * Holds one chain of scene upgraders, built once in the static constructor, and applies it to a
 * scene document. Upgrade walks from the head through each Successor. Every link reads the current
 * Version, may rewrite the document and writes back the version it returns. The shown upgraders
 * act only when Version equals their prevVersion, so one pass can carry a scene forward through
 * each later step.
 */
using RENNOTIX.Tools.Base;

namespace RENNOTIX.Tools.EntityModel
{
    public static class SceneVersionManager
    {
        static SceneVersionManager()
        {
            // The chain is built backwards. The tail is created first with a null successor and
            // each new link wraps the previous one, so the final assignment is the head and links
            // run in the reverse order of these lines.
            SceneUpgrader upgrader = new SceneVersion127Upgrader(null /* we have to terminate the chain somehow */);
            upgrader = new SceneVersion126Upgrader(upgrader);
            upgrader = new SceneVersion125Upgrader(upgrader);
            upgrader = new SceneVersion124Upgrader(upgrader);
            // These links take the two version numbers they sit between. A newer step has to be
            // created before this first line and passed as the successor of the 127 link, because
            // the first link created is the tail.
            upgrader = new SimpleSceneVersionUpgrader(upgrader, 122, 123);
            upgrader = new SimpleSceneVersionUpgrader(upgrader, 121, 122);
            upgrader = new SceneVersion121Upgrader(upgrader);
            upgrader = new SceneVersion120Upgrader(upgrader);
            upgrader = new SceneVersion119Upgrader(upgrader);
            upgrader = new SceneVersion118Upgrader(upgrader);
            upgrader = new SimpleSceneVersionUpgrader(upgrader, 116, 117);
            upgrader = new SceneVersion116Upgrader(upgrader);
            upgrader = new SceneVersion115Upgrader(upgrader);
            upgrader = new SimpleSceneVersionUpgrader(upgrader, 113, 114);
            upgrader = new SceneVersion113Upgrader(upgrader);
            upgrader = new SceneVersion112Upgrader(upgrader);
            upgrader = new SceneVersion111Upgrader(upgrader);
            upgrader = new SceneVersion110Upgrader(upgrader);
            upgrader = new SceneVersion109Upgrader(upgrader);
            upgrader = new SceneVersion108Upgrader(upgrader);
            upgrader = new SceneVersion107Upgrader(upgrader);
            upgrader = new SceneVersion106Upgrader(upgrader);
            upgrader = new SceneVersion105Upgrader(upgrader);
            upgrader = new SceneVersion104Upgrader(upgrader);
            upgrader = new SceneVersion103Upgrader(upgrader);
            upgrader = new SceneVersion102Upgrader(upgrader);
            upgrader = new SceneVersion101Upgrader(upgrader);
            // Example with the shown links: a document at 100 is passed over by the 100 link,
            // which acts only on 99. The 101, 102 and 103 links walked after it then raise it to
            // 101, 102 and 103, each seeing the version the previous link wrote.
            upgrader = new SceneVersion100Upgrader(upgrader);
            upgrader = new SceneVersion99Upgrader(upgrader);
            upgrader = new SceneVersion98Upgrader(upgrader);
            upgrader = new SceneVersion97Upgrader(upgrader);
            upgrader = new SceneVersion96Upgrader(upgrader);
            upgrader = new SceneVersion95Upgrader(upgrader);
            upgrader = new SceneVersion94Upgrader(upgrader);
            upgrader = new SceneVersion93Upgrader(upgrader);
            upgrader = new SceneVersion92Upgrader(upgrader);
            upgrader = new SceneVersion91Upgrader(upgrader);
            upgrader = new SceneVersion90Upgrader(upgrader);
            upgrader = new SceneVersion89Upgrader(upgrader);
            upgrader = new SceneVersion88Upgrader(upgrader);
            upgrader = new SceneVersion87Upgrader(upgrader);
            upgrader = new SceneVersion86Upgrader(upgrader);
            upgrader = new SceneVersion85Upgrader(upgrader);
            upgrader = new SceneVersion84Upgrader(upgrader);
            upgrader = new SceneVersion83Upgrader(upgrader);
            upgrader = new SceneVersion82Upgrader(upgrader);
            upgrader = new SceneVersion81Upgrader(upgrader);
            upgrader = new SceneVersion80Upgrader(upgrader);
            upgrader = new SceneVersion79Upgrader(upgrader);
            upgrader = new SceneVersion78Upgrader(upgrader);
            upgrader = new SceneVersion77Upgrader(upgrader);
            upgrader = new SceneVersion76Upgrader(upgrader);
            upgrader = new SceneVersion75Upgrader(upgrader);
            upgrader = new SceneVersion74Upgrader(upgrader);
            upgrader = new SceneVersion73Upgrader(upgrader);
            upgrader = new SceneVersion72Upgrader(upgrader);
            upgrader = new SceneVersion71Upgrader(upgrader);
            upgrader = new SceneVersion70Upgrader(upgrader);
            upgrader = new SceneVersion69Upgrader(upgrader);
            upgrader = new SceneVersion68Upgrader(upgrader);
            upgrader = new SceneVersion67Upgrader(upgrader);
            upgrader = new SceneVersion66Upgrader(upgrader);
            upgrader = new SceneVersion65Upgrader(upgrader);
            upgrader = new SceneVersion64Upgrader(upgrader);
            upgrader = new SceneVersion63Upgrader(upgrader);
            upgrader = new SceneVersion62Upgrader(upgrader);
            upgrader = new SceneVersion61Upgrader(upgrader);
            upgrader = new SceneVersion60Upgrader(upgrader);
            upgrader = new SceneVersion59Upgrader(upgrader);
            upgrader = new SceneVersion58Upgrader(upgrader);
            upgrader = new SceneVersion57Upgrader(upgrader);
            upgrader = new SceneVersion56Upgrader(upgrader);
            upgrader = new SceneVersion55Upgrader(upgrader);
            upgrader = new SceneVersion54Upgrader(upgrader);
            upgrader = new SceneVersion53Upgrader(upgrader);
            upgrader = new SceneVersion52Upgrader(upgrader);
            upgrader = new SceneVersion51Upgrader(upgrader);
            upgrader = new SceneVersion50Upgrader(upgrader);
            upgrader = new SceneVersion49Upgrader(upgrader);
            upgrader = new SceneVersion48Upgrader(upgrader);
            upgrader = new SceneVersion47Upgrader(upgrader);
            upgrader = new SceneVersion46Upgrader(upgrader);
            upgrader = new SceneVersion45Upgrader(upgrader);
            upgrader = new SceneVersion44Upgrader(upgrader);
            upgrader = new SceneVersion43Upgrader(upgrader);
            upgrader = new SceneVersion42Upgrader(upgrader);
            upgrader = new SceneVersion41Upgrader(upgrader);
            // The head is the link for the oldest version, which is the last one created.
            upgradeChain = upgrader;
        }

        public static void Upgrade(System.Xml.XmlDocument doc)
        {
            // There is only one pass, so a link placed before the one that produces its
            // prevVersion would not act on that document. If the 101 link returns 100 because
            // GUIDs remain, the shown 102 and 103 links also find no match.
            for (SceneUpgrader u = upgradeChain; u != null; u = u.Successor)
            {
                u.Upgrade(doc);
            }
        }

        /// <summary>
        /// Shared by every caller, built once and never replaced.
        /// </summary>
        private readonly static SceneUpgrader upgradeChain;
    }
}
