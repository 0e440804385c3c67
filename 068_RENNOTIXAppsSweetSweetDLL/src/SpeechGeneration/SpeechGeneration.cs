/*
 * Turns each dialog line of a conversation that needs a sound file into a wave file, spoken by the
 * installed voice assigned to that line's character. GenerateSpeech picks the target path for each
 * line, looks up the character's VoiceSettings, confirms through GetVoices that the voice is
 * installed, then writes the file. Most problems are added to the caller's ErrorList instead of
 * being thrown, so one failing line does not stop the remaining lines.
 */
using RENNOTIX.Apps.Sweet.SweetDLL.Core;
using System.Collections.Generic;
using System.Speech.Synthesis;
using System;
using System.IO;
using System.Collections;
using System.Linq;
using RENNOTIX.Tools.G2Utility;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace RENNOTIX.Apps.Sweet.SweetDLL.SpeechGeneration {
    public class SpeechGeneration {
        /// <summary>
        /// Lazy iterator: the synthesizer is created when enumeration starts and disposed when it
        /// finishes or is abandoned, as Any does after its first match.
        /// </summary>
        public static IEnumerable<VoiceInfo> GetVoices() {
            using (var synth = new SpeechSynthesizer()) {
                foreach (var voiceMeta in synth.GetInstalledVoices()) {
                    yield return voiceMeta.VoiceInfo;
                }
            }
        }

        /// <summary>
        /// Returns true only when issues is empty afterwards, so issues already in the list on
        /// entry also make it return false.
        /// </summary>
        public static bool GenerateSpeech(ScriptModel script, ConversationModel conversation, IDictionary<string, VoiceSettings> voiceSettingsPerCharacter, string outputFolderOrNull, ErrorList issues) {
            foreach (var line in conversation.DialogItems) {
                if (line.ShouldHaveSoundFile) {
                    string fileName;
                    if (outputFolderOrNull != null) {
                        fileName = Path.Combine(outputFolderOrNull, line.SoundFile);
                        if (!Path.HasExtension(fileName)) {
                            // If no extension is given, we assume that the .wav
                            // extension is desired.
                            fileName += ".wav";
                        }
                    } else {
                        // With no output folder, the line's own path for the parent script's
                        // default language is used, and that file is checked out and replaced in
                        // place below.
                        fileName = line.GetSoundFileFullPath(script.SupportedLanguages[conversation.ParentScript.DefaultLanguageCode]);
                    }
                    using (var synth = new SpeechSynthesizer()) {
                        try {
                            var character = line.CharacterName;
                            // A character without an entry in voiceSettingsPerCharacter is reported
                            // as an issue for this line, and the line is skipped.
                            VoiceSettings characterSettings;
                            if (!voiceSettingsPerCharacter.TryGetValue(character, out characterSettings)) {
                                issues.Add(string.Format("No voice settings are defined for '{0}'.", character));
                                // The continue leaves the using block, which disposes this line's
                                // synthesizer before the next line starts.
                                continue;
                            }
                            var desiredVoiceName = characterSettings.Voice;
                            if (GetVoices().Any(info => info.Name == desiredVoiceName) == false) {
                                issues.Add(string.Format("The voice requested for '{0}' is not installed on this machine.", character));
                            } else {
                                if (outputFolderOrNull == null) {
                                    // A failed checkout is reported, but the delete and write
                                    // still go ahead; the write may then fail with one of the
                                    // caught exceptions.
                                    var success = FileManager.CheckoutFile(fileName);
                                    if (!success) {
                                        issues.Add(string.Format("Unable to checkout {0}:\n\t{1}", fileName, string.Join("\n", FileManager.Errors())));
                                    }
                                    if (File.Exists(fileName)) {
                                        File.Delete(fileName);
                                    }
                                }
                                var phrase = line.ObtainStrippedTranslation(script.DefaultLanguageCode);
                                synth.SetOutputToWaveFile(fileName);
                                synth.SelectVoice(voiceSettingsPerCharacter[character].Voice);
                                // SpeechSynthesizer.Rate accepts -10 to 10; a Speed outside that
                                // range throws ArgumentOutOfRangeException, which neither catch
                                // handles.
                                synth.Rate = voiceSettingsPerCharacter[character].Speed;
                                synth.Speak(phrase);
                            }
                        } catch (IOException exc) {
                            issues.Add(string.Format("Unable to write to {0}:\n\t{1}", fileName, exc.Message));
                        } catch (UnauthorizedAccessException exc) {
                            issues.Add(string.Format("Unable to write to {0}:\n\t{1}\n\tDelete this file manually, and try again.", fileName, exc.Message));
                        }
                    }
                }
            }
            return issues.IsEmpty();
        }
        /// <summary>
        /// Voice name and rate for one character; both are set only through the constructor, which
        /// defaults to an empty name and a rate of 0.
        /// </summary>
        public class VoiceSettings {
            public VoiceSettings(string voice = "", Int32 speed = 0) {
                this.Speed = speed;
                this.Voice = voice;
            }
            public Int32 Speed { get; private set; }
            public string Voice { get; private set; }
        }
    }
}
