#region
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Base.Model.Progress;
using RENNOTIX.Editor.Controls;
using RENNOTIX.Editor.GraphViewCustomization;
using RENNOTIX.Tools.ActionSystem;
using RENNOTIX.Tools.EntityModel;
using RENNOTIX.Tools.G2Utility;
using static RENNOTIX.Tools.G2Utility.DisposableUtil;
using RENNOTIX.Tools.GraphControl;
using RENNOTIX.Tools.Trace;
using RENNOTIX.Tools.TypeSystem;
using RENNOTIX.Tools.UserDialog;
using RENNOTIX.Apps.Editor.Model.Errors;
using RENNOTIX.ToolsBase.Model.Engine;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;
using RENNOTIX.Tools.Editor.Workspace;
#endregion
namespace RENNOTIX.Tools.Editor
{
    /// <summary>
    ///     Class that handles the binding of the graph control to an EntityModel.
    /// </summary>
    public sealed partial class GraphBinder : StrictDisposable, IElementCustomizationProvider
    {
        /// <summary>
        ///     Class that holds all information about the binding of an Entity
        /// </summary>
        private sealed partial class EntityBinder
        {
            public void UpdateReferencePinColor(string propertyName)
            {
                ElementPinDescription referenceProperty = graphBinder.GetReferencePinDescription(entity, propertyName);
                // Properties without a valid reference pin description are skipped, so no pin is
                // recoloured for them.
                if (!referenceProperty.IsValid)
                    return;

                object propertyValue;
                bool bHasStoredPropertyValue = entity.EntityData.TryGetPropertyValue(propertyName, out propertyValue);
                // propertyValue may be unset when no value is stored. GetReferenceValueAsList
                // turns it into a list, and an empty list counts as having no external reference.
                List<EntityReference> entityRefs = GetReferenceValueAsList(propertyValue);

                ColorizeExternalReferencePin(propertyName, HasExternalReferences(entityRefs), bHasStoredPropertyValue);
            }

            public void AddReferencingEntity(Entity entity)
            {
                referencingEntities.Add(entity);
                // An entity referencing this node from outside the view turns the this-pin green
                // at once. Inside the view, the visible connection line already shows the
                // reference.
                if (!graphBinder.IsEntityInView(entity))
                    thisPin.InnerColor = PIN_INNERCOLOR_EXTERNAL_REFERENCE;
            }

            public void RemoveReferencingEntity(Entity entity)
            {
                referencingEntities.Remove(entity);
                bool resetNeeded = false;
                // The default colour is restored only when no remaining referencing entity lies
                // outside the view. One external referrer keeps the pin green.
                foreach (var referencedFromEntity in referencingEntities)
                {
                    if (!graphBinder.IsEntityInView(referencedFromEntity))
                    {
                        resetNeeded = true;
                        break;
                    }
                }
                if (!resetNeeded)
                    thisPin.ResetInnerColor();
            }

            public void OnErrorMsgChanged()
            {
                // Rebuilds from scratch: clears the current message, then re-runs every listed
                // message so the most severe one that still matches wins.
                currentErrorMsg = null;
                foreach (var errorMsg in ErrorManager.Instance.List)
                    OnErrorMsgAdded(errorMsg);
            }

            public void OnErrorMsgRemoved()
            {
                // The rescan is skipped unless the message being shown is the one that went away.
                // When nothing is shown, Contains(null) is normally false, so the list is
                // rescanned.
                if (!ErrorManager.Instance.List.Contains(currentErrorMsg))
                    OnErrorMsgChanged();
            }

            public void OnErrorMsgAdded(ErrorMessage errorMsg)
            {
                // Info messages never produce an error icon.
                if (errorMsg.Severity == Severity.Information)
                    return;

                // Only a strictly more severe message replaces the current one. A lower Severity
                // value means more severe, so of two equal messages the first one seen is kept.
                if ((currentErrorMsg == null) || (errorMsg.Severity < currentErrorMsg.Severity))
                {
                    foreach (var errorPath in errorMsg.EntityPaths)
                    {
                        string path = entity.Path;
                        // Matches on a case-insensitive prefix of the entity path. A message on a
                        // descendant path therefore also marks this element.
                        if (errorPath.StartsWith(path, StringComparison.InvariantCultureIgnoreCase))
                            currentErrorMsg = errorMsg;
                    }
                }

                // The icon is written on every call, so a cleared message also clears the icon.
                if (currentErrorMsg != null)
                    element.ErrorIcon = Singleton<ErrorMessageIconMap>.Instance[currentErrorMsg.Severity];
                else
                    element.ErrorIcon = null;
            }


            /// <summary>
            /// An entity not yet attached to a scene counts as outside the active brick and as
            /// unreachable.
            /// </summary>
            private bool IsContainedInActiveBrick { get { return entity.Scene != null && BrickFileConstraints.IsContainedInActiveBrick(entity); } }
            private bool IsReachableFromActiveBrick { get { return entity.Scene != null && BrickFileConstraints.IsReachableFromActiveBrick(entity); } }


