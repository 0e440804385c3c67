using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Base.Model.EngineResourceGraph
{
	/// <summary>
	/// An interface for template root binding tagging interfaces on template root tracker tags.
	/// If this tag is detected on a template root tracker node, the updateTemplateRootReferences
	/// method is called in place of updateStreamableReferences method at the conclusion of the
	/// streaming analysis.
	///
	/// Because the analysis checks for non-streamable/streamable references before streaming
	/// state references, it not possible for streamable bindings to classify references as
	/// streamable references to paths that have been classified as non-streamable until this
	/// analysis completes (because the non-streamable paths based on template roots are
	/// detected by that analysis).  This interface accomplishes this unwinding.
	///
	/// Note that BNs/A-layer transitions are not considered non-streamable in the template
	/// root analysis, because the entities that reference the BN-as-template-root will be
	/// safely copied within continent boundaries for each instance where the BN is referenced.
	/// This also means, however, that any additional entities referenced by the BN but not
	/// elsewhere instances on the same continent MAY NOT actually exist above the continent.
	///
	/// In the case of TemplateRoot A/R pairs, the source of one of the refs is an LDS local,
	/// so this unwind wouldn't have been applicable anyway.
	///
	/// In the case of TemplateRoot B/R pairs on a single server, if any references in the R
	/// are on-demand streamable, the other references and the source of the B-properties must
	/// also be on-demand streamable (for vending machines), but the same cannot be guaranteed if
	/// the B/R properties are targeting different servers (a target-server-local entity currently
	/// cannot be referenced in an on-demand streamable way from the same entity in a
	/// non-target-server-local entity).
	///
	/// NOTE:  The entity provided is the *representative* entity of the TemplateRoot entity.
	/// In practice, this may not be the exact entity that was detected as being the TemplateRoot,
	/// but it is the closest thing to it (and guaranteed to be less or equal to that value).
	/// This is because the detected TemplateRoot's equivalence class may differ from the
	/// equivalence class of the TemplateRoot via the propagation pairs, and because that the
	/// engine allows templates to be intra-server, if a source is p-churned by target constraints,
	/// the template no longer acts as it is supposed to (meaning that the compiler wouldn't allow
	/// this for the time being anyways) - the logic carefully navigates this issue.
	/// </summary>
	public interface ITemplateRootBinding
	{
		/// <summary>
		/// Updates template root references from this node.
		/// </summary>
		/// <param name="entity">the representative entity to update.</param>
		/// <param name="templateRoot">the representative entity of the template root for the given node (never null).</param>
		void UpdateTemplateRootReferences(Entity entity, Entity templateRoot);
	}
}
