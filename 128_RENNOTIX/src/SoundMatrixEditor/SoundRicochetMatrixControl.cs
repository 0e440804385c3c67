/*
 * Supplies the enum types, cell entity type and property names that the SoundMatrixEditorControl
 * base uses for the ricochet grid, with bullet types across and ricochet types down. The parameter
 * name arrays line up by index: index 0 is attenuation and index 1 is pitch. That holds for the
 * cell properties, the per-column and per-row entity arrays, and the overall randomization values.
 */
using System.ComponentModel;
using System.Drawing;

using RENNOTIX.Tools.Base;
using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.G2Utility;
using RENNOTIX.Tools.UserDialog;

namespace SoundMatrixEditor
{
	public class SoundRicochetMatrixControl : SoundMatrixEditorControl
	{
		#region Variables
		private IContainer components = null;
		#endregion

		#region Methods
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
			Name = "SoundRicochetMatrixControl";
			Size = new Size(547, 345);
		}
		#endregion

		#region Axes info and entity mapping
		public override ResourceID XAxisTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?EHM5SoundBulletType.class].pc_typeinfo"); }
		}

		public override ResourceID YAxisTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?EHM5SoundRicochetType.class].pc_typeinfo"); }
		}

		public override ResourceID CellTypeID
		{
			get { return new ResourceID("[modules:/hitman5.moduleinfo?ZHM5SoundRicochetMatrixCell.class].entitytype"); }
		}

		/// <summary>
		/// Name of the cell property that holds the wave bank resource.
		/// </summary>
		public override string GetCellWavebankPropertyName()
		{
			return "m_WaveBankResourceID";
		}

		//cell's property names
		public override string[] CellParameterName
		{
			get { return new string[] { "m_fAttenuation", "m_fPitch" }; }
		}

		public override string CellColPropertyName
		{
			get { return "m_eBulletType"; }
		}

		public override string CellRowPropertyName
		{
			get { return "m_eRicochetType"; }
		}

		//entity's property name arrays (by row and by column)
		public override string[] EntityColParameterName
		{
			get { return new string[] { "m_aBulletTypeAttenuation", "m_aBulletTypePitch" }; }
		}

		public override string[] EntityRowParameterName
		{
			get { return new string[] { "m_aRicochetTypeAttenuation", "m_aRicochetTypePitch" }; }
		}

		// overall entity properties (not arrays)
		public override string[] EntityParameterName
		{
			get { return new string[] { "m_fAttenuationRandomization", "m_fPitchRandomization" }; }
		}

		/// <summary>
		/// Label for one cell parameter: index 0 gives text such as "Attn: -3 dB" and any other
		/// index "Pitch: 1.5"; value.ToString follows the current culture.
		/// </summary>
		public override string GetCellParameterDisplay(int index, float value)
		{
			if (index == 0)
				return "Attn: " + value.ToString() + " dB";

			return "Pitch: " + value.ToString();
		}
		#endregion

		#region Constructor
		public SoundRicochetMatrixControl()
		{
		}
		#endregion
	}
}
