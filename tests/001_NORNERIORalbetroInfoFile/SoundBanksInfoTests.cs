/*
 * Reads an XML report into SoundBanksInfo through XmlSerializer and checks that attributes and
 * nested elements land on the platform, root path, streamed file and sound bank members. It then
 * removes one event, writes the object back, and reads the result again with the same serializer,
 * so one type mapping does all three passes.
 */
using System.IO;
using System.Xml.Serialization;
using NORNERIO.Ralbetro.InfoFile;
using NUnit.Framework;

namespace Tests.RalbetroInfoFile
{
    [TestFixture]
    public class SoundBanksInfoTests
    {
        /// <summary>
        /// One streamed file (Id 11) and one bank (Id 7) holding two events. Only the first event
        /// has MaxAttenuation, so the second shows the unset case. The bank names file 11 by Id
        /// alone.
        /// </summary>
        private const string Report =
            "<SoundBanksInfo Platform=\"PS4\" SchemaVersion=\"9\">" +
            "<RootPaths><ProjectRoot>C:\\snd</ProjectRoot></RootPaths>" +
            "<StreamedFiles><File Id=\"11\" Language=\"SFX\" RSX=\"true\"><ShortName>rain.wav</ShortName><Path>SFX\\rain.wem</Path></File></StreamedFiles>" +
            "<SoundBanks><SoundBank Id=\"7\" Language=\"SFX\"><ShortName>Weather</ShortName><Path>Weather.bnk</Path>" +
            "<IncludedEvents><Event Id=\"3\" Name=\"Play_Rain\" MaxAttenuation=\"40\" /><Event Id=\"4\" Name=\"Stop_Rain\" /></IncludedEvents>" +
            "<ReferencedStreamedFiles><File Id=\"11\" /></ReferencedStreamedFiles>" +
            "</SoundBank></SoundBanks></SoundBanksInfo>";

        [Test]
        public void Report_ReadsAndWritesBackThroughXmlSerializer()
        {
            var serializer = new XmlSerializer(typeof(SoundBanksInfo));
            var info = (SoundBanksInfo)serializer.Deserialize(new StringReader(Report));

            Assert.AreEqual(Platform.PS4, info.Platform);
            Assert.AreEqual("C:\\snd", info.RootPaths.ProjectRoot);
            Assert.AreEqual("rain.wav", info.StreamedFiles[0].ShortName);
            Assert.IsTrue(info.StreamedFiles[0].RSX);
            var bank = info.SoundBanks[0];
            Assert.AreEqual(7u, bank.Id);
            Assert.AreEqual("Weather.bnk", bank.Path);
            Assert.AreEqual(2, bank.IncludedEvents.Count);
            Assert.AreEqual("Play_Rain", bank.IncludedEvents[0].Name);
            Assert.AreEqual(40.0, bank.IncludedEvents[0].MaxAttenuation);
            // An event with no MaxAttenuation attribute reads back with its specified flag false.
            Assert.IsFalse(bank.IncludedEvents[1].__MaxAttenuationSpecified);
            Assert.AreEqual(11u, bank.ReferencedStreamedFiles[0].Id);

            // Removing by index takes the event out of the list that is written back.
            bank.IncludedEvents.Remove(0);
            // Writing to a string and parsing it again shows that the removal reached the
            // serialized form as well as the list in memory.
            var written = new StringWriter();
            serializer.Serialize(written, info);
            var again = (SoundBanksInfo)serializer.Deserialize(new StringReader(written.ToString()));
            Assert.AreEqual(1, again.SoundBanks[0].IncludedEvents.Count);
            Assert.AreEqual("Stop_Rain", again.SoundBanks[0].IncludedEvents[0].Name);
            Assert.AreEqual(Platform.PS4, again.Platform);
        }
    }
}