            private void SetupElement()
            {
                // Pins are rebuilt from scratch, so calling this again never duplicates pins.
                element.RemoveAllPins();

                element.Header = Entity.Name;
                element.EntityTypeHeader = Entity.EntityType != null ? Entity.TypeResource.DisplayName : "<Unknown Type>";
                // remove path until last . 
                // get rid of type prefix e.g. "IEditorUpdate?"
                int dotLastIndex = element.EntityTypeHeader.LastIndexOf(".");
                if (dotLastIndex >= 0)
                    element.EntityTypeHeader = element.EntityTypeHeader.Substring(0, dotLastIndex);
                //hack: remove stuff from type, we do not want to show
                int questMarkIndex = element.EntityTypeHeader.IndexOf("?");
                if (questMarkIndex >= 0)
                    element.EntityTypeHeader = element.EntityTypeHeader.Substring(questMarkIndex + 1, element.EntityTypeHeader.Length - (questMarkIndex + 1));

                element.IsSemiTransparent = Entity.IsHidden;
                element.IsFrozen = Entity.IsFrozen;

                EntityType entityType = Entity.EntityType;
                if (entityType != null)
                {
                    // Only entity types supporting IEditorUpdateSupplier show a state value. For
                    // other types the StateValue is left unset.
                    element.DisplayState = entityType.SupportedTypes.Contains("IEditorUpdateSupplier");
                    if (element.DisplayState)
                        element.StateValue = graphBinder.GetStateValue(entity);
                }
                // The category must be set before UpdateColors and UpdateIcon, which read it for
                // header colours and the icon.
                category = EntityCategoryManager.Instance.GetCategory(entity);

                // Error state is evaluated before the pins exist. It only sets the error icon,
                // which does not depend on pins.
                OnErrorMsgChanged();
                // The this-pin is created first, so it exists before any referencing entity tries
                // to recolour it.
                SetupThisPin();
                AddInputSignalPins();
                AddOutputSignalPins();
                AddReferencePins();
                AddExposedEntityPins();
                SetupInitialPosition();
                SetupComments();
                SetupCompositeSpecifics();
                SetupElementGadgetCustomization();
                // Colours are applied last, after every pin exists, so each pin can be tinted.
                UpdateColors();
            }


            private void UpdateIcon()
            {
                Image iconImage = null;
                if (category != null && category.Icon != null)
                    iconImage = IsReachableFromActiveBrick ? category.Icon : ImageUtil.GetGrayScaleImage(category.Icon);

                element.Icon = iconImage;
            }

            /// <summary>
            ///     Adds all defined input signal pins to the bound element.
            /// </summary>
            private void AddInputSignalPins()
            {
                foreach (PinInfo pinInfo in entity.InputPinInfos)
                    AddSignalPin(Placement.Left, pinInfo);
            }


            /// <summary>
            ///     Adds all defined output signal pins to the bound element.
            /// </summary>
            private void AddOutputSignalPins()
            {
                foreach (PinInfo pinInfo in entity.OutputPinInfos)
                    AddSignalPin(Placement.Right, pinInfo);
            }


            /// <summary>
            ///     Adds a new signal pin to the grpah element with the specified placement and name. The name
            ///     of the signal pin is specified by the PinInfo attribute of the property specified by the
            ///     backing name pin.
            /// </summary>
            /// <param name="placement">
            ///     The placement of the pin that should be created.
            /// </param>
            /// <param name="pinInfo">
            ///     The name of the backing name pin by which the pin should be backed.
            /// </param>
            private void AddSignalPin(Placement placement, PinInfo pinInfo)
            {
                IPin pin = element.CreatePin(new PinDescription(placement, pinInfo.DisplayName));
                pin.Tag = pinInfo.Name;
                pin.InnerColor = GetSignalPinColor(pinInfo);
            }


            /// <summary>
            ///     Adds all defined property reference pins to the bound element.
            /// </summary>
            private void AddReferencePins()
            {
                foreach (PropertyInfo propertyInfo in entity.PropertyInfos)
                    if (!propertyInfo.IsEditorHidden && IsRefOrRefArrayProperty(propertyInfo))
                        AddReferencePin(propertyInfo);
            }


            /// <summary>
            ///     Adds a new property reference pin to the grpah element with the specified placement and
            ///     name. The name of the signal pin is specified by the PinInfo attribute of the property
            ///     specified by the backing PropertyInfo.
            /// </summary>
            /// <param name="propertyInfo">
            ///     The name of the backing name pin by which the pin should be backed.
            /// </param>
            private void AddReferencePin(PropertyInfo propertyInfo)
            {
                IPin pin = element.CreatePin(new PinDescription(Placement.Bottom, propertyInfo.DisplayName));
                pin.Tag = propertyInfo.Name;
                // List-valued reference properties get square pins. The connection check refuses
                // to mix square and round pins.
                pin.IsSquare = TypeInfoManager.GetType(propertyInfo.DataTypeID) == typeof(List<EntityReference>);
            }


