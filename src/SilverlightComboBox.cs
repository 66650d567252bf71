using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight {
	internal class SilverlightComboBox : SilverlightElement {
		// Returns information about the ComboBox and attaches ListBox as a child, if present

		private const int LISTBOXITEMPADDING = 2;	// Lacking a border to hint at where the item region actually begins, clicking SL/WinForms drop-down list items apparently needs to be inset by 2

		protected readonly bool listBoxVisible;
		private readonly bool readOnly;
		private ValuePattern valuePattern;

		public SilverlightComboBox(SilverlightElementInfo elementInfo) : base(elementInfo, "ComboBox") {
			ExpandCollapsePattern expandCollapsePattern = GetExpandCollapsePattern();
			if (expandCollapsePattern != null) {
				listBoxVisible = expandCollapsePattern.Current.ExpandCollapseState == ExpandCollapseState.Expanded;
			}
			valuePattern = GetValuePattern();
			if (valuePattern != null) {
				readOnly = valuePattern.Current.IsReadOnly;
			}
		}

		#region BaseElement overrides

		public override int CollectInformation(IntPtr captureConfigHandle) {
			int result = base.CollectInformation(captureConfigHandle);
			if (result == 0) {
				Rectangle buttonScreenRect = Rectangle.Empty;
				bool buttonVisible = false;			// A fail-safe, to only pick up the default button if there is no value pattern at this level
				bool editable = false;
				bool multiLine = false;
				bool password = false;
				string text = string.Empty;		// The editable text part (or the button if not editable)
				
				if (valuePattern != null) {
					text = valuePattern.Current.Value;
					if (text == null) {
						text = string.Empty;
					}
					editable = true;
					if (!readOnly) {
						AddProperty("Is AutoComplete ComboBox", true, true);
					}
				} else {
					buttonVisible = true;
					buttonScreenRect = ScreenRelativeRectangle;

					SelectionPattern selectionPattern = GetSelectionPattern();
					if (selectionPattern != null) {
						AutomationElement[] selected = selectionPattern.Current.GetSelection();
						if (selected.Length > 0) {
							text = selected[0].Current.Name;
						}
					}
				}

				AddProperty("Button Rectangle", false, buttonScreenRect);
				AddProperty("Button Visible", false, buttonVisible);
				AddProperty("ListBox Visible", false, listBoxVisible);
				AddProperty("Editable", false, editable);
				AddProperty("Multiple Lines", false, multiLine);
				AddProperty("Read Only", false, readOnly);
				AddProperty("Password", false, password);
				AddProperty("Text", false, text);
				AddProperty("Editbox Range Unsupported", false, true);
			}
			return result;
		}

		public override int PerformControlCommands(IntPtr captureConfigHandle) {
			int result = base.PerformControlCommands(captureConfigHandle);
			if (result == 0) {	// Continue to custom handling now
				
				object commandValue = null;

				if (valuePattern != null) {
					AddSupportedControlCommand("Select");
					AddSupportedControlCommand("Index");
					AddSupportedControlCommand("Text");
					if (!readOnly) {
						AddSupportedControlCommand("SetText");
					}
				}

				ArrayList controlCommands = CaptureConfiguration.GetControlCommandInfo(controlID, captureConfigHandle);
				if (controlCommands.Count > 0) {
					bool handled = false;

					foreach (ControlCommandInfo cci in controlCommands) {
						if (cci.Name == "Select") {		// Select by text or item index
							try {
								if (commandValue is string && !readOnly) {
									valuePattern.SetValue(commandValue.ToString());
									handled = true;
								} else if (commandValue is int || commandValue is string) {	// A read-only ComboBox selects the item of that text
									int itemIndex = commandValue is int ? (int) commandValue : -1;
									AutomationElement target = null;
									int itemCount = 0;
									foreach (AutomationElement ae in ElementInfo.AutomationElementChildren) {
										if (ae.Current.ControlType == ControlType.ListItem) {
											if (itemIndex == itemCount || ae.Current.Name.Equals(commandValue)) {
												target = ae;
												break;
											}
											itemCount++;
										}
									}
									if (target != null) {
										SelectionItemPattern sip = SilverlightElement.GetSelectionItemPattern(target);
										sip.Select();
										handled = true;
									} else {
										result = -325;
									}
								} else {
									result = -325;
								}
							} catch (InvalidOperationException) {		// Item not present
								result = -326;
							} catch (COMException) {					// Item not present
								result = -326;
							} catch (ElementNotAvailableException) {	// Item not present
								result = -326;
							} catch (NullReferenceException) {			// Item not able to be selected
								result = -326;
							}
						} else if (cci.Name == "SetText") {		// Set the edit-control text directly (for ComboBoxes that support it)
							if (valuePattern != null) {
								if (cci.Value != null) {
									try {
										string textValue = cci.Value.ToString();
										valuePattern.SetValue(textValue);
										handled = true;
									} catch (InvalidOperationException) {		// Read-only
										result = -339;
									} catch (COMException) {					// Read-only
										result = -339;
									} catch (ElementNotAvailableException) {	// Item not present
										result = -339;
									}
								} else {
									result = -338;
								}
							} else {
								result = -339;
							}
						}
						else if (cci.Name == "Text") {			// Select exact item text
							commandValue = cci.Value;
						} else if (cci.Name == "Index") {		// Select item by index
							commandValue = cci.Value;
						} else if (cci.Name == "NoOp") {
							commandValue = null;
						}
					
						if (handled) {
							CaptureConfiguration.UpdateControlCommand(captureConfigHandle, cci, "NoOp", cci.Name, "STRING");
							result = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
						}

						if (result != 0) {	// Stop the loop once the command was handled or an error is encountered
							break;
						}
					}
				}
			}
			return result;
		}

		#endregion

		#region ElementInfo overrides

		protected override int DoPostCollectFiltering(IntPtr captureConfigHandle) {
			int result = base.DoPostCollectFiltering(captureConfigHandle);
			if (result == 0) {
				// Control state/structure handling
				bool focused = IsFocused;					// Potentially changed by implicit scrolling behavior, log here first
				bool editboxFocused = false;
				bool listboxFocused = false;
				int numberOfItems = 0;
				int selectedItemIndex = -1;
				int topVisibleItemIndex = -1;
				Rectangle editboxScreenRect = Rectangle.Empty;
				Rectangle listboxScreenRect = Rectangle.Empty;
				Rectangle clientOrVisibleScreenRect = Rectangle.Empty;
				Rectangle windowVisibleScreenRect = ElementInfo.WindowHandleInfo.ScreenRelativeCoordinates;
				bool dropAbove = (ScreenRelativeRectangle.Top - windowVisibleScreenRect.Top) >= (windowVisibleScreenRect.Bottom - ScreenRelativeRectangle.Bottom);
				int itemIndex = 0;
				Rectangle allItemsRectangle = Rectangle.Empty;
				SilverlightElement editBox = null;
				SilverlightElement list = null;

				foreach (CaptureElement ce in childControls) {

					SilverlightElement se = ce as SilverlightElement;
					if (se != null) {

						SilverlightListItem silverlightListItem = se as SilverlightListItem;
						if (silverlightListItem != null) {

							if (list == null) {
								list = silverlightListItem;
							}

							CapturedProperty selected = silverlightListItem.GetProperty("Selected");
							if (selected != null) {
								if ((bool) selected.PropertyValue) {
									selectedItemIndex = itemIndex;
								}
							}

							Rectangle itemRectangle = silverlightListItem.ScreenRelativeRectangle;
							if (itemRectangle.Width > 0 && itemRectangle.Height > 0) {
								if (allItemsRectangle.IsEmpty) {
									allItemsRectangle = itemRectangle;
								} else {
									allItemsRectangle = Rectangle.Union(allItemsRectangle, itemRectangle);
								}
							}

							silverlightListItem.Index = itemIndex;
												
							itemIndex++;
						}

						if (editBox == null && se.GetArchetype() == "EditBox") {
							// Only check child level if we're a descendant container that clips
							if (ScreenRelativeRectangle.Contains(se.ScreenRelativeRectangle)) {
								editBox = se;
								editboxScreenRect = se.ScreenRelativeRectangle;
								editboxFocused = se.IsFocused;
							}
						}
					}
				}

				if (listBoxVisible) {
					
					// Combo box list element is generally as wide as the control when SL/WinForms draws in the ScrollPattern - negative or zero width appears to mean "not scrollable in that direction"

					double vertPercentages = 100;
					double vertOffsetPercentage = 0;

					bool vScrollable = false;
					bool hScrollable = false;

					// Detect scrollbars using ScrollPattern
					ScrollPattern scrollPattern = GetScrollPattern();
					if (scrollPattern != null) {
						vertPercentages = scrollPattern.Current.VerticalViewSize;

						vertOffsetPercentage = scrollPattern.Current.VerticalScrollPercent;
						if (vertOffsetPercentage < 0) {
							vertOffsetPercentage = 0;
						}

						vScrollable = scrollPattern.Current.VerticallyScrollable;
						hScrollable = scrollPattern.Current.HorizontallyScrollable;
					}

					// Estimate placement
					int listHeightPart = (int) ((vertPercentages / 100.0) * allItemsRectangle.Height);
					int outerTop = ScreenRelativeRectangle.Bottom;
					if (dropAbove) {
						if (listHeightPart > (ScreenRelativeRectangle.Top - windowVisibleScreenRect.Top)) {
							outerTop = windowVisibleScreenRect.Top;
						} else {
							outerTop = ScreenRelativeRectangle.Top - listHeightPart;
						}
					} 

					int outerLeft = ScreenRelativeRectangle.X;
					int innerContentWidth = allItemsRectangle.Width;
				
					int outerWidth = innerContentWidth;
					int outerHeight = listHeightPart;
					if (allItemsRectangle.Width < ScreenRelativeRectangle.Width) {
						outerWidth = ScreenRelativeRectangle.Width;
					} else if (vScrollable) {
						outerWidth += NativeUtils.GetSystemVerticalScrollBarWidth();
					}

					// Estimating clipping rectangle + offset
					int innerLeft = allItemsRectangle.Left;

					if (hScrollable) {
						outerHeight += NativeUtils.GetSystemHorizontalScrollBarHeight();
						innerLeft = outerLeft + LISTBOXITEMPADDING;
					}

					listboxScreenRect = new Rectangle(outerLeft, outerTop, outerWidth, outerHeight);
					clientOrVisibleScreenRect = new Rectangle(innerLeft, outerTop + LISTBOXITEMPADDING, innerContentWidth, listHeightPart);
					
					// Estimate the values of the list moving around with its contents
					if (list != null) {
						if (list.ScreenRelativeRectangle.Left < clientOrVisibleScreenRect.Left || list.ScreenRelativeRectangle.Left > clientOrVisibleScreenRect.Left + LISTBOXITEMPADDING) { // Pixel fudging
							if (!vScrollable) {		// Detaching up above - can't depend on having AutomationElements
								int interStepTop = clientOrVisibleScreenRect.Top + LISTBOXITEMPADDING;
								foreach (CaptureElement ce in childControls) {
									SilverlightListItem sli = ce as SilverlightListItem;
									if (sli != null) {
										Rectangle itemRectangle = (Rectangle) sli.GetProperty("Screen Relative Rectangle").PropertyValue;

										// Stack the items below each other, aligned to the left of the visible list area
										itemRectangle = new Rectangle(clientOrVisibleScreenRect.Left + LISTBOXITEMPADDING, interStepTop, itemRectangle.Width, itemRectangle.Height);

										sli.RemoveProperty("Screen Relative Rectangle");
										sli.AddProperty("Screen Relative Rectangle", false, itemRectangle);
										sli.ScreenRelativeRectangle = itemRectangle;

										interStepTop = itemRectangle.Bottom;
									}
								}
							}
						}
					}

					// Go through the children finding the topmost visible item
					foreach (CaptureElement ce in childControls) {
						SilverlightListItem sli = ce as SilverlightListItem;
						if (sli != null) {
							Rectangle intersection = Rectangle.Intersect(clientOrVisibleScreenRect, sli.ScreenRelativeRectangle);
							if (intersection.Width > 0 && intersection.Height > 0) {
								topVisibleItemIndex = sli.Index;
								break;
							}
						}
					}
				}

				numberOfItems = itemIndex;
				if (listBoxVisible && listboxScreenRect.Width > 0 && listboxScreenRect.Height > 0) {
					// Attach the list scrollbars
					ScrollBarPair spb = CaptureScrollBarsByScrollPattern(GetScrollPattern(), listboxScreenRect, IsEnabled);

					bool listBoxHasScrollBars = false;
					if (spb.VScrollBarInfo != null) {
						VerticalScrollBar = spb.VScrollBarInfo;
						listBoxHasScrollBars = true;
					}
					if (spb.HScrollBarInfo != null) {
						HorizontalScrollBar = spb.HScrollBarInfo;
						listBoxHasScrollBars = true;
					}
					if (listBoxHasScrollBars) {
						AddUpdateScrollBarProperties();
					}
				}

				listboxFocused = listBoxVisible;

				if (editboxFocused) {	// Readonly ComboBox appears to focus the whole thing anyway
					RemoveProperty("Focused");
					AddProperty("Focused", false, true);
				}

				// These properties become more readily accessible by Capture Configuration, even with the slight duplicity with the ListItemIndex
				AddProperty("Selected Index", false, selectedItemIndex);
				AddProperty("Top Visible Item Index", false, topVisibleItemIndex);
				AddProperty("Number of Items", false, numberOfItems);

				AddProperty("EditBox Rectangle", false, editboxScreenRect);
				AddProperty("EditBox Focused", false, editboxFocused);
				AddProperty("ListBox Rectangle", false, listboxScreenRect);
				AddProperty("ListBox Client Rectangle", false, clientOrVisibleScreenRect);	// This particular capture interface can get erratic with scrollbar attaching to this, so screen position/size only through here
				AddProperty("ListBox Focused", false, listboxFocused);
				AddProperty("ComboBox Focused", false, focused);

				if (editBox != null) {
					AdoptChildren(editBox);
				}
			}
			return result;
		}

		#endregion
	}
}
