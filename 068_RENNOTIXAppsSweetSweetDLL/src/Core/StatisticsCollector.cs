using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RENNOTIX.Apps.Sweet.SweetDLL.Core
{
    /// <summary>
    /// Counts the dialog items and words of conversations in a language (lines without text in it
    /// count with their default-language text), and how many of them have no recording.
    /// </summary>
    public class StatisticsCollector
    {
        public class Statistics
        {
            public int DialogItemCount;
            public int WordCount;
            public int DialogItemCountNotRecorded;
            public int WordCountNotRecorded;

            public void Add(DialogItemModel item, string languageCode, string languageName, string defaultLanguageCode)
            {
                string code = string.IsNullOrEmpty(item.ObtainTranslation(languageCode)) ? defaultLanguageCode : languageCode;
                int words = item.WordCount(code);
                DialogItemCount++;
                WordCount += words;
                if (item.ShouldHaveSoundFile && !item.IsRecorded(languageName))
                {
                    DialogItemCountNotRecorded++;
                    WordCountNotRecorded += words;
                }
            }
        }

        protected readonly List<ConversationModel> conversations;
        protected readonly string languageCode;
        protected readonly string languageName;
        protected readonly string defaultLanguageCode;

        public StatisticsCollector(IEnumerable<ConversationModel> conversations, string languageCode, string languageName, string defaultLanguageCode)
        {
            this.conversations = conversations.ToList();
            this.languageCode = languageCode;
            this.languageName = languageName;
            this.defaultLanguageCode = defaultLanguageCode;
        }

        public string LanguageName
        {
            get { return languageName; }
        }

        /// <summary>Counts on a worker thread (the recorded state is read from disk).</summary>
        public Task<Statistics> RunAsync()
        {
            return Task.Run(() => Collect());
        }

        protected Statistics Collect()
        {
            var statistics = new Statistics();
            foreach (var item in conversations.SelectMany(c => c.DialogItems).Where(i => i.HasTranslation()))
            {
                statistics.Add(item, languageCode, languageName, defaultLanguageCode);
            }
            return statistics;
        }
    }

    /// <summary>
    /// The same counts split by the actor (from the script's actor database) and character of each line.
    /// </summary>
    public class StatisticsCollectorPerActorAndCharacter : StatisticsCollector
    {
        private readonly ScriptModel script;

        public StatisticsCollectorPerActorAndCharacter(ScriptModel script, IEnumerable<ConversationModel> conversations, string languageCode, string languageName, string defaultLanguageCode)
            : base(conversations, languageCode, languageName, defaultLanguageCode)
        {
            this.script = script;
            PerActor = new SortedDictionary<string, SortedDictionary<string, Statistics>>();
        }

        public const string NoActor = "<no actor>";

        /// <summary>Actor name to character name to counts.</summary>
        public SortedDictionary<string, SortedDictionary<string, Statistics>> PerActor { get; private set; }

        public Statistics Total { get; private set; }

        public new Task RunAsync()
        {
            return Task.Run(() =>
            {
                Total = Collect();
                foreach (var item in conversations.SelectMany(c => c.DialogItems).Where(i => i.HasTranslation()))
                {
                    var actor = script.FindActorForCharacter(item.CharacterName);
                    string actorName = actor != null ? actor.Name : NoActor;
                    SortedDictionary<string, Statistics> perCharacter;
                    if (!PerActor.TryGetValue(actorName, out perCharacter))
                    {
                        perCharacter = new SortedDictionary<string, Statistics>();
                        PerActor[actorName] = perCharacter;
                    }
                    Statistics statistics;
                    string character = item.CharacterName ?? string.Empty;
                    if (!perCharacter.TryGetValue(character, out statistics))
                    {
                        statistics = new Statistics();
                        perCharacter[character] = statistics;
                    }
                    statistics.Add(item, languageCode, languageName, defaultLanguageCode);
                }
            });
        }
    }
}
