/*
 * Lets the user edit a list of connection entries, each with a name, address and port, and pick
 * one to connect to. The caller passes in a BindingList and the list box binds to it directly, so
 * adding, removing and editing entries here changes the caller's list in place. Selecting an entry
 * copies its fields into the text boxes, and each TextChanged handler writes the edited text back
 * into the selected ConnectionItem. Its PropertyChanged event lets the binding refresh the list.
 * Closing through Connect or a double-click sets ConnectRequested and SelectedConnection, which
 * hold the outcome once the dialog has closed, while Close clears both.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RENNOTIX.Apps.AIDebugger
{
    public class ConnectionDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private ListBox connectionList;
        private Label connectionNameLabel;
        private TextBox connectionNameTB;
        private Label connectionAddressLabel;
        private TextBox connectionAddressTB;
        private Label connectionPortLabel;
        private TextBox connectionPortTB;
        private Button addNewBtn;
        private Button removeSelectedBtn;
        private Button connectBtn;
        private Button closeBtn;

        /// <summary>
        /// This is the caller's own list, so every Add and Remove made by this dialog is visible
        /// outside it.
        /// </summary>
        private BindingList<ConnectionItem> connectionDataSource;
        private ConnectionItem selectedConnection;
        private bool bConnectRequested;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.connectionList = new System.Windows.Forms.ListBox();
            this.connectionNameLabel = new System.Windows.Forms.Label();
            this.connectionNameTB = new System.Windows.Forms.TextBox();
            this.connectionAddressLabel = new System.Windows.Forms.Label();
            this.connectionAddressTB = new System.Windows.Forms.TextBox();
            this.connectionPortLabel = new System.Windows.Forms.Label();
            this.connectionPortTB = new System.Windows.Forms.TextBox();
            this.addNewBtn = new System.Windows.Forms.Button();
            this.removeSelectedBtn = new System.Windows.Forms.Button();
            this.connectBtn = new System.Windows.Forms.Button();
            this.closeBtn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // connectionList
            // 
            this.connectionList.FormattingEnabled = true;
            this.connectionList.Location = new System.Drawing.Point(12, 12);
            this.connectionList.Name = "connectionList";
            this.connectionList.Size = new System.Drawing.Size(301, 121);
            this.connectionList.TabIndex = 0;
            this.connectionList.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.connectionList_MouseDoubleClick);
            this.connectionList.SelectedIndexChanged += new System.EventHandler(this.connectionList_SelectedIndexChanged);
            // 
            // connectionNameLabel
            // 
            this.connectionNameLabel.AutoSize = true;
            this.connectionNameLabel.Location = new System.Drawing.Point(12, 179);
            this.connectionNameLabel.Name = "connectionNameLabel";
            this.connectionNameLabel.Size = new System.Drawing.Size(92, 13);
            this.connectionNameLabel.TabIndex = 1;
            this.connectionNameLabel.Text = "Connection Name";
            // 
            // connectionNameTB
            // 
            this.connectionNameTB.Location = new System.Drawing.Point(111, 176);
            this.connectionNameTB.Name = "connectionNameTB";
            this.connectionNameTB.Size = new System.Drawing.Size(202, 20);
            this.connectionNameTB.TabIndex = 2;
            this.connectionNameTB.TextChanged += new System.EventHandler(this.connectionNameTB_TextChanged);
            // 
            // connectionAddressLabel
            // 
            this.connectionAddressLabel.AutoSize = true;
            this.connectionAddressLabel.Location = new System.Drawing.Point(12, 210);
            this.connectionAddressLabel.Name = "connectionAddressLabel";
            this.connectionAddressLabel.Size = new System.Drawing.Size(58, 13);
            this.connectionAddressLabel.TabIndex = 3;
            this.connectionAddressLabel.Text = "IP Address";
            // 
            // connectionAddressTB
            // 
            this.connectionAddressTB.Location = new System.Drawing.Point(111, 207);
            this.connectionAddressTB.Name = "connectionAddressTB";
            this.connectionAddressTB.Size = new System.Drawing.Size(106, 20);
            this.connectionAddressTB.TabIndex = 4;
            this.connectionAddressTB.TextChanged += new System.EventHandler(this.connectionAddressTB_TextChanged);
            // 
            // connectionPortLabel
            // 
            this.connectionPortLabel.AutoSize = true;
            this.connectionPortLabel.Location = new System.Drawing.Point(223, 210);
            this.connectionPortLabel.Name = "connectionPortLabel";
            this.connectionPortLabel.Size = new System.Drawing.Size(26, 13);
            this.connectionPortLabel.TabIndex = 5;
            this.connectionPortLabel.Text = "Port";
            // 
            // connectionPortTB
            // 
            this.connectionPortTB.Location = new System.Drawing.Point(255, 207);
            this.connectionPortTB.Name = "connectionPortTB";
            this.connectionPortTB.Size = new System.Drawing.Size(58, 20);
            this.connectionPortTB.TabIndex = 6;
            this.connectionPortTB.TextChanged += new System.EventHandler(this.connectionPortTB_TextChanged);
            // 
            // addNewBtn
            // 
            this.addNewBtn.Location = new System.Drawing.Point(12, 139);
            this.addNewBtn.Name = "addNewBtn";
            this.addNewBtn.Size = new System.Drawing.Size(92, 27);
            this.addNewBtn.TabIndex = 7;
            this.addNewBtn.Text = "Add new...";
            this.addNewBtn.UseVisualStyleBackColor = true;
            this.addNewBtn.Click += new System.EventHandler(this.addNewBtn_Click);
            // 
            // removeSelectedBtn
            // 
            this.removeSelectedBtn.Location = new System.Drawing.Point(212, 139);
            this.removeSelectedBtn.Name = "removeSelectedBtn";
            this.removeSelectedBtn.Size = new System.Drawing.Size(101, 27);
            this.removeSelectedBtn.TabIndex = 8;
            this.removeSelectedBtn.Text = "Remove selected";
            this.removeSelectedBtn.UseVisualStyleBackColor = true;
            this.removeSelectedBtn.Click += new System.EventHandler(this.removeSelectedBtn_Click);
            // 
            // connectBtn
            // 
            this.connectBtn.Location = new System.Drawing.Point(12, 248);
            this.connectBtn.Name = "connectBtn";
            this.connectBtn.Size = new System.Drawing.Size(92, 26);
            this.connectBtn.TabIndex = 9;
            this.connectBtn.Text = "Connect";
            this.connectBtn.UseVisualStyleBackColor = true;
            this.connectBtn.Click += new System.EventHandler(this.connectBtn_Click);
            // 
            // closeBtn
            // 
            this.closeBtn.Location = new System.Drawing.Point(212, 248);
            this.closeBtn.Name = "closeBtn";
            this.closeBtn.Size = new System.Drawing.Size(101, 26);
            this.closeBtn.TabIndex = 10;
            this.closeBtn.Text = "Close";
            this.closeBtn.UseVisualStyleBackColor = true;
            this.closeBtn.Click += new System.EventHandler(this.closeBtn_Click);
            // 
            // ConnectionDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 287);
            this.Controls.Add(this.closeBtn);
            this.Controls.Add(this.connectBtn);
            this.Controls.Add(this.removeSelectedBtn);
            this.Controls.Add(this.addNewBtn);
            this.Controls.Add(this.connectionPortTB);
            this.Controls.Add(this.connectionPortLabel);
            this.Controls.Add(this.connectionAddressTB);
            this.Controls.Add(this.connectionAddressLabel);
            this.Controls.Add(this.connectionNameTB);
            this.Controls.Add(this.connectionNameLabel);
            this.Controls.Add(this.connectionList);
            this.Name = "ConnectionDialog";
            this.Text = "AI Debugger Connections";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        // ============================================================
        public ConnectionDialog(BindingList<ConnectionItem> connectionData)
        {
            InitializeComponent();

            this.connectionDataSource = connectionData;
            // Binding to the list makes SelectedItem a ConnectionItem, which every handler below
            // casts to, and DisplayMember makes each row show that item's ConnectionName.
            this.connectionList.DataSource = connectionDataSource;
            this.connectionList.DisplayMember = "ConnectionName";
            ConnectRequested = false;
            SelectedConnection = null;
        }

        // ============================================================
        public bool ConnectRequested
        {
            get
            {
                return bConnectRequested;
            }
            set
            {
                bConnectRequested = value;
            }
        }

        // ============================================================
        public ConnectionItem SelectedConnection
        {
            get
            {
                return selectedConnection;
            }
            set
            {
                selectedConnection = value;
            }
        }

        // ============================================================
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Resetting on each showing means a reused dialog that is closed with the window's own
            // close box does not report the choice from an earlier run.
            ConnectRequested = false;
            SelectedConnection = null;
        }

        // ============================================================
        private void connectBtn_Click(object sender, EventArgs e)
        {
            ConnectRequested = true;
            // When the list is empty, SelectedItem is null, so ConnectRequested can end up true
            // while SelectedConnection is null.
            SelectedConnection = (ConnectionItem)connectionList.SelectedItem;
            this.Close();
        }

        // ============================================================
        private void connectionList_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Gives the same outcome as connectBtn_Click, using whichever item is selected when
            // the double-click arrives.
            ConnectRequested = true;
            SelectedConnection = (ConnectionItem)connectionList.SelectedItem;
            this.Close();
        }

        // ============================================================
        private void closeBtn_Click(object sender, EventArgs e)
        {
            // Clearing both values means this path never hands back an entry.
            ConnectRequested = false;
            SelectedConnection = null;
            this.Close();
        }

        // ============================================================
        private void addNewBtn_Click(object sender, EventArgs e)
        {
            // The default address of a new entry comes from the setting DefaultConnectionAddress.
            ConnectionItem newItem = new ConnectionItem("<type name here>",
                                                        System.Configuration.ConfigurationManager.AppSettings["DefaultConnectionAddress"] ?? "192.168.0.1",
                                                        AIDebugger.DEFAULT_GAMEDEBUG_PORT);
            // Adding to the bound list makes the entry appear at once. Selecting it can fire
            // SelectedIndexChanged, which fills the text boxes too.
            connectionDataSource.Add(newItem);
            connectionList.SelectedItem = newItem;
            // Setting the boxes here fills them even if no selection event fired. Each assignment
            // raises TextChanged, which writes the same value back into newItem, for example the
            // port text "16010" parses back to 16010.
            connectionAddressTB.Text = newItem.ConnectionAddress;
            connectionPortTB.Text = newItem.ConnectionPort.ToString();
            connectionNameTB.Text = newItem.ConnectionName;
        }

        // ============================================================
        private void removeSelectedBtn_Click(object sender, EventArgs e)
        {
            ConnectionItem selectedItem = (ConnectionItem)connectionList.SelectedItem;
            // With nothing selected the button does nothing, and a removal goes straight into the
            // caller's list.
            if (selectedItem != null)
            {
                connectionDataSource.Remove(selectedItem);
            }
        }

        // ============================================================
        private void connectionList_SelectedIndexChanged(object sender, EventArgs e)
        {
            ConnectionItem selectedItem = (ConnectionItem)connectionList.SelectedItem;
            // SelectedItem is null after the last entry is removed, and in that case the text
            // boxes keep their old text.
            if (selectedItem != null)
            {
                connectionAddressTB.Text = selectedItem.ConnectionAddress;
                connectionPortTB.Text = selectedItem.ConnectionPort.ToString();
                connectionNameTB.Text = selectedItem.ConnectionName;
            }
        }

        // ============================================================
        private void connectionNameTB_TextChanged(object sender, EventArgs e)
        {
            // Each edit writes straight into the selected item. This handler also fires when
            // SelectedIndexChanged fills the boxes, which just writes back the value that was
            // read.
            ConnectionItem selectedItem = (ConnectionItem)connectionList.SelectedItem;
            if (selectedItem != null)
            {
                selectedItem.ConnectionName = connectionNameTB.Text;
            }
        }

        // ============================================================
        private void connectionAddressTB_TextChanged(object sender, EventArgs e)
        {
            ConnectionItem selectedItem = (ConnectionItem)connectionList.SelectedItem;
            if (selectedItem != null)
            {
                selectedItem.ConnectionAddress = connectionAddressTB.Text;
            }
        }

        // ============================================================
        private void connectionPortTB_TextChanged(object sender, EventArgs e)
        {
            ConnectionItem selectedItem = (ConnectionItem)connectionList.SelectedItem;
            int port;
            // Text that is not an integer, such as "160a" or an empty box, leaves the stored port
            // unchanged. Any integer that parses, including -5 or 99999, is stored.
            if (selectedItem != null && int.TryParse(connectionPortTB.Text, out port))
            {
                selectedItem.ConnectionPort = port;
            }
        }
    }

    // ============================================================
    public class ConnectionItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor sets these fields directly and raises no PropertyChanged event, so only
        /// the property setters send notifications.
        /// </summary>
        private string connectionName;
        private string connectionAddress;
        private int connectionPort;


        public ConnectionItem(string name, string address, int port)
        {
            this.connectionName = name;
            this.connectionAddress = address;
            this.connectionPort = port;
        }

        public string ConnectionName
        {
            get
            {
                return connectionName;
            }
            set
            {
                connectionName = value;
                // The name passed in matches the property so that bindings such as the list box's
                // DisplayMember can pick up the change.
                RaisePropertyChanged("ConnectionName");
            }
        }

        public string ConnectionAddress
        {
            get
            {
                return connectionAddress;
            }
            set
            {
                connectionAddress = value;
                RaisePropertyChanged("ConnectionAddress");
            }
        }

        public int ConnectionPort
        {
            get
            {
                return connectionPort;
            }
            set
            {
                // The setter notifies even when the value is unchanged, so writing back the same
                // port still raises the event.
                connectionPort = value;
                RaisePropertyChanged("ConnectionPort");
            }
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // When nothing has subscribed yet, for example before the item is in a bound list, the
            // event is simply not raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

    }
}