            /// <summary>
            ///     Adds all defined exposed entity pins to the bound element.
            /// </summary>
            private void AddExposedEntityPins()
            {
                foreach (ExposedEntityInfo exposedEntityInfo in entity.ExposedEntityInfos)
                {
                    IPin pin = element.CreatePin(new PinDescription(Placement.Top, exposedEntityInfo.DisplayName));
                    pin.Tag = exposedEntityInfo.Name;
                }
            }


            /// <summary>
            ///     Sets up the initial position of the bound element on the graph control.
            /// </summary>
            private void SetupInitialPosition() { element.LocalPosition = GetGraphViewPosition(entity) ?? new PointD(); }


            /// <summary>
            ///     Sets up the comments binded to this element.
            /// </summary>
            private void SetupComments()
            {
                element.Comment = GetComment(entity);
                List<ElementCommentBox> commentBoxes = GetCommentBoxes(entity);
                if (commentBoxes != null)
                    foreach (ElementCommentBox box in commentBoxes)
                        element.AddCommentBox(box);
            }


            /// <summary>
            ///     Sets up the composite specifc values of this element.
            /// </summary>
            private void SetupCompositeSpecifics()
            {
                // Minimum size is set before the stored expanded size is applied. Missing or
                // mistyped stored values leave the control's defaults in place.
                element.MinimumExpandedSize = new SizeD(50, 50);
                SizeD? expandedSize = GetExpandedSize(entity);
                if (expandedSize.HasValue)
                    element.ExpandedSize = expandedSize.Value;
                var expandedOrigin = GetExpandedOrigin(entity);
                if (expandedOrigin.HasValue)
                    element.ExpandedOrigin = expandedOrigin.Value;
            }

            private void SetupElementGadgetCustomization()
            {
                var customizationData = new ElementGadgetCustomizationData(graphBinder, element, entity, graphBinder.graphControl);
                // The first supported type that has a customization wins. Later types are never
                // consulted.
                foreach (string type in entity.SupportedTypes)
                {
                    IElementGadgetCustomization customization = Singleton<ElementGadgetCustomizationFactory>.Instance.GetCustomization(type, customizationData);
                    if (customization != null)
                    {
                        element.ElementGadgetCustomization = customization;
                        return;
                    }
                }
            }


            /// <summary>
            ///     Sets up the "this"-pin of the bound element. This pin specifiies the GUID of the bound
            ///     entity.
            /// </summary>
            private void SetupThisPin()
            {
                // A Scene has no this-pin, so thisPin is null for scenes and callers that touch it
                // must expect that.
                if (!(entity is Scene))
                    thisPin = element.CreatePin(new PinDescription(Placement.Top, THIS_ENTITY_PIN_CAPTION));
                else
                    thisPin = null;
                if (thisPin != null)
                    thisPin.Tag = "";
            }


            /// <summary>
            ///     Computes the background color for elements bound to this graph binder.
            /// </summary>
            /// <returns>
            ///     The element background color.
            /// </returns>
            private Color GetBackgroundColor()
            {
                // Nodes inside the active brick keep the control's default background. Reachable
                // nodes get light gray and unreachable nodes darker gray.
                if (IsContainedInActiveBrick)
                    return Color.Empty;
                if (IsReachableFromActiveBrick)
                    return BACKGROUND_COLOR_REACHABLE_BRICK;
                return BACKGROUND_COLOR_UNREACHABLE_BRICK;
            }


            /// <summary>
            ///     Computes the frame color for elements bound to this graph binder.
            /// </summary>
            /// <returns>
            ///     The element frame color.
            /// </returns>
            private Color GetFrameColor()
            {
                // Only unreachable nodes get a distinct frame. Reachable ones keep the default
                // frame.
                if (IsReachableFromActiveBrick)
                    return Color.Empty;
                return FRAME_COLOR_UNREACHABLE_BRICK;
            }

            private Color GetHeaderTextColor()
            {
                Color textColor = HEADER_TEXT_COLOR_DEFAULT;
                if (category != null)
                {
                    if (!category.GraphViewHeaderTextColor.IsEmpty)
                        textColor = category.GraphViewHeaderTextColor;
                }
                // Unreachability overrides the category's text colour.
                if (!IsReachableFromActiveBrick)
                    return HEADER_TEXT_UNREACHABLE_BRICK;
                return textColor;
            }

