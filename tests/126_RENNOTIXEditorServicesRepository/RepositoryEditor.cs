using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using NUnit.Framework;
using RENNOTIX.Apps.Editor.Model.SourceControl;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services.Repository;

using RENNOTIX.Tools.Connection;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Services.DOMServices;
using RENNOTIX.Tools.Editor.Services.EditorSettingsServices;
using RENNOTIX.Tools.Editor.Services.UserSettingsServices;
using RENNOTIX.Tools.Editor.Workspace;
using RENNOTIX.Tools.Exchange;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Repository.Core;
using RENNOTIX.Tools.Resource;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.ToolsBase.Model.PluginServices;

namespace Tests.ResourceLoading.Repository
{
	using RepositoryServiceType = RENNOTIX.Editor.Services.Repository.Implementation.RepositoryService;

	/// <summary>
	/// The editor's services joined as its main window joins them (DOM service over the workspace,
	/// user and editor settings, source control, then the repository service) with a new empty
	/// scene, on a copy of the example project (with its Pro.repo), in an application domain of its
	/// own (workspace and service manager are per process). Its resource database takes the Guid
	/// and string types of the entities' properties from LoopbackResourceServer.
	/// </summary>
	internal static class RepositoryEditor
	{
		public const string GuidType = "[modules:/base.moduleinfo?ZGuid.class].pc_typeinfo";
		static readonly ResourceID ItemType = new ResourceID("[modules:/test.moduleinfo?ZRepositoryItem.class].entitytype");

		public static Workspace Workspace;
		public static IRepositoryService Service;
		static ServiceManager manager;

		public static Scene Scene
		{
			get { return Workspace.CurrentDocument.SceneEntity; }
		}

		public static string RepositoryPath
		{
			get { return Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(RepositoryServiceType.REPOSITORY_RESOURCE_ID); }
		}

		public static void Run(CrossAppDomainDelegate body, Action<string> checkProject = null)
		{
			foreach (string name in new[] { "ZGuid", "ZString" })
				AddType(new ResourceID("[modules:/base.moduleinfo?" + name + ".class].pc_typeinfo"), new BuiltinType(name, name));
			string project = Tests.Resource.ResourceProgramRunner.CopyExampleProject();
			Directory.CreateDirectory(Path.Combine(project, "assembly", "scenes"));
			var domain = AppDomain.CreateDomain("repository", null, new AppDomainSetup { ApplicationBase = TestContext.CurrentContext.TestDirectory });
			try
			{
				domain.SetData("project", project);
				domain.DoCallBack(Start);
				domain.DoCallBack(body);
				if (checkProject != null)
					checkProject(project);
			}
			finally
			{
				// The domain's services, files and server connection end before it is unloaded.
				domain.DoCallBack(Stop);
				AppDomain.Unload(domain);
				Directory.Delete(project, true);
			}
		}

		/// <summary>Serves the type under the id from LoopbackResourceServer.</summary>
		public static void AddType(ResourceID id, DynamicType type)
		{
			var text = new StringBuilder();
			using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
				G2XmlSerializer.DefaultInstance.SerializeWithName(typeof(object), type, "root", writer);
			LoopbackResourceServer.Add(id, text.ToString());
		}

		static void Start()
		{
			RemoteCallManager.SetMainDispatcher(new ThreadPoolDispatcher());
			ResourceDatabase.DefaultConnectBehavior = ResourceDatabase.ConnectBehavior.ConnectToExisting;
			new G2Application(new[] { "-ao", "ProjectPath", (string)AppDomain.CurrentDomain.GetData("project"), "-ao", "NonInteractiveMode", "1" }, "Tests", false, false, false);
			Workspace = new Workspace();
			new RENNOTIX.Apps.Editor.Model.UserOptions.UserOptionsManager();
			manager = new ServiceManager();
			manager.AddService(new DOMService(Workspace).GetPluginDescriptor());
			manager.AddService(typeof(UserSettingsService));
			manager.AddService(typeof(EditorSettingsService));
			manager.AddService(typeof(SourceControlService));
			manager.AddService(typeof(RepositoryServiceType));
			manager.StartAllServices();
			Service = manager.GetServiceInstance<IRepositoryService>();
			Workspace.TryCreateNewDocument();
		}

		static void Stop()
		{
			if (manager != null)
				manager.ShutdownAllServices();
			if (Workspace != null)
				Workspace.Dispose();
			ResourceDatabase.Shutdown();
		}

		/// <summary>
		/// An entity on the scene whose type has the repository-item id property; the id, when
		/// given, is set through the entity commands.
		/// </summary>
		public static Entity AddItem(string name, Guid? id, EntityType type = null)
		{
			type = type ?? new EntityType("ZRepositoryItem");
			type.PropertyInfos.Add(new PropertyInfo(RepositoryIdPropertyNames.ON_REPOSITORYITEM_ENTITY, new ResourceID(GuidType), new Dictionary<string, string>()));
			Entity entity = Entity.CreateEntity(ItemType, type, name);
			Scene.AddChild(entity);
			if (id.HasValue)
				CoreEntityCommands.SetProperty(entity, RepositoryIdPropertyNames.ON_REPOSITORYITEM_ENTITY, id.Value);
			return entity;
		}
	}
}
