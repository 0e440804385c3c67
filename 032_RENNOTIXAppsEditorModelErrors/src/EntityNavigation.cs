/*
 * Turns an entity error origin into editor navigation. GoTo accepts any origin but acts only on
 * EntityOrigin: it looks the entity up by ID in the DOM service's current scene, selects only that
 * entity and zooms the view to it. If the origin has no entity data, or the ID is no longer in the
 * scene, a Warning goes to the ErrorManager singleton instead of throwing.
 */
using RENNOTIX.Editor.EntityCommands;
using RENNOTIX.Editor.Services;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.EntityValidation;

namespace RENNOTIX.Apps.Editor.Model.Errors
{
    internal sealed class EntityNavigation : DisposableSingleton<EntityNavigation>, IErrorMessageNavigation
    {
        public EntityNavigation(IDOMService domService)
        {
            this.domService = domService;
        }

        public void GoTo(IErrorMessageOrigin origin)
        {
            // An origin of any other type gives null here and is ignored without notice.
            EntityOrigin entityOrigin = origin as EntityOrigin;

            if (entityOrigin != null)
            {
                GoToEntity(entityOrigin);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                domService = null;
            }
        }

        private void GoToEntity(EntityOrigin origin)
        {
            EntityData data = origin.EntityData;

            if (data != null)
            {
                // The lookup is by ID against the scene that is current when GoTo is called, so an
                // entity deleted after the error was recorded gives null.
                Tools.Editor.Model.Entity entity = domService.CurrentScene.FindEntity(data.ID);

                if (entity != null)
                {
                    CoreEntityCommands.SelectEntities(ListUtil.GetSingleElementList(entity), true);
                    // Zooming comes after selection because it acts on the selection just set.
                    domService.ZoomToSelected();
                }
                else
                {
                    // A missing entity is reported as Warning, so it is both shown to the user and
                    // logged as a warning.
                    ErrorManager.Instance.NonModalEventNotification(
                        Severity.Warning,
                        "Error navigating to entity",
                        string.Format("Unable to navigate to entity {0} with ID {1}; entity no longer exists.", data.Path, data.ID));
                }
            }
            else
            {
                ErrorManager.Instance.NonModalEventNotification(
                    Severity.Warning,
                    "Error navigating to entity",
                    string.Format("Unable to navigate to error origin {0}; entity no longer exists.", origin));
            }
        }

        private IDOMService domService;
    }
}
