/*
 * Captures a list box and carries out its list commands. CollectInformation records whether the
 * list allows more than one selection and captures its scroll bars. PerformControlCommands
 * registers the supported commands. It collects Text and Index requests into the two sets, and it
 * carries out ScrollIntoView at once. A Select command only sets a flag. DoPostCollectFiltering
 * numbers the SilverlightListItem children. When the flag is set, it then calls
 * PerformSelectControlCommand, which matches children against the sets by Text or Index property
 * and selects them through UI Automation. The selection step therefore relies on
 * PerformControlCommands having run earlier on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Automation;
using Capture.DNET2;

/// <summary>
/// Represents an instance of an Silverlight List that will be captured
/// </summary>
namespace Capture.Silverlight
{
    /// <summary>
    /// Captures Silverlight selectable Lists
    /// </summary>
    internal class SilverlightList
    : SilverlightElement
    {
        #region Properties/Locals

        /// <summary>
        /// Set only when a Select command is seen; selection waits until DoPostCollectFiltering,
        /// after the children have been given their indices.
        /// </summary>
        private bool doPerformSelectAfterPostFilterStep = false;
        /// <summary>
        /// Requested item positions; being a set, a repeated Index request is kept once.
        /// PerformSelectControlCommand gets this same set and removes each index it finds, so the
        /// set may be empty afterwards.
        /// </summary>
        private HashSet<int> indicesToSelect = new HashSet<int> ();
        /// <summary>
        /// Requested item texts, also matched against children and removed as they are found.
        /// </summary>
        private HashSet<string> textItemsToSelect = new HashSet<string> ();

        #endregion

        /// <summary>
        /// Overload constructor for Silverlight so we know what our archetype is.
        /// </summary>
        /// <param name="elementInfo">The elemnt info class for this Silverlight element</param>
        public SilverlightList (SilverlightElementInfo elementInfo)
            : base (elementInfo, "ListBox")
        {
        }

        /// <summary>
        /// Collects the information for this Silverlight List
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int CollectInformation (IntPtr captureConfigHandle)
        {
            // Extra properties are added only when the base collection succeeded; on an error code
            // the result is passed up unchanged.
            int result = base.CollectInformation (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                bool canChooseMultipleSelections = false;

                // With no selection pattern the property falls back to false rather than failing
                // the capture.
                SelectionPattern thePattern = GetSelectionPattern ();
                if (thePattern != null)
                    canChooseMultipleSelections = thePattern.Current.CanSelectMultiple;

                CaptureScrollBarsByScrollPatternAndUpdate ();

                AddProperty ("Multiple Selections",
                    false,
                    canChooseMultipleSelections);
            }

            return result;
        }

        /// <summary>
        /// Handles execution of native control commands for this Silverlight List
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        public override int PerformControlCommands (IntPtr captureConfigHandle)
        {
            int result = base.PerformControlCommands (captureConfigHandle);

            if (result == DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                // These four names are registered whatever commands are actually present in the
                // configuration.
                AddSupportedControlCommand (Capture.DNET2.Semantics.Select);
                AddSupportedControlCommand (SharedProperties.Text);
                AddSupportedControlCommand (Capture.DNET2.Semantics.Index);
                AddSupportedControlCommand (Capture.DNET2.Semantics.ScrollIntoView);

                // retrieve any control commands that may exist and apply them
                ArrayList commands = Capture.DNET2.CaptureConfiguration.GetControlCommandInfo (
                    this.controlID, captureConfigHandle);

                // The loop stops at the first command whose result is not CAPTURE_ERROR_NONE, so
                // later commands in the list are not looked at.
                foreach (ControlCommandInfo commandInfo in commands)
                {
                    if (commandInfo.Name == SharedProperties.Text)
                    {
                        string textToSelect = commandInfo.Value.ToString ();
                        textItemsToSelect.Add (textToSelect);
                    }
                    else if (commandInfo.Name == Capture.DNET2.Semantics.Index)
                    {
                        // The value must already be a boxed int here; the cast does not parse a
                        // string.
                        int indexToSelect = (int)commandInfo.Value;
                        indicesToSelect.Add (indexToSelect);
                    }
                    else if (commandInfo.Name == Capture.DNET2.Semantics.Select)
                    {
                        // Select does nothing yet; the texts and indices gathered in this loop are
                        // applied in DoPostCollectFiltering.
                        doPerformSelectAfterPostFilterStep = true;
                    }
                    else if (commandInfo.Name == DNET2.Semantics.ScrollIntoView)
                    {
                        int? indexToSelect = null;
                        string textToSelect = null;

                        // A boxed int is taken as a position among list items; any other value is
                        // taken as the item name through ToString.
                        if (commandInfo.Value is int)
                            indexToSelect = (int)commandInfo.Value;
                        else
                            textToSelect = commandInfo.Value.ToString ();

                        if (commandInfo.Name == Capture.DNET2.Semantics.ScrollIntoView)
                        {
                            // A name or index that matches no item yields CAPTURE_ERROR_ARGUMENTS.
                            // A missing scroll pattern or a UI Automation exception yields
                            // CAPTURE_ERROR_UNKNOWN.
                            result = PerformScrollIntoView (indexToSelect, textToSelect,
                                Capture.DNET2.ErrorCodes.CAPTURE_ERROR_ARGUMENTS,
                                Capture.DNET2.ErrorCodes.CAPTURE_ERROR_UNKNOWN);

                            if (result == Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
                            {
                                // On success the command is updated with NoOp, ScrollIntoView and
                                // Text, and the result becomes a handled code.
                                Capture.DNET2.CaptureConfiguration.UpdateControlCommand (
                                        captureConfigHandle, commandInfo, Capture.DNET2.Semantics.NoOp,
                                        Capture.DNET2.Semantics.ScrollIntoView, SharedProperties.Text);

                                // This value is not CAPTURE_ERROR_NONE, so the check below ends
                                // the loop. For example, with commands [ScrollIntoView, Text] the
                                // Text request is never added to the set.
                                result = Capture.DNET2.ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                            }
                        }
                    }

                    if (result != Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// This is the last step taken during capture will potentially use logic gathered from other 
        /// child controls or itself to alter how the control is captured.
        /// </summary>
        /// <param name="captureConfigHandle">The capture configuration handle for IPC calls into dnet4</param>
        /// <returns>0 if successful, otherwise an error code</returns>
        protected override int DoPostCollectFiltering (IntPtr captureConfigHandle)
        {
            // Let the main parent go first
            int result = base.DoPostCollectFiltering (captureConfigHandle);
            // Numbering and selection happen only if the base filtering succeeded.
            if (result == Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
            {
                // For each item, add in their numeric index
                int index = 0;
                // Only SilverlightListItem children take a number. For children [item, label,
                // item], the items get 0 and 1 and the label is skipped.
                foreach (CaptureElement ce in childControls)
                {
                    SilverlightListItem item = ce as SilverlightListItem;
                    if (item != null)
                    {
                        item.Index = index;
                        index++;
                    }
                }

                // After the loop, index holds the number of list items, not the number of all
                // children.
                int count = index;
                AddProperty ("Number of Items",
                    false,
                    count);

                if (this.doPerformSelectAfterPostFilterStep)
                {
                    ArrayList commands = Capture.DNET2.CaptureConfiguration.GetControlCommandInfo (
                        this.controlID, captureConfigHandle);

                    // Only the Select control command is supported
                    Capture.DNET2.ControlCommandInfo commandInfo = null;
                    // Only the first Select command is used; any others are ignored.
                    foreach (ControlCommandInfo cmdInfo in commands)
                    {
                        if (cmdInfo.Name == Capture.DNET2.Semantics.Select)
                        {
                            commandInfo = cmdInfo;
                            break;
                        }
                    }

                    // Apply the Text selection if one exists
                    if (commandInfo != null)
                        result = PerformSelectControlCommand (captureConfigHandle, commandInfo,
                            this.indicesToSelect, this.textItemsToSelect);
                }
            }

            return result;
        }

        /// <summary>
        /// Selects every child whose Text or Index property is in the given sets. All requested
        /// values must be found, or nothing is selected and a failure code is returned. It consumes
        /// the sets it is given. Returns a handled code on success. A missing pattern or a UI
        /// Automation exception gives CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN.
        /// </summary>
        private int PerformSelectControlCommand (
            IntPtr captureConfigHandle, Capture.DNET2.ControlCommandInfo commandInfo,
            HashSet<int> indicesToSelect,
            HashSet<string> textsToSelect
            )
        {
            int result = 0;

            try
            {
                SelectionPattern selectionParent = GetSelectionPattern ();
                if (selectionParent != null)
                {
                    // Existing selections are cleared only on multi-select lists; on a
                    // single-select list the later Select call replaces the selection anyway.
                    if (selectionParent.Current.CanSelectMultiple)
                    {
                        bool isSelectionRequired = selectionParent.Current.IsSelectionRequired;
                        AutomationElement[] currentSelection = selectionParent.Current.GetSelection ();
                        for (int i = 0; i < currentSelection.Length; i++)
                        {
                            // When a selection is required, the first selected item is left in
                            // place, so the list is never asked to hold no selection while
                            // clearing.
                            if (isSelectionRequired && i == 0)
                                continue;

                            // A failure to deselect one item is ignored so the remaining items are
                            // still cleared.
                            try
                            {
                                SelectionItemPattern itemPattern = GetSelectionItemPattern (currentSelection [i]);
                                if (itemPattern != null)
                                    itemPattern.RemoveFromSelection ();
                            }
                            catch (InvalidOperationException) { }
                            catch (System.Runtime.InteropServices.COMException) { }
                            catch (ElementNotAvailableException) { }
                        }
                    }

                    // Add them as they are found.. this becomes a speed up for
                    // large ListBox
                    List<AutomationElement> elemsToSelect = new List<AutomationElement> ();

                    // only search the items if there is something to look for
                    if (textsToSelect.Count > 0 || indicesToSelect.Count > 0)
                    {
                        foreach (CaptureElement childControl in childControls)
                        {
                            SilverlightListItem item = childControl as SilverlightListItem;

                            if (item != null)
                            {
                                // An item without a Text property matches on the empty string.
                                string itemText = string.Empty;
                                CapturedProperty textProp = item.GetProperty (SharedProperties.Text);
                                if (textProp != null)
                                    itemText = textProp.PropertyValue.ToString ();

                                // A missing or unparsable Index property leaves -1, which matches
                                // only if -1 was requested.
                                int indexValue = -1;
                                CapturedProperty indexProp = childControl.GetProperty (DNET2.Semantics.Index);
                                if (indexProp != null)
                                    int.TryParse (indexProp.PropertyValue.ToString (), out indexValue);

                                if (textsToSelect.Contains (itemText) || indicesToSelect.Contains (indexValue))
                                {
                                    // An item that matches both a text and an index is added once.
                                    if (!elemsToSelect.Contains (item.ElementInfo.AutomationElement))
                                        elemsToSelect.Add (item.ElementInfo.AutomationElement);

                                    // Removing what was found lets the check below tell whether
                                    // every request has been met.
                                    textsToSelect.Remove (itemText);
                                    indicesToSelect.Remove (indexValue);
                                }

                                // Stops walking children once every request is satisfied, which
                                // saves time on long lists.
                                if (textsToSelect.Count == 0 && indicesToSelect.Count == 0)
                                    break;
                            }
                        }
                    }

                    // Succeeds only if nothing is left unmatched. For example, asking for index 5
                    // in a three-item list leaves 5 in the set, so nothing is selected and
                    // CAPTURE_ERROR_SCRAPE_FAILED_TO_SELECT_ITEM_IN_LIST is returned. With both
                    // sets empty from the start, nothing is selected and the command is still
                    // marked handled.
                    if (indicesToSelect.Count == 0 && textsToSelect.Count == 0)
                    {
                        bool firstItemToSelect = true;

                        // Each item is scrolled into view and then selected after a 50 ms pause.
                        foreach (AutomationElement ele in elemsToSelect)
                        {
                            ScrollItemPattern itemPattern = GetScrollItemPattern (ele);
                            if (itemPattern != null)
                                itemPattern.ScrollIntoView ();

                            System.Threading.Thread.Sleep (50);

                            SelectionItemPattern selectionItemPattern = GetSelectionItemPattern (ele);
                            if (selectionItemPattern != null)
                            {
                                // The first item uses Select, which replaces any remaining
                                // selection; later items use AddToSelection so they join it.
                                if (firstItemToSelect)
                                {
                                    selectionItemPattern.Select ();
                                    firstItemToSelect = false;
                                }
                                else
                                    selectionItemPattern.AddToSelection ();
                            }
                        }

                        if (result == Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE)
                        {
                            // The Select command is updated with NoOp and a STRING type before the
                            // handled code is returned.
                            Capture.DNET2.CaptureConfiguration.UpdateControlCommand (
                                    captureConfigHandle, commandInfo, Capture.DNET2.Semantics.NoOp,
                                    Capture.DNET2.Semantics.Select, "STRING");

                            result = Capture.DNET2.ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
                        }
                    }
                    else
                        result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_SELECT_ITEM_IN_LIST;
                }
                else
                {
                    // Reached when the list exposes no selection pattern.
                    result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN;
                }
            }
            catch (InvalidOperationException)
            {
                // All three UI Automation failures, including those raised while matching or
                // selecting, map to the same code.
                result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN;
            }
            catch (ElementNotAvailableException)
            {
                result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_SCRAPE_FAILED_TO_RETRIEVE_SELECTION_PATTERN;
            }

            return result;
        }

        /// <summary>
        /// Finds the first ListItem among the automation children, either by position counted over
        /// ListItems only or by exact, case-sensitive Name, and scrolls it into view. A null error
        /// code leaves the result as CAPTURE_ERROR_NONE for that failure.
        /// </summary>
        private int PerformScrollIntoView (int? indexToScrollIntoView, 
            string textToScrollIntoView, 
            int? argsErrorCode, 
            int? unknownErrorCode)
            {
            int result = Capture.DNET2.ErrorCodes.CAPTURE_ERROR_NONE;
            bool failed = false;

            try
            {
                // Counts only ListItem children, so non-item children do not shift the positions.
                int currentIndex = 0;
                AutomationElement foundElem = null;

                foreach (AutomationElement ae in this.ElementInfo.AutomationElementChildren)
                {
                    AutomationElement.AutomationElementInformation aei = ae.Current;

                    if (aei.ControlType == ControlType.ListItem)
                    {
                        // When an index is supplied it is checked first; the text is compared only
                        // when no index is given.
                        if (indexToScrollIntoView.HasValue && indexToScrollIntoView.Value == currentIndex)
                        {
                            foundElem = ae;
                            break;
                        }
                        else if (textToScrollIntoView != null)
                        {
                            if (textToScrollIntoView == ae.Current.Name)
                            {
                                foundElem = ae;
                                break;
                            }
                        }

                        currentIndex++;
                    }
                }

                // Not found gives argsErrorCode; found without a scroll pattern gives
                // unknownErrorCode.
                if (foundElem != null)
                {
                    ScrollItemPattern itemPattern = GetScrollItemPattern (foundElem);
                    if (itemPattern != null)
                    {
                        itemPattern.ScrollIntoView ();
                    }
                    else if (unknownErrorCode.HasValue)
                        result = unknownErrorCode.Value;
                }
                else if (argsErrorCode.HasValue)
                    result = argsErrorCode.Value;
            }
            catch (InvalidOperationException)
            {
                failed = true;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                failed = true;
            }
            catch (ElementNotAvailableException)
            {
                failed = true;
            }

            // Exceptions map to unknownErrorCode only when one was supplied; otherwise the result
            // stays CAPTURE_ERROR_NONE.
            if (failed && unknownErrorCode.HasValue)
                result = unknownErrorCode.Value;

            return result;
        }
    }
}
