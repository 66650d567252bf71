/*
 * Maps a UI Automation element to the SilverlightElement subclass that models it. The class is
 * picked mainly from the element's ControlType; for a few types it also looks at the UIA class
 * name, the localized control type or whether the toggle pattern is available. Each call builds
 * one new wrapper, and nothing is cached or shared between calls. A ControlType that matches no
 * branch falls through to a plain SilverlightElement with the "GenericControl" archetype. A Window
 * whose class name is "Popup" yields null, so callers must handle a null result.
 */
using System.Windows.Automation;

namespace Capture.Silverlight
{
    /// <summary>
    /// Abstract Factory to retrieve Silverlight Control type
    /// </summary>
    internal class SilverlightElementFactory
    {
        /// <summary>
        /// The factory holds no fields, so one instance can serve any number of calls.
        /// </summary>
        public SilverlightElementFactory()
        {
        }

        /// <summary>
        /// The branches are tested in order and the first matching ControlType decides, so each
        /// element gets exactly one wrapper, or null for Popup windows.
        /// </summary>
        public SilverlightElement CreateSilverlightElement(SilverlightElementInfo elementInfo)
        {
            SilverlightElement element = null;
            // Reads the element's Current information once; every ControlType comparison below
            // uses this one value.
            AutomationElement.AutomationElementInformation info = elementInfo.AutomationElement.Current;
            ControlType controlType = info.ControlType;

            if (controlType == ControlType.Slider)
            {
                element = new SilverlightSlider(elementInfo);
            }
            else if (controlType == ControlType.Button)
            {
                // RepeatButton is checked before the toggle test, so a RepeatButton always becomes
                // SilverlightRepeatButton, even if it also exposes the toggle pattern.
                if (elementInfo.UIAClassName == "RepeatButton")
                {
                    element = new SilverlightRepeatButton(elementInfo);
                }
                else
                {
                    // GetCurrentPropertyValue returns object, so the result is cast to bool.
                    // Buttons that expose the toggle pattern become toggle buttons; all others
                    // become plain buttons.
                    bool isTogglePatternAvailable = (bool)elementInfo.AutomationElement.GetCurrentPropertyValue(AutomationElement.IsTogglePatternAvailableProperty);

                    if (isTogglePatternAvailable)
                    {
                        element = new SilverlightToggleButton(elementInfo);
                    }
                    else
                    {
                        element = new SilverlightButton(elementInfo);
                    }
                }
            }
            else if (controlType == ControlType.CheckBox)
            {
                element = new SilverlightCheckBox(elementInfo);
            }
            else if (controlType == ControlType.RadioButton)
            {
                element = new SilverlightRadioButton(elementInfo);
            }
            else if (controlType == ControlType.Hyperlink)
            {
                element = new SilverlightHyperlink(elementInfo);
            }
            else if (controlType == ControlType.ProgressBar)
            {
                element = new SilverlightProgressBar(elementInfo);
            }
            else if (controlType == ControlType.Thumb)
            {
                element = new SilverlightThumb(elementInfo);
            }
            else if (controlType == ControlType.ScrollBar)
            {
                element = new SilverlightScrollBar(elementInfo);
            }
            else if (controlType == ControlType.ComboBox)
            {
                // The localized type is compared case-insensitively (third argument true), so
                // "Date Picker" also matches. Either that match or the class name "DatePicker"
                // selects SilverlightDatePicker; every other combo box becomes
                // SilverlightComboBox.
                string localized = elementInfo.AutomationElement.Current.LocalizedControlType;

                if (elementInfo.UIAClassName == "DatePicker" || string.Compare(localized, "date picker", true) == 0)
                {
                    element = new SilverlightDatePicker(elementInfo);
                }
                else
                {
                    element = new SilverlightComboBox(elementInfo);
                }
            }
            else if (controlType == ControlType.List)
            {
                element = new SilverlightList(elementInfo);
            }
            else if (controlType == ControlType.ListItem)
            {
                element = new SilverlightListItem(elementInfo);
            }
            else if (controlType == ControlType.Tab)
            {
                element = new SilverlightTab(elementInfo);
            }
            else if (controlType == ControlType.TabItem)
            {
                element = new SilverlightTabItem(elementInfo);
            }
            else if (controlType == ControlType.Edit)
            {
                element = new SilverlightEdit(elementInfo);
            }
            else if (controlType == ControlType.Tree)
            {
                element = new SilverlightTree(elementInfo);
            }
            else if (controlType == ControlType.TreeItem)
            {
                element = new SilverlightTreeItem(elementInfo);
            }
            else if (controlType == ControlType.Text)
            {
                element = new SilverlightText(elementInfo);
            }
            else if (controlType == ControlType.Calendar)
            {
                element = new SilverlightCalendar(elementInfo);
            }
            else if (controlType == ControlType.Spinner)
            {
                element = new SilverlightSpinner(elementInfo);
            }
            else if (controlType == ControlType.Image)
            {
                element = new SilverlightImage(elementInfo);
            }
            else if (controlType == ControlType.DataGrid)
            {
                element = new SilverlightDataGrid(elementInfo);
            }
            else if (controlType == ControlType.Header)
            {
                element = new SilverlightHeader(elementInfo);
            }
            else if (controlType == ControlType.HeaderItem)
            {
                element = new SilverlightHeaderItem(elementInfo);
            }
            else if (controlType == ControlType.DataItem)
            {
                element = new SilverlightDataItem(elementInfo);
            }
            else if (controlType == ControlType.Pane)
            {
                // Panes are split by class name: only a "ScrollViewer" pane becomes
                // SilverlightScrollViewer, and SilverlightEdit looks for that type when it adopts
                // grandchildren.
                if (elementInfo.UIAClassName == "ScrollViewer")
                {
                    element = new SilverlightScrollViewer(elementInfo);
                }
                else
                {
                    element = new SilverlightPane(elementInfo);
                }
            }
            else if (controlType == ControlType.Window)
            {
                if (elementInfo.UIAClassName == "Popup")
                {
                    // A Popup window produces no wrapper, and the null is what the caller
                    // receives.
                    element = null;
                }
                else
                {
                    element = new SilverlightWindow(elementInfo);
                }
            }
            else if (controlType == ControlType.ToolTip)
            {
                element = new SilverlightToolTip(elementInfo);
            }
            else if (controlType == ControlType.Group)
            {
                element = new SilverlightGroup(elementInfo);
            }
            // Catch for unknown controls after all the known ones are identified
            else if (controlType == ControlType.Custom)
            {
                element = new SilverlightCustom(elementInfo);
            }
            else
            {
                // Any ControlType not listed above, for example Menu or Document, gets the base
                // class with the generic archetype.
                element = new SilverlightElement(elementInfo, "GenericControl");
            }

            return element;
        }
    }
}
