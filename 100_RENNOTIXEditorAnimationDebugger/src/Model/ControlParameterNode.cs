/*
 * Models control parameter nodes whose Value holds a boxed float, Vector3 or Vector4, built from
 * the floats that UpdateNodeStates decodes.
 */
using System;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Editor.AnimationDebugger.Model
{
    public class ControlParameterNode : Node
    {
        /// <summary>
        /// Typed as Object so one property can carry each subclass's kind of value; callers must
        /// cast it to the type the subclass stores.
        /// </summary>
        public Object Value { get; set; }
    }

    [ModelNode("CP_FLOAT_ID")]
    public class FloatControlParameterNode : ControlParameterNode
    {
        public FloatControlParameterNode()
        {
            Value = (float)0;
		}
        public override void SetStateParameters(float[] parameters)
        {
            // A null or empty array leaves the previous Value unchanged, and any values after the
            // first are ignored.
            if (parameters != null && parameters.Length >= 1)
			{
                Value = parameters[0];
			}
        }
    }

    [ModelNode("CP_VECTOR3_ID")]
    public class Vector3ControlParameterNode : ControlParameterNode
    {
        public Vector3ControlParameterNode()
        {
            Value = new Vector3();
		}
        public override void SetStateParameters(float[] parameters)
        {
            // Needs at least three values; with fewer, the old vector is kept.
            if (parameters != null && parameters.Length >= 3)
            {
                Value = new Vector3(parameters[0], parameters[1], parameters[2]);
            }
        }
    }

    [ModelNode("CP_VECTOR4_ID")]
    public class Vector4ControlParameterNode : ControlParameterNode
    {
        public Vector4ControlParameterNode()
        {
            Value = new Vector4();
		}
        public override void SetStateParameters(float[] parameters)
        {
            if (parameters != null && parameters.Length >= 4)
            {
                Value = new Vector4(parameters[0], parameters[1], parameters[2], parameters[3]);
            }
        }
    }

    /// <summary>
    /// Operator and constant nodes reuse the float behaviour and store a single float.
    /// </summary>
    [ModelNode("CP_OP_FLOAT_ID")]
    [ModelNode("CP_OP_CONST_ID")]
    [ModelNode("CP_OP2_FLOAT_ID")]
    public class OperatorNode : FloatControlParameterNode
    {
    }
}