            /// <summary>
            ///     Computes the header color for elements bound to this graph binder.
            /// </summary>
            /// <returns>
            ///     The element header color.
            /// </returns>
            private Color GetHeaderColor()
            {
                Color headerColor = HEADER_COLOR_DEFAULT;

                // Missing type (red), then obsolete (pink), then category colour, then composite,
                // spatial and group colours. The first match wins.
                if (entity.EntityType == null)
                    headerColor = Color.Red;
                else if (entity.Attributes.ContainsKey("OBSOLETE"))
                    headerColor = Color.Pink;
                else if (category != null && !category.GraphViewHeaderColor.IsEmpty)
                    headerColor = category.GraphViewHeaderColor;
                else if (entity.TypeResource == EntityActions.COMPOSITE_ENTITY_TYPE_RESOURCE)
                    headerColor = Color.FromArgb(255, 195, 55);
                else if (entity.IsSpatial)
                    headerColor = Color.FromArgb(255, 235, 55);
                else if (entity.TypeResource == EntityActions.EDITOR_GROUP_TYPE_RESOURCE)
                    headerColor = Color.FromArgb(115, 165, 240);

                // The result is grayed when the node is unreachable, whichever branch picked the
                // colour.
                if (!IsReachableFromActiveBrick)
                    return GrayScale(headerColor);
                return headerColor;
            }


            /// <summary>
            ///     A dictionary that maps the types of edpoints of signal connections (Exposed Entity) 
            ///     to colors in the gui.
            /// </summary>
            private static readonly Dictionary<ResourceID, Color> signalPinColorMap = new Dictionary<ResourceID, Color>()
                                                                                          {
                                                                                              {TypeInfoManager.voidTypeID, Color.Gainsboro},
                                                                                              {TypeInfoManager.variantTypeID, Color.FromArgb(245, 150, 65)},
                                                                                              {TypeInfoManager.int32TypeID, Color.CornflowerBlue},
                                                                                              {TypeInfoManager.float32TypeID, Color.MediumTurquoise},
                                                                                              {TypeInfoManager.boolTypeID, Color.Gold},
                                                                                              {TypeInfoManager.stringTypeID, Color.FromArgb(240, 135, 235)},
                                                                                              {Vector2.typeID, Color.GreenYellow},
                                                                                              {Vector3.typeID, Color.YellowGreen},
                                                                                              {Vector4.typeID, Color.OliveDrab},
                                                                                              {Matrix43.typeID, Color.BurlyWood},
                                                                                          };


            /// <summary>
            ///     The color to use for signal pins which have a type not listed in the signalPinColorMap.
            /// </summary>
            private static readonly Color UNKNOWN_TYPE_PIN_COLOR = Color.White;


            /// <summary>
            ///     The inner color for reference pins with no reference.
            /// </summary>
            private static readonly Color PIN_INNERCOLOR_DEFAULT = Color.SandyBrown;


            /// <summary>
            ///     The inner color for reference pins with an external reference.
            /// </summary>
            private static readonly Color PIN_INNERCOLOR_EXTERNAL_REFERENCE = Color.LawnGreen;


            /// <summary>
            ///     The inner color for reference pins with a stored property value.
            /// </summary>
            private static readonly Color PIN_INNERCOLOR_STORED_PROPERTY_VALUE = Color.Purple;


            /// <summary>
            ///     The default header color.
            /// </summary>
            private static readonly Color HEADER_COLOR_DEFAULT = Color.FromArgb(155, 205, 248);

            private static readonly Color HEADER_TEXT_COLOR_DEFAULT = Color.Black;
            private static readonly Color HEADER_TEXT_UNREACHABLE_BRICK = Color.Black;


            /// <summary>
            ///     The color of the background for elements of an unreachable Brick.
            /// </summary>
            private static readonly Color BACKGROUND_COLOR_UNREACHABLE_BRICK = Color.FromArgb(160, 160, 160);


            /// <summary>
            ///     The color of the background for elements of a reachable Brick.
            /// </summary>
            private static readonly Color BACKGROUND_COLOR_REACHABLE_BRICK = Color.FromArgb(210, 210, 210);


            /// <summary>
            ///     The color of the frame for elements of an unreachable Brick.
            /// </summary>
            private static readonly Color FRAME_COLOR_UNREACHABLE_BRICK = Color.Black;


            /// <summary>
            ///     Returns the signal pin color for the specified PinInfo if present, and otherwise the
            ///     default signal pin color.
            /// </summary>
            /// <param name="pinInfo">
            ///     The pinInfo for which the signal pin color should be returned.
            /// </param>
            /// <returns>
            ///     The color for the specified pin info.
            /// </returns>
            private Color GetSignalPinColor(PinInfo pinInfo)
            {
                Color pinColor;
                bool ok = signalPinColorMap.TryGetValue(pinInfo.DataTypeID, out pinColor);
                // Data types absent from the map get a white pin.
                pinColor = ok ? pinColor : UNKNOWN_TYPE_PIN_COLOR;
                if (!IsReachableFromActiveBrick)
                    return GrayScale(pinColor);
                return pinColor;
            }

