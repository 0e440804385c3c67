/*
 * Edits a transform animation as six curves, three for position and three for Euler rotation, kept
 * in the item entity's curve properties. The constructor clones the stored curves into local
 * arrays and gives every curve a key at each time any curve has one. It then binds each curve to
 * an editor curve in a Position or a Rotation area. Edits in the editor raise DataChanged, and
 * OnEditorDataChange writes clones of all six curves back to the entity in one composite command.
 * Outside property changes reload the local curves and rebind the editor curves. Changing the
 * coordinate space rewrites every keyframe so that its world transform stays the same.
 */
namespace RENNOTIX.Editor.View.SequenceEditor.Items {
    using System;  
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Drawing;
    using JetBrains.Annotations;
    using Tools.Base;
    using Tools.CommandSystem;
    using Tools.Editor.Model;
    using Tools.Editor.Model.Constraints;
    using Tools.EntityModel;
    using Tools.Exchange;
    using Tools.G2Utility;
    using Tools.G2Utility.CurveModel;
    using Tools.SequenceEditorControl;
    using Tools.Editor.Workspace;
    using Tools.TypeSystem;
    using Editor.EntityCommands;


    [UsedImplicitly]
    internal class CurveTrajectoryItem : ItemBase {
        /// <summary>
        /// Axis count for both groups: index 0, 1 and 2 is x, y and z in the curve arrays, the
        /// property name arrays and the colour array alike.
        /// </summary>
        private const int NUM_AXES = 3;
        private const string COORDINATE_PROPERTY_NAME = "m_eCoordinateSpace";

        public CurveTrajectoryItem(ITrack track, Entity entity)
            : base(track, entity) {
            // The curves must be loaded before missing keys are filled in.
            // CreatingMissingControlPoints walks all six curves and skips the pass while any is null.
            UpdateCurvesFromProperty();
            CreatingMissingControlPoints();

            mEditor = new CurveItemEditor(this, true);

            // Setup the two sections for this editor: position and orientation
            positionSection = new CurveItemEditorArea("Position");
            mEditor.AddArea(positionSection);

            rotationSection = new CurveItemEditorArea("Rotation");
            mEditor.AddArea(rotationSection);

            // Editor curves are added in axis order, so GetEditorCurve(i) in
            // UpdateCurveEditorCurves finds the one bound to curve i.
            CreateCurveEditorCurves();

            // This will keep the curve in sync with the property.
            mEditor.DataChanged += OnEditorDataChange;

            Options = TrackItemOptions.None;
        }

        public override bool Maximizable {
            get {
                return true;
            }
        }

        public override string DisplayText {
            get {
                // Returns an empty string, so the item shows no label text.
                return "";
            }
        }


        public override ITrackItemEditor Editor {
            get {
                return mEditor;
            }
        }

        public override void Resize(double newLength, ItemResizeMode mode)
        {
            // An unchanged length returns at once, so no trim and no property write happen.
            if (newLength == Length)
            {
                return;
            }
            switch (mode)
            {
                case ItemResizeMode.Scale:
                case ItemResizeMode.TrimLeft:
                case ItemResizeMode.TrimRight:
                    // TrimCurve is given the old Length and the new length. Length is assigned
                    // only after every curve is trimmed and written back.
                    foreach (var curve in rotationCurves)
                    {
                        CurveItemUtility.TrimCurve(curve, Length, newLength, mode);
                    }
                    foreach (var curve in positionCurves)
                    {
                        CurveItemUtility.TrimCurve(curve, Length, newLength, mode);
                    }
                    break;

                // Any other mode only asserts. It then still falls through to the write-back and
                // the length change below.
                default:
                    G2Debug.Fail("Unsupported resize mode");
                    break;
            }

            OnEditorDataChange();
            Length = newLength;
        }

        // Sets a key frame based on a matrix transformation.
        public void SetKeyFrame(double time, Matrix43 transformLocalSpace) {
            Vector3 euler = transformLocalSpace.GetToEulerAngles();
            Vector3 trans = transformLocalSpace.Trans;

            // The six values are given in area order, translation x, y, z then Euler x, y, z,
            // which is the layout GetValue reads back.
            mEditor.SetKeyFrame(time,
                new double[] { 
                    trans.x, trans.y, trans.z, 
                    euler.x, euler.y, euler.z 
                }
            );
        }

