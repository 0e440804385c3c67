/*
 * Holds the per-take settings of one .xmdconfig file in memory and converts them between three
 * forms: an existing .xmdconfig XML file (LoadFromXMDConfig), the AnimCycleList XML that
 * xmdtool.exe dumps from an .XMD file (GenerateFromXDMDump), and the file written back by Save.
 * The batch tool loads or creates one instance, generates a second from the dump, merges the
 * second into the first with UpdateFrom, and saves only when that merge reports a change. Takes
 * are keyed by name without regard to case, so "Walk" and "walk" are one take. Failures in the
 * load, generate and save steps are printed and rethrown as XMDConfigBatchToolException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;

namespace XMDConfigBatchTool
{
    class XMDConfig
    {
        /// <summary>
        /// LoadFromXMDConfig rejects any version above 1, and Save writes whatever value this
        /// property holds.
        /// </summary>
        public int Version { get; internal set; }

        public SortedList<string, Take> Takes { get; internal set; }

        public XMDConfig()
        {
            this.Version = 1;
            // The case-insensitive comparer decides both which names count as duplicates and the
            // order in which Save writes the takes.
            this.Takes = new SortedList<string, Take>(StringComparer.InvariantCultureIgnoreCase);
        }

        #region Factory Methods

        // LoadFromXMDConfig
        // 
        public static XMDConfig LoadFromXMDConfig(string filename)
        {
            try
            {
                XMDConfig xmdConfig = new XMDConfig();

                // Load XMDConfig xml document
                XmlDocument document = new XmlDocument();
                using (var reader = XmlReader.Create(filename))
                {
                    document.Load(reader);
                }

                // Parse/parse document
                XmlElement rootElement = (XmlElement)document.SelectSingleNode("XMDConfig");
                // The root must be an XMDConfig element with a version attribute. If either is
                // missing, the null access throws and the catch below wraps the error.
                xmdConfig.Version = int.Parse(rootElement.Attributes["version"].Value);
                if (xmdConfig.Version > 1)
                {
                    // This exception is thrown inside the try, so it also passes through the catch
                    // below and reaches the caller as the inner exception of "LoadFromXMDConfig
                    // failed".
                    throw new XMDConfigBatchToolException("XMDConfig: Unsupported version '" + xmdConfig.Version + "' in file " + filename);
                }

                XmlNodeList takeNodes = rootElement.SelectNodes("Take[@name]");
                foreach (XmlNode takeNode in takeNodes)
                {
                    Take t = Take.CreateFromTakeNode(takeNode);
                    // Only Take elements that have a name attribute are read. A later take whose
                    // name matches an earlier one, ignoring case, replaces the earlier one.
                    xmdConfig.Takes[t.Name] = t;
                }

                return xmdConfig;
            }
            catch (Exception ex)
            {
                Utility.ConsoleWriteColoredLine("Failed to parse XMDConfig file: " + filename, ConsoleColor.Red);
                Utility.ConsoleWriteColoredLine(ex.Message, ConsoleColor.Red);
                throw new XMDConfigBatchToolException("LoadFromXMDConfig failed", ex);
            }
        }

        // GenerateFromXDMDump
        //
        public static XMDConfig GenerateFromXDMDump(XmlDocument document, RunOptions options)
        {
            try
            {

                XMDConfig xmdConfig = new XMDConfig();

                // The dump must have an AnimCycleList root. Each AnimCycleInfo element with a name
                // becomes one take that carries the settings from the run options.
                XmlElement rootElement = (XmlElement)document.SelectSingleNode("AnimCycleList");
                XmlNodeList cycleInfoNodes = rootElement.SelectNodes("AnimCycleInfo[@name]");
                foreach (XmlNode cycleInfoNode in cycleInfoNodes)
                {
                    // If the fps option is unspecified (0), then we employ the frames/sec of the first AnimCycleInfo that has an fps atribute.
                    float nFPS;
                    // The fallback writes into the shared RunOptions object, so once an fps value
                    // is found it stays for every later cycle and every later file in the run.
                    // Example: with FramesPerSecond at 0, a first cycle without fps gets 0, a
                    // second cycle with fps="30" sets 30, and every cycle after it gets 30. With
                    // options from CommandLineParser.Parse, FramesPerSecond is already positive,
                    // so this branch is not taken.
                    if (options.FramesPerSecond == 0 &&
                        cycleInfoNode.Attributes["fps"] != null &&
                        float.TryParse(cycleInfoNode.Attributes["fps"].Value, out nFPS))
                    {
                        options.FramesPerSecond = nFPS;
                    }

                    Take t = new Take
                        {
                            Name = cycleInfoNode.Attributes["name"].Value,

                            Format = options.Format,
                            CompressionTolerance = options.CompressionTolerance,
                            TrajectoryTolerance = options.TrajectoryTolerance,
                            FramesPerSecond = options.FramesPerSecond,
                            ChannelConfiguration = options.ChannelConfiguration,
                            StaticHandAnimation = options.StaticHandAnimation,
                            ExcludeFingertipAnimation = options.ExcludeFingertipAnimation
                        };

                    // Cycles whose names are equal when case is ignored collapse into the last
                    // one.
                    xmdConfig.Takes[t.Name] = t;
                }

                return xmdConfig;
            }
            catch (Exception ex)
            {
                Utility.ConsoleWriteColoredLine("Failed to parse XMD dump: " + ex.Message, ConsoleColor.Red);
                throw new XMDConfigBatchToolException("GenerateFromXDMDump failed", ex);
            }
        }
        #endregion

        #region Editor

        // UpdateFrom 
        // 
        // Adds non existent takes and overwrites exisiting takes if bOverwrite is set.
        // 
        public bool UpdateFrom(XMDConfig config, bool bOverwrite)
        {
            // The merged set is built only from the takes in config, so takes that exist here but
            // not in config are dropped.
            var updateTakesList = new SortedList<string, Take>(
                StringComparer.InvariantCultureIgnoreCase);
            bool bDirty = false;

            foreach (var take in config.Takes.Values)
            {
                // Without overwrite, an existing take keeps its stored settings even when the run
                // options differ.
                if (!bOverwrite && this.Takes.ContainsKey(take.Name))
                {
                    // Existing configuration and no overwrite flag, retain
                    // existing take.
                    updateTakesList[take.Name] = this.Takes[take.Name];
                    continue;
                }

                // Either new take or overwriting existing take
                updateTakesList[take.Name] = take.Clone();
                // New and overwritten takes are cloned, so this config shares no Take objects with
                // config. With overwrite, every incoming take marks the result dirty, even when
                // its values are unchanged.
                bDirty = true;
            }

            // The count comparison catches takes that were only removed. Example: stored takes A,
            // B and X merged with incoming A and B without overwrite give A and B. Nothing is new,
            // but 2 differs from 3, so the result is dirty and X is dropped.
            bDirty = bDirty || (updateTakesList.Count != this.Takes.Count);

            if (bDirty)
            {
                // When nothing changed, Takes is left as it was and the method returns false, so
                // the caller can skip writing the file.
                this.Takes = updateTakesList;
            }

            return bDirty;
        }

        // Save
        // 
        public void Save(string filename)
        {
            try
            {
                // Generate XML document
                XmlDocument document = new XmlDocument();

                XmlElement rootElement = (XmlElement)document.AppendChild(document.CreateElement("XMDConfig"));
                rootElement.SetAttribute("version", Version.ToString());

                // Write all the takes
                foreach (var take in Takes.Values)
                {
                    // Takes are written in sorted-list order, that is by name ignoring case, so
                    // the output order does not depend on the order in which takes were added.
                    rootElement.AppendChild(take.CreateXmlNode(document));
                }
                var xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;

                // XmlWriter.Create creates or replaces the file at filename. The writer is
                // disposed inside the using block, so the file is complete when Save returns.
                using (var xmlWriter = XmlWriter.Create(filename, xmlWriterSettings))
                {
                    document.Save(xmlWriter);
                }
            }
            catch (Exception ex)
            {
                Utility.ConsoleWriteColoredLine("Failed to write XMLConfig: " + ex.Message, ConsoleColor.Red);
                throw new XMDConfigBatchToolException("Save failed", ex);
            }
        }
        #endregion

        #region Take class
        // Take
        public class Take
        {
            /// <summary>
            /// Name is the key in XMDConfig.Takes. The other seven properties are the settings that
            /// CreateXmlNode writes as child elements and CreateFromTakeNode reads back.
            /// </summary>
            public string Name { get; set; }
            public string Format { get; set; }
            public float CompressionTolerance { get; set; }
            public float TrajectoryTolerance { get; set; }
            public float FramesPerSecond { get; set; }
            public string ChannelConfiguration { get; set; }
            public bool StaticHandAnimation { get; set; }
            public bool ExcludeFingertipAnimation { get; set; }

            // CreateFromTakeNode
            //
            public static Take CreateFromTakeNode(XmlNode takeNode)
            {
                // Name, Format and both tolerances are required: a missing element makes
                // SelectSingleNode return null, the access throws, and LoadFromXMDConfig reports
                // and wraps the error. The other four settings fall back to 25 fps, "ignore",
                // false and false. Which Parse overload runs is decided by the type of the default
                // value.
                Take t = new Take
                {
                    Name = takeNode.Attributes["name"].Value,
                    Format = takeNode.SelectSingleNode("Format[@value]").Attributes["value"].Value,

                    CompressionTolerance = float.Parse(takeNode.SelectSingleNode("CompressionTolerance[@value]").Attributes["value"].Value),
                    TrajectoryTolerance = float.Parse(takeNode.SelectSingleNode("TrajectoryTolerance[@value]").Attributes["value"].Value),

                    // Optional attributes
                    FramesPerSecond = Parse(takeNode, "FramesPerSecond", 25.0f),
                    ChannelConfiguration = Parse(takeNode, "ChannelConfiguration", "ignore"),
                    StaticHandAnimation = Parse(takeNode, "StaticHandAnimation", false),
                    ExcludeFingertipAnimation = Parse(takeNode, "ExcludeFingertipAnimation", false)
                };

                return t;
            }

            // CreateXmlNode
            public XmlElement CreateXmlNode(XmlDocument document)
            {
                // Name goes in an attribute and each setting goes in a child element with a value
                // attribute, the same shape that CreateFromTakeNode reads with its "[@value]"
                // queries. Booleans are written as "True" or "False", which bool.Parse reads back.
                // Floats are formatted with the thread culture, which Main sets to invariant.
                XmlElement takeNode = document.CreateElement("Take");

                // As xml attribute
                takeNode.SetAttribute("name", Name);

                // As child nodes
                ((XmlElement)takeNode.AppendChild(document.CreateElement("Format"))).SetAttribute("value", Format);
                ((XmlElement)takeNode.AppendChild(document.CreateElement("CompressionTolerance"))).SetAttribute("value", CompressionTolerance.ToString());
                ((XmlElement)takeNode.AppendChild(document.CreateElement("TrajectoryTolerance"))).SetAttribute("value", TrajectoryTolerance.ToString());
                ((XmlElement)takeNode.AppendChild(document.CreateElement("FramesPerSecond"))).SetAttribute("value", FramesPerSecond.ToString());
                ((XmlElement)takeNode.AppendChild(document.CreateElement("ChannelConfiguration"))).SetAttribute("value", ChannelConfiguration);
                ((XmlElement)takeNode.AppendChild(document.CreateElement("StaticHandAnimation"))).SetAttribute("value", StaticHandAnimation.ToString());
                ((XmlElement)takeNode.AppendChild(document.CreateElement("ExcludeFingertipAnimation"))).SetAttribute("value", ExcludeFingertipAnimation.ToString());

                return takeNode;
            }

            // Clone
            public Take Clone()
            {
                // Every property is copied. The strings are immutable, so the copy shares no
                // mutable state with the source.
                Take t = new Take
                {
                    Name = this.Name,
                    Format = this.Format,
                    CompressionTolerance = this.CompressionTolerance,
                    TrajectoryTolerance = this.TrajectoryTolerance,
                    FramesPerSecond = this.FramesPerSecond,
                    ChannelConfiguration = this.ChannelConfiguration,
                    StaticHandAnimation = this.StaticHandAnimation,
                    ExcludeFingertipAnimation = this.ExcludeFingertipAnimation
                };

                return t;
            }

            #region Support functions

            // Parse (float variant)
            //
            static float Parse(XmlNode takeNode, string valueName, float defaultValue)
            {
                // The query needs an element named valueName that has a value attribute. An
                // element without that attribute counts as missing and yields the default, while a
                // present but malformed value makes float.Parse throw.
                XmlNode takeAttributeNode = takeNode.SelectSingleNode(valueName + "[@value]");

                if (takeAttributeNode == null)
                    return defaultValue;

                return float.Parse(takeAttributeNode.Attributes["value"].Value);
            }

            // Parse (bool variant)
            //
            static bool Parse(XmlNode takeNode, string valueName, bool defaultValue)
            {
                // Uses the same lookup as the float variant. bool.Parse accepts "True" or "False"
                // in any case, as written by CreateXmlNode.
                XmlNode takeAttributeNode = takeNode.SelectSingleNode(valueName + "[@value]");

                if (takeAttributeNode == null)
                    return defaultValue;

                return bool.Parse(takeAttributeNode.Attributes["value"].Value);
            }

            // Parse (string variant)
            //
            static string Parse(XmlNode takeNode, string valueName, string defaultValue)
            {
                // The value is returned as stored and is not checked against the channel
                // configuration values that CommandLineParser allows.
                XmlNode takeAttributeNode = takeNode.SelectSingleNode(valueName + "[@value]");

                if (takeAttributeNode == null )
                    return defaultValue;

                return takeAttributeNode.Attributes["value"].Value;
            }

            #endregion
        }
        #endregion
    }
}
