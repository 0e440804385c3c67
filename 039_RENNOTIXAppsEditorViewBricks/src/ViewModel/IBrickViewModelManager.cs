/*
 * Shared context for BrickViewModel: the main file checked by HasBackReferences, lookup of view
 * models for referenced files, and three grids it forwards.
 */
using System.Windows.Controls;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Apps.Editor.View.Bricks.ViewModel
{
    public interface IBrickViewModelManager
    {
        EntityFile MainFile { get; }

        BrickViewModel GetBrickViewModel(BrickFile brickFile);

        BrickFile SelectedBrickBrowserBrickFile { get; }

        DataGrid BrickBrowser { get; }
        
        DataGrid BrickReferenceBrowser { get; }

        DataGrid BrickReferenced { get; }
    }
}
