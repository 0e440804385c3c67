/*
 * Declares a one-method contract that takes a ResourceID and returns a bool from ExcludeFile.
 */
using Aga.Controls.Tree;
using Aga.Controls.Tree.NodeControls;
using RENNOTIX;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.Services;
using RENNOTIX.Editor.SoundControls;
using RENNOTIX.Editor.SoundServices.NodeTypes;
using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.CommandSystem;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.SoundModel;
using MetaDB;
using TreeNode = Aga.Controls.Tree.Node;

namespace RENNOTIX.Editor.SoundServices.NodeTypes
{
public interface INodeFilter
{
	/// <summary>
	/// There is no default body, so each implementer must supply the decision for every ResourceID
	/// it receives.
	/// </summary>
	bool ExcludeFile( ResourceID id );
}
}