        // Gets the matrix transformation based on the curves current value at time.
        public Matrix43 GetValue(double time) {
            double[] values = mEditor.GetValue(time);

            // Indices 3 to 5 hold the Euler angles and 0 to 2 the translation. The rotation matrix
            // is built first and the translation is then set on it directly.
            Matrix43 rotMat = Matrix43.FromEulerAngles(new Vector3((float)values[3], (float)values[4], (float)values[5]));
            rotMat.SetTranslation((float)values[0], (float)values[1], (float)values[2]);

            return rotMat;
        }

        public override IEnumerable<ToolStripItem> GetContextCommands()
        {
            // Adds a separator and one checked-or-unchecked entry for each of three coordinate
            // spaces to the base commands. No entry is offered for the character-relative space.
            var commands = base.GetContextCommands().ToList();
            commands.Add(new ToolStripSeparator());
            commands.Add(GetCoordinateSystemItemToContextMenu("Sequence Origin", ItemCoordinateSpace.SequenceOrigin));
            commands.Add(GetCoordinateSystemItemToContextMenu("Relative To World", ItemCoordinateSpace.ObjectToWorld));
            commands.Add(GetCoordinateSystemItemToContextMenu("Relative To Parent", ItemCoordinateSpace.ObjectToParent));
            return commands;
        }

        public ItemCoordinateSpace CoordinateSpace
        {
            get
            {
                // The property holds the enum's item name as text. Its position in
                // coordinateSpaceStrings is cast straight to ItemCoordinateSpace, so the array
                // order must match the enum values.
                var spaceSer = (SerializedValue)EntityInstance.GetPropertyValue(COORDINATE_PROPERTY_NAME);
                string spaceStr = spaceSer.Content;
                for (int space = 0; space < coordinateSpaceStrings.Length; ++space)
                {
                    if (spaceStr == coordinateSpaceStrings[space])
                    {
                        return (ItemCoordinateSpace)space;
                    }
                }
                // An unknown name asserts and yields Invalid rather than throwing.
                G2Debug.Fail("Unexpected value ({0}) from property {1} when getting coordinate space.", spaceStr, COORDINATE_PROPERTY_NAME);
                return ItemCoordinateSpace.Invalid;
            }
            set
            {
                var constraint = EntityConstraints.CheckChangeEntitiesConstraint(new[] { EntityInstance }, null);
                constraint = Workspace.Instance.CurrentDocument.TryEnsureModifiableWithDialogOnError(constraint);
                // If the document can't be modified, the setter returns and neither the property
                // nor any keyframe changes.
                if (!constraint.IsAllowed)
                {
                    return;
                }

                // Must be read before SetProperty below, because the getter reads the property
                // that is about to change.
                var oldCoordinateSpace = CoordinateSpace;

                // The setter indexes the same string array by the enum value, which is the reverse
                // of the getter's lookup.
                var spaceStr = coordinateSpaceStrings[(int)value];
                var property = EntityInstance.GetPropertyInfo(COORDINATE_PROPERTY_NAME);
                var resourceID = property.DataTypeID;
                var type = TypeInfoManager.GetDynamicType(resourceID);
                var enumType = type as EnumType;
                G2Debug.Assert(enumType != null && enumType.ItemNames.Contains(spaceStr));
                var serialiedData = enumType.SerializedValueFromString(spaceStr);
                // The property change and the keyframe rewrite share one composite command, so a
                // single undo restores both together.
                using (var com = new CompositeCommandScope("Sequence editor: Change coordinate space and adjust keyframes"))
                {
                    CoreEntityCommands.SetProperty(EntityInstance, COORDINATE_PROPERTY_NAME, serialiedData);
                    UpdateKeyframesToCoordinateSpace(oldCoordinateSpace, value);
                    com.Commit();
                }
            }
        }