            private void ColorizeExternalReferencePin(string propertyName, bool hasExternalReference, bool bHasStoredPropertyValue)
            {
                IPin pin = element.GetPinFromName(new PinDescription(Placement.Bottom, propertyName));
                if (pin != null)
                {
                    // Priority is external reference (green), then stored value (purple), then the
                    // default colour. A stored value that points outside the view shows green.
                    Color innerColor = PIN_INNERCOLOR_DEFAULT;
                    if (hasExternalReference)
                        innerColor = PIN_INNERCOLOR_EXTERNAL_REFERENCE;
                    else if (bHasStoredPropertyValue)
                        innerColor = PIN_INNERCOLOR_STORED_PROPERTY_VALUE;

                    // Nodes not reachable from the active brick get a grayscale pin, like every
                    // other colour on such nodes.
                    pin.InnerColor = IsReachableFromActiveBrick ? innerColor : GrayScale(innerColor);
                }
            }


            /// <summary>
            ///     Returns true iff reference is present and references an entity not in view.
            /// </summary>
            /// <param name="reference">
            ///     The reference to analyse.
            /// </param>
            /// <returns>
            ///     Returns true iff reference is present and references an entity not in view.
            /// </returns>
            private bool IsExternalReference(EntityReference reference)
            {
                // A missing or null reference never counts as external.
                if (reference == null || reference.IsNull)
                    return false;
                return !graphBinder.IsTargetInView(reference);
            }


            /// <summary>
            ///     Returns true iff references contains at least one entity which is not in the graph
            ///     control.
            /// </summary>
            /// <param name="references">
            ///     The references to analyse.
            /// </param>
            /// <returns>
            ///     Returns true iff references contains at least one entity which is not in the graph
            ///     control.
            /// </returns>
            private bool HasExternalReferences(IEnumerable<EntityReference> references) { return references.Any(IsExternalReference); }


            /// <summary>
            ///     Converts a color into a gray one.
            /// </summary>
            /// <param name="color">
            ///     the color which should be converted.
            /// </param>
            /// <returns>
            ///     the gray-scaled version of the color.
            /// </returns>
            private static Color GrayScale(Color color)
            {
                // Plain unweighted mean with alpha kept. For example, Gold (255, 215, 0) gives
                // (470 / 3) = 156, so the result is (156, 156, 156).
                int avrg = (color.R + color.G + color.B) / 3;
                return Color.FromArgb(color.A, avrg, avrg, avrg);
            }


            /// <summary>
            ///     Retrieves the position of the entity from the specified entity's extra data. The extra
            ///     data may contain graph local position stored as <see cref = "GraphLocalPositionKey" />).
            /// </summary>
            /// <param name = "entity">
            ///     The entity for which the graph position should be extracted.
            /// </param>
            /// <returns>
            ///     The stored graph position, or null if no extra data value could be found for it.
            /// </returns>
            private static PointD? GetGraphViewPosition(Entity entity)
                {
                    object positionValue;
                    // A value stored under this key with another type is ignored, as if absent.
                    if (entity.TryGetExtraData(GraphLocalPositionKey, out positionValue) && positionValue is PointD)
                        return (PointD)positionValue;
                    return null;
                }


            /// <summary>
            ///     Retrieves the orign of the composite (expanded) entity from the specified entity's extra
            ///     data. The extra data may contain expanded origin stored as
            ///     <see cref = "GraphExpandedOriginKey" />).
            /// </summary>
            /// <param name = "entity">
            ///     that should be checked for extra data.
            /// </param>
            /// <returns>
            ///     The stored expanded origin, or null if no extra data value could be found for it.
            /// </returns>
            private static PointD? GetExpandedOrigin(Entity entity)
                {
                    object value;
                    if (entity.TryGetExtraData(GraphExpandedOriginKey, out value) && value is PointD)
                        return (PointD)value;
                    return null;
                }


            /// <summary>
            ///     Retrieves the expanded size of the composite entity from the specified entity's extra
            ///     data. The extra data may contain the expanded size stored as
            ///     <see cref = "GraphExpandedSizeKey" />).
            /// </summary>
            /// <param name = "entity">
            ///     The entity that should be checked for extra data.
            /// </param>
            /// <returns>
            ///     The stored expanded size, or null if no extra data value could be found for it.
            /// </returns>
            private static SizeD? GetExpandedSize(Entity entity)
                {
                    object value;
                    if (entity.TryGetExtraData(GraphExpandedSizeKey, out value) && value is SizeD)
                        return (SizeD)value;
                    return null;
                }


            /// <summary>
            ///     Retrieves the comment of the entity from the specified entity's extra data. The extra data may contain the comment stored as
            ///     <see cref = "GraphCommentKey" />).
            /// </summary>
            /// <param name = "entity">
            ///     The entity for which the comment should be extracted.
            /// </param>
            /// <returns>
            ///     The stored comment, or an empty string if no extra data value could be found for it.
            /// </returns>
            private static string GetComment(Entity entity)
                {
                    object value;
                    if (entity.TryGetExtraData(GraphCommentKey, out value) && value is string)
                        return (string)value;
                    // A missing or non-string comment becomes an empty comment.
                    return "";
                }
        }


