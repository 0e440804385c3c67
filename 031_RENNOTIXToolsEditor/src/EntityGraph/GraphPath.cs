/*
 * Shows an entity and its ancestors as a row of GraphPathItem controls. Setting ContextEntity
 * rebuilds the items, from the entity itself up through each Parent. Items are added child first,
 * so the root has the highest index and is placed leftmost. Resize and layout events reposition
 * the items only when the count that fits the width has changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RENNOTIX.Tools.Editor.Model;

namespace RENNOTIX.Tools.Editor.EntityGraph
{
	// Class ----------------------------------------------------------------

	public class GraphPath :
		System.Windows.Forms.UserControl
	{
		// Constructor/Destructor //////////////////////////////////////////

		#region Constructor/Destructor

		public GraphPath()
		{
			InitializeComponent();
		}

		#endregion


		// Fields //////////////////////////////////////////////////////////

		#region Fields

		RENNOTIX.Tools.Editor.Model.Entity		contextEntity;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Index left over from the last fitting count in DoLayout; it is compared with a fresh
		/// count to skip repositioning.
		/// </summary>
		int	shownControls;

		#endregion


		// Methods (Protected) //////////////////////////////////////////////

		#region Methods (Protected)

		/// <summary>
		///  Clean up any resources being used.
		/// </summary>
		protected override void 
			Dispose(
				bool disposing
				)
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#endregion


		// Public Properties ////////////////////////////////////////////////

		#region Public Properties

		public RENNOTIX.Tools.Editor.Model.Entity ContextEntity
		{
			get
			{
				return contextEntity;
			}

			set
			{
				contextEntity = value;
				// Every assignment rebuilds all items, even one that repeats the current entity.
				UpdatePath();
			}
		}
		#endregion


		// Methods (Internal) /////////////////////////////////////////////////

		#region Methods (Internal)

		internal void 
			UpdatePath()
		{
			SuspendLayout();

			Controls.Clear();
			RENNOTIX.Tools.Editor.Model.Entity entity = ContextEntity;
			if ( entity != null )
			{	
				do
				{
					GraphPathItem pathItem = new GraphPathItem( entity );
					// Height is set only here, so later height changes do not resize existing
					// items.
					pathItem.Height = ClientRectangle.Height;
					Controls.Add( pathItem );
					entity = entity.Parent;
				}
				while ( entity != null );				
			}
	

			// Forced so new items are placed even when the fitting count matches the old one.
			DoLayout( true );
			ResumeLayout();
		}

		#endregion

		// Methods (Helpers) ////////////////////////////////////////////////

		#region Methods (Helpers)

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// GraphPath
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Name = "GraphPath";
			this.Size = new System.Drawing.Size(480, 23);
			this.ResumeLayout(false);

		}
		#endregion

		protected override void OnSizeChanged( EventArgs e )
		{
			DoLayout(false);	
			base.OnSizeChanged( e );
		}

		protected override void OnLayout( LayoutEventArgs e )
		{
			DoLayout( false );
			base.OnLayout( e );
		}

		private void
			DoLayout(
				bool forceUpdate
				)
		{
			int width = 0;
			int clientWidth = ClientRectangle.Width;

			// Sums widths from the root end until the client width is reached. With three items
			// 100 wide and width 150, shown ends at 0; with width 250, it ends at -1.
			int shown = Controls.Count -1;
			while ( shown >= 0 && width < clientWidth )
			{
				width += this.Controls[shown].Width;
				shown--;
			}

			if ( shownControls != shown || forceUpdate )
			{
				shownControls = shown;

				int left = 0;
				// Every item is positioned, including those that run past the right edge.
				for ( int i = Controls.Count -1; i >= 0 ; i-- )
				{
					Controls[ i ].Left = left;
					left += Controls[ i ].Width;
				}		
			}

		}

	}

}