        /// <summary>
        /// Treats key k of all six curves as one transform, so every curve needs at least as many
        /// keys as positionCurves[0]. CreatingMissingControlPoints lines the key times up across
        /// curves. Each key is built into a local matrix, taken to world space with the old space's
        /// parent transform, then brought back with the inverse of the new one. When old and new
        /// spaces are the same, the values stay as they were apart from float rounding. The curves
        /// are written to the entity at the end.
        /// </summary>
        private void UpdateKeyframesToCoordinateSpace(ItemCoordinateSpace oldSpace, ItemCoordinateSpace newSpace)
        {
            // Update key frames with new relative transforms.
            var numPositionValues = positionCurves[0].Count;
            for (var key = 0; key < numPositionValues; ++key)
            {
                // x. Get matrix for sequence origin -> entity
                var matrix = new Matrix43((float)positionCurves[0][key].Value, (float)positionCurves[1][key].Value, (float)positionCurves[2][key].Value);
                var rot = Matrix43.FromEulerAngles(new Vector3((float)rotationCurves[0][key].Value, (float)rotationCurves[1][key].Value, (float)rotationCurves[2][key].Value));
                // Composes the rotation with the translation-only matrix to form the key's full
                // local transform.
                matrix = rot * matrix;

                // 3. Transform to world coordinates (using current transform space)
                var worldMatrix = matrix * GetParentTransformFromCoordinateSpace(oldSpace);

                // 4. Transform from world to new coordinate system.
                var newMatrix = worldMatrix * GetParentTransformFromCoordinateSpace(newSpace).Inverse;

                var trans = newMatrix.Trans;
                // Values go through float, so every rewritten key keeps only single precision.
                positionCurves[0][key].Value = trans.x;
                positionCurves[1][key].Value = trans.y;
                positionCurves[2][key].Value = trans.z;

                var euler = newMatrix.GetToEulerAngles();
                rotationCurves[0][key].Value = euler.x;
                rotationCurves[1][key].Value = euler.y;
                rotationCurves[2][key].Value = euler.z;                
            }
            OnEditorDataChange();
        }

        /// <summary>
        /// Returns the matrix from the item's space to world space. ObjectToParent uses the
        /// target's transform parent, or identity if there is no target or parent. SequenceOrigin
        /// uses the sequence origin entity and falls back to the ObjectToParent result when there
        /// is no wrapper or origin. ObjectToWorld is identity. Any other value, including
        /// character-relative, asserts and returns identity.
        /// </summary>
        public Matrix43 GetParentTransformFromCoordinateSpace(ItemCoordinateSpace space)
        {
            switch (space)
            {
                case ItemCoordinateSpace.ObjectToParent:
                    if (Track.GetTargetEntity() == null || Track.GetTargetEntity().TransformParent == null)
                    {
                        return Matrix43.Identity;
                    }
                    return Track.GetTargetEntity().TransformParent.GetObjectToWorldMatrix();

                case ItemCoordinateSpace.SequenceOrigin:
                    if (Track.SequenceEntityWrapper == null || Track.SequenceEntityWrapper.GetSequenceOrigin() == null)
                    {
                        if (Track.GetTargetEntity() == null || Track.GetTargetEntity().TransformParent == null)
                        {
                            return Matrix43.Identity;
                        }
                        return Track.GetTargetEntity().TransformParent.GetObjectToWorldMatrix();
                    }
                    return Track.SequenceEntityWrapper.GetSequenceOrigin().GetObjectToWorldMatrix();

                case ItemCoordinateSpace.ObjectToWorld:
                    return Matrix43.Identity;

                default:
                    G2Debug.Fail("Unknown coordinate space {0}", space);
                    return Matrix43.Identity;
            }
        }

        /// <summary>
        /// Reloads every curve and rebinds the editor to the new instances on any property change
        /// the base passes on. OnEditorDataChange sets IgnorePropertyChange while it writes.
        /// </summary>
        protected override void WhenEntityPropertyChanged(Entity entity, string propertyName, object previousValue) {
            base.WhenEntityPropertyChanged(entity, propertyName, previousValue);

            UpdateCurvesFromProperty();
            UpdateCurveEditorCurves();
        }

        public override void NewEntityCreated()
        {
            // Curves are built from the initial transform before the base handling runs.
            InitializeCurvesFromInitialTransform();
            base.NewEntityCreated();
        }

        private ToolStripItem GetCoordinateSystemItemToContextMenu(string name, ItemCoordinateSpace coordinateSpace)
        {
            var menuItem = new ToolStripMenuItem(name, null,
                (sender, e) => { CoordinateSpace = coordinateSpace; });
            if (CoordinateSpace == coordinateSpace)
            {
                menuItem.Checked = true;
            }
            return menuItem;
        }

