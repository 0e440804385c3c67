using System.IO;
using System.Windows.Forms;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.Resource;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    public static class MaterialUtils
    {
        /// <summary>
        /// Lets the user pick a material class file inside the project, starting in the folder of
        /// materialID. Returns false, leaving materialID alone, when cancelled or when the file
        /// lies outside the project.
        /// </summary>
        public static bool BrowseForMaterialclass(IWin32Window owner, ref ResourceID materialID)
        {
            using (OpenFileDialog openFileDialog = new OpenFileDialog())
            {
                openFileDialog.Filter = "Material class (*.materialclass)|*.materialclass";
                if (!ResourceID.IsNullOrEmpty(materialID))
                {
                    string filePath = Singleton<ResourceDatabase>.Instance.ConvertResourceIDToFilePath(materialID);
                    if (!string.IsNullOrEmpty(filePath))
                        openFileDialog.InitialDirectory = Path.GetDirectoryName(filePath);
                }
                if (openFileDialog.ShowDialog(owner) != DialogResult.OK)
                    return false;

                ResourceID id = Singleton<ResourceDatabase>.Instance.ConvertFilePathToResourceID(openFileDialog.FileName);
                if (id.ToString().StartsWith("file"))
                {
                    MessageBox.Show("File is not located within the project.");
                    return false;
                }
                materialID = id;
                return true;
            }
        }
    }
}
