/*
 * Describes, as fixed tables, the platforms and build configurations this program can package and
 * the files each combination copies. PlatformInfo and ConfigInfo values pair an argument name with
 * output folder names. The string arrays list file search patterns. buildInfos joins one platform,
 * one config, a config folder path, an output file list and a tool file list into each of its
 * twelve entries: four for PC, four for Durango and four for Orbis. Arguments gathers the options
 * of one run together with the BuildInfo entries taken from that table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CreateSushiBuild
{
    public sealed partial class Program
    {
        /// <summary>
        /// Describes one target platform: the name it is selected by, the name of its output
        /// folder, the extension of its resource packages and the name of its user ini template
        /// file.
        /// </summary>
        class PlatformInfo
        {
            public String argumentName;
            public String outFolderName;
            public String resourceExtName;
            public String iniTemplate;
        }
        /// <summary>
        /// All three platforms share the rpkg extension, so they differ only in argument name,
        /// output folder and ini template. PC writes to x64, while each console folder has the same
        /// name as its argument.
        /// </summary>
        private static readonly PlatformInfo PI_PC = new PlatformInfo { argumentName = "pc", outFolderName = "x64", resourceExtName = "rpkg", iniTemplate = @"win32_template_user.ini" };
        private static readonly PlatformInfo PI_Durango = new PlatformInfo { argumentName = "durango", outFolderName = "durango", resourceExtName = "rpkg", iniTemplate = @"durango_template_user.ini" };
        private static readonly PlatformInfo PI_Orbis = new PlatformInfo { argumentName = "orbis", outFolderName = "orbis", resourceExtName = "rpkg", iniTemplate = @"orbis_template_user.ini" };

        /// <summary>
        /// Pairs a config's argument name with the name of the folder it is written to below the
        /// destination path.
        /// </summary>
        class ConfigInfo
        {
            public String argumentName;
            public String destOutFolderName;
        }
        /// <summary>
        /// Each PC config has its own destination folder, named after the config with a leading
        /// capital, so PC configs requested together do not overwrite each other.
        /// </summary>
        private static readonly ConfigInfo CI_Debug = new ConfigInfo { argumentName = "debug", destOutFolderName = "Debug" };
        private static readonly ConfigInfo CI_Release = new ConfigInfo { argumentName = "release", destOutFolderName = "Release" };
        private static readonly ConfigInfo CI_GameRelease = new ConfigInfo { argumentName = "gamerelease", destOutFolderName = "GameRelease" };
        private static readonly ConfigInfo CI_Retail = new ConfigInfo { argumentName = "retail", destOutFolderName = "Retail" };
        /// <summary>
        /// Console configs all use ".", so every console config writes into the destpath root. When
        /// several console configs are requested, the later one overwrites the earlier one's files.
        /// </summary>
        private static readonly ConfigInfo CI_OrbisDurangoDebug = new ConfigInfo { argumentName = "debug", destOutFolderName = "." };
        /// <summary>
        /// These console configs reuse the PC argument names, so the same config argument stands
        /// for different ConfigInfo objects depending on the platform it is paired with.
        /// </summary>
        private static readonly ConfigInfo CI_OrbisDurangoRelease = new ConfigInfo { argumentName = "release", destOutFolderName = "." };
        private static readonly ConfigInfo CI_OrbisDurangoGameRelease = new ConfigInfo { argumentName = "gamerelease", destOutFolderName = "." };
        private static readonly ConfigInfo CI_OrbisDurangoRetail = new ConfigInfo { argumentName = "retail", destOutFolderName = "." };

        /// <summary>
        /// Entries are Directory.GetFiles search patterns and may hold wildcards. Each one must
        /// match at least one file, or the copy throws.
        /// </summary>
        private static readonly String[] pcRuntimeFiles = new[]
        {
            "engine.exe", "engine.pdb", 
            "g2base.dll", "g2base.pdb",
            "physx3*.dll",
            "nvToolsExt64_1.dll",
            "game.*.dll", "game.*.pdb",
            "runtime.*.dll", "runtime.*.pdb",
            "system.*.dll", "system.*.pdb",
            "hitman5.dll", "hitman5.pdb", 
            "steam_api64.dll",
            "sf_license.txt", "sf_video_license.txt",
            "d3dcompiler_46.dll"
        };

        /// <summary>
        /// Only the PC Debug and Release entries append these to pcRuntimeFiles. GameRelease and
        /// Retail copy the runtime list alone, so they get none of the resource, tool or morpheme
        /// libraries or steam_appid.txt.
        /// </summary>
        private static readonly String[] pcDevelopmentFiles = new[]
        {
            "resource.*.dll", "resource.*.pdb",
            "tool.*.dll", "tool.*.pdb",
            "misc.morpheme*.dll", "steam_appid.txt"
        };

        /// <summary>
        /// These files are copied with the executables, and they also make up the Durango
        /// "Registration" chunk in package.map.
        /// </summary>
        private static readonly String[] durangoRuntimeFilesRegistration = new[]
        {
            "appdata.bin", 
            "appxmanifest.xml", 
            "bg.png", 
            "icon0.png"
        };

        /// <summary>
        /// Every Durango entry copies this list after the registration files, so all four Durango
        /// configs copy the same set of files.
        /// </summary>
        private static readonly String[] durangoRuntimeFilesLaunch = new[]
        {
            "engine.exe", 
            "engine.ini", 
            "engine.map", 
            "EntityContracts.xml", 
            "sf_license.txt",
            "sf_video_license.txt"
        };
        
        /// <summary>
        /// The wildcard entries pick up every matching static library and map file, so the number
        /// of files copied depends on what the source folder holds.
        /// </summary>
        private static readonly String[] orbisRuntimeFiles = new[]
        {
            "engine.elf", 
            "*.a", 
            "*.map", 
            "engine.ini", 
            "sf_license.txt",
            "sf_video_license.txt"
        };
        
        /// <summary>
        /// The "sce_sys/" prefix is kept in the output because the executable copy keeps folder
        /// structure.
        /// </summary>
        private static readonly String[] orbisPkgFiles = new[]
        {
            @"sce_sys/icon0.png",
            @"sce_sys/pic0.png",
            @"sce_sys/save_data.png",
            @"sce_sys/pronunciation.xml", 
            @"sce_sys/pronunciation.sig",
            @"sce_sys/*.dat",
            @"sce_sys/shareparam.json",
        };

        /// <summary>
        /// Differs from consoleTools only in that it adds engine-with-log.bat and puts
        /// gamelauncher.exe.config and GameInfo.dll in a different order. Every other entry is the
        /// same in both lists.
        /// </summary>
        private static readonly String[] pcTools = new[]
        {
            "engine-with-log.bat", 
            "gameLauncher.exe", 
            "gamelauncher.exe.config", 
            "GameInfo.dll", 
            "RENNOTIX.Tools.ActionSystem.dll", 
            "RENNOTIX.Tools.Base.dll", 
            // Also holds the RENNOTIX.Tools.UserDialog and ResourceServerServices classes.
            "RENNOTIX.Tools.G2Utility.dll", 
            "RENNOTIX.Tools.Trace.dll", 
            "RENNOTIX.Tools.TraceViewer.dll", 
            "RENNOTIX.ToolsBase.Controls.dll", 
            "TraceSink.exe", 
            "tracesink.ini", 
            "traceviewer.exe", 
            "IniFileScrambler.exe"
        };

        /// <summary>
        /// Used as the tool list by all eight Durango and Orbis entries.
        /// </summary>
        private static readonly String[] consoleTools = new[]
        {
            "gameLauncher.exe",
            "GameInfo.dll", 
            "gamelauncher.exe.config",
            "RENNOTIX.Tools.ActionSystem.dll", 
            "RENNOTIX.Tools.Base.dll", 
            // Also holds the RENNOTIX.Tools.UserDialog and ResourceServerServices classes.
            "RENNOTIX.Tools.G2Utility.dll", 
            "RENNOTIX.Tools.Trace.dll", 
            "RENNOTIX.Tools.TraceViewer.dll", 
            "RENNOTIX.ToolsBase.Controls.dll", 
            "TraceSink.exe", 
            "tracesink.ini", 
            "traceviewer.exe", 
            "IniFileScrambler.exe"
        };

        /// <summary>
        /// Unlike the bare file names in consoleTools, this entry is a relative path that includes
        /// folders.
        /// </summary>
        private static readonly String[] durangoTools = new[]
        {
            @"Tools/DurangoPKGCreator/orbisbatchcreator/DurangoPKGCreator.exe",
        };

        private static readonly String[] orbisTools = new[]
        {
            @"Tools/OrbisPKGCreator/orbisbatchcreator/OrbisPKGCreator.exe",
        };

        /// <summary>
        /// One buildable pairing of a platform with a config. configOutFolderName is set per entry,
        /// apart from config.destOutFolderName. For Durango it is a nested
        /// Layout\&lt;Config&gt;\Image\Loose path, and for PC and Orbis it is just the config name.
        /// </summary>
        class BuildInfo
        {
            public PlatformInfo platform;
            public ConfigInfo config;
            public String configOutFolderName;
            /// <summary>
            /// Where an entry was built with Concat, this is a deferred sequence over the static
            /// arrays, enumerated anew each time it is read rather than a stored copy.
            /// </summary>
            public IEnumerable<String> outFiles;
            public IEnumerable<String> toolFiles;
        }
        /// <summary>
        /// A platform and config pair is looked up by argument names, so each pair must appear only
        /// once; FirstOrDefault takes the first match. PC configs write to their own subfolders,
        /// while console configs all share the destpath root.
        /// </summary>
        private readonly BuildInfo[] buildInfos = new[]
        {
            new BuildInfo { platform = PI_PC, config = CI_Debug, configOutFolderName = @"Debug", 
                outFiles = pcRuntimeFiles.Concat(pcDevelopmentFiles), toolFiles = pcTools },

            new BuildInfo { platform = PI_PC, config = CI_Release, configOutFolderName = @"Release",
                outFiles = pcRuntimeFiles.Concat(pcDevelopmentFiles), toolFiles = pcTools },

            new BuildInfo { platform = PI_PC, config = CI_GameRelease, configOutFolderName = @"GameRelease",
                outFiles = pcRuntimeFiles, toolFiles = pcTools },

            new BuildInfo { platform = PI_PC, config = CI_Retail, configOutFolderName = @"Retail", 
                outFiles = pcRuntimeFiles, toolFiles = pcTools },

            
            new BuildInfo { platform = PI_Durango, config = CI_OrbisDurangoDebug, configOutFolderName = @"Layout\Debug\Image\Loose",
                outFiles = durangoRuntimeFilesRegistration.Concat(durangoRuntimeFilesLaunch), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Durango, config = CI_OrbisDurangoRelease, configOutFolderName = @"Layout\Release\Image\Loose", 
                outFiles = durangoRuntimeFilesRegistration.Concat(durangoRuntimeFilesLaunch), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Durango, config = CI_OrbisDurangoGameRelease, configOutFolderName = @"Layout\GameRelease\Image\Loose", 
                outFiles = durangoRuntimeFilesRegistration.Concat(durangoRuntimeFilesLaunch), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Durango, config = CI_OrbisDurangoRetail, configOutFolderName = @"Layout\Retail\Image\Loose", 
                outFiles = durangoRuntimeFilesRegistration.Concat(durangoRuntimeFilesLaunch), toolFiles = consoleTools },


            new BuildInfo { platform = PI_Orbis, config = CI_OrbisDurangoDebug, configOutFolderName = @"Debug",
                outFiles = orbisRuntimeFiles.Concat(orbisPkgFiles), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Orbis, config = CI_OrbisDurangoRelease, configOutFolderName = @"Release", 
                outFiles = orbisRuntimeFiles.Concat(orbisPkgFiles), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Orbis, config = CI_OrbisDurangoGameRelease, configOutFolderName = @"GameRelease", 
                outFiles = orbisRuntimeFiles.Concat(orbisPkgFiles), toolFiles = consoleTools },

            new BuildInfo { platform = PI_Orbis, config = CI_OrbisDurangoRetail, configOutFolderName = @"Retail", 
                outFiles = orbisRuntimeFiles.Concat(orbisPkgFiles), toolFiles = consoleTools },
        };

        /// <summary>
        /// Holds the options of one run. The three lists start empty, and every other field starts
        /// null until it is assigned.
        /// </summary>
        class Arguments
        {
            /// <summary>
            /// Holds the configs in /builds order. Index 0 decides the platform-specific layout
            /// files and the platform recorded in gameinfo.
            /// </summary>
            public List<BuildInfo> BuildInfos = new List<BuildInfo>();
            public String bootScene;
            public String destPath;
            /// <summary>
            /// These start empty rather than null, so engine.ini gets no locale lines unless the
            /// option is given.
            /// </summary>
            public List<String> locales = new List<String>();
            /// <summary>
            /// Kept apart from locales, with its own default in defaultTextLocale, so text and the
            /// other locale settings can name different sets.
            /// </summary>
            public List<String> textLocales = new List<String>();
            public String resourceSrc;
            public String version;
            /// <summary>
            /// A plain string, so nothing here checks that it is one of the entries in locales.
            /// </summary>
            public String defaultLocale;
            public String defaultTextLocale;
        }
    }
}