        private void OnEditorDataChange() {
            // The flag stays set only for the span of the writes below.
            IgnorePropertyChange = true;

            using (var com = new CompositeCommandScope("Modifying trajectory curves"))
            {
                for (var i = 0; i < NUM_AXES; ++i)
                {
                    // Clones are stored, so the entity's property values and the editor's working
                    // curves are never the same instances.
                    CoreEntityCommands.SetProperty(EntityInstance, positionCurveNames[i], positionCurves[i].Clone());
                    CoreEntityCommands.SetProperty(EntityInstance, rotationCurveNames[i], rotationCurves[i].Clone());
                }
                com.Commit();
            }

            IgnorePropertyChange = false;
        }

        /// <summary>
        /// Replaces each local curve with a clone of its property value. A curve that is missing,
        /// is not a Curve or has fewer than two keys becomes null. For example, a one-key curve
        /// leaves that slot null, and CreatingMissingControlPoints then skips its pass.
        /// </summary>
        private void UpdateCurvesFromProperty() {
            for (int i = 0; i < NUM_AXES; ++i) {
                var curve = EntityInstance.GetPropertyValue(positionCurveNames[i]) as Curve;
                positionCurves[i] = null;
                if (curve != null && curve.Count >= 2)
                    positionCurves[i] = curve.Clone();
            }

            for (int i = 0; i < NUM_AXES; ++i) {
                var curve = EntityInstance.GetPropertyValue(rotationCurveNames[i]) as Curve;
                rotationCurves[i] = null;
                if (curve != null && curve.Count >= 2)
                    rotationCurves[i] = curve.Clone();
            }
        }

        /// <summary>
        /// Builds a flat spline curve with C2 continuity and keys at item-relative times 0 and 1,
        /// with control points 0.05 to each side at the same value. For example, initialValue 2.0
        /// gives keys (0, 2) and (1, 2) with control points at -0.05, 0.05, 0.95 and 1.05, all at
        /// value 2.
        /// </summary>
        private static Curve CreateDefaultCurve(string name, double initialValue) {
            Curve curve = new Curve(name);

            curve.DefaultEvaluatorType = typeof(SplineCurveEvaluator);
            curve.DefaultContinuity = CurveContinuityKind.C2;

            int keyIndex = curve.AddKey(0.0, initialValue);
            curve[keyIndex].ControlPoints = new[] { new CurvePosition(-0.05, initialValue), new CurvePosition(0.05, initialValue) };
            keyIndex = curve.AddKey(1.0, initialValue);
            curve[keyIndex].ControlPoints = new[] { new CurvePosition(0.95, initialValue), new CurvePosition(1.05, initialValue) };

            return curve;
        }

        /// <summary>
        /// Returns identity with no target entity. Trajectory tracks use the target's
        /// object-to-parent matrix. Property tracks use the initial value of the target property
        /// cast to Matrix43. Any other track type gets identity.
        /// </summary>
        private Matrix43 GetInitialTransform() {
            Entity entity = Track.GetTargetEntity();
            if (entity == null) {
                return Matrix43.Identity;
            }
            if (Track is TrajectoryTrackWrapperBase) {
                return entity.GetObjectToParentMatrix();
            }
            if (Track is EntityPropertyTrackWrapper) {
                var track = (EntityPropertyTrackWrapper)Track;
                return (Matrix43)entity.GetInitialPropertyValue(track.GetTargetPropertyInfo().Name);                
            }
            return Matrix43.Identity;
        }

        /// <summary>
        /// The initial transform is taken as parent-relative. The flat curves are rebound to the
        /// editor first and then converted from ObjectToParent to the item's current space, and
        /// that conversion also writes them to the entity.
        /// </summary>
        private void InitializeCurvesFromInitialTransform() {
            Matrix43 transform = GetInitialTransform();

            Vector3 pos = transform.Trans;
            Vector3 euler = transform.GetToEulerAngles();

            for (int i = 0; i < NUM_AXES; ++i) {
                positionCurves[i] = CreateDefaultCurve(positionCurveNames[i], pos[i]);
                rotationCurves[i] = CreateDefaultCurve(rotationCurveNames[i], euler[i]);
            }
            UpdateCurveEditorCurves();
            UpdateKeyframesToCoordinateSpace(ItemCoordinateSpace.ObjectToParent, CoordinateSpace);
        }

        private void CreateCurveEditorCurves() {
            for (int i = 0; i < NUM_AXES; ++i) {
                positionSection.AddCurve(new CurveItemEditorCurve(positionCurves[i], colors[i]));
                rotationSection.AddCurve(new CurveItemEditorCurve(rotationCurves[i], colors[i]));
            }
        }

