// Stands in for Visual Studio's language project object (VSLangProj.VSProject) as far as its
// references go: one reference for each ProjectReference of the project file, leading to that
// project of the solution (none where the solution lacks it). Members no caller uses throw.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnvDTE;

namespace VisualStudio
{
	public class LanguageProject : VSLangProj.VSProject
	{
		private readonly ReferenceList references;

		internal LanguageProject(IEnumerable<Project> referencedProjects)
		{
			references = new ReferenceList(referencedProjects.Select(p => new ProjectReference(p)).ToList());
		}

		/// <summary>
		/// Lists project references only, one per referenced project found. Visual Studio's
		/// References also holds the project's assembly and COM references, so code that enumerates
		/// this collection never meets those kinds here.
		/// </summary>
		public VSLangProj.References References { get { return references; } }

		// Not called by the code that uses this stand-in.
		public VSLangProj.BuildManager BuildManager { get { throw new NotImplementedException(); } }
		public DTE DTE { get { throw new NotImplementedException(); } }
		public Project Project { get { throw new NotImplementedException(); } }
		public ProjectItem WebReferencesFolder { get { throw new NotImplementedException(); } }
		public string TemplatePath { get { throw new NotImplementedException(); } }
		public bool WorkOffline { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public VSLangProj.Imports Imports { get { throw new NotImplementedException(); } }
		public VSLangProj.VSProjectEvents Events { get { throw new NotImplementedException(); } }
		public ProjectItem CreateWebReferencesFolder() { throw new NotImplementedException(); }
		public ProjectItem AddWebReference(string bstrUrl) { throw new NotImplementedException(); }
		public void Refresh() { throw new NotImplementedException(); }
		public void CopyProject(string bstrDestFolder, string bstrDestUNCPath, VSLangProj.prjCopyProjectOption copyProjectOption, string bstrUsername, string bstrPassword) { throw new NotImplementedException(); }
		public void Exec(VSLangProj.prjExecCommand command, int bSuppressUI, object varIn, out object pVarOut) { throw new NotImplementedException(); }
		public void GenerateKeyPairFiles(string strPublicPrivateFile, string strPublicOnlyFile) { throw new NotImplementedException(); }
		public string GetUniqueFilename(object pDispatch, string bstrRoot, string bstrDesiredExt) { throw new NotImplementedException(); }
	}

	public class ReferenceList : VSLangProj.References
	{
		private readonly List<ProjectReference> references;

		internal ReferenceList(List<ProjectReference> references)
		{
			this.references = references;
		}

		public IEnumerator GetEnumerator()
		{
			return references.GetEnumerator();
		}

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public object Parent { get { throw new NotImplementedException(); } }
		public Project ContainingProject { get { throw new NotImplementedException(); } }
		public int Count { get { throw new NotImplementedException(); } }
		public VSLangProj.Reference Item(object index) { throw new NotImplementedException(); }
		public VSLangProj.Reference Find(string bstrIdentity) { throw new NotImplementedException(); }
		public VSLangProj.Reference Add(string bstrPath) { throw new NotImplementedException(); }
		public VSLangProj.Reference AddActiveX(string bstrTypeLibGuid, int lMajorVer, int lMinorVer, int lLocaleId, string bstrWrapperTool) { throw new NotImplementedException(); }
		public VSLangProj.Reference AddProject(Project pProject) { throw new NotImplementedException(); }
	}

	public class ProjectReference : VSLangProj.Reference
	{
		private readonly Project sourceProject;

		internal ProjectReference(Project sourceProject)
		{
			this.sourceProject = sourceProject;
		}

		public Project SourceProject { get { return sourceProject; } }

		// Not called by the code that uses this stand-in.
		public DTE DTE { get { throw new NotImplementedException(); } }
		public VSLangProj.References Collection { get { throw new NotImplementedException(); } }
		public Project ContainingProject { get { throw new NotImplementedException(); } }
		public string Name { get { throw new NotImplementedException(); } }
		public VSLangProj.prjReferenceType Type { get { throw new NotImplementedException(); } }
		public string Identity { get { throw new NotImplementedException(); } }
		public string Path { get { throw new NotImplementedException(); } }
		public string Description { get { throw new NotImplementedException(); } }
		public string Culture { get { throw new NotImplementedException(); } }
		public int MajorVersion { get { throw new NotImplementedException(); } }
		public int MinorVersion { get { throw new NotImplementedException(); } }
		public int RevisionNumber { get { throw new NotImplementedException(); } }
		public int BuildNumber { get { throw new NotImplementedException(); } }
		public bool StrongName { get { throw new NotImplementedException(); } }
		public bool CopyLocal { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public object get_Extender(string ExtenderName) { throw new NotImplementedException(); }
		public object ExtenderNames { get { throw new NotImplementedException(); } }
		public string ExtenderCATID { get { throw new NotImplementedException(); } }
		public string PublicKeyToken { get { throw new NotImplementedException(); } }
		public string Version { get { throw new NotImplementedException(); } }
		public void Remove() { throw new NotImplementedException(); }
	}
}
