/*
 * Lets a generic Silverlight element be captured as a grid cell. CaptureAsGridCell sets row and
 * column indices, text, selection, a placeholder visibility and header text, switches the
 * archetype to GridCell and marks the element. CaptureGridHostedProperties then replaces
 * visibility and header text using the hosting grid. DoPostProcessing acts only on marked
 * elements: it adopts label grandchildren and, when the automation name is empty, rebuilds Text
 * from their text.
 */
using System;
using System.Text;
using System.Windows.Automation;
using System.Collections.Generic;
using Capture.DNET2;

namespace Capture.Silverlight {
	class SilverlightCustom : SilverlightElement, IRequestableGridItem {

		/// <summary>
		/// Set only by CaptureAsGridCell; gates the label handling in DoPostProcessing.
		/// </summary>
		private bool isGridCell = false;
		/// <summary>
		/// Stays null when no GridItemPattern is exposed, so placement falls back to the caller's
		/// indices.
		/// </summary>
		private int? uiaRowIndex = null;
		private int? uiaColumnIndex = null;

		public SilverlightCustom(SilverlightElementInfo elementInfo) : base(elementInfo, "GenericControl") {
			GridItemPattern uiaGridItemPattern = GetGridItemPattern();
			if (uiaGridItemPattern != null) {
				uiaRowIndex = uiaGridItemPattern.Current.Row;
				uiaColumnIndex = uiaGridItemPattern.Current.Column;
			}
		}

		#region BaseElement overrides

		protected override int DoPostProcessing() {
			int result = base.DoPostProcessing();
			if (result == 0 && isGridCell) {
				List<SilverlightElement> labelElements = new List<SilverlightElement>(AdoptGrandChildrenOfAllChildrenByArchetype(new string[]{ "Label" }));
				// Label text replaces Text only when UIAName is null or empty; otherwise Text
				// keeps the name set in CaptureAsGridCell.
				if (String.IsNullOrEmpty(UIAName)) {
					string text = string.Empty;
					StringBuilder builder = new StringBuilder();	// May not be needed, so we start off here
					foreach (SilverlightElement se in labelElements) {
						CapturedProperty textProp = se.GetProperty("Text");
						// Non-string Text values are skipped, and labels are joined with no
						// separator, so "Jan" and "15" give "Jan15".
						if (textProp != null && textProp.PropertyValueType == CapturedProperty.ValueType.STRING) {
							builder.Append((string) textProp.PropertyValue);
						}
					}
					text = builder.ToString();
					RemoveProperty("Text");
					AddProperty("Text", false, text);
				}
			}
			return result;
		}

		#endregion

		#region IRequestableGridItem implementation

		public int CaptureAsGridCell(SilverlightDataItem parentDataItem, int defaultRowIndex, int suggestedColumnIndex) {
			int result = 0;

			string text = UIAName;
			bool selected = false;
			bool hasRealTextContent = false;

			string colHeaderText = string.Empty;		// IUnknown or DataItem-dependant

			SelectionItemPattern selectionItemPattern = GetSelectionItemPattern();
			if (selectionItemPattern != null) {
				selected = selectionItemPattern.Current.IsSelected;
			}	

			if (uiaColumnIndex != null) {
				ColumnIndex = (int) uiaColumnIndex;
			} else {
				ColumnIndex = suggestedColumnIndex;
			}
			// Any non-negative default row wins over the pattern's row; only exactly -1 falls back
			// to it, and other negatives leave Row Index unset.
			if (defaultRowIndex >= 0) {
				RowIndex = defaultRowIndex;
			} else if (uiaRowIndex != null && defaultRowIndex == -1) {
				RowIndex = (int) uiaRowIndex;
			}

			AddProperty("Text", false, text);
			AddProperty("Selected", false, selected);
			// Starts false until CaptureGridHostedProperties recomputes it from the grid's
			// clipping.
			AddProperty("Is Showing", true, hasRealTextContent);
			AddProperty("Column Header Text", false, colHeaderText);

			archetype = "GridCell";
			// Subtype is re-added so it reflects the new GridCell archetype.
			RemoveProperty("Subtype");
			AddProperty("Subtype", false, GetSubType());
			
			isGridCell = true;

			return result;
		}

		public void CaptureGridHostedProperties(SilverlightDataGrid dataGrid) {
			bool isShowing = !dataGrid.ClipsRectangleEntirely(ScreenRelativeRectangle);
			// Reads the Column Index property written earlier; it is -1 if CaptureAsGridCell has
			// not run.
			string columnHeaderText = dataGrid.GetColumnHeaderText(ColumnIndex);

			RemoveProperty("Is Showing");
			AddProperty("Is Showing", true, isShowing);
			RemoveProperty("Column Header Text");
			AddProperty("Column Header Text", false, columnHeaderText);
		}

		/// <summary>
		/// Write-only; each set replaces the Row Index property instead of adding a duplicate.
		/// </summary>
		public int RowIndex {
			set {
				RemoveProperty("Row Index");
				AddProperty("Row Index", false, value);
			}
		}

		public int ColumnIndex {
			get {
				int result = -1;
				CapturedProperty property = GetProperty("Column Index");
				if (property != null) {
					result = property.GetPropertyValueAsInt32();
				}
				return result;
			}
			set {
				RemoveProperty("Column Index");
				AddProperty("Column Index", false, value);
			}
		}

		#endregion
	}
}
