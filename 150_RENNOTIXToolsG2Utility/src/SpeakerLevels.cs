using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.ComponentModel;


namespace RENNOTIX.Tools.G2Utility {
	// A rough equivalent of C'Game:Sound:SpeakerLevels
	// Serialized as an 8x8 grid of floats, where (0,0) maps to the first cell, (0,N) to the second row, etc
	[Serializable]
	[G2Type("ZSpeakerLevels")]
	[TypeConverter(typeof(SpeakerLevelsConverter))]
	public class SpeakerLevels {
		[G2Name("m_aSpeakerMatrix")]
		public List<float> levelsArray;

		public SpeakerLevels() {
			// This size constant is pretty much hardcoded into C'Game:Sound:SpeakerLevels
			int MATRIX_SIZE = 64;
			levelsArray = new List<float>();
			for (int idx = 0; idx < MATRIX_SIZE; ++idx) {
				levelsArray.Add(0.0f);
			}
		}

		/// <summary>
		/// Keeps the caller's list as is, so later changes to it show up here. It should hold 64
		/// entries.
		/// </summary>
		public SpeakerLevels(List<float> arr) {
			levelsArray = arr;
		}

		public float GetValueFromCell(int x, int y) {
			return levelsArray[GetFlatIndex(x, y)];
		}

		public void SetValueInCell(int x, int y, float val) {
			levelsArray[GetFlatIndex(x, y)] = val;
		}

		/// <summary>
		/// Row-major with 8 columns: (x 3, y 2) gives 19, and GetXY(19) gives x 3, y 2. There is no
		/// range check, so an x outside 0-7 lands in a neighbouring row.
		/// </summary>
		public static int GetFlatIndex(int x, int y) {
			return (y * 8) + x;
		}

		public static void GetXY(int flatIndex, out int x, out int y) {
			y = flatIndex / 8;
			x = flatIndex % 8;
		}

		/// <summary>
		/// Default means the identity matrix: exactly 1.0 on the diagonal and 0.0 elsewhere. The
		/// parameterless constructor fills all zeros, so a new instance is not default.
		/// </summary>
		public bool IsDefault() {
			int x = 0;
			int y = 0;
			for (int idx = 0; idx < 64; ++idx) {
				GetXY(idx, out x, out y);
				if (x == y && levelsArray[idx] != 1.0f) {
					return false;
				}
				else if (x != y && levelsArray[idx] != 0.0f) {
					return false;
				}
			}
			return true;
		}

		// Note that we don't override operator== and operator!= as we compare references further down.
		public override bool Equals(object obj) {
			var speakerLevelsObj = obj as SpeakerLevels;
			return speakerLevelsObj != null && ListUtil.IListEquals(levelsArray, speakerLevelsObj.levelsArray);
		}

		public override int GetHashCode() {
			Hasher hasher = new Hasher();
			hasher.Append(levelsArray);
			return hasher.Value;
		}
	}
}
