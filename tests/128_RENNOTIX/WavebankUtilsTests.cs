/*
 * Checks two sound-pipeline helpers. The first test checks which dialogue wav paths count as
 * localizable or translated, and how a locale redirects an English dialogue path to another
 * language folder. The second checks that cloning wave bank pack parameters copies every setting
 * but starts the clone with an empty file list. The tests share no state.
 */
using NUnit.Framework;
using RENNOTIX.Editor.SoundServices;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Packers.Utility;

namespace Tests.SoundServices
{
	[TestFixture]
	public class WavebankUtilsTests
	{
		[Test]
		public void DialogueWavs_AreLocalizableOnlyInEnglish_AndMapToTheLocaleFolder()
		{
			var english = new ResourceID("assembly:/Sound/Localization/Dialogue/english/Act1/line01.wav");
			var german = new ResourceID("assembly:/Sound/Localization/Dialogue/German/Act1/line01.wav");
			var music = new ResourceID("assembly:/Sound/Music/theme.wav");

			Assert.IsTrue(WavebankUtils.IsLocalizable(english));
			Assert.IsFalse(WavebankUtils.IsLocalizable(german));
			Assert.IsFalse(WavebankUtils.IsLocalizable(music));
			// IsTranslated is not the inverse of IsLocalizable: the music path fails both checks.
			Assert.IsTrue(WavebankUtils.IsTranslated(german));
			Assert.IsFalse(WavebankUtils.IsTranslated(english));
			Assert.IsFalse(WavebankUtils.IsTranslated(music));

			// The asserted path has the DisplayName "German" in place of "english", not the code
			// "de".
			var locale = new LocaleInfo("de") { DisplayName = "German" };
			Assert.AreEqual(german, WavebankUtils.GetLocalizedSoundPath(english, locale));
			// AreSame rather than AreEqual: a non-dialogue path comes back as the very same
			// instance.
			Assert.AreSame(music, WavebankUtils.GetLocalizedSoundPath(music, locale));
		}

		[Test]
		public void CloneExceptFiles_KeepsSettings_AndFilesAddedToTheCloneStayOutOfTheOriginal()
		{
			var parameters = new WaveBankPackParameters { LoadType = WaveBankLoadType.WAVEBANK_STREAM, Format = WaveBankFormat.WAVEBANK_FORMAT_COMPRESSED, Quality = 70, PackInterleaved = true };
			parameters.AddFile(new ResourceID("assembly:/Sound/a.wav"), 2);

			var clone = parameters.CloneExceptFiles();
			clone.AddFile(new ResourceID("assembly:/Sound/b.wav"), 5);

			Assert.AreEqual(WaveBankLoadType.WAVEBANK_STREAM, clone.LoadType);
			Assert.AreEqual(WaveBankFormat.WAVEBANK_FORMAT_COMPRESSED, clone.Format);
			Assert.AreEqual(70, clone.Quality);
			Assert.IsTrue(clone.PackInterleaved);
			// The clone holds only b.wav with its limit of 5, and the original keeps only a.wav
			// with 2, so neither the file list nor its parallel limit list is shared.
			Assert.AreEqual(new[] { new ResourceID("assembly:/Sound/b.wav") }, clone.Files);
			Assert.AreEqual(new[] { 5 }, clone.RepeatCountLimits);
			Assert.AreEqual(new[] { new ResourceID("assembly:/Sound/a.wav") }, parameters.Files);
			Assert.AreEqual(new[] { 2 }, parameters.RepeatCountLimits);
		}
	}
}
