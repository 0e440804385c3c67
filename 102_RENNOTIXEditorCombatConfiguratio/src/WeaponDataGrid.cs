/*
 * Shows one weapon's three WeaponData sets in a group box laid out as a grid. Rows are low, medium
 * and high; columns are burst bullet count, time between bursts, shoot time and shoot cooldown; a
 * button shows the weapon name. RefreshUI copies the data into the text boxes through the string
 * properties. Each box writes back only when it loses focus, through a per-column Leave handler
 * that parses the text, redisplays the stored value and raises DataChanged. Key handlers move
 * focus by walking the tab order, which relies on each row's four boxes having consecutive tab
 * indexes (101–104, 105–108, 109–112).
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace RENNOTIX.Editor.CombatConfigurationEditorUI
{
    public class WeaponDataGrid : System.Windows.Forms.GroupBox
    {
        public delegate void WeaponButtonClickedEventHandler(System.Object sender);

        /// <summary>
        /// Raised with this grid as sender when the weapon button is clicked.
        /// </summary>
        public event WeaponButtonClickedEventHandler WeaponButtonClick;

        /// <summary>
        /// Assigning this public field directly leaves the button text unchanged; only the
        /// WeaponName setter updates it.
        /// </summary>
        public string weaponName;

        public delegate void DataChangedEventHandler(System.Object sender);

        public event DataChangedEventHandler DataChanged;

        /// <summary>
        /// Box names give row then column, so tbWeapon_12 is the medium row, shoot time column.
        /// </summary>
        private System.Windows.Forms.Button btnWeapon06;
        private System.Windows.Forms.TextBox tbWeapon_23;
        private System.Windows.Forms.TextBox tbWeapon_01;
        private System.Windows.Forms.TextBox tbWeapon_22;
        private System.Windows.Forms.TextBox tbWeapon_21;
        private System.Windows.Forms.TextBox tbWeapon_00;
        private System.Windows.Forms.TextBox tbWeapon_20;
        private System.Windows.Forms.TextBox tbWeapon_11;
        private System.Windows.Forms.TextBox tbWeapon_02;
        private System.Windows.Forms.TextBox tbWeapon_10;
        private System.Windows.Forms.TextBox tbWeapon_13;
        private System.Windows.Forms.TextBox tbWeapon_12;
        private System.Windows.Forms.TextBox tbWeapon_03;
        private System.Windows.Forms.Label lbWeapon06_Low;
        private System.Windows.Forms.Label lbWeapon06_High;
        private System.Windows.Forms.Label lbWeapon06_Med;

        /// <summary>
        /// These hold the very objects SetWeaponData passed in, so edits in the grid write straight
        /// into the caller's WeaponData instances.
        /// </summary>
        private WeaponData weaponDataLow;

        private WeaponData weaponDataMedium;

        private WeaponData weaponDataHigh;

        public WeaponDataGrid()
            : base()
        {
            // InitializeComponent must run first, because RefreshUI writes into the text boxes it
            // creates. Until SetWeaponData is called, the grid shows the defaults, such as 3 .. 3
            // for shoot time.
            InitializeComponent();
            weaponDataLow = new WeaponData();
            weaponDataMedium = new WeaponData();
            weaponDataHigh = new WeaponData();
            RefreshUI();
        }

        public string WeaponName
        {
            get
            {
                return weaponName;
            }
            set
            {
                weaponName = value;
                btnWeapon06.Text = weaponName;
            }
        }

        public void SetWeaponData(WeaponData inWeaponDataLow, WeaponData inWeaponDataMed, WeaponData inWeaponDataHigh)
        {
            weaponDataLow = inWeaponDataLow;
            weaponDataMedium = inWeaponDataMed;
            weaponDataHigh = inWeaponDataHigh;
            RefreshUI();
        }

        /// <summary>
        /// Overwrites every box from the data, so text typed into a box that still has focus is
        /// replaced before its Leave handler can commit it.
        /// </summary>
        public void RefreshUI()
        {
            this.tbWeapon_00.Text = weaponDataLow.BurstBulletCount;
            this.tbWeapon_10.Text = weaponDataMedium.BurstBulletCount;
            this.tbWeapon_20.Text = weaponDataHigh.BurstBulletCount;

            this.tbWeapon_01.Text = weaponDataLow.TimeBetweenBursts;
            this.tbWeapon_11.Text = weaponDataMedium.TimeBetweenBursts;
            this.tbWeapon_21.Text = weaponDataHigh.TimeBetweenBursts;

            this.tbWeapon_02.Text = weaponDataLow.ShootTime;
            this.tbWeapon_12.Text = weaponDataMedium.ShootTime;
            this.tbWeapon_22.Text = weaponDataHigh.ShootTime;

            this.tbWeapon_03.Text = weaponDataLow.ShootCooldown;
            this.tbWeapon_13.Text = weaponDataMedium.ShootCooldown;
            this.tbWeapon_23.Text = weaponDataHigh.ShootCooldown;
        }

        private void btnWeapon_Click(object sender, EventArgs e)
        {
            if (WeaponButtonClick != null)
            {
                WeaponButtonClick(this);
            }
        }

        private void text_keyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == (char)Keys.Return)
            {
                // Marking the key handled keeps Return from reaching the text box. Focus then
                // moves one step forward in tab order, as Tab would.
                e.Handled = true;
                Control c = GetNextControl((Control)sender, true);
                if (c != null)
                {
                    c.Focus();
                }
            }
        }

        private void text_previewKeyPress(object sender, PreviewKeyDownEventArgs e)
        {
            // Jump between rows
            if (e.KeyCode == Keys.Up)
            {
                // Four steps back through the tab order reach the same column one row up, because
                // each row holds four boxes with consecutive tab indexes; for example, 107 goes to
                // 103. The move is dropped if the walk returns null or lands on the weapon button,
                // and Down mirrors this going forward.
                Control c = (Control)sender;
                c = this.GetNextControl(c, false);
                if (c != null) { c = GetNextControl(c, false); }
                if (c != null) { c = GetNextControl(c, false); }
                if (c != null) { c = GetNextControl(c, false); }
                if ((c != null) && (c != btnWeapon06))
                {
                    c.Focus();
                }
            }
            if (e.KeyCode == Keys.Down)
            {
                Control c = (Control)sender;
                c = this.GetNextControl(c, true);
                if (c != null) { c = GetNextControl(c, true); }
                if (c != null) { c = GetNextControl(c, true); }
                if (c != null) { c = GetNextControl(c, true); }
                if ((c != null) && (c != btnWeapon06))
                {
                    c.Focus();
                }
            }
            // Jump between columns
            if (e.KeyCode == Keys.Right && e.Control)
            {
                // Ctrl+Right moves one step forward in tab order to the next column. From a row's
                // last box (104) it continues to the next row's first box (105).
                Control c = (Control)sender;
                c = this.GetNextControl(c, true);
                if ((c != null) && (c != btnWeapon06))
                {
                    c.Focus();
                }
            }
            if (e.KeyCode == Keys.Left && e.Control)
            {
                Control c = (Control)sender;
                c = this.GetNextControl(c, false);
                if ((c != null) && (c != btnWeapon06))
                {
                    c.Focus();
                }
            }
        }

        private void text_burstBulletCountChanged(object sender, EventArgs e)
        {
            if (sender == tbWeapon_00)
            {
                // If parsing throws, the catch swallows it and the stored range is untouched.
                // Rewriting the text from the data then either normalizes the entry ("4" becomes
                // "4 .. 4") or restores the previous value.
                try { weaponDataLow.BurstBulletCount = tbWeapon_00.Text; }  catch (Exception) { }
                tbWeapon_00.Text = weaponDataLow.BurstBulletCount;
                // Update repaints the box at once instead of waiting for the next paint message.
                tbWeapon_00.Update();
            }
            if (sender == tbWeapon_10)
            {
                try { weaponDataMedium.BurstBulletCount = tbWeapon_10.Text; } catch (Exception) { }
                tbWeapon_10.Text = weaponDataMedium.BurstBulletCount;
                tbWeapon_10.Update();
            }
            if (sender == tbWeapon_20)
            {
                try { weaponDataHigh.BurstBulletCount = tbWeapon_20.Text; } catch (Exception) { }
                tbWeapon_20.Text = weaponDataHigh.BurstBulletCount;
                tbWeapon_20.Update();
            }

            // Raised on every Leave of these boxes, even when the text was unchanged or rejected.
            if (DataChanged != null)
            {
                DataChanged(this);
            }
        }

        /// <summary>
        /// Same parse, redisplay and notify steps as the burst column, for the float ranges; "2..4"
        /// becomes "2 .. 4".
        /// </summary>
        private void text_timeBetweenBurstsChanged(object sender, EventArgs e)
        {
            if (sender == tbWeapon_01)
            {
                try { weaponDataLow.TimeBetweenBursts = tbWeapon_01.Text; } catch (Exception) { }
                tbWeapon_01.Text = weaponDataLow.TimeBetweenBursts;
                tbWeapon_01.Update();
            }
            if (sender == tbWeapon_11)
            {
                try { weaponDataMedium.TimeBetweenBursts = tbWeapon_11.Text; } catch (Exception) { }
                tbWeapon_11.Text = weaponDataMedium.TimeBetweenBursts;
                tbWeapon_11.Update();
            }
            if (sender == tbWeapon_21)
            {
                try { weaponDataHigh.TimeBetweenBursts = tbWeapon_21.Text; } catch (Exception) { }
                tbWeapon_21.Text = weaponDataHigh.TimeBetweenBursts;
                tbWeapon_21.Update();
            }

            if (DataChanged != null)
            {
                DataChanged(this);
            }
        }

        /// <summary>
        /// Same steps for the shoot time column of each row.
        /// </summary>
        private void text_shootTimeChanged(object sender, EventArgs e)
        {
            if (sender == tbWeapon_02)
            {
                try { weaponDataLow.ShootTime = tbWeapon_02.Text; } catch (Exception) { }
                tbWeapon_02.Text = weaponDataLow.ShootTime;
                tbWeapon_02.Update();
            }
            if (sender == tbWeapon_12)
            {
                try { weaponDataMedium.ShootTime = tbWeapon_12.Text; } catch (Exception) { }
                tbWeapon_12.Text = weaponDataMedium.ShootTime;
                tbWeapon_12.Update();
            }
            if (sender == tbWeapon_22)
            {
                try { weaponDataHigh.ShootTime = tbWeapon_22.Text; } catch (Exception) { }
                tbWeapon_22.Text = weaponDataHigh.ShootTime;
                tbWeapon_22.Update();
            }

            if (DataChanged != null)
            {
                DataChanged(this);
            }
        }

        /// <summary>
        /// Same steps for the shoot cooldown column of each row.
        /// </summary>
        private void text_shootCooldownChanged(object sender, EventArgs e)
        {
            if (sender == tbWeapon_03)
            {
                try { weaponDataLow.ShootCooldown = tbWeapon_03.Text; } catch (Exception) { }
                tbWeapon_03.Text = weaponDataLow.ShootCooldown;
                tbWeapon_03.Update();
            }
            if (sender == tbWeapon_13)
            {
                try { weaponDataMedium.ShootCooldown = tbWeapon_13.Text; } catch (Exception) { }
                tbWeapon_13.Text = weaponDataMedium.ShootCooldown;
                tbWeapon_13.Update();
            }
            if (sender == tbWeapon_23)
            {
                try { weaponDataHigh.ShootCooldown = tbWeapon_23.Text; } catch (Exception) { }
                tbWeapon_23.Text = weaponDataHigh.ShootCooldown;
                tbWeapon_23.Update();
            }

            if (DataChanged != null)
            {
                DataChanged(this);
            }
        }

        /// <summary>
        /// Each box is wired to three events: Leave commits its column's value, KeyPress handles
        /// Return, and PreviewKeyDown handles arrow navigation. The tab indexes set the navigation
        /// order independently of screen position. The button text comes from weaponName, which is
        /// still null here, so the button stays blank until WeaponName is assigned.
        /// </summary>
        private void InitializeComponent()
        {
            this.tbWeapon_23 = new System.Windows.Forms.TextBox();
            this.lbWeapon06_High = new System.Windows.Forms.Label();
            this.tbWeapon_01 = new System.Windows.Forms.TextBox();
            this.lbWeapon06_Med = new System.Windows.Forms.Label();
            this.tbWeapon_22 = new System.Windows.Forms.TextBox();
            this.lbWeapon06_Low = new System.Windows.Forms.Label();
            this.tbWeapon_21 = new System.Windows.Forms.TextBox();
            this.btnWeapon06 = new System.Windows.Forms.Button();
            this.tbWeapon_00 = new System.Windows.Forms.TextBox();
            this.tbWeapon_20 = new System.Windows.Forms.TextBox();
            this.tbWeapon_11 = new System.Windows.Forms.TextBox();
            this.tbWeapon_02 = new System.Windows.Forms.TextBox();
            this.tbWeapon_10 = new System.Windows.Forms.TextBox();
            this.tbWeapon_13 = new System.Windows.Forms.TextBox();
            this.tbWeapon_12 = new System.Windows.Forms.TextBox();
            this.tbWeapon_03 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // this
            this.Controls.Add(this.tbWeapon_23);
            this.Controls.Add(this.lbWeapon06_High);
            this.Controls.Add(this.tbWeapon_01);
            this.Controls.Add(this.lbWeapon06_Med);
            this.Controls.Add(this.tbWeapon_22);
            this.Controls.Add(this.lbWeapon06_Low);
            this.Controls.Add(this.tbWeapon_21);
            this.Controls.Add(this.btnWeapon06);
            this.Controls.Add(this.tbWeapon_00);
            this.Controls.Add(this.tbWeapon_20);
            this.Controls.Add(this.tbWeapon_11);
            this.Controls.Add(this.tbWeapon_02);
            this.Controls.Add(this.tbWeapon_10);
            this.Controls.Add(this.tbWeapon_13);
            this.Controls.Add(this.tbWeapon_12);
            this.Controls.Add(this.tbWeapon_03);

            this.Location = new System.Drawing.Point(6, 537);
            this.Name = "weaponDataGrid";
            this.Size = new System.Drawing.Size(665, 94);
            this.TabIndex = 100;
            this.TabStop = false;
            // tbWeapon_23
            this.tbWeapon_23.Location = new System.Drawing.Point(510, 66);
            this.tbWeapon_23.Name = "tbWeapon_23";
            this.tbWeapon_23.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_23.TabIndex = 112;
            this.tbWeapon_23.Leave += new System.EventHandler(this.text_shootCooldownChanged);
            this.tbWeapon_23.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_23.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // lbWeapon06_High
            this.lbWeapon06_High.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lbWeapon06_High.AutoSize = true;
            this.lbWeapon06_High.Location = new System.Drawing.Point(636, 69);
            this.lbWeapon06_High.Name = "lbWeapon06_High";
            this.lbWeapon06_High.Size = new System.Drawing.Size(29, 13);
            this.lbWeapon06_High.TabIndex = 115;
            this.lbWeapon06_High.Text = "High";
            // tbWeapon_01
            this.tbWeapon_01.Location = new System.Drawing.Point(258, 14);
            this.tbWeapon_01.Name = "tbWeapon_01";
            this.tbWeapon_01.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_01.TabIndex = 102;
            this.tbWeapon_01.Leave += new System.EventHandler(this.text_timeBetweenBurstsChanged);
            this.tbWeapon_01.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_01.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // lbWeapon06_Med
            this.lbWeapon06_Med.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lbWeapon06_Med.AutoSize = true;
            this.lbWeapon06_Med.Location = new System.Drawing.Point(636, 43);
            this.lbWeapon06_Med.Name = "lbWeapon06_Med";
            this.lbWeapon06_Med.Size = new System.Drawing.Size(28, 13);
            this.lbWeapon06_Med.TabIndex = 114;
            this.lbWeapon06_Med.Text = "Med";
            // tbWeapon_22
            this.tbWeapon_22.Location = new System.Drawing.Point(384, 66);
            this.tbWeapon_22.Name = "tbWeapon_22";
            this.tbWeapon_22.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_22.TabIndex = 111;
            this.tbWeapon_22.Leave += new System.EventHandler(this.text_shootTimeChanged);
            this.tbWeapon_22.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_22.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // lbWeapon06_Low
            this.lbWeapon06_Low.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.lbWeapon06_Low.AutoSize = true;
            this.lbWeapon06_Low.Location = new System.Drawing.Point(636, 17);
            this.lbWeapon06_Low.Name = "lbWeapon06_Low";
            this.lbWeapon06_Low.Size = new System.Drawing.Size(27, 13);
            this.lbWeapon06_Low.TabIndex = 113;
            this.lbWeapon06_Low.Text = "Low";
            // tbWeapon_21
            this.tbWeapon_21.Location = new System.Drawing.Point(258, 66);
            this.tbWeapon_21.Name = "tbWeapon_21";
            this.tbWeapon_21.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_21.TabIndex = 110;
            this.tbWeapon_21.Leave += new System.EventHandler(this.text_timeBetweenBurstsChanged);
            this.tbWeapon_21.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_21.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // btnWeapon06
            this.btnWeapon06.Location = new System.Drawing.Point(6, 13);
            this.btnWeapon06.Name = "btnWeapon06";
            this.btnWeapon06.Size = new System.Drawing.Size(120, 21);
            this.btnWeapon06.TabIndex = 85;
            this.btnWeapon06.Text = weaponName;
            this.btnWeapon06.UseVisualStyleBackColor = true;
            this.btnWeapon06.Click += new System.EventHandler(this.btnWeapon_Click);
            // tbWeapon_00
            this.tbWeapon_00.Location = new System.Drawing.Point(132, 14);
            this.tbWeapon_00.Name = "tbWeapon_00";
            this.tbWeapon_00.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_00.TabIndex = 101;
            this.tbWeapon_00.Leave += new System.EventHandler(this.text_burstBulletCountChanged);
            this.tbWeapon_00.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_00.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_20
            this.tbWeapon_20.Location = new System.Drawing.Point(132, 66);
            this.tbWeapon_20.Name = "tbWeapon_20";
            this.tbWeapon_20.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_20.TabIndex = 109;
            this.tbWeapon_20.Leave += new System.EventHandler(this.text_burstBulletCountChanged);
            this.tbWeapon_20.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_20.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_11
            this.tbWeapon_11.Location = new System.Drawing.Point(258, 40);
            this.tbWeapon_11.Name = "tbWeapon_11";
            this.tbWeapon_11.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_11.TabIndex = 106;
            this.tbWeapon_11.Leave += new System.EventHandler(this.text_timeBetweenBurstsChanged);
            this.tbWeapon_11.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_11.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_02
            this.tbWeapon_02.Location = new System.Drawing.Point(384, 14);
            this.tbWeapon_02.Name = "tbWeapon_02";
            this.tbWeapon_02.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_02.TabIndex = 103;
            this.tbWeapon_02.Leave += new System.EventHandler(this.text_shootTimeChanged);
            this.tbWeapon_02.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_02.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_10
            this.tbWeapon_10.Location = new System.Drawing.Point(132, 40);
            this.tbWeapon_10.Name = "tbWeapon_10";
            this.tbWeapon_10.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_10.TabIndex = 105;
            this.tbWeapon_10.Leave += new System.EventHandler(this.text_burstBulletCountChanged);
            this.tbWeapon_10.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_10.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_13
            this.tbWeapon_13.Location = new System.Drawing.Point(510, 40);
            this.tbWeapon_13.Name = "tbWeapon_13";
            this.tbWeapon_13.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_13.TabIndex = 108;
            this.tbWeapon_13.Leave += new System.EventHandler(this.text_shootCooldownChanged);
            this.tbWeapon_13.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_13.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_12
            this.tbWeapon_12.Location = new System.Drawing.Point(384, 40);
            this.tbWeapon_12.Name = "tbWeapon_12";
            this.tbWeapon_12.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_12.TabIndex = 107;
            this.tbWeapon_12.Leave += new System.EventHandler(this.text_shootTimeChanged);
            this.tbWeapon_12.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_12.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);
            // tbWeapon_03
            this.tbWeapon_03.Location = new System.Drawing.Point(510, 14);
            this.tbWeapon_03.Name = "tbWeapon_03";
            this.tbWeapon_03.Size = new System.Drawing.Size(120, 20);
            this.tbWeapon_03.TabIndex = 104;
            this.tbWeapon_03.Leave += new System.EventHandler(this.text_shootCooldownChanged);
            this.tbWeapon_03.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.text_keyPress);
            this.tbWeapon_03.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.text_previewKeyPress);

            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
