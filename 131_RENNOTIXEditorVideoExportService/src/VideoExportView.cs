using System.Windows.Forms;

using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.ToolsBase.Docking;

namespace RENNOTIX.Editor.VideoExportServices
{
    /// <summary>
    /// Dock panel listing the cutscenes (sequence entities) of the current scene.
    /// </summary>
    public class VideoExportView : DockWindow
    {
        private readonly ListView cutsceneList = new ListView();

        public VideoExportView()
        {
            this.Text = "Video Exporter";
            this.cutsceneList.Dock = DockStyle.Fill;
            this.cutsceneList.View = View.Details;
            this.cutsceneList.FullRowSelect = true;
            this.cutsceneList.HideSelection = false;
            this.cutsceneList.Columns.Add("Cutscene", 200);
            this.cutsceneList.Columns.Add("Path", 300);
            this.Controls.Add(this.cutsceneList);
        }

        /// <summary>
        /// The scene the listed cutscenes belong to; null while no document is open.
        /// </summary>
        public Scene Scene { get; set; }

        public void ClearCutSceneList()
        {
            this.cutsceneList.Items.Clear();
        }

        /// <summary>
        /// Rebuilds the list from the filter's entries; entries the scene no longer holds are
        /// skipped. The reference of each cutscene is kept in the item's Tag.
        /// </summary>
        public void RepopulateCutsceneList(ContractEntityFilter filter)
        {
            this.cutsceneList.BeginUpdate();
            ClearCutSceneList();
            if(Scene != null)
            {
                foreach(EntityReference reference in filter.Entities)
                {
                    Entity entity = Scene.FindEntity(reference.entityID);
                    if(entity == null)
                    {
                        continue;
                    }
                    string name = string.IsNullOrEmpty(reference.exposedEntity) ? entity.Name : entity.Name + "." + reference.exposedEntity;
                    ListViewItem item = new ListViewItem(new[] { name, entity.Path });
                    item.Tag = reference;
                    this.cutsceneList.Items.Add(item);
                }
            }
            this.cutsceneList.EndUpdate();
        }
    }
}
