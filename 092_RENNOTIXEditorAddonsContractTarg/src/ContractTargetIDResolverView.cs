/*
 * Lists every character actor in the open scene in a grid, flags rows whose actor names or
 * repository IDs clash, and publishes the actors as records to the repository. RefreshActors
 * rebuilds the grid and duplicate counts from scratch; it runs when the view is shown, when the
 * document changes, when entities are added to or removed from the scene, when a selected entity's
 * property changes, and when the repository service asks for duplicate re-evaluation.
 * Subscriptions are added when the window becomes visible and removed when it is hidden or
 * disposed. Publishing runs on a worker thread and reports its stages back to the UI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;


namespace RENNOTIX.Editor.Addons.ContractTargetIDResolver
{
	using RENNOTIX.Editor.EntityCommands;
	using RENNOTIX.Editor.Services;
	using RENNOTIX.Editor.Services.Repository;
	using RENNOTIX.Tools.Base;
	using RENNOTIX.Tools.EntityModel;
	using RENNOTIX.Tools.Repository.Core;
	using RENNOTIX.Tools.Editor.Model;
	using RENNOTIX.Tools.Editor.Model.Files;
	using RENNOTIX.Tools.G2Utility;
	using RENNOTIX.Tools.Selection;
	using RENNOTIX.Tools.Editor.Workspace;
	using RENNOTIX.Tools.Trace;
    using System.ComponentModel;
    using RENNOTIX.ToolsBase.Model.PluginServices;

	public partial class ContractTargetIDResolverView : RENNOTIX.ToolsBase.Docking.DockWindow
	{
		/// <summary>
		/// Grid columns are found by these names in most places, but the status-label click
		/// handlers use fixed indexes 1, 4 and 5, which only hold while the constructor adds the
		/// columns in its current order.
		/// </summary>
		private const string ACTOR_NAME_COLUMN_NAME = "ActorName";
		private const string ACTOR_NAME_PROPERTY_NAME = "m_sActorName";
		private const string REPOSITORY_ID_COLUMN_NAME = "RepositoryID";
		private const string GENERATE_REPOSITORY_ID_COLUMN_NAME = "GenerateRepositoryID";

		/// <summary>
		/// FindActorsOnScene keeps an entity only if its CATEGORY attribute contains "Character",
		/// compared case-insensitively, and it has the actor name property.
		/// </summary>
		private const string CATEGORY_ATTRIBUTE_KEY = "CATEGORY";
		private const string CHARACTER_CATEGORY = "Character";
		private const string TRACE_CATEGORY = "RepositoryActorImport";

		/// <summary>
		/// Both colors go on the same row style and the ID color is set last, so a row with both
		/// conflicts shows orange.
		/// </summary>
		private static readonly Color DUPLICATE_NAME_COLOR = Color.LightSteelBlue;
		private static readonly Color DUPLICATE_ID_COLOR = Color.Orange;

		/// <summary>
		/// PublishToRepository reports these in the order syncing, gathering, publishing, then
		/// succeeded or failed; failure or an empty actor list can end the sequence early.
		/// </summary>
		private enum PublishingStatus
		{
			GATHERING_ACTORS, SYNCING_AND_CHECKING_OUT, PUBLISHING_ACTORS, PUBLISHING_SUCCEEDED, PUBLISHING_FAILED
		}

	    private readonly IDOMService domService;
	    private readonly IRepositoryService repositoryService;
	    /// <summary>
	    /// Filled from a worker thread and handled by ReportPublishingStatus, which updates
	    /// controls.
	    /// </summary>
	    private readonly IProgress<PublishingStatus> publishingStatus;
	    /// <summary>
	    /// Per-value occurrence counts rebuilt by every RefreshActors call; the click handlers read
	    /// them to find the first conflicting row.
	    /// </summary>
	    private readonly Dictionary<string, int> numDuplicateActorNames = new Dictionary<string, int>();
	    private readonly Dictionary<Guid, int> numDuplicateRepositoryIds = new Dictionary<Guid, int>();

	    private EntityDocument currentDocument;
	    /// <summary>
	    /// Totals from the last refresh; ReportPublishingStatus reads them to decide whether the
	    /// publish button comes back enabled.
	    /// </summary>
	    private int numDuplicateRepositoryIdInstances;
	    private int numDuplicateActorNameInstances;

	    /// <summary>
	    /// Holds exactly the entities whose property events this view subscribed to, so the same
	    /// set can be unsubscribed later.
	    /// </summary>
	    private IEnumerable<Entity> selectedEntities = Enumerable.Empty<Entity>();

		public ContractTargetIDResolverView()
		{
			this.InitializeComponent();

			domService = ServiceManager.Instance.GetServiceInstance<IDOMService>();
			repositoryService = ServiceManager.Instance.GetServiceInstance<IRepositoryService>();
			// Progress<T> posts each report through the synchronization context current when it is
			// constructed, so reports from the worker thread reach ReportPublishingStatus there.
			publishingStatus = new Progress<PublishingStatus>(this.ReportPublishingStatus);
			// construct grid data columns
			ActorTargets.Columns.Add(new DataGridViewTextBoxColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Entity Name", Name = "EntityName", ReadOnly = true });
			ActorTargets.Columns.Add(new DataGridViewTextBoxColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Actor Name", Name = ACTOR_NAME_COLUMN_NAME, ReadOnly = false });
			ActorTargets.Columns.Add(new DataGridViewTextBoxColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Actor Id", Name = "ActorId", ReadOnly = false });
			ActorTargets.Columns.Add(new DataGridViewTextBoxColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Entity ID", Name = "EntityID", ReadOnly = true });
			ActorTargets.Columns.Add(new DataGridViewTextBoxColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Repository ID", Name = REPOSITORY_ID_COLUMN_NAME, ReadOnly = true });
			// Clicks on this button column are caught by ActorTargets_CellClick, which compares
			// the column index against this column.
			ActorTargets.Columns.Add(new DataGridViewButtonColumn { AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill, HeaderText = "Generate Repository ID", Name = GENERATE_REPOSITORY_ID_COLUMN_NAME, ReadOnly = true });

			// The conflict labels start empty and only get text when RefreshActors finds
			// duplicates.
			ConflictToolStripStatusLabel.Text = string.Empty;
			statusLabelRepositoryIDs.Text = string.Empty;
		}

		public override void OnToolWindowVisibleChanged()
		{
			if(Visible == true)
			{
				SubscribeToDomServiceEvents(domService);
				SubscribeToRepositoryServiceEvents(repositoryService);
				// Called directly so the view picks up the document that was already open and
				// subscribes to its scene before any change event arrives.
				DomServiceOnCurrentDocumentChanged(domService.CurrentDocument);
				SubscribeToSelectionChangedEvents();
				RefreshActors();
			}
			else
			{
				// Mirrors the teardown in Dispose, so a hidden window receives no scene,
				// repository, document or selection events.
				UnsubscribeFromSelectionChangedEvents();

				UnsubscribeFromSceneEvents(currentDocument);
				UnsubscribeFromRepositoryServiceEvents(repositoryService);
				UnsubscribeFromDomServiceEvents(domService);
			}
		}

		private void DomServiceOnCurrentDocumentChanged(IEntityDocument newCurrentDocument)
		{
			// The old document's scene handler must be removed before the field is overwritten, or
			// it would stay attached to a scene the view no longer tracks.
			UnsubscribeFromSceneEvents(currentDocument);
			// A null document passes through the cast and leaves the grid empty; any document that
			// is not an EntityDocument makes the cast throw.
			currentDocument = (EntityDocument)newCurrentDocument;
			RefreshActors();
			SubscribeToSceneEvents(currentDocument);
		}

		private void Scene_OnHierarchyChanged(EntitySceneData.HierarchyChangeType changeType, Entity oldParent, Entity newParent, IEnumerable<Entity> entities)
		{
			// Only add and remove can change which actors exist; other hierarchy changes are
			// ignored.
			if((changeType == EntitySceneData.HierarchyChangeType.Add) || (changeType == EntitySceneData.HierarchyChangeType.Remove))
			{
				RefreshActors();
			}
		}

		private void Entity_OnEntityPropertyChanged(Entity entity, string propertyName, object previousValue)
		{
			RefreshActors();
		}

		private void OnMainSelectionChanged(IEnumerable<Type> changedSelectionTypes)
		{
			// Selection changes that don't involve entities leave the property subscriptions as
			// they are.
			if(changedSelectionTypes.Contains(typeof (Entity)) == false)
			{
				return;
			}

			foreach(var e in this.selectedEntities)
			{
				e.EntityPropertyChanged -= Entity_OnEntityPropertyChanged;
			}

			// Materialized with ToList so later unsubscription walks the same entities, even after
			// the selection manager's contents change.
			this.selectedEntities = SelectionManager.Instance.GetMainSelection<Entity>().ToList();
			{
				foreach(var e in this.selectedEntities)
				{
					e.EntityPropertyChanged += Entity_OnEntityPropertyChanged;
				}
			}
		}

		/// <summary>
		/// The argument the repository service passes is not used; any re-evaluation request causes
		/// a full refresh.
		/// </summary>
		private void ReEvaluate(Func<Guid, int> unused)
		{
			this.RefreshActors();
		}

		private void RefreshActors()
		{
			//actor names and ids
			this.numDuplicateActorNames.Clear();
			this.numDuplicateRepositoryIds.Clear();
			// Seeding the empty GUID with 1 makes any actor without a repository ID reach a count
			// of at least 2, so it is colored and counted like a duplicate.
			this.numDuplicateRepositoryIds[Guid.Empty] = 1;

			// Scroll position and sort column are captured before clearing, because clearing the
			// rows resets both.
			var currentFirstRow = Math.Max(ActorTargets.FirstDisplayedScrollingRowIndex, 0);
			var currentSortColumnIndex = (ActorTargets.SortedColumn != null) ? Math.Max(ActorTargets.SortedColumn.Index, 0) : 0;
			var currentSortOrder = ActorTargets.SortOrder;

			// The grid and both dictionaries are cleared before the null-document check, so with
			// no document the view ends up empty.
			ActorTargets.Rows.Clear();

			if(currentDocument == null)
			{
				return;
			}

			// Each entity becomes one row, and its name and repository ID are counted in the same
			// pass.
			IEnumerable<Entity> entities = FindActorsOnScene(currentDocument.SceneEntity);
			foreach(var entity in entities)
			{
				var actorName = (string)entity.GetPropertyValue(ACTOR_NAME_PROPERTY_NAME);
				var hash = System.Text.Encoding.ASCII.GetBytes(actorName.ToUpper()); // simulate client side string hashing CaselessStringHash32
				var repositoryId = (Guid)entity.GetPropertyValue("RepositoryId");

				DataGridViewRow row = new DataGridViewRow { Tag = entity }; // map back for handling button clicks

				// Cells follow the constructor's column order; the Actor Id cell holds the CRC32
				// of the upper-cased name's ASCII bytes, so names differing only by case get the
				// same Actor Id.
				row.Cells.AddRange(new DataGridViewCell[]
				{
					new DataGridViewTextBoxCell { Value = entity.Name },
					new DataGridViewTextBoxCell { Value = actorName },
					new DataGridViewTextBoxCell { Value = CRC32.Compute(hash) },
					new DataGridViewTextBoxCell { Value = entity.ID },
					new DataGridViewTextBoxCell { Value = repositoryId },
					new DataGridViewButtonCell()
				});

				ActorTargets.Rows.Add(row);

				// Names are counted with case-sensitive dictionary keys, so two names differing
				// only by case are not a naming conflict here.
				if(this.numDuplicateActorNames.ContainsKey(actorName) == true)
				{
					this.numDuplicateActorNames[actorName] = this.numDuplicateActorNames[actorName] + 1;
				}
				else
				{
					this.numDuplicateActorNames.Add(actorName, 1);
				}

				if(this.numDuplicateRepositoryIds.ContainsKey(repositoryId) == true)
				{
					this.numDuplicateRepositoryIds[repositoryId] = this.numDuplicateRepositoryIds[repositoryId] + 1;
				}
				else
				{
					this.numDuplicateRepositoryIds.Add(repositoryId, 1);
				}
			}

			// Coloring needs a second pass because a name's final count is only known after every
			// row has been counted.
			foreach(DataGridViewRow row in ActorTargets.Rows)
			{
				var actorName = (String)row.Cells[ACTOR_NAME_COLUMN_NAME].Value;
				var repositoryId = (Guid)row.Cells[REPOSITORY_ID_COLUMN_NAME].Value;

				if(this.numDuplicateActorNames[actorName] > 1)
				{
					row.DefaultCellStyle.BackColor = DUPLICATE_NAME_COLOR;
				}

				if(this.numDuplicateRepositoryIds[repositoryId] > 1)
				{
					row.DefaultCellStyle.BackColor = DUPLICATE_ID_COLOR;
				}
			}

			this.ConflictToolStripStatusLabel.Text = string.Empty;
			// Only values seen more than once contribute, each with its full count; names A, A, B
			// give {A:2, B:1} and a total of 2.
			this.numDuplicateActorNameInstances = this.numDuplicateActorNames.Sum(e => e.Value > 1 ? e.Value : 0);
			if(this.numDuplicateActorNameInstances > 0)
			{
				this.ConflictToolStripStatusLabel.Text = string.Format("There are {0} actors with naming conflicts!", this.numDuplicateActorNameInstances);
			}

			this.statusLabelRepositoryIDs.Text = string.Empty;
			this.numDuplicateRepositoryIdInstances = this.numDuplicateRepositoryIds.Sum(e => e.Value > 1 ? e.Value : 0);
			if(this.numDuplicateRepositoryIdInstances > 0)
			{
				this.statusLabelRepositoryIDs.Text = string.Format("There are {0} actors with invalid repository IDs!", this.numDuplicateRepositoryIdInstances);
			}

			//sort table
			if((currentSortOrder != SortOrder.None) && (currentSortColumnIndex < ActorTargets.ColumnCount))
			{
				// The earlier check on SortOrder.None keeps ListSortDirectionFromSortOrder from
				// throwing here.
				ActorTargets.Sort(ActorTargets.Columns[currentSortColumnIndex], ListSortDirectionFromSortOrder(currentSortOrder));
			}

			// reinstate location of vertical scroll bar if possible
			if(currentFirstRow < ActorTargets.RowCount)
			{
				// Skipped when the list has shrunk below the old first row, since setting an
				// out-of-range index would fail.
				ActorTargets.FirstDisplayedScrollingRowIndex = currentFirstRow;
			}

			// Publishing is blocked while any naming or repository ID conflict remains.
			this.PublishButton.Enabled = this.numDuplicateActorNameInstances == 0 && this.numDuplicateRepositoryIdInstances == 0;
		}

		private void ActorTargets_CellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Negative row indexes are header clicks, which have no entity behind them.
			if(e.RowIndex < 0)
			{
				return;
			}

			// Selecting the entity here also routes through OnMainSelectionChanged, which
			// subscribes to that entity's property changes.
			SelectionManager.Instance.GetMainSelectionContext().SetSelection(EnumerableUtil.SingleValue(EntityFromRowIndex(e.RowIndex)));
		}

		private void ActorTargets_CellClick(object sender, DataGridViewCellEventArgs e)
		{
			// Only clicks on a data row's Generate Repository ID button pass this check.
			if(e.RowIndex < 0 || e.ColumnIndex != ActorTargets.Columns[GENERATE_REPOSITORY_ID_COLUMN_NAME].Index)
			{
				return;
			}

			IEnumerable<Entity> entity = EnumerableUtil.SingleValue(EntityFromRowIndex(e.RowIndex));

			// Overwriting assigns a new repository ID even when the entity already has one.
			var assignments = repositoryService.FindRequiredAssignments(entity, ExistingValueHandling.OVERWRITE_EXISTING_VALUE);
			// After assignment the grid is rebuilt, so the row's new ID and updated conflict
			// colors appear at once.
			repositoryService.PerformAssignments(assignments);

			RefreshActors();
		}

		private void ActorTargets_CellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if(e.RowIndex < 0)
			{
				return;
			}

			Entity entity = EntityFromRowIndex(e.RowIndex);
			// Column 1 is the actor name column. Writing it back triggers a property change, and
			// the grid is rebuilt from the entities afterwards, once the grid has finished the edit
			// that raised this event: rebuilding inside it ends the same edit again under Mono.
			var value = ActorTargets.Rows[e.RowIndex].Cells[1].Value;

			BeginInvoke((Action)(() =>
			{
				CoreEntityCommands.SetProperty(entity, ACTOR_NAME_PROPERTY_NAME, value);
				RefreshActors();
			}));
		}

		private void ConflictToolStripStatusLabel_Click(object sender, EventArgs e)
		{
			// Cleared first so that, if no conflicting row exists, no cell stays current.
			ActorTargets.CurrentCell = null;

			foreach(DataGridViewRow row in ActorTargets.Rows)
			{
				// Index 1 is the Actor Name column; the first row whose name count is above 1
				// becomes current.
				var actorName = (String)row.Cells[1].Value;

				if(this.numDuplicateActorNames[actorName] > 1)
				{
					ActorTargets.CurrentCell = row.Cells[1];
					break;
				}
			}
		}

		private void statusLabelRepositoryIDs_Click(object sender, EventArgs e)
		{
			ActorTargets.CurrentCell = null;

			foreach(DataGridViewRow row in ActorTargets.Rows)
			{
				// Index 4 holds the repository ID; the matching row's Generate button cell (index
				// 5) is made current so the user can regenerate it.
				var repositoryId = (Guid)row.Cells[4].Value;

				if(this.numDuplicateRepositoryIds[repositoryId] > 1)
				{
					ActorTargets.CurrentCell = row.Cells[5];
					break;
				}
			}
		}

		private void ActorTargets_MouseUp(object sender, MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Right)
			{
				// The hit test gives the cell under the cursor; the copy action later reads that
				// row and column.
				var hittest = ActorTargets.HitTest(e.X, e.Y);
				var rowIndex = hittest.RowIndex;
				if(rowIndex < 0)
				{
					return;
				}

				// The clicked row is selected so the user sees which row the menu refers to.
				ActorTargets.Rows[rowIndex].Selected = true;

				ContextMenu menu = new ContextMenu { MenuItems = 
				{ 
					new MenuItem("Copy value", (copysender, copyevent) => Clipboard.SetText(ActorTargets.Rows[hittest.RowIndex].Cells[hittest.ColumnIndex].Value.ToString()))
				} };
				menu.Show(ActorTargets, new Point(e.X, e.Y));
			}
		}

		private void PublishButton_Click(object sender, EventArgs e)
		{
			// Without a document there are no actors to publish.
			if(currentDocument == null)
			{
				return;
			}

			// Publishing runs on a pool thread; the button is disabled only once the first status
			// report reaches the UI.
			ThreadPoolHelper.QueueUserWorkItem(PublishToRepository);
		}

		/// <summary>
		/// ToList takes a snapshot, so callers iterate a fixed list rather than re-running the
		/// scene query.
		/// </summary>
		private static IEnumerable<Entity> FindActorsOnScene(Scene scene)
		{
			// find all character rigs in scene
			return scene.FindEntities(entity => entity.Attributes[CATEGORY_ATTRIBUTE_KEY].Contains(CHARACTER_CATEGORY, StringComparer.OrdinalIgnoreCase) && entity.HasPropertyInfo(ACTOR_NAME_PROPERTY_NAME) == true).ToList();
		}

		private void PublishToRepository()
		{
			// Records are collected first and added to the repository in one call.
			var recordsToPublish = new List<Record>();

			// Repository files must be synced and checked out before anything is added, so a
			// locked file aborts publishing before the repository changes.
			this.publishingStatus.Report(PublishingStatus.SYNCING_AND_CHECKING_OUT);

			using(var operation = Operation.StartUserOperation("Syncing and checking out Repository files"))
			{
				if(this.repositoryService.EnsureSaveable().HasFailed)
				{
					TraceSink.TraceError(TRACE_CATEGORY, "Could not sync and check out the Repository Data Files. Has somebody else locked these files?");
					this.publishingStatus.Report(PublishingStatus.PUBLISHING_FAILED);
					return;
				}
			}

			this.publishingStatus.Report(PublishingStatus.GATHERING_ACTORS);

			using(var operation = Operation.StartUserOperation("Gathering Actors for publishing to Repository"))
			{
				// Each actor record is built from the repository's "Actor" template.
				var actorTemplate = this.repositoryService.FindTemplate("Actor");
				G2Debug.AssertNotNull(actorTemplate);

				var actorsInScene = FindActorsOnScene(this.currentDocument.SceneEntity);
				foreach(var actor in actorsInScene)
				{
					object repositoryIdObject = null;
					// Actors without a RepositoryId property, or whose value does not parse as a
					// GUID, are skipped.
					if(actor.TryGetPropertyValue("RepositoryId", out repositoryIdObject) == false)
					{
						continue;
					}

					var repositoryIdString = Convert.ToString(repositoryIdObject);
					Guid repositoryId;
					if(Guid.TryParse(repositoryIdString, out repositoryId) == false)
					{
						continue;
					}

					// exists in repository alrady or is a new actor
					var recordForActor = Record.Authorized.CreateRecord(repositoryId, actorTemplate, actor.Name);
					// Tags include the name of the file containing the actor, so a record can be
					// traced to its source file.
					recordForActor.Tags_.AddRange(new[] { "Actor", "Scene Data Import", ((EntityFile)actor.ContainingBrickFile).Name });
					recordForActor.IsAvailableOffline_ = true;

					object actorName = null;
					if(actor.TryGetPropertyValue(ACTOR_NAME_PROPERTY_NAME, out actorName))
					{
						// The record's Name is set only when the actor name property can be read.
						recordForActor.AccessProperty("Name").Payload.Set((string)actorName);
					}

					recordsToPublish.Add(recordForActor);
				}

				// With nothing to publish the run is reported as succeeded without saving the
				// repository.
				if(recordsToPublish.Any() == false)
				{
					this.publishingStatus.Report(PublishingStatus.PUBLISHING_SUCCEEDED);
					return;
				}

				// Each record the service reports as added is merged into the record it holds for
				// the same ID.
				var addedRecords = this.repositoryService.Add(recordsToPublish);
				foreach(var addedRecord in addedRecords)
				{
					Record existing = this.repositoryService.FindRecord(addedRecord.ID_);
					existing.Merge(addedRecord);
				}
			}

			this.publishingStatus.Report(PublishingStatus.PUBLISHING_ACTORS);

			using(var operation = Operation.StartUserOperation("Publishing Actors to Repository"))
			{
				// Saving is the final step; on failure the result details go to the trace under
				// this view's category.
				var result = this.repositoryService.SaveRepository();
				if(result.HasSucceeded == true)
				{
					this.publishingStatus.Report(PublishingStatus.PUBLISHING_SUCCEEDED);
				}
				else
				{
					TraceSink.TraceError(TRACE_CATEGORY, result.Information.ToString());	
					this.publishingStatus.Report(PublishingStatus.PUBLISHING_FAILED);
				}
			}
		}

		private void ReportPublishingStatus(PublishingStatus status)
		{
			// Every busy state disables publishing and shows the marquee; end states hide it and
			// set the label color by outcome.
			switch(status)
			{
				case PublishingStatus.GATHERING_ACTORS:
					this.PublishButton.Enabled = false;
					this.PublishingProgress.Visible = true;
					this.publishingStatusLabel.ForeColor = Color.DarkSlateGray;
					this.publishingStatusLabel.Text = string.Format("{0}: Gathering Actors...", DateTime.Now.ToString("HH:mm:ss.f"));
					break;

				case PublishingStatus.PUBLISHING_ACTORS:
					this.PublishButton.Enabled = false;
					this.PublishingProgress.Visible = true;
					this.publishingStatusLabel.ForeColor = Color.DarkSlateGray;
					this.publishingStatusLabel.Text = string.Format("{0}: Publishing Actors...", DateTime.Now.ToString("HH:mm:ss.f"));
					break;

				case PublishingStatus.SYNCING_AND_CHECKING_OUT:
					this.PublishButton.Enabled = false;
					this.PublishingProgress.Visible = true;
					this.publishingStatusLabel.ForeColor = Color.DarkSlateGray;
					this.publishingStatusLabel.Text = string.Format("{0}: Syncing files and checking out...", DateTime.Now.ToString("HH:mm:ss.f"));
					break;

				case PublishingStatus.PUBLISHING_SUCCEEDED:
					// Re-enabling uses the conflict totals from the latest refresh, so an end
					// state does not re-enable publishing while conflicts exist.
					this.PublishButton.Enabled = this.numDuplicateActorNameInstances == 0 && this.numDuplicateRepositoryIdInstances == 0;
					this.PublishingProgress.Visible = false;
					this.publishingStatusLabel.ForeColor = Color.MediumSeaGreen;
					this.publishingStatusLabel.Text = string.Format("{0}: Publishing Actors... Succeeded.", DateTime.Now.ToString("HH:mm:ss.f"));
					break;

				case PublishingStatus.PUBLISHING_FAILED:
					this.PublishButton.Enabled = this.numDuplicateActorNameInstances == 0 && this.numDuplicateRepositoryIdInstances == 0;
					this.PublishingProgress.Visible = false;
					this.publishingStatusLabel.ForeColor = Color.IndianRed;
					this.publishingStatusLabel.Text = string.Format("{0}: Publishing Actors... FAILED! (>TraceViewer, filter:'Import')", DateTime.Now.ToString("HH:mm:ss.f"));
					break;

				default:
					// Any unlisted value asserts in debug and is shown as an error, leaving the
					// button in the same state as the end states.
					G2Debug.Fail("Unknown Publishing State");
					this.PublishButton.Enabled = this.numDuplicateActorNameInstances == 0 && this.numDuplicateRepositoryIdInstances == 0;
					this.PublishingProgress.Visible = false;
					this.publishingStatusLabel.ForeColor = Color.IndianRed;
					this.publishingStatusLabel.Text = string.Format("{0}: Unknown Publishing state", DateTime.Now.ToString("HH:mm:ss.f"));
					break;
			}
		}

		private Entity EntityFromRowIndex(int rowIndex)
		{
			// The Tag was set to the entity when RefreshActors built the row.
			var entity = (Entity)ActorTargets.Rows[rowIndex].Tag;
			G2Debug.AssertNotNull(entity);
			return entity;
		}

		private void SubscribeToDomServiceEvents(IDOMService domServiceInstance)
		{
			G2Debug.AssertNotNull(domServiceInstance);

			domServiceInstance.CurrentDocumentChanged += DomServiceOnCurrentDocumentChanged;
		}

		private void UnsubscribeFromDomServiceEvents(IDOMService domServiceInstance)
		{
			G2Debug.AssertNotNull(domServiceInstance);

			domServiceInstance.CurrentDocumentChanged -= DomServiceOnCurrentDocumentChanged;
		}

		private void UnsubscribeFromRepositoryServiceEvents(IRepositoryService repositoryServiceInstance)
		{
			G2Debug.AssertNotNull(repositoryServiceInstance);

			repositoryServiceInstance.DuplicateIdEvaluationRequired -= this.ReEvaluate;
		}

		private void SubscribeToRepositoryServiceEvents(IRepositoryService repositoryServiceInstance)
		{
			G2Debug.AssertNotNull(repositoryServiceInstance);

			repositoryServiceInstance.DuplicateIdEvaluationRequired += this.ReEvaluate;
		}

		private void SubscribeToSelectionChangedEvents()
		{
			SelectionManager.Instance.MainSelectionChanged += OnMainSelectionChanged;
		}

		private void UnsubscribeFromSelectionChangedEvents()
		{
			SelectionManager.Instance.MainSelectionChanged -= OnMainSelectionChanged;
		}

		/// <summary>
		/// A null document or scene entity means there is nothing to subscribe to.
		/// </summary>
		private void SubscribeToSceneEvents(IEntityDocument scene)
		{
			if(scene == null || scene.SceneEntity == null)
			{
				return;
			}

			scene.SceneEntity.HierarchyChanged += Scene_OnHierarchyChanged;
		}

		private void UnsubscribeFromSceneEvents(IEntityDocument scene)
		{
			if(scene == null || scene.SceneEntity == null)
			{
				return;
			}

			scene.SceneEntity.HierarchyChanged -= Scene_OnHierarchyChanged;
		}

		/// <summary>
		/// Converts the grid's sort state to the direction DataGridView.Sort expects; None has no
		/// counterpart and throws.
		/// </summary>
		private static ListSortDirection ListSortDirectionFromSortOrder(SortOrder sortOrder)
		{
			if(sortOrder == SortOrder.Ascending)
			{
				return ListSortDirection.Ascending;
			}
			else if(sortOrder == SortOrder.Descending)
			{
				return ListSortDirection.Descending;
			}
			else
			{
				throw new ArgumentException("Can not convert SortOrder.None to ListSortDirection");
			}
		}

	}
}
