using System;
using System.Collections.Generic;
using System.IO;

namespace G2RalbetroDataExporterAPI
{
    /// <summary>
    /// Entry point of the export: parses the audio project's work units and writes the export
    /// files of every public object whose dependencies changed.
    /// </summary>
    public class Exporter
    {
        private static readonly Exporter instance = new Exporter();

        private RalbetroProject project;
        private ExportedFileOperations fileOperations;
        private List<string> filesToDelete = new List<string>();

        public static Exporter Instance
        {
            get { return instance; }
        }

        public void Init(string projectDir)
        {
            project = new RalbetroProject(projectDir);
            fileOperations = new ExportedFileOperations(project);
        }

        public void UnInit()
        {
            project = null;
            fileOperations = null;
        }

        /// <summary>
        /// Parses the project and sorts the output files into those to add, edit and delete.
        /// </summary>
        public void PreExport(ref List<string> toAddFiles, ref List<string> toEditFiles, ref List<string> toDeleteFiles, ref List<string> usedPlugins)
        {
            if (project == null)
            {
                throw new InvalidOperationException("Exporter.Init must be called first.");
            }
            new RalbetroProjectParser(project).ParseAll();
            fileOperations.GatherDependencies();

            List<string> create, modify, delete, unchanged;
            fileOperations.UpdateStatus(out create, out modify, out delete, out unchanged);
            toAddFiles = create;
            toEditFiles = modify;
            toDeleteFiles = delete;
            filesToDelete = delete;
            if (usedPlugins == null)
            {
                usedPlugins = new List<string>();
            }
        }

        public int Export()
        {
            if (project == null)
            {
                throw new InvalidOperationException("Exporter.Init must be called first.");
            }
            // Outdated files that source control has not removed already go now.
            foreach (var path in filesToDelete)
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            return fileOperations.WriteFiles();
        }
    }
}