        /// <summary>
        ///     Class that checks validations of graph element connections.
        /// </summary>
        private static class GraphConnectionValidators
        {
            /// <summary>
            ///     Validates an element reference connection.
            /// </summary>
            /// <param name="fromPin">
            ///     the element pin from which the connection is drawn.
            /// </param>
            /// <param name="toPin">
            ///     the element pin to which the connection is drawn.
            /// </param>
            /// <param name="sourceEntity">
            ///     the source entity of the connection.
            /// </param>
            /// <param name="destinationEntity">
            ///     the destination entity of the connection.
            /// </param>
            /// <returns>
            ///     true iff the connection is valid.
            /// </returns>
            public static bool ValidateGraphEntityReferenceConnection(IPin fromPin, IPin toPin, Entity sourceEntity, Entity destinationEntity)
            {
                // A connection ending on a south pin binds a property of a child element to an
                // exposed property of its direct parent.
                if (toPin.Placement == Placement.Bottom)
                {
                    // a reference connection needs exactly two elements
                    // which must be in parent child relation
                    if (fromPin.Element.ParentElement != toPin.Element)
                        return false;

                    // check if destination property exists
                    if (destinationEntity.FindExposedProperty(GetPropertyName(toPin)) == null)
                        return false;

                    // check if square/round properties are mixed
                    if (toPin.IsSquare != fromPin.IsSquare)
                        return false;

                    // check if the destination property is exposed with the correct flags 
                    PropertyInfo destinationProperty = destinationEntity.GetPropertyInfo(GetPropertyName(toPin));
                    // sourceProperty and destinationProperty are used without a null check here.
                    // Only the destination property's existence was checked above, through
                    // FindExposedProperty.
                    PropertyInfo sourceProperty = sourceEntity.GetPropertyInfo(GetPropertyName(fromPin));

                    // A destination that is run-time editable or constant after start can only be
                    // fed by a source with the same flag. The reverse direction is allowed.
                    if (destinationProperty.IsRunTimeEditableOrConstAfterStart && !sourceProperty.IsRunTimeEditableOrConstAfterStart)
                        return false;

                    // check for cyclic property alias
                    PropertyReference sourceRef = new PropertyReference(sourceEntity.ID, GetPropertyName(fromPin));
                    // Rejects the alias when the destination property already aliases this source
                    // property, which would close a cycle.
                    if (destinationEntity.HasExposedPropertyAlias(GetPropertyName(toPin), sourceRef))
                        return false;
                }

                // check if one of the pins is a signal pin, on which no connections are allowed
                if (toPin.Placement == Placement.Left || toPin.Placement == Placement.Right)
                    return false;

                // if this is an exposed entity connection, check if the source property entity reference property is compatible
                if (toPin.Placement == Placement.Top)
                {
                    // The north pin's Tag holds the exposed entity name. Wrapping it in a
                    // reference gives the validator the exposed entity to check against the source
                    // property's type.
                    EntityReference destinationRef = new EntityReference(destinationEntity.ID, GetExposedEntityName(toPin));
                    bool valid = Validator.ValidateEntityReference(sourceEntity, GetPropertyName(fromPin), destinationEntity, destinationRef.exposedEntity);
                    if (!valid)
                        return false;
                }

                // validate transform connections
                if (fromPin.Placement == Placement.Bottom && toPin.Placement == Placement.Top)
                {
                    if (sourceEntity.IsSpatial)
                    {
                        if (GetPropertyName(fromPin) == "m_eidParent")
                        {
                            if (destinationEntity.TransformParents.Contains(sourceEntity))
                                return false;
                        }
                    }
                }

                // Checks that were not rejected above fall through as valid. A south pin that
                // passed its checks is accepted here too.
                return true;
            }


            /// <summary>
            ///     Determinse the container entity for a connection between both entities.
            /// </summary>
            /// <param name="sourceEntity">
            ///     the source entity.
            /// </param>
            /// <param name="destinationEntity">
            ///     the destination entity.
            /// </param>
            /// <returns>
            ///     the connection container entity.
            /// </returns>
            private static Entity GetConnectionContainer(Entity sourceEntity, Entity destinationEntity)
            {
                // compute the parent
                if (sourceEntity.Parent == destinationEntity.Parent)
                    return sourceEntity.Parent;

                // if the destination is the parent of the source we can map it to the source
                if (sourceEntity.Parent == destinationEntity)
                    return sourceEntity.Parent;

                // if the source is the parent of the destination we can map it to the destination
                if (destinationEntity.Parent == sourceEntity)
                    return destinationEntity.Parent;

                // Entities two or more levels apart, or in unrelated branches, have no container.
                return null;
            }


