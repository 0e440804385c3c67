/*
 * Sets up a grid cell viewer for Severity values: each enum value shows its ToString name and its
 * icon from ErrorMessageIconMap, with the image drawn left of the text.
 */
using System;
using Xceed.Grid;
using RENNOTIX.Base.Model.Errors;
using RENNOTIX.Apps.Editor.XceedGrid;
using RENNOTIX.Tools.G2Utility;

namespace RENNOTIX.Apps.Editor.View.Errors.Browser {
	public sealed class SeverityCellViewerManager : EnumCellViewerManager<Severity> {
		public SeverityCellViewerManager() {
			foreach (Severity severity in Enum.GetValues(typeof(Severity))) {
				names[severity] = severity.ToString();
				images[severity] = Singleton<ErrorMessageIconMap>.Instance[severity];
			}
			this.ImageArea = ImageArea.Left;
		}
	}
}
