using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace RENNOTIX.ToolsBase.View.CommonEntityPropertyEditors
{
    // Documentation is in the partitial class. Does not work with the designer...
    /*
     * Collection of methods used to create a dialog used to edit the properties of a universal graph pin. Feel free to 
     * suggest improvements.
     * 
     * The window looks like this:
     * ===========================
     *                           Pin Properties
     *   ---------------------------------------
     *                      Name | .....................|v|
     *              Display Name | .....................|v|
     *                      Type | .....................|v|
     *                  Contract | .....................|v|
     *               Description | ......................
     *                           | ......................
     *                  --------------          ---------
     *                  |    OK    |          |  Cancel |
     */
    public sealed partial class UniversalPinPropertiesWindow : System.Windows.Forms.Form
    {
        readonly List<string> contractList;
        /// <summary>
        /// Not readonly because CreateTypeList assigns it after construction.
        /// </summary>
        BindingList<TypeHelper> typeList;
        /// <summary>
        /// Create a new universal pin properties window.
        /// </summary>
        /// <param name="windowTitle">Title of the window, e.g. Set Input Pin properties</param>
        public UniversalPinPropertiesWindow(string windowTitle
            )
        {
            // Must run first, since the controls used below are created here.
            InitializeComponent();

            this.Text = windowTitle;

            // Create a list containing the Type combo
            this.CreateTypeList();
            typeComboBox.DataSource = typeList;
            // These strings must match the TypeHelper property names. TypeField casts
            // SelectedValue to ResourceID, which relies on ValueMember being TypeResource.
            typeComboBox.DisplayMember = "G2Name";
            typeComboBox.ValueMember = "TypeResource";

            // Copied into a list the form owns, so it can be sorted and then used by
            // ContractField's setter to ignore unknown contracts.
            contractList = new List<string>(RENNOTIX.Tools.Editor.Model.EntityContracts.GetKnownContracts());
            contractList.Sort();
            contractComboBox.DataSource = contractList;
        }
    }
}