            /// <summary>
            ///     Validates a pin reference connection between two entities.
            /// </summary>
            /// <param name="fromPin">
            ///     the element pin from which the connection is drawn.
            /// </param>
            /// <param name="toPin">
            ///     the element pin to which the connection is drawn.
            /// </param>
            /// <param name="sourceEntity">
            ///     the source entity of the connection.
            /// </param>
            /// <param name="destinationEntity">
            ///     the destination entity of the connection.
            /// </param>
            /// <returns>
            ///     true iff the connection is valid.
            /// </returns>
            public static bool ValidateGraphPinConnection(IPin fromPin, IPin toPin, Entity sourceEntity, Entity destinationEntity)
            {
                PinInfo fromPinInfo;
                PinInfo toPinInfo;

                // Connections are stored on a common container entity. Without one (siblings, or a
                // direct parent and child) there is nowhere to record the connection, so it is
                // refused.
                Entity connectionContainer = GetConnectionContainer(sourceEntity, destinationEntity);
                if (connectionContainer == null)
                    return false;

                // check if the connection already exists
                foreach (PinConnection conn in connectionContainer.PinConnections)
                {
                    if (conn.FromEntity == sourceEntity.ID && conn.FromPinName == GetEntityPinName(fromPin) &&
                        conn.ToEntity == destinationEntity.ID && conn.ToPinName == GetEntityPinName(toPin))
                        return false;
                }

                // what ends are we tring to connect?
                if (fromPin.Placement == Placement.Right && toPin.Placement == Placement.Left)
                {
                    // do some more elaborate validation and 
                    // check if this is connection between the same resource types
                    // variant type is compatible with every other type
                    if (!TryGetPinInfo(sourceEntity, fromPin, out fromPinInfo) || !TryGetPinInfo(destinationEntity, toPin, out toPinInfo))
                        return false;
                    // Signal types must match, with one exception: a variant input pin accepts any
                    // output type except void. A void output therefore only connects to a void
                    // input. For example, int32 to variant passes, while void to variant and
                    // variant to int32 fail.
                    if (toPinInfo.DataTypeID != fromPinInfo.DataTypeID)
                        if (fromPinInfo.DataTypeID == TypeInfoManager.voidTypeID || toPinInfo.DataTypeID != TypeInfoManager.variantTypeID)
                            return false;
                    // do not allow connections to entities which with no parent-child relationship
                    // otherwise this will mess up the parent child component stuff.
                    if (fromPin.Element.ParentElement != toPin.Element.ParentElement)
                        return false;
                }
                else if (fromPin.Placement == Placement.Left && toPin.Placement == Placement.Left)
                {
                    // do some more elaborate validation and 
                    // check if this is connection between the same resource types
                    // variant type is compatible with every other type
                    if (!TryGetPinInfo(sourceEntity, fromPin, out fromPinInfo) || !TryGetPinInfo(destinationEntity, toPin, out toPinInfo))
                        return false;
                    if (toPinInfo.DataTypeID != fromPinInfo.DataTypeID)
                        if (fromPinInfo.DataTypeID == TypeInfoManager.voidTypeID || toPinInfo.DataTypeID != TypeInfoManager.variantTypeID)
                            return false;
                    // do not allow connections to entities which with no parent-child relationship
                    // otherwise this will mess up the parent child component stuff.
                    if (toPin.Element.ParentElement != fromPin.Element)
                        return false;
                }
                else if (fromPin.Placement == Placement.Right && toPin.Placement == Placement.Right)
                {
                    // do some more elaborate validation and 
                    // check if this is connection between the same resource types
                    // variant type is compatible with every other type
                    if (!TryGetPinInfo(sourceEntity, fromPin, out fromPinInfo) || !TryGetPinInfo(destinationEntity, toPin, out toPinInfo))
                        return false;
                    if (toPinInfo.DataTypeID != fromPinInfo.DataTypeID)
                        if (fromPinInfo.DataTypeID == TypeInfoManager.voidTypeID || toPinInfo.DataTypeID != TypeInfoManager.variantTypeID)
                            return false;
                    // do not allow connections to entities which with no parent-child relationship
                    // otherwise this will mess up the parent child component stuff.
                    if (fromPin.Element.ParentElement != toPin.Element)
                        return false;
                }
                else
                    return false;

                return true;
            }


            /// <summary>
            ///     Validates an exposed entity connection.
            /// </summary>
            /// <param name="fromPin">
            ///     the element pin from which the connection is drawn.
            /// </param>
            /// <param name="toPin">
            ///     the element pin to which the connection is drawn.
            /// </param>
            /// <param name="sourceEntity">
            ///     the source entity of the connection.
            /// </param>
            /// <param name="destinationEntity">
            ///     the destination entity of the connection.
            /// </param>
            /// <returns>
            ///     true iff the connection is valid.
            /// </returns>
            public static bool ValidateGraphExposedEntityConnection(IPin fromPin, IPin toPin, Entity sourceEntity, Entity destinationEntity)
            {
                // just get the names of the exposed entities
                string sourceExposedName = GetExposedEntityName(fromPin);
                string destExposedName = GetExposedEntityName(toPin);
                return Validator.ValidateExposedEntityForward(sourceEntity, sourceExposedName, destinationEntity, destExposedName);
            }
        }


