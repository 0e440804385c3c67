/*
 * Builds one menu item for each reference object. Entity paths become items that select and go to
 * the closest matching entity in the current scene. Resource IDs get a drop-down filled with the
 * registered resource actions. Error origins go to the origin through ErrorManager, and help
 * topics open help. Texts longer than 70 characters are cut with an ellipsis, and the full text
 * moves to the tooltip. Disposal releases the service references.
 */
using System.Linq;
using RENNOTIX.Editor.Services;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using RENNOTIX.Tools.Selection;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Apps.Editor.View.Errors.Properties;
using RENNOTIX.ToolsBase.Docking;
using RENNOTIX.Tools.G2Utility.WikiHelp;

namespace RENNOTIX.Apps.Editor.View.Errors.Browser {
	/// <summary>
	/// Provides data from the error browser to the jump list of the main app.
	/// </summary>
	internal sealed class JumpListItemProvider : ManagedStrictDisposable, IJumpListItemProvider {
		/// <summary>
		/// The limit includes the ellipsis, so a shortened text is exactly this long.
		/// </summary>
		private const int MAX_JUMP_LIST_ITEM_LENGTH = 70;
		private const string ELLIPSIS_TEXT = "…";

		private IDOMService domService;
		private IResourceActionsService resourceActionsService;
		private readonly ErrorBrowserView view;

		public JumpListItemProvider(ErrorBrowserView view, IDOMService domService, IResourceActionsService resourceActionsService) {
			this.view = view;
			this.domService = domService;
			this.resourceActionsService = resourceActionsService;
		}

		// + IJumpListItemProvider
		public ToolStripItem CreateJumpListItem(object dataItem) {
			// Unhandled types fall through to the empty item at the end, and so do entity paths
			// when no scene is open.
			switch (dataItem) {
				case ErrorReferenceParser.EntityPath entityPath: {
					if (domService.CurrentScene != null) {
						return CreateJumpListItemFromEntityPath(entityPath);
					}
					break;
				}
				case ResourceID resourceID: {
					return CreateJumpListItemFromResourceID(resourceID);
				}
				case IErrorMessageOrigin origin: {
					// Checked once when the item is built; an origin that cannot be reached still
					// gets an item, but it is disabled and its tooltip says why.
					bool canGoTo = DisposableSingleton<ErrorManager>.Instance.CanGoTo(origin);
					return new ToolStripMenuItem(origin.Name, Resources.JumpList_Origin, (sender, args) => DisposableSingleton<ErrorManager>.Instance.GoTo(origin)) { ToolTipText = canGoTo ? "Click to go to the origin of the message." : "Cannot go to this type of origin.", Enabled = canGoTo };
				}
				case HelpTopic helpTopic: {
					return new ToolStripMenuItem(helpTopic.Caption, Resources.JumpList_HelpTopic, 
						(sender, ev) => DisposableSingleton<HelpTopicDispatcher>.Instance.Open(view, helpTopic)) {
						ToolTipText = "Click to show help.",
					};
				}
			}
			// An empty item is returned instead of null for anything not handled above.
			return new ToolStripMenuItem();
		}

		protected override void DisposeManagedResources() {
			domService = null;
			resourceActionsService = null;
		}

		/// <summary>
		/// A null entity shows an error dialog instead of navigating; broken-path items pass null
		/// on purpose.
		/// </summary>
		private void GoToEntity(Entity entity) {
			if (entity == null) {
				Dialog.ShowError(view, "Entity does not exist in current scene.");
				return;
			}

			// GoToSelection acts on the current main selection, so the entity must be selected
			// first.
			CoreEntityCommands.SelectEntities(new[] { entity });
			Singleton<SelectionManager>.Instance.GetMainSelectionContext().GoToSelection();
		}

		private ToolStripMenuItem CreateJumpListItemFromResourceID(ResourceID resourceID) {
			string resourceIDString = resourceID.ToString();
			string shortResourceIDString = GetRightEllipsedText(resourceIDString, MAX_JUMP_LIST_ITEM_LENGTH,
				out string toolTipResourceIDString);

			var item = new ToolStripMenuItem(shortResourceIDString) { ToolTipText = toolTipResourceIDString, Image = Resources.JumpList_Resource };
			// The empty drop-down is filled by the resource actions registered on it below.
			item.DropDown = new ContextMenuStrip();
			// Sets the "Main" selection to this resource ID each time the drop-down opens, so the
			// resource actions apply to it.
			item.DropDownOpening += (sender, args) => Singleton<SelectionManager>.Instance.SetSelection("Main", new[] { resourceID });
			resourceActionsService.ResourceActions.RegisterToolStrip(item.DropDown);
			return item;
		}

		private ToolStripItem CreateJumpListItemFromEntityPath(ErrorReferenceParser.EntityPath entityPath) {
			string entityPathString = entityPath.ToString();
			string shortEntityPathString = GetRightEllipsedText(entityPathString, MAX_JUMP_LIST_ITEM_LENGTH,
				out string toolTipEntityPathString);

			// Uses the full stored path, not the shortened display text.
			var closestEntity = Util.FindClosestEntityFromPath(domService.CurrentScene, entityPath.Path);
			// When no entity is found, the item is still shown with the broken icon, and clicking
			// it reports the missing entity.
			if (closestEntity == null) {
				return new ToolStripMenuItem(shortEntityPathString, null, (sender, args) => GoToEntity(null)) {
					Image = Resources.JumpList_BrokenEntity,
					ToolTipText = toolTipEntityPathString
				};
			}

			var item = new ToolStripMenuItem(shortEntityPathString, null, (sender, args) => GoToEntity(closestEntity)) {
				Image = GetImageForEntity(closestEntity),
				ToolTipText = toolTipEntityPathString
			};
			// The entity's category overrides the text color, and overrides the type-based image
			// when the category has an icon.
			var entityCategory = DisposableSingleton<EntityCategoryManager>.Instance.GetCategory(closestEntity);
			if (entityCategory != null) {
				item.ForeColor = entityCategory.Color;
				if (entityCategory.Icon != null) {
					item.Image = entityCategory.Icon;
				}
			}
			return item;
		}

		/// <summary>
		/// A missing entity type gives the broken icon; otherwise the icon depends on whether the
		/// entity is spatial.
		/// </summary>
		private static Bitmap GetImageForEntity(Entity closestEntity) {
			if (closestEntity.EntityType == null) {
				return Resources.JumpList_BrokenEntity;
			}
			if (!closestEntity.IsSpatial) {
				return Resources.JumpList_NonSpatialEntity;
			}
			return Resources.JumpList_SpatialEntity;
		}

		/// <summary>
		/// For a 100-character text and maxLength 70, this returns the first 69 characters plus "…"
		/// and puts the full text in the tooltip. For text of 70 characters or fewer, the tooltip
		/// is null, so no tooltip is shown.
		/// </summary>
		private static string GetRightEllipsedText(string text, int maxLength, out string toolTipText) {
			if (text.Length <= maxLength) {
				toolTipText = null;
				return text;
			}

			toolTipText = text;
			return text.Substring(0, maxLength - ELLIPSIS_TEXT.Length) + ELLIPSIS_TEXT;
		}
	}
}
