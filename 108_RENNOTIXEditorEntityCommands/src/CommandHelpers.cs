/*
 * Extension method that finds which entity in a scene owns a pin connection. The choice depends on
 * whether the connection forwards a composite's input pin, forwards its output pin, or does
 * neither.
 */
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Editor.EntityCommands
{
    static class CommandHelpers
    {
        /// <summary>
        /// For a pin connection this finds the composite entity containing it.        
        /// </summary>        
        public static Entity GetCompositeEntity(this PinConnection pinConnection, Scene scene)
        {
            var FromEntity = scene.FindEntity(pinConnection.FromEntity);
            var ToEntity = scene.FindEntity(pinConnection.ToEntity);

            // Both endpoints are looked up before the direction is tested, even though only one is
            // used. The input-forward check comes first, so it wins when both checks would hold.
            if (PinConnection.IsInputPinForward(pinConnection, scene))
            {                
                return FromEntity;
            }
            else if (PinConnection.IsOutputPinForward(pinConnection, scene))
            {                
                return ToEntity;
            }
            else
            {                
                // When neither forward check holds, the owner is the From entity's parent, which
                // must not be null.
                return FromEntity.Parent;
            }
            
        }
    }
}