        /// <summary>
        /// Rebinds the existing editor curves to the current local curves instead of creating new
        /// ones.
        /// </summary>
        private void UpdateCurveEditorCurves() {
            for (int i = 0; i < NUM_AXES; ++i) {
                var x = positionSection.GetEditorCurve(i);
                x.Curve = positionCurves[i];
                var y = rotationSection.GetEditorCurve(i);
                y.Curve = rotationCurves[i];
            }
        }

        // This function goes through all the key frames for all six curves and adds them
        // to any curve that has any non-overlapping keys. 
        private void CreatingMissingControlPoints() {
            bool changed = false;
            // 0, 1, 2   = position curves
            // 3, 4, 5   = rotation curves
            Curve[] curves = new Curve[NUM_AXES * 2];
            for (int i = 0; i < NUM_AXES; ++i) {
                curves[i] = positionCurves[i];
                curves[i + NUM_AXES] = rotationCurves[i];
            }

            // One missing curve skips the whole alignment, so no curve is changed.
            if (curves.Any(c => c == null)) {
                return;
            }

            // For each key of each curve, every other curve's nearest key is checked. If it lies
            // more than 0.001 away in item-relative time, a key is added there with that curve's
            // current value. For example, if X has keys at 0, 0.5 and 1 and the rest only at 0 and
            // 1, the other five each gain a key at 0.5.
            for (int curvenum = 0; curvenum < curves.Length; ++curvenum) {
                Curve curve = curves[curvenum];

                foreach (CurveKey key in curve) {
                    double time = key.Position.Time;

                    // Make sure all other curves have a greater or equal resolution in the area near each point
                    for (int othercurvenum = 0; othercurvenum < curves.Length; ++othercurvenum) {
                        if (curvenum == othercurvenum) continue;

                        Curve other = curves[othercurvenum];

                        CurveKey nearby = other.FindNearestKey(time);

                        // Create new control point at the same location but with lower resolution if there isn't one
                        // close enough
                        if (Math.Abs(nearby.Position.Time - time) > 0.001) {
                            // The new key takes the curve's evaluated value, so the curve passes
                            // through the value it already had there.
                            other.AddKey(time, other.EvaluateAt(time));
                            changed = true;
                        }
                    }
                }
            }

            // The curves are written back only when at least one key was added.
            if (changed) {
                // Reset the curves so that the issue gets repaired
                OnEditorDataChange();
            }
        }

        protected override void Dispose(bool disposing) {
            // The IsDisposed and disposing guard means the handler is removed and the references
            // are dropped at most once.
            if (!IsDisposed) {
                if (disposing) {
                    rotationCurves = null;
                    positionCurves = null;

                    mEditor.DataChanged -= OnEditorDataChange;
                    mEditor = null;
                }
            }

            base.Dispose(disposing);
        }

        private EntityTrackWrapperBase Track
        {
            get
            {
                // Casts the base track. Any track that isn't an EntityTrackWrapperBase throws
                // here.
                return (EntityTrackWrapperBase) base.Track;
            }
        }

        private static readonly string[] rotationCurveNames = new string[] { "m_CurveRotX", "m_CurveRotY", "m_CurveRotZ" };
        private static readonly string[] positionCurveNames = new string[] { "m_CurveX", "m_CurveY", "m_CurveZ" };

        private static readonly Color[] colors = { Color.Red, Color.Green, Color.Blue };
        /// <summary>
        /// The position of each name equals its ItemCoordinateSpace value. The CoordinateSpace
        /// getter and setter use this in both directions.
        /// </summary>
        private static readonly string[] coordinateSpaceStrings =
        {
            "CSPACE_SEQUENCE_ORIGIN", "CSPACE_OBJECT_TO_WORLD",
            "CSPACE_OBJECT_TO_PARENT", "CSPACE_CHARACTER_RELATIVE",
            "CSPACE_INVALID"
        };

        /// <summary>
        /// Working copies that the editor edits in place. A slot is null when its property curve
        /// was unusable.
        /// </summary>
        private Curve[] rotationCurves = new Curve[NUM_AXES];
        private Curve[] positionCurves = new Curve[NUM_AXES];

        private CurveItemEditor mEditor;
        private readonly CurveItemEditorArea positionSection;
        private readonly CurveItemEditorArea rotationSection;
    }


}
