/*
 * Shows the selected material-graph node as editable rows in a SmartPropertyGrid and turns edits
 * back into model changes. Choosing a node clears the grid and rebuilds it in Update. The rebuild
 * adds a Node category with name and type, then a Texture or Sampler category depending on the
 * node type, then a Properties category with one row per input connector, and finally an Exposed
 * Parameters category. Every row keeps an IPropertyWrapper in its Tag, and the grid's change,
 * drop-list, drag and button events look up that Tag and pass the event to the wrapper. Wrappers
 * commit edits either as commands run through CommandManager or by assigning the model directly
 * through captured delegates. When the shown node raises NodePropertyValueChanged, the whole grid
 * is rebuilt from the model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.ToolsBase.Controls;
using VisualHint.SmartPropertyGrid;
using TypeConverterAttribute = System.ComponentModel.TypeConverterAttribute;
using Base = RENNOTIX.Tools.Base;
using CommandSystem = RENNOTIX.Tools.CommandSystem;
using ActionSystem = RENNOTIX.Tools.ActionSystem;
using MaterialEditorModel = RENNOTIX.Tools.MaterialEditorModel;

namespace RENNOTIX.Tools.Editor.MaterialEditor
{
    /// <summary>
    /// Displays properties of an entity.
    /// </summary>
    public class NodePropertyGrid : VisualHint.SmartPropertyGrid.PropertyGrid
    {
        /// <summary>
        /// Binder handed to each wrapper when its row is built. Wrappers read its
        /// SelectedElements[0] to find the node to change, so it must be set before the first
        /// rebuild. Replacing it later only reaches wrappers created by the next rebuild, because
        /// existing wrappers keep the reference they were given.
        /// </summary>
        private GraphBinder m_theBinder;
        /// <summary>
        /// Node currently shown. Assign it only through CurrentEntity, so the change event
        /// subscription moves with it and the grid is rebuilt.
        /// </summary>
        private MaterialEditorModel.INode currentEntity;
        /// <summary>
        /// When true, OnPropertyChanged does not pass grid edits to the row wrappers; the base
        /// handler still runs in both cases.
        /// </summary>
        private bool suppressChanges;
        /// <summary>
        /// Wrappers of the rows built by the last Update, keyed by row label. It is cleared
        /// together with the grid on every rebuild. Rows under Sampler and Exposed Parameters are
        /// not registered here.
        /// </summary>
        private MultiMap<string, IPropertyWrapper> propertyNameToWrapper = new MultiMap<string, IPropertyWrapper>();

        #region Constructor
        /// <summary>
        /// Hides the left margin column, fixes the label column at 100 pixels and hooks the drag
        /// events, so that single rows can accept dropped resources.
        /// </summary>
        public NodePropertyGrid()
        {
            this.AllowDrop = true;
            this.LeftColumnWidth = 0;
            this.LabelColumnWidth = 100;
            this.DragOver += new DragEventHandler(NodePropertyGrid_DragOver);
            this.DragDrop += new DragEventHandler(NodePropertyGrid_DragDrop);
        }

        /// <summary>
        /// Turns the screen drop point into client coordinates, finds the row under it and hands
        /// the drop to that row's wrapper. A drop outside any row, or on a row whose Tag is not a
        /// wrapper, does nothing.
        /// </summary>
        void NodePropertyGrid_DragDrop(object sender, DragEventArgs e)
        {
            Point pt = PointToClient(new Point(e.X, e.Y));
            Rectangle rect;

            PropertyEnumerator propEnumFound = PropertyItemFromPoint(pt, out rect);
            if (propEnumFound != null && propEnumFound.Property != null &&
                propEnumFound.Property.Tag != null && propEnumFound.Property.Tag is IPropertyWrapper)
            {
                ((IPropertyWrapper)propEnumFound.Property.Tag).OnDragDrop(sender, e);
            }
        }

        void NodePropertyGrid_DragOver(object sender, DragEventArgs e)
        {
            // Rejects the drag by default. Only a wrapper under the cursor can raise the effect,
            // as EntityTextureWrapper does for texture resources; every other row keeps None.
            e.Effect = DragDropEffects.None;
            Point pt = PointToClient(new Point(e.X, e.Y));
            Rectangle rect;

            PropertyEnumerator propEnumFound = PropertyItemFromPoint(pt, out rect);

            if (propEnumFound != null && propEnumFound.Property != null &&
                propEnumFound.Property.Tag != null && propEnumFound.Property.Tag is IPropertyWrapper)
            {
                ((IPropertyWrapper)propEnumFound.Property.Tag).OnDragOver(sender, e);
            }
        }

        /// <summary>
        /// Entry point for selection changes in the editor. Passing null empties the grid and stops
        /// listening to the previous node.
        /// </summary>
        public void SelectionChanged(MaterialEditorModel.INode selectedNode)
        {
            CurrentEntity = selectedNode;
        }

        private MaterialEditorModel.INode CurrentEntity
        {
            get { return currentEntity; }
            // Swapping the node is a full reset: unsubscribe from the old node, clear rows and the
            // wrapper map, subscribe to the new node, then rebuild.
            set
            {
                // Unsubscribing first matters, otherwise the old node would keep rebuilding a grid
                // that now shows another node.
                if (currentEntity != null)
                {
                    currentEntity.NodePropertyValueChanged -= new MaterialEditorModel.NodePropertyChangedEventHandler(currentEntity_EntityPropertyValueChanged);
                }
                // Clearing the rows and the wrapper map together keeps the map in step with what
                // is on screen.
                Clear();
                propertyNameToWrapper.Clear();

                currentEntity = value;

                if (currentEntity != null)
                {
                    currentEntity.NodePropertyValueChanged += new MaterialEditorModel.NodePropertyChangedEventHandler(currentEntity_EntityPropertyValueChanged);
                }

                // Rebuilds all categories for the new node. With null, Update only sets up the
                // comment area and leaves the grid empty.
                Update();
            }
        }
        #endregion

        public GraphBinder Binder
        {
            get
            {
                return m_theBinder;
            }
            set
            {
                m_theBinder = value;
            }
        }

        #region Event handlers
        /// <summary>
        /// Node deletion clears the selection, so no row keeps pointing at the removed node.
        /// </summary>
        public void GraphNodeDeleted(object sender, EventArgs e)
        {
            SelectionChanged(null);
        }
        /// <summary>
        /// Any connector value change on the shown node rebuilds the grid from scratch through the
        /// setter, using the connector's owner. This way values and the bold or regular font
        /// weights always reflect the model after a command has run.
        /// </summary>
        void currentEntity_EntityPropertyValueChanged(MaterialEditorModel.InputConnector entity)
        {
            CurrentEntity = entity.Owner;
        }
        #endregion

        #region Control events

        protected override void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e)
        {
            // Only in-place editors that implement IInPlaceControl get RealtimeChange; any other
            // editor goes to the base handler unchanged.
            IInPlaceControl inplaceCtrl = e.InPlaceCtrl as IInPlaceControl;

            if (inplaceCtrl != null)
            {
                // change will apply immediately after the changed value is commited
                inplaceCtrl.RealtimeChange = true;
            }

            base.OnInPlaceCtrlVisible(e);
        }

        /// <summary>
        /// A grid-side edit is passed to the row's wrapper, which validates it and commits it to
        /// the model. Rows without a wrapper Tag only get the base handling.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!suppressChanges)
            {
                if (e.PropertyEnum.Property.Tag is IPropertyWrapper)
                {
                    ((IPropertyWrapper)e.PropertyEnum.Property.Tag).PropertyChangedInGrid();
                }

            }

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Lets a wrapper supply drop-down entries. StandardEntityPropertyWrapper fills them from
        /// the connector's PossibleValues, which is how enum rows get their list.
        /// </summary>
        protected override void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
        {
            if (e.PropertyEnum.Property.Tag is IPropertyWrapper)
            {
                ((IPropertyWrapper)e.PropertyEnum.Property.Tag).OnDisplayedValuesNeeded(e);
            }
            base.OnDisplayedValuesNeeded(e);
        }

        /// <summary>
        /// Only the texture row has a button, given by its editbutton feel. ButtonClicked's result
        /// becomes e.PropertyChanged; it is false when the stored path does not form a resource id
        /// with a protocol.
        /// </summary>
        protected override void OnPropertyButtonClicked(PropertyButtonClickedEventArgs e)
        {
            if (e.PropertyEnum.Property.Tag is EntityTextureWrapper)
            {
                EntityTextureWrapper wrapper = (e.PropertyEnum.Property.Tag as EntityTextureWrapper);
                e.PropertyChanged = wrapper.ButtonClicked();
            }
            base.OnPropertyButtonClicked(e);
        }

        #endregion

        #region Private Util methods
        /// <summary>
        /// Returns the connector name unchanged, so row labels equal template names; the entity
        /// argument is not used.
        /// </summary>
        private string TrimPropertyName(MaterialEditorModel.INode entity, string propertyName)
        {
            return propertyName;
        }

        /// <summary>
        /// Resource type pairs read from a constraint string. Entry i of sourceTypes belongs with
        /// entry i of destinationTypes, so both lists always have the same length.
        /// </summary>
        private class ResourceIDTypeConstraints
        {
            public List<string> sourceTypes;
            public List<string> destinationTypes;

            public ResourceIDTypeConstraints()
            {
                this.sourceTypes = new List<string>();
                this.destinationTypes = new List<string>();
            }

            /// <summary>
            /// Removes duplicate destination types by using them as dictionary keys. For example,
            /// destinations [tex, mesh, tex] give two keys, tex and mesh. A new dictionary is built
            /// on every read.
            /// </summary>
            public ICollection<string> UniqueDestinationTypes
            {
                get
                {
                    Dictionary<string, bool> dict = new Dictionary<string, bool>();
                    
                    foreach(string dest in destinationTypes)
                    {
                        dict[dest] = true;
                    }

                    return dict.Keys;
                }
            }
        }

        /// <summary>
        /// Reads the first bracketed list after the word ResourceType and splits it into pairs. For
        /// example, "ResourceType(a, b; c, d)" gives sources [a, c] and destinations [b, d].
        /// Returns null when ResourceType, a following '(' or a following ')' is missing. Each
        /// ';'-separated entry must contain a comma, because index 1 of its split is read.
        /// </summary>
        private ResourceIDTypeConstraints ParseResourceIDTypeContraint(string constraints)
        {
            ResourceIDTypeConstraints cons = new ResourceIDTypeConstraints();

            int index = constraints.IndexOf("ResourceType");
            if (index < 0)
                return null;

            index = constraints.IndexOf('(', index);
            if (index < 0)
                return null;

            int endindex = constraints.IndexOf(')', index);
            if (endindex < 0)
                return null;

            // Takes the text strictly between the brackets. For "(x,y)" with '(' at 0 and ')' at
            // 4, start 1 and length 3 give "x,y".
            string substring = constraints.Substring(index + 1, endindex - index - 1);

            foreach (string type in substring.Split(';'))
            {
                cons.sourceTypes.Add(type.Split(',')[0].Trim());
                cons.destinationTypes.Add(type.Split(',')[1].Trim());
            }

            return cons;
        }
        #endregion

        #region Add Decorated Entity Property

        /// <summary>
        /// Returns null without adding any row to the grid.
        /// </summary>
        private PropertyEnumerator AddResourceIDEntityProperty(PropertyEnumerator category, MaterialEditorModel.Node entity,
            string propertyDisplayName, string propertyName)
        {
            return null;
        }

        /// <summary>
        /// Builds a colour row from a comma-separated string of channel values between 0 and 1.
        /// Three parts give the RGB picker. Four or more parts add alpha from the fourth part and
        /// use the RGBA picker, and the wrapper then writes back the same number of channels.
        /// </summary>
        private PropertyEnumerator AddColorEntityProperty(PropertyEnumerator category, MaterialEditorModel.InputConnector entity,
            string propertyDisplayName, string propertyName)
        {
            string value = entity.GetValue();
            // The default check compares raw strings, so "1,1,1" and "1, 1, 1" count as different
            // and the row is shown bold.
            Boolean bIsDefaultValue = entity.GetValue() == entity.ConnectorTemplate.DefaultValue;
            string tooltip = entity.ConnectorTemplate.Name;

            Type type = typeof(Color);

            string[] splitValue = value.Split(',');
            bool useAlpha = splitValue.Length > 3;

            // Each channel starts at 1, so anything not parsed shows at full intensity. A
            // FormatException stops parsing at the bad part: alpha is parsed first, so a bad alpha
            // leaves red, green and blue at 1, while a bad green keeps the parsed red and leaves
            // green and blue at 1.
            float fRed = 1;
            float fGreen = 1;
            float fBlue = 1;
            float fAlpha = 1;

            try
            {
                if (useAlpha)
                {
                    fAlpha = float.Parse(splitValue[3]);
                }
                fRed = float.Parse(splitValue[0]);
                fGreen = float.Parse(splitValue[1]);
                fBlue = float.Parse(splitValue[2]);
            }
            catch (FormatException)
            {
                // Not a valid value, just use default
            }

            // Each channel is clamped to 0..1 before scaling, so that FromArgb gets values from 0
            // to 255 and does not throw.
            if (fRed < 0)
                fRed = 0;
            else if (fRed > 1)
                fRed = 1;

            if (fGreen < 0)
                fGreen = 0;
            else if (fGreen > 1)
                fGreen = 1;

            if (fBlue < 0)
                fBlue = 0;
            else if (fBlue > 1)
                fBlue = 1;

            if (fAlpha < 0)
                fAlpha = 0;
            else if (fAlpha > 1)
                fAlpha = 1;

            // Worked example: "0.5, 2, -1" has no alpha, so alpha is 1. Red is 0.5, green is
            // clamped to 1 and blue to 0. This gives ARGB(255, 128, 255, 0), because
            // Math.Round(127.5) rounds to the even value 128.
            Color fullValue = Color.FromArgb((int)Math.Round(fAlpha * 255), (int)Math.Round(fRed * 255), (int)Math.Round(fGreen * 255), (int)Math.Round(fBlue * 255));

            // The picker type follows the channel count read above, so a three-part value never
            // gets an alpha slider.
            Type pickerType = useAlpha ? typeof(G2ColorPickerRGBA) : typeof(G2ColorPicker);

            PropertyEnumerator propEnum = AppendManagedProperty(category, 0, propertyDisplayName, type, fullValue, tooltip,
                new PropertyDropDownContentAttribute(pickerType));

            if (bIsDefaultValue)
            {
                // Change font weight if prop diverges from prototype default
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Regular);
            }
            else
            {
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Bold);
            }

            // The wrapper keeps useAlpha, so the string it writes back has the same shape as the
            // one read here.
            IPropertyWrapper wrapper = new ColorEntityPropertyWrapper(propEnum, entity, propertyDisplayName, m_theBinder, useAlpha);
            propEnum.Property.Tag = wrapper;
            propertyNameToWrapper[propertyDisplayName].Add(wrapper); // multiple value edit isn't supported
            // The list feel goes with the PropertyDropDownContentAttribute above, so the picker
            // control opens as the row's drop-down.
            propEnum.Property.Feel = GetRegisteredFeel("list");
            return propEnum;
        }

        /// <summary>
        /// Enum row: the value stays a string, and its list feel shows the entries that its
        /// StandardEntityPropertyWrapper supplies from the connector's PossibleValues.
        /// </summary>
        private PropertyEnumerator AddEnumEntityProperty(PropertyEnumerator category, MaterialEditorModel.InputConnector entity,
            string propertyDisplayName, string propertyName)
        {
            string value = entity.GetValue();
            Boolean bIsDefaultValue = entity.GetValue() == entity.ConnectorTemplate.DefaultValue;
            string tooltip = entity.ConnectorTemplate.Name;

            Type type = typeof(string);
            Attribute[] attrs = new Attribute[] { new TypeConverterAttribute(TypeConverters.GetTypeConverterType(type)) };
            PropertyEnumerator propEnum = AppendManagedProperty(category, 0, propertyDisplayName, type, value, tooltip, attrs);

            if (bIsDefaultValue)
            {
                // Change font weight if prop diverges from prototype default
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Regular);
            }
            else
            {
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Bold);
            }

            IPropertyWrapper wrapper = new StandardEntityPropertyWrapper(propEnum, entity, propertyDisplayName, m_theBinder);
            propEnum.Property.Tag = wrapper;
            propertyNameToWrapper[propertyDisplayName].Add(wrapper); // multiple value edit isn't supported

            propEnum.Property.Feel = GetRegisteredFeel("list");
            return propEnum;
        }

        private PropertyEnumerator AddBoolEntityProperty(PropertyEnumerator category, MaterialEditorModel.InputConnector entity,
            string propertyDisplayName, string propertyName)
        {
            // Reading ignores case, so "TRUE" and "true" both tick the box. The default check
            // below is case-sensitive, so "True" against a default of "true" still shows bold.
            bool value = entity.GetValue().ToLower() == "true";
            Boolean bIsDefaultValue = entity.GetValue() == entity.ConnectorTemplate.DefaultValue;
            string tooltip = entity.ConnectorTemplate.Name;

            Type type = typeof(bool);
            Attribute[] attrs = new Attribute[] { new TypeConverterAttribute(TypeConverters.GetTypeConverterType(type)) };
            PropertyEnumerator propEnum = AppendManagedProperty(category, 0, propertyDisplayName, type, value, tooltip, attrs);

            if (bIsDefaultValue)
            {
                // Change font weight if prop diverges from prototype default
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Regular);
            }
            else
            {
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Bold);
            }

            // On toggle, StandardEntityPropertyWrapper commits the grid value through ToString,
            // which gives "True" or "False".
            IPropertyWrapper wrapper = new StandardEntityPropertyWrapper(propEnum, entity, propertyDisplayName, m_theBinder);
            propEnum.Property.Tag = wrapper;
            propertyNameToWrapper[propertyDisplayName].Add(wrapper); // multiple value edit isn't supported
            // The checkbox feel and look turn the value into a clickable box instead of editable
            // text.
            propEnum.Property.Feel = GetRegisteredFeel("checkbox");
            propEnum.Property.Value.Look = new PropertyCheckboxLook();
            
            return propEnum;
        }

        /// <summary>
        /// Fallback row: the connector value is shown as plain editable text. Float vectors are
        /// only checked when committed, by StandardEntityPropertyWrapper. propertyType is not used.
        /// </summary>
        private PropertyEnumerator AddStandardEntityProperty(PropertyEnumerator category, MaterialEditorModel.InputConnector entity,
            string propertyDisplayName, string propertyType)
        {
            string value = entity.GetValue();
            Boolean bIsDefaultValue = entity.GetValue() == entity.ConnectorTemplate.DefaultValue;
            string tooltip = entity.ConnectorTemplate.Name;

            Type type = typeof(string);
            Attribute[] attrs = new Attribute[] { new TypeConverterAttribute(TypeConverters.GetTypeConverterType(type)) };
            PropertyEnumerator propEnum = AppendManagedProperty(category, 0, propertyDisplayName, type, value, tooltip, attrs);

            if (bIsDefaultValue)
            {
                // Change font weight if prop diverges from prototype default
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Regular);
            }
            else
            {
                propEnum.Property.Font = new System.Drawing.Font(propEnum.Property.Font, FontStyle.Bold);
            }

            IPropertyWrapper wrapper = new StandardEntityPropertyWrapper(propEnum, entity, propertyDisplayName, m_theBinder);
            propEnum.Property.Tag = wrapper;
            propertyNameToWrapper[propertyDisplayName].Add(wrapper); // multiple value edit isn't supported

            return propEnum;
        }


        #endregion

        #region Output Expose Entity Properties

        /// <summary>
        /// Adds Name and Priority rows for each connector flagged IsExposed or IsExposedUnrolled,
        /// plus a node Priority row for output nodes. Each row uses a GeneralPropertyWrapper whose
        /// delegates assign the model directly.
        /// </summary>
        private void AddEntityExposeProperties(MaterialEditorModel.INode entity)
        {
            List<MaterialEditorModel.InputConnector> exposed = entity.inputConnectors.FindAll(
                delegate(MaterialEditorModel.InputConnector c)
                {
                    return c.IsExposed || c.IsExposedUnrolled;
                }
            );

            // Both PS_OUTPUT and VS_OUTPUT count as output nodes. They get the category even when
            // none of their connectors is exposed.
            bool isOutputNode = (entity.nodeTemplate.NodeType == MaterialEditorModel.NodeTemplate.eNODETYPE.PS_OUTPUT) ||
                (entity.nodeTemplate.NodeType == MaterialEditorModel.NodeTemplate.eNODETYPE.VS_OUTPUT);

            // A node with no exposed connectors that is not an output node gets no Exposed
            // Parameters category at all.
            if(exposed.Count <= 0 && !isOutputNode)
                return;

            PropertyEnumerator exposedCategory = AppendRootCategory(1, "Exposed Parameters");

            if (isOutputNode)
            {
                string strSelectedNodeCategory = "Node";
                PropertyEnumerator nodeCategory = AppendSubCategory(exposedCategory, 1, strSelectedNodeCategory);
                {
                    PropertyEnumerator propEnumPriority = AppendManagedProperty(nodeCategory, 1, "Priority", typeof(float), entity.UserInterfacePriority, "");

                    // The grid-to-model delegate assigns UserInterfacePriority directly rather
                    // than through a command. The cast requires the row to hold a float, which its
                    // typeof(float) registration provides.
                    IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnumPriority,
                        delegate()
                        {
                            entity.UserInterfacePriority = (float)propEnumPriority.Property.Value.GetValue();
                        },
                        delegate()
                        {
                            propEnumPriority.Property.Value.SetValue(entity.UserInterfacePriority);
                        }, m_theBinder);
                    propEnumPriority.Property.Tag = wrapper;
                }
            }
            
            foreach (MaterialEditorModel.InputConnector inputConnector in exposed)
            {
                // One subcategory per exposed connector, labelled with the connector's own name,
                // with that connector's Name and Priority rows inside it.
                string strSelectedNodeCategory = ((MaterialEditorModel.IConnector)inputConnector).Name;
                PropertyEnumerator connectorCategory = AppendSubCategory(exposedCategory, 1, strSelectedNodeCategory);
                {
                    // The Name row edits UserInterfaceName, the label shown for the exposed
                    // parameter, not the connector's template name.
                    PropertyEnumerator propEnumName = AppendManagedProperty(connectorCategory, 1, "Name", typeof(string), inputConnector.UserInterfaceName, "");

                    IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnumName,
                        delegate()
                        {
                            inputConnector.UserInterfaceName = (string)propEnumName.Property.Value.GetValue();
                        },
                        delegate()
                        {
                            propEnumName.Property.Value.SetValue(inputConnector.UserInterfaceName);
                        }, m_theBinder);
                    propEnumName.Property.Tag = wrapper;
                }

                {
                    PropertyEnumerator propEnumPriority = AppendManagedProperty(connectorCategory, 1, "Priority", typeof(float), inputConnector.UserInterfacePriority, "");

                    IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnumPriority, 
                        delegate()
                        {
                            inputConnector.UserInterfacePriority = (float)propEnumPriority.Property.Value.GetValue();
                        },
                        delegate()
                        {
                            propEnumPriority.Property.Value.SetValue(inputConnector.UserInterfacePriority);
                        }, m_theBinder);
                    propEnumPriority.Property.Tag = wrapper;
                }
            }
        }

        #endregion

        #region Entity name, type, texture

        /// <summary>
        /// Node category. Name shows DisplayName with Comment as its tooltip, and Type shows the
        /// template name as read-only. Both rows read CurrentEntity instead of the entity argument;
        /// from Update these are the same node.
        /// </summary>
        private PropertyEnumerator AddEntityNameProperty(MaterialEditorModel.INode entity)
        {
            PropertyEnumerator nameCategory = AppendRootCategory(1, "Node");

            PropertyEnumerator newPropEnum = AppendManagedProperty(nameCategory, 1, "Name",
                typeof(string), CurrentEntity.DisplayName, CurrentEntity.Comment);

            // Renames go through EntityNameWrapper as RenameNode commands. The wrapper is
            // registered under "Name" and the type wrapper under "Type".
            IPropertyWrapper wrapper = new EntityNameWrapper(newPropEnum, CurrentEntity, Binder);
            newPropEnum.Property.Tag = wrapper;
            propertyNameToWrapper["Name"].Add(wrapper);

            PropertyEnumerator newPropEnum2 = AppendManagedProperty(nameCategory, 1, "Type",
                typeof(string), CurrentEntity.nodeTemplate.Name, "");

            IPropertyWrapper wrapper2 = new EntityNodeTypeWrapper(newPropEnum2, CurrentEntity, Binder);
            newPropEnum2.Property.Tag = wrapper2;
            propertyNameToWrapper["Type"].Add(wrapper2);

            return newPropEnum;
        }

        /// <summary>
        /// Sampler category with FilterMode, WrapMode and LodMode rows, each writing the node's
        /// SamplerState directly through delegates. The cast needs CurrentEntity to be a concrete
        /// Node; otherwise an InvalidCastException leaves Update.
        /// </summary>
        private void AddSamplerProperties(MaterialEditorModel.INode entity)
        {
            PropertyEnumerator samplerPropCategory = AppendRootCategory(1, "Sampler");
            MaterialEditorModel.Node node = (MaterialEditorModel.Node)CurrentEntity;

            {
                PropertyEnumerator propEnum = AppendManagedProperty(samplerPropCategory, 1, "FilterMode",
                    typeof(MaterialEditorModel.FilterMode), node.SamplerState.FilterMode, "Filter Mode");

                IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnum,
                    delegate()
                    {
                        node.SamplerState.FilterMode = (MaterialEditorModel.FilterMode)propEnum.Property.Value.GetValue();
                    },
                    delegate()
                    {
                        propEnum.Property.Value.SetValue(node.SamplerState.FilterMode);
                    }, m_theBinder);
                propEnum.Property.Tag = wrapper;
            }

            {
                // This row reads and writes only WrapModeU.
                PropertyEnumerator propEnum = AppendManagedProperty(samplerPropCategory, 1, "WrapMode",
                    typeof(MaterialEditorModel.WrapMode), node.SamplerState.WrapModeU, "WrapMode");

                IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnum,
                    delegate()
                    {
                        node.SamplerState.WrapModeU = (MaterialEditorModel.WrapMode)propEnum.Property.Value.GetValue();
                    },
                    delegate()
                    {
                        propEnum.Property.Value.SetValue(node.SamplerState.WrapModeU);
                    }, m_theBinder);
                propEnum.Property.Tag = wrapper;
            }

            {
                PropertyEnumerator propEnum = AppendManagedProperty(samplerPropCategory, 1, "LodMode",
                    typeof(MaterialEditorModel.LodMode), node.SamplerState.LodMode, "LOD Mode");

                IPropertyWrapper wrapper = new GeneralPropertyWrapper(propEnum,
                    delegate()
                    {
                        node.SamplerState.LodMode = (MaterialEditorModel.LodMode)propEnum.Property.Value.GetValue();
                    },
                    delegate()
                    {
                        propEnum.Property.Value.SetValue(node.SamplerState.LodMode);
                    }, m_theBinder);
                propEnum.Property.Tag = wrapper;
            }
        }

        /// <summary>
        /// Texture category with a single row showing sDefaultTexture in its short tex: form. The
        /// editbutton feel adds a button, which OnPropertyButtonClicked sends to ButtonClicked, and
        /// drops are handled by the same wrapper.
        /// </summary>
        private PropertyEnumerator AddTextureProperty(MaterialEditorModel.INode entity)
        {
            PropertyEnumerator texturePropCategory = AppendRootCategory(1, "Texture");

            PropertyEnumerator newPropEnum = AppendManagedProperty(texturePropCategory, 1, "Default Resource", 
                typeof(string), ((MaterialEditorModel.Node)CurrentEntity).sDefaultTexture, "Default Texture");

            IPropertyWrapper wrapper = new EntityTextureWrapper(newPropEnum, CurrentEntity, Binder);
            newPropEnum.Property.Tag = wrapper;
            
            newPropEnum.Property.Feel = GetRegisteredFeel("editbutton");
            
            propertyNameToWrapper["Texture"].Add(wrapper);

            return newPropEnum;
        }

        #endregion

        #region Entity property

        /// <summary>
        /// Signature shared by the per-type row builders that AddEntityProperty looks up.
        /// </summary>
        delegate PropertyEnumerator AddEntityPropertyDelegate(PropertyEnumerator category, MaterialEditorModel.InputConnector entity, string propertyDisplayName, string propertyType);

        /// <summary>
        /// Maps a value type to its row builder. When a type has no entry, AddEntityProperty uses
        /// AddStandardEntityProperty.
        /// </summary>
        Dictionary<Type, AddEntityPropertyDelegate> addEntityPropertyDelegateMap = new Dictionary<Type, AddEntityPropertyDelegate>();

        /// <summary>
        /// Picks a value type from the connector's unit, then builds the row with the builder
        /// registered for that type, or with the standard string row.
        /// </summary>
        private PropertyEnumerator AddEntityProperty(PropertyEnumerator category, MaterialEditorModel.InputConnector entity,
             string propertyDisplayName, string propertyType)
        {
            AddEntityPropertyDelegate addEntityProperty;        

            // default to string type
            Type type = typeof(string);

            // The unit is compared in lowercase, so "Float" maps to float. "float3" matches no
            // case and stays string. The Color branch is not reached from Update, which sends
            // units starting with "color" to AddColorEntityProperty first.
            switch (((MaterialEditorModel.IConnector)entity).ConnectorTemplate.Unit.ToLower())
            {
                case "float":
                    type = typeof(float);
                    break;
                case "color":
                case "colorrgba":
                    type = typeof(Color);
                    break;
                default:
                    break;
            }

            if (addEntityPropertyDelegateMap.TryGetValue(type, out addEntityProperty))
            {
                // The display name is passed for both string arguments; the propertyType received
                // here is not passed on.
                return addEntityProperty(category, entity, propertyDisplayName, propertyDisplayName);
            }
            else
            {
                return AddStandardEntityProperty(category, entity, propertyDisplayName, propertyDisplayName);
            }
        }

        #endregion

        #region Update

        /// <summary>
        /// Rebuilds the rows for the same node without changing the event subscription.
        /// </summary>
        public void ForceUpdate()
        {
            Clear();
            propertyNameToWrapper.Clear();
            Update();
        }

        /// <summary>
        /// The new modifier hides Control.Update inside this class, so calls made here rebuild the
        /// rows instead of repainting. A caller holding a Control reference still reaches the base
        /// repaint.
        /// </summary>
        private new void Update()
        {
            // The comment area of 80 pixels shows the tooltip text given to each row, such as the
            // connector template name.
            CommentsHeight = 80;
            CommentsVisibility = true;

            if (CurrentEntity != null)
            {
                // Redraw is off while rows are appended and is turned back on, followed by
                // Refresh, once the last category is added.
                ControlUtil.SetRedraw(this, false);

                AddEntityNameProperty(CurrentEntity);

                if (CurrentEntity.nodeTemplate.NodeType == MaterialEditorModel.NodeTemplate.eNODETYPE.PS_OUTPUT)
                {
                    AddTextureProperty(CurrentEntity);
                }

                if (CurrentEntity.nodeTemplate.NodeType == MaterialEditorModel.NodeTemplate.eNODETYPE.SAMPLER)
                {
                    AddSamplerProperties(CurrentEntity);
                }

                PropertyEnumerator propertiesCategory = AppendRootCategory(1, "Properties");

                // Order of checks per connector: a unit starting with "color" comes first, then
                // template type "bool", then "enum", and anything else goes to AddEntityProperty.
                // For example, unit "colorRGBA" with type "float4" becomes a colour row.
                foreach (MaterialEditorModel.InputConnector connector in CurrentEntity.inputConnectors)
                {
                    // Only an ApplicationException is caught. It skips that one connector's row
                    // and the loop goes on; any other exception leaves Update.
                    try
                    {
                        string propertyName = ((MaterialEditorModel.IConnector)connector).ConnectorTemplate.Name;
                        string propertyType = ((MaterialEditorModel.IConnector)connector).ValueType;
                        string displayName = TrimPropertyName(CurrentEntity, propertyName);

                        if (((MaterialEditorModel.IConnector)connector).ConnectorTemplate.Unit.ToLower().StartsWith("color"))
                        {
                            AddColorEntityProperty(propertiesCategory, connector, displayName, displayName);
                        }
                        else if (((MaterialEditorModel.IConnector)connector).ConnectorTemplate.Type.ToLower() == "bool")
                        {
                            AddBoolEntityProperty(propertiesCategory, connector, displayName, displayName);
                        }
                        else if (((MaterialEditorModel.IConnector)connector).ConnectorTemplate.Type.ToLower() == "enum")
                        {
                            AddEnumEntityProperty(propertiesCategory, connector, displayName, displayName);
                        }
                        else
                        {
                            AddEntityProperty(propertiesCategory, connector, displayName, propertyType);
                        }
                    }
                    catch (ApplicationException)
                    {
                    }
                }

                AddEntityExposeProperties(CurrentEntity);

                ControlUtil.SetRedraw(this, true);
                this.Refresh();
            }
        }

        #endregion

        #region Wrapper classes

        /// <summary>
        /// Contract between the grid and one row. PropertyChangedInGrid carries a grid edit into
        /// the model, and PropertyChangedInModel copies the model value into the row. The other
        /// members are optional hooks for drop-down lists and drag and drop, which most wrappers
        /// leave empty.
        /// </summary>
        public interface IPropertyWrapper
        {
            PropertyEnumerator PropEnum { get; }

            void PropertyChangedInGrid();

            void PropertyChangedInModel();
            
            void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e);

            void OnDragOver(object sender, DragEventArgs drgevent);

            void OnDragDrop(object sender, DragEventArgs drgevent);
        }

        /// <summary>
        /// Name row wrapper that renames the node through a RenameNode command, choosing the pixel
        /// or vertex shader graph depending on where the node is found.
        /// </summary>
        private class EntityNameWrapper : IPropertyWrapper
        {
            protected MaterialEditorModel.INode entity;
            protected PropertyEnumerator propEnum;
            protected GraphBinder binder;

            public EntityNameWrapper(PropertyEnumerator propEnum, MaterialEditorModel.INode entity,
                GraphBinder binder)
            {
                this.entity = entity;
                this.propEnum = propEnum;
                this.binder = binder;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }

            public virtual void PropertyChangedInGrid()
            {
                string val = propEnum.Property.Value.GetValue() as string;

                // Acts on the binder's first selected element, not on the stored entity. The
                // selection must therefore be non-empty and be the node this grid shows.
                RENNOTIX.Tools.GraphControl.IElement activeElement = binder.SelectedElements[0];

                // The pixel shader graph is searched first, then the vertex shader graph. If
                // neither holds the element, no command runs and the grid keeps the typed text
                // until the next rebuild.
                if (binder.Graph.FindElementFromTag(activeElement.Tag) != null)
                {
                    RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.RenameNode command = new RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.RenameNode(binder, activeElement.Tag as MaterialEditorModel.INode,
                        val, MaterialEditorModel.ShaderType.PixelShader);
                    CommandSystem.CommandManager.ExecuteCommand(command);
                }
                else if (binder.GraphVS.FindElementFromTag(activeElement.Tag) != null)
                {
                    RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.RenameNode command = new RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.RenameNode(binder, activeElement.Tag as MaterialEditorModel.INode,
                        val, MaterialEditorModel.ShaderType.VertexShader);
                    CommandSystem.CommandManager.ExecuteCommand(command);
                }
            }

            public virtual void PropertyChangedInModel()
            {
                // The model-to-grid direction writes entity.Name into the row.
                propEnum.Property.Value.SetValue(entity.Name);
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
            }

            public virtual void OnDragOver(object sender, DragEventArgs drgevent)
            {                
            }

            public virtual void OnDragDrop(object sender, DragEventArgs drgevent)
            {                
            }
        }

        /// <summary>
        /// Texture row wrapper: it accepts dropped texture resources, stores them in the short tex:
        /// form and sends the current texture to the asset browser on a button click.
        /// </summary>
        private class EntityTextureWrapper : IPropertyWrapper
        {
            protected MaterialEditorModel.INode entity;
            protected PropertyEnumerator propEnum;
            protected GraphBinder binder;

            public EntityTextureWrapper(PropertyEnumerator propEnum, MaterialEditorModel.INode entity, GraphBinder binder)
            {
                this.entity = entity;
                this.propEnum = propEnum;
                this.binder = binder;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }

            public virtual void PropertyChangedInGrid()
            {
            }

            public virtual void PropertyChangedInModel()
            {
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
            }

            /// <summary>
            /// The drag is accepted only for a list holding exactly one ResourceID, a single
            /// ResourceID, or text that IsValidResourceID accepts. In every case the innermost
            /// source extension must equal "tex", compared case-sensitively, before Copy is
            /// allowed.
            /// </summary>
            public virtual void OnDragOver(object sender, DragEventArgs e)
            {
                ResourceID resourceID = ResourceID.Empty;

                bool resourceFound = false;

                if (e.Data.GetDataPresent(typeof(List<ResourceID>)))
                {
                    List<ResourceID> resourceList;
                    e.Data.GetData(out resourceList);

                    // A list of two or more ids is not accepted, since a row holds only one
                    // texture.
                    if (resourceList.Count == 1)
                    {
                        resourceID = resourceList[0];
                        resourceFound = true;
                    }
                }
                else if (e.Data.GetDataPresent(typeof(ResourceID)))
                {
                    e.Data.GetData(out resourceID);
                    resourceFound = true;
                }
                else if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    String rid;
                    e.Data.GetData(out rid);

                    if (ResourceID.IsValidResourceID(rid))
                    {
                        resourceID = new ResourceID(rid);
                        resourceFound = true;
                    }
                }

                if (resourceFound && resourceID.InnermostSourceResourceID.Extension.Equals("tex"))
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }

            /// <summary>
            /// No checks are repeated here; this relies on OnDragOver having let through only the
            /// three payload kinds. From a list, the first id is used.
            /// </summary>
            public virtual void OnDragDrop(object sender, DragEventArgs e)
            {
                ResourceID rid;

                if (e.Data.GetDataPresent(typeof(List<ResourceID>)))
                {
                    rid = e.Data.GetData<List<ResourceID>>()[0];
                }
                else if (e.Data.GetDataPresent(typeof(ResourceID)))
                {
                    rid = e.Data.GetData<ResourceID>();
                }
                else
                {
                    rid = new ResourceID(e.Data.GetData<string>());
                }

                ((Control)propEnum.Property.ParentGrid).Invalidate(true);

                // The full id is shortened before storing, for example
                // "assembly:/a/b.texture?/c.tex" becomes "tex:a/b#c".
                string rg1 = G2ToG1(rid.ToString());
                // The row is updated first, then the selected node's sDefaultTexture is assigned
                // directly rather than through a command.
                propEnum.Property.Value.SetValue(rg1);

                ((MaterialEditorModel.Node)binder.SelectedElements[0].Tag).sDefaultTexture = G2ToG1(rid.ToString());
            }

            /// <summary>
            /// Order matters: ".texture?/" is replaced before ".tex" is removed, otherwise the
            /// removal would cut ".texture?/" into "ure?/". Any further ".tex" in the string is
            /// also removed.
            /// </summary>
            public string G2ToG1(String resourceID)
            {
                return resourceID.Replace("assembly:/", "tex:").Replace(".texture?/", "#").Replace(".tex", "");
            }

            /// <summary>
            /// Reverse of G2ToG1: "tex:a/b#c" becomes "assembly:/a/b.texture?/c.tex". Every '#' is
            /// turned back into ".texture?/".
            /// </summary>
            public string G1ToG2(string resourceID)
            {
                return resourceID.Replace("tex:", "assembly:/").Replace("#", ".texture?/") + ".tex";
            }

            // Passes the Texture resouce path onto asset browser
            public bool ButtonClicked()
            {
                // The stored short form is expanded back to a full resource id before the asset
                // browser action gets it.
                string path = G1ToG2(propEnum.Property.Value.GetValue().ToString());
                ResourceID id = new ResourceID(path);
                // An empty protocol returns false, which OnPropertyButtonClicked passes on as no
                // property change.
                if (id.ProtocolName.IsEmpty())
                {
                    // Invalid path, don't bother selecting
                    return false;
                }

                // Forward this resource id to the asset browser
                RENNOTIX.Editor.Services.IResourceActionsService svcResourceActions = ToolsBase.Model.PluginServices.ServiceManager.Instance.GetServiceInstance<RENNOTIX.Editor.Services.IResourceActionsService>();
                // The action is looked up by its name string. If it is missing, only a debug line
                // is written and the method still returns true.
                ActionSystem.Action actSelectInAssetBrowser = svcResourceActions.NavigationResourceActions.FindAction("AssetView.TreeContextMenuGroup.SelectInAssetBrowser");

                if (actSelectInAssetBrowser != null)
                {
                    // The selection is set before Click, so the action works on this id.
                    svcResourceActions.SelectedResources = new ResourceID[]{ id };
                    actSelectInAssetBrowser.Click();
                }
                else
                {
                    Base.G2Debug.WriteLine("Could not find Action {0}. It has possibly been renamed or removed.", "AssetView.TreeContextMenuGroup.SelectInAssetBrowser");
                }

                return true;
            }
        }

        /// <summary>
        /// Type row wrapper that keeps the row read-only: any edit is replaced by the node
        /// template's name.
        /// </summary>
        private class EntityNodeTypeWrapper : IPropertyWrapper
        {
            protected MaterialEditorModel.INode entity;
            protected PropertyEnumerator propEnum;
            protected GraphBinder binder;

            public EntityNodeTypeWrapper(PropertyEnumerator propEnum, MaterialEditorModel.INode entity, GraphBinder binder)
            {
                this.entity = entity;
                this.propEnum = propEnum;
                this.binder = binder;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }
            
            public virtual void PropertyChangedInGrid()
            {
                // readonly                
                propEnum.Property.Value.SetValue(entity.nodeTemplate.Name);
            }

            public virtual void PropertyChangedInModel()
            {
                propEnum.Property.Value.SetValue(entity.nodeTemplate.Name);
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
            }

            public virtual void OnDragOver(object sender, DragEventArgs drgevent)
            {
            }

            public virtual void OnDragDrop(object sender, DragEventArgs drgevent)
            {
            }
        }

        /// <summary>
        /// Wrapper driven by two delegates, so one class serves the priority, name and sampler
        /// rows. Both delegates must be non-null, because they are called without checks.
        /// </summary>
        private class GeneralPropertyWrapper : IPropertyWrapper
        {
            protected PropertyEnumerator propEnum;
            protected Action changedInGridAction;
            protected Action changedInModelAction;
            protected GraphBinder binder;

            public GeneralPropertyWrapper(PropertyEnumerator propEnum, Action changedInGridAction, Action changedInModelAction, GraphBinder binder)
            {
                this.propEnum = propEnum;
                this.changedInGridAction = changedInGridAction;
                this.changedInModelAction = changedInModelAction;
                this.binder = binder;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }

            /// <summary>
            /// Runs the grid-to-model delegate captured when the row was built, usually a direct
            /// assignment to the model.
            /// </summary>
            public virtual void PropertyChangedInGrid()
            {
                changedInGridAction();
            }

            public virtual void PropertyChangedInModel()
            {
                changedInModelAction();
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
            }

            public virtual void OnDragOver(object sender, DragEventArgs drgevent)
            {
            }

            public virtual void OnDragDrop(object sender, DragEventArgs drgevent)
            {
            }
        }

        /// <summary>
        /// Colour row wrapper that turns the picked Color back into a comma-separated string of
        /// channels and commits it as a SetProperty command.
        /// </summary>
        public class ColorEntityPropertyWrapper : IPropertyWrapper
        {
            protected MaterialEditorModel.InputConnector entity;
            protected string propertyName;
            protected PropertyEnumerator propEnum;
            protected GraphBinder theBinder;
            private bool useAlpha;

            public ColorEntityPropertyWrapper(PropertyEnumerator propEnum, MaterialEditorModel.InputConnector entity, string propertyName,
                GraphBinder theBinder, bool useAlpha)
            {
                this.theBinder = theBinder;
                this.entity = entity;
                this.propertyName = propertyName;
                this.propEnum = propEnum;
                this.useAlpha = useAlpha;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }

            public virtual void PropertyChangedInGrid()
            {
                // Each byte is divided by 255f, so R=128 becomes about 0.502. Alpha is written
                // only when the row was built with four channels.
                Color value = (Color)propEnum.Property.Value.GetValue();

                string valueString = useAlpha ?
                    string.Format("{0}, {1}, {2}, {3}", value.R / 255f, value.G / 255f, value.B / 255f, value.A / 255f) :
                    string.Format("{0}, {1}, {2}", value.R / 255f, value.G / 255f, value.B / 255f);

                // The target node is the binder's first selected element; the connector is the one
                // stored when the row was built.
                RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.SetProperty command = new RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.SetProperty(theBinder, theBinder.SelectedElements[0].Tag as MaterialEditorModel.INode, entity, valueString);
                CommandSystem.CommandManager.ExecuteCommand(command);
            }

            /// <summary>
            /// Empty: model changes reach this row through the full rebuild that
            /// NodePropertyValueChanged triggers.
            /// </summary>
            public virtual void PropertyChangedInModel()
            {
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
            }

            public virtual void OnDragOver(object sender, DragEventArgs drgevent)
            {
            }

            public virtual void OnDragDrop(object sender, DragEventArgs drgevent)
            {
            }
        }

        /// <summary>
        /// Wrapper for text, enum and bool rows. It checks float vectors, commits values as
        /// SetProperty commands and fills drop-down lists from PossibleValues.
        /// </summary>
        private class StandardEntityPropertyWrapper : IPropertyWrapper
        {
            protected MaterialEditorModel.InputConnector entity;
            protected string propertyName;
            protected PropertyEnumerator propEnum;
            protected GraphBinder theBinder;

            public StandardEntityPropertyWrapper(PropertyEnumerator propEnum, MaterialEditorModel.InputConnector entity, string propertyName, GraphBinder theBinder)
            {
                this.entity = entity;
                this.propertyName = propertyName;
                this.propEnum = propEnum;
                this.theBinder = theBinder;
            }

            public PropertyEnumerator PropEnum
            {
                get { return propEnum; }
            }

            /// <summary>
            /// Reads the grid value as text, checks it against the connector's value type, then
            /// either commits it and reloads the row from the model, or puts the model value back
            /// and shows a message.
            /// </summary>
            public virtual void PropertyChangedInGrid()
            {
                string value = propEnum.Property.Value.GetValue().ToString();
                bool bValidate = true;
                
                // "float" and "float1" need one part, "float2" to "float4" need two to four. Any
                // other value type is committed without a check.
                switch (((MaterialEditorModel.IConnector)entity).ValueType)
                {
                    case "float":
                    case "float1":
                        bValidate = ValidateFloatProperty(ref value, 1);
                        break;
                    case "float2":
                        bValidate = ValidateFloatProperty(ref value, 2);
                        break;
                    case "float3":
                        bValidate = ValidateFloatProperty(ref value, 3);
                        break;
                    case "float4":
                        bValidate = ValidateFloatProperty(ref value, 4);
                        break;
                    default:
                        break;
                }

                if (bValidate)
                {
                    // The committed value is then read back from the connector, so the row shows
                    // what the model stored rather than the typed text.
                    RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.SetProperty command = new RENNOTIX.Tools.Editor.MaterialEditor.GraphCommands.SetProperty(theBinder, theBinder.SelectedElements[0].Tag as MaterialEditorModel.INode, entity, value);
                    CommandSystem.CommandManager.ExecuteCommand(command);

                    // Set the property to force it to return to its original color if the value is set to the default before being applied. 
                    PropEnum.Property.Value.SetValue(((MaterialEditorModel.IConnector)entity).GetValue());
                }
                else
                {
                    // Put the value back because we did not commit the change to the editor
                    PropEnum.Property.Value.SetValue(((MaterialEditorModel.IConnector)entity).GetValue());
                    // The message names the connector's ConnectorType after the grid value has
                    // been reset.
                    MessageBox.Show("Input doesn't match type of property: " + ((MaterialEditorModel.IConnector)entity).ConnectorType);
                }
            }

            /// <summary>
            /// Checks a comma-separated vector and rewrites it in place. The part count must equal
            /// vectorLen, and each part must parse as a double. For example, float3 with "1, 2"
            /// fails on count, and "1, 2, x" fails on the third part. Valid parts are reformatted
            /// with FormatDouble to 15 digits and joined by "," with no spaces.
            /// </summary>
            private bool ValidateFloatProperty(ref string newVal, int vectorLen)
            {
                string[] vectorStr = newVal.Split(',');
                if (vectorStr.Length != vectorLen)
                {
                    return false;
                }

                for (int i = 0; i < vectorStr.Length; i++)
                {
                    double dummy = 0.0;
                    // TryParse with default styles accepts leading and trailing spaces, so a part
                    // like " 2.5" left by Split still parses; the current culture decides the
                    // decimal separator.
                    if (!double.TryParse(vectorStr[i], out dummy))
                    {
                        return false;
                    }

                    vectorStr[i] = StringUtil.FormatDouble(dummy, 15);
                }

                newVal = string.Join(",", vectorStr);
                return true;
            }

            public virtual void PropertyChangedInModel()
            {
                // Copies the connector's current string value into the row.
                propEnum.Property.Value.SetValue(entity.GetValue());
            }

            public virtual void OnDisplayedValuesNeeded(DisplayedValuesNeededEventArgs e)
            {
                // A non-null PossibleValues list becomes the row's drop-down entries; without it,
                // the grid keeps its own displayed values.
                if (entity.PossibleValues != null)
                {
                    e.DisplayedValues = ((MaterialEditorModel.IConnector)entity).PossibleValues.ToArray();
                }
            }

            public virtual void OnDragOver(object sender, DragEventArgs drgevent)
            {
            }

            public virtual void OnDragDrop(object sender, DragEventArgs drgevent)
            {
            }
        }
        #endregion
    }
}
