/*
 * Builds a directed graph over a scene's bricks, with an edge from each brick to every brick in
 * its BrickReferences, and writes that graph as DGML, deriving each node's text from the brick's
 * resource ID and name.
 */
namespace RENNOTIX.Tools.Editor.Model {
    using System.IO;

    using RENNOTIX.Tools.Editor.Model.Files;
    using RENNOTIX.Tools.G2Utility.Collections;

    /// <summary>
    /// A directed graph which represents the bricks in the scene and their
    ///  inter-brick references.
    /// </summary>
    public class BrickGraph : DirectedGraph<BrickFile> {

        // ----------------------------------------------
        // constructors
        // ----------------------------------------------

        public BrickGraph(Scene scene)
            : base(scene.Bricks, brick => brick.BrickReferences) {
            return;
        }

        // ----------------------------------------------
        // methods
        // ----------------------------------------------

        public void SerializeDgml(Stream stream)
        {
            base.SerializeDgml(stream, brick => brick.ResourceID.ToString(),
                               brick => brick.Name);
            return;
        }

    }

}