        /// <summary>
        ///     Handlers for events raised by the graph view.
        /// </summary>
        private sealed partial class GraphEventHandlers
        {
            /// <summary>
            ///     The maximum number of entries being displayed inside the jump list of a pin.
            /// </summary>
            private const int MAX_JUMPLIST_ENTRIES = 10;


            /// <summary>
            ///     The maximum number of entries being displayed inside the tooltip of a pin.
            /// </summary>
            private const int MAX_REFERENCES_TOOLTIP_ENTRIES = 6;


            /// <summary>
            ///     The string to be displayed when an entity does not provide a help-text.
            /// </summary>
            private const string NO_HELP_TEXT = "[No help specified]";


            /// <summary>
            ///     The graph binder to which this event handler belongs.
            /// </summary>
            private readonly GraphBinder graphBinder;


            /// <summary>
            ///     The graph control to which this event handler belongs.
            /// </summary>
            private readonly IGraphControl graphControl;


            /// <summary>
            ///     Indicates wether a move is currently handled (series of moves).
            /// </summary>
            private bool currentlyHandlingMove;


            /// <summary>
            ///     Initializes a new instance of <see cref = "GraphEventHandlers" />, acting on the specified
            ///     graph binder and on the passed graph control.
            /// </summary>
            /// <param name = "graphBinder">
            ///     The graph binder this instance will act on.
            /// </param>
            /// <param name = "graphControl">
            ///     The graph control associated with the graph binder.
            /// </param>
            internal GraphEventHandlers(GraphBinder graphBinder, IGraphControl graphControl)
            {
                this.graphBinder = graphBinder;
                this.graphControl = graphControl;
                // Handlers are wired once, here. Creating a second instance for the same control
                // would subscribe every event twice.
                Initialize();
            }


            /// <summary>
            ///     Initializes the event handler.
            /// </summary>
            private void Initialize()
            {
                graphControl.AllowElementDrop = true;
                graphControl.AllowPinDrop = true;

                graphControl.SelectionChanged += SelectionChangedHandler;
                graphControl.ElementsMoved += ElementsMovedHandler;
                graphControl.ElementResized += ElementResizedHandler;
                graphControl.ElementExpandedOriginChanged += ElementExpandedOriginChangedHandler;

                graphControl.ConnectionCreated += ConnectionCreatedHandler;
                graphControl.ConnectionDeleted += ConnectionDeletedHandler;
                graphControl.ConnectionEndPointModified += ConnectionEndPointModifiedHandler;

                // These two validators are assigned rather than added, so they replace any handler
                // already on the control.
                graphControl.ValidateConnectionBegin = ValidateConnectionBeginHandler;
                graphControl.ValidateConnectionEnd += ValidateConnectionEndHandler;
                graphControl.ValidateElementModification = ValidateElementModificationHandler;
                graphControl.ValidateConnectionModification += ValidateConnectionModificationHandler;

                graphControl.ToolTipRequested += ToolTipRequestedHandler;

                graphControl.PinDragOver += PinDragOverHandler;
                graphControl.PinDrop += PinDropHandler;
                graphControl.ElementDragOver += ElementDragOverHandler;
                graphControl.ElementDrop += ElementDropHandler;

                graphControl.LeftMouseDoubleClicked += LeftMouseDoubleClickedHandler;
                graphControl.ElementCommentChanged += ElementCommentChangedHandler;
                graphControl.ElementCommentBoxesChanged += ElementCommentBoxesChangedHandler;

                // Start and end of a user modification mark compound-change boundaries, so that a
                // series of edits groups into one.
                graphControl.UserModificationStarted += BeginCompoundChangesHandler;
                graphControl.UserModificationEnded += EndCompoundChangesHandler;
                graphControl.ExtendCommentBoxContextMenu += ExtendCommentBoxContextMenuHandler;

                graphControl.CheckElementName += CheckElementName;
                graphControl.ElementRenaming += ElementRenaming;
                graphControl.ElementRenamed += ElementRenamed;

                graphControl.AltSelected += AltSelected;
            }


            private static void AltSelected(IElement element)
            {
                Entity entity = GetEntityFromGraphElement(element);
                if (entity != null && entity.Scene != null)
                {
                    BrickFile brickFile = entity.ContainingBrickFile;
                    if (brickFile != null)
                    {
                        // Alt-selecting a node in another brick makes that brick active. Nothing
                        // happens when it is already active or the entity has no brick or scene.
                        if (brickFile != entity.Scene.ActiveBrick)
                            DocumentCommands.ChangeActiveBrick(entity.Scene, entity.ContainingBrickFile);
                    }
                }
            }
        }
    }
}
