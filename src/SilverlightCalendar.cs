namespace Capture.Silverlight
{
   using System;
   using System.Collections;
   using System.Collections.Generic;
   using System.Runtime.InteropServices;
   using System.Threading;
   using System.Windows.Automation;
   using DNET2;

   /// <summary>
   /// Derived class of SilverlightElement that captures info from a SilverlightCalendar control.
   /// This control is treated as a composite with multiple child buttons that are focusable and carry content.
   /// </summary>
   internal class SilverlightCalendar : SilverlightElement
   {
      private const int CompositeNotFullyPopulated = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
      private const int SilverlightOperationFailed = -302;
      private const int RangeDidNotMatch = -305;

      /// <summary>
      /// Initializes a new instance of the SilverlightCalendar type.
      /// </summary>
      /// <param name="elementInfo">The SilverlightElementInfo representing the control to be captured.</param>
      public SilverlightCalendar(SilverlightElementInfo elementInfo)
         : base(elementInfo, "Calendar")
      {

      }

      /// <summary>
      /// Collects information about the SilverlightCalendar control.
      /// </summary>
      /// <param name="captureConfigHandle">Handle of a CaptureConfig object in which to store the information.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      public override int CollectInformation(IntPtr captureConfigHandle)
      {
         int result = base.CollectInformation(captureConfigHandle);
         if (result == 0)
         {
            string dateString = string.Empty;
            DateTime targetDate;
            try
            {
               targetDate = DateTime.Parse(this.UIAName);
               dateString = targetDate.ToShortDateString();
            }
            catch (FormatException)
            {
            }

            // Get start and end of select date range, if any.
            string startDateString = dateString;
            string endDateString = dateString;
            SelectionPattern selectionPattern = this.GetSelectionPattern();
            if (selectionPattern != null)
            {
               SelectionPattern.SelectionPatternInformation spiCurrent = selectionPattern.Current;
               if (spiCurrent.CanSelectMultiple)
               {
                  // Get selection; array should be empty if nothing selected.
                  AutomationElement[] selectedItems = selectionPattern.Current.GetSelection();
                  if (selectedItems.Length > 1)
                  {
                     try
                     {
                        // The Name of each associated selection date element is of the form
                        // Wednesday, October 22, 2014.
                        AutomationElement.AutomationElementInformation aeiStart = selectedItems[0].Current;
                        string rawStart = aeiStart.Name;
                        string rawEnd = selectedItems[selectedItems.Length - 1].Current.Name;
                        DateTime startDate = DateTime.Parse(rawStart);
                        DateTime endDate = DateTime.Parse(rawEnd);
                        startDateString = startDate.ToShortDateString();
                        endDateString = endDate.ToShortDateString();
                     }
                     catch (FormatException)
                     {
                     }
                     catch (InvalidOperationException)
                     {
                     }
                     catch (COMException)
                     {
                     }
                     catch (ElementNotAvailableException)
                     {
                     }
                  }
               }
            }

            string minString = DateTime.MinValue.ToShortDateString();
            string maxString = DateTime.MaxValue.ToShortDateString();
            
            // According to MSDN, .CurrentDate is unreliable; if someone were to use it, they would have to temporarily
            // focus the calendar, write down the date, change the focus, and then write down the date to see what has changed.
            
            bool isFocusedIsUnreliable = true;

            this.AddProperty("Date", false, dateString);
            this.AddProperty("Start Date", false, startDateString);
            this.AddProperty("End Date", false, endDateString);
            this.AddProperty("Minimum Date", false, minString);
            this.AddProperty("Maximum Date", false, maxString);
            this.AddProperty("Focused Is Unreliable", true, isFocusedIsUnreliable);
         }

         return result;
      }

      /// <summary>
      /// Performs the commands that are listed as part of the automated action.
      /// </summary>
      /// <param name="captureConfigHandle">Handle of a CaptureConfig object in which to store the information.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      public override int PerformControlCommands(IntPtr captureConfigHandle)
      {
         int result = base.PerformControlCommands(captureConfigHandle);
         if (result == 0)
         {
            this.AddSupportedControlCommand("SetDate");
            this.AddSupportedControlCommand("SetDateRange");

            ArrayList controlCommands = CaptureConfiguration.GetControlCommandInfo(this.controlID, captureConfigHandle);
            foreach (ControlCommandInfo cci in controlCommands)
            {
               if (cci.Name == "SetDate")
               {
                  DateTime date = DateTime.Now;
                  result = cci.ParseSetDateArgs(ref date);
                  if (result == 0)
                  {
                     result = this.PerformSetDateControlCommand(date);
                  }
               }
               else if (cci.Name == "SetDateRange")
               {
                  DateTime startDate = DateTime.Now;
                  DateTime endDate = DateTime.Now;
                  result = cci.ParseSetDateRangeArgs(ref startDate, ref endDate);
                  if (result == 0)
                  {
                     result = this.PerformSetDateRangeControlCommand(startDate, endDate);
                  }
               }

               // Override the result to mark the control command as successful.
               if (result == CompositeNotFullyPopulated)
               {
                  CaptureConfiguration.UpdateControlCommand(captureConfigHandle, cci, "NoOp", cci.Name, "STRING");
               }

               if (result != 0)
               {
                  break;
               }
            }
         }

         return result;
      }

      /// <summary>
      /// Adopts the buttons and text of the calendar's children and marks the calendar as focused
      /// when one of the adopted elements has the focus.
      /// </summary>
      /// <param name="captureConfigHandle">Handle of a CaptureConfig object in which to store the information.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      protected override int DoPostCollectFiltering(IntPtr captureConfigHandle)
      {
         int result = base.DoPostCollectFiltering(captureConfigHandle);
         if (result == 0)
         {
            List<SilverlightElement> adoptedElements = new List<SilverlightElement>(
               this.AdoptGrandChildrenOfAllChildrenByType(new Type[] { typeof(SilverlightButtonBase), typeof(SilverlightText) }));
            int focusedIndex = adoptedElements.FindIndex(element => element.IsFocused);
            if (focusedIndex != -1)
            {
               this.RemoveProperty("Focused");
               this.AddProperty("Focused", false, true);
            }
         }

         return result;
      }

      /// <summary>
      /// Performs set date control command action.
      /// </summary>
      /// <param name="dateToSet">The date to set.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      private int PerformSetDateControlCommand(DateTime dateToSet)
      {
         int result = 0;
         try
         {
            if (PerformSetDateControlCommandImpl(this.ElementInfo.AutomationElement, dateToSet, true))
            {
               result = CompositeNotFullyPopulated;
            }
            else
            {
               result = SilverlightOperationFailed;
            }
         }
         catch(InvalidOperationException)
         {
            result = SilverlightOperationFailed;
         }
         catch (ArgumentException)
         {
            result = SilverlightOperationFailed;
         }
         catch (FormatException)
         {
            result = SilverlightOperationFailed;
         }
         catch (IndexOutOfRangeException)
         {
            result = SilverlightOperationFailed;
         }
         catch (NullReferenceException)
         {
            result = SilverlightOperationFailed;
         }
         catch (COMException)
         {
            result = SilverlightOperationFailed;
         }
         catch (ElementNotAvailableException)
         {
            result = SilverlightOperationFailed;
         }

         return result;
      }

      /// <summary>
      /// Performs set date range control command action.
      /// </summary>
      /// <param name="startDateToSet">The first date of the range.</param>
      /// <param name="endDateToSet">The last date of the range.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      private int PerformSetDateRangeControlCommand(DateTime startDateToSet, DateTime endDateToSet)
      {
         int result = 0;
         try
         {
            if (SilverlightCalendar.PerformSetDateControlCommandImpl(this.ElementInfo.AutomationElement,
               startDateToSet, true))
            {
               bool rangeMatches = false;

               // Check for degenerate case.
               if(startDateToSet == endDateToSet)
               {
                  rangeMatches = true;
               }
               else
               {
                  SelectionPattern selectionPattern = this.GetSelectionPattern();

                  SelectionPattern.SelectionPatternInformation spiCurrent = selectionPattern.Current;
                  if (spiCurrent.CanSelectMultiple)
                  {
                     // Get the currently selected day.
                     AutomationElement[] selectedItems = selectionPattern.Current.GetSelection();
                     if (selectedItems.Length > 0)
                     {
                        List<AutomationElement> calendarElements = new List<AutomationElement>(
                           this.ElementInfo.AutomationElementChildren);

                        // Get the buttons for the days that are visible. The remaining calendar days to be
                        // populated are in buttons that are not on the screen.
                        AutomationElementCollection dateButtons = this.ElementInfo.AutomationElement.FindAll(
                           TreeScope.Children,
                           new AndCondition(
                              new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
                              new PropertyCondition(AutomationElement.ClassNameProperty, "CalendarDayButton"),
                              new PropertyCondition(AutomationElement.IsEnabledProperty, true)));

                        bool selectAnyDay = false;
                        bool foundDateRangeEnd = false;
                        while (!foundDateRangeEnd)
                        {
                           // Remember that element collections may not have any order that corresponds to actual order on the screen.
                           foreach (AutomationElement element in dateButtons)
                           {
                              // Skip until we get to one whose date is the desired selected date.
                              if (!selectAnyDay)
                              {
                                 selectAnyDay = SilverlightElement.EqualRuntimeIds(element, selectedItems[0]);
                              }
                              else
                              {
                                 SelectionItemPattern sipElement = SilverlightElement.GetSelectionItemPattern(element);
                                 sipElement.AddToSelection();

                                 // This string is of the form:  Tuesday, October 21, 2014.
                                 string currentDateText = element.Current.Name;
                                 DateTime selectedDate = DateTime.Parse(currentDateText);

                                 if (selectedDate.Year == endDateToSet.Year && selectedDate.Month == endDateToSet.Month && selectedDate.Day == endDateToSet.Day)
                                 {
                                    rangeMatches = true;
                                    break;
                                 }
                              }
                           }

                           // One loop iteration covers everything visible in the calendar; to make things visible in the calendar,
                           // flip the page to the next month.  Note that if we find the date near the end of one month, decide to
                           // add another date range selection, and have already added it in a new month (i.e. the calendar now flips
                           // the month), we likely won't be able to add to the date range that overlaps pages.
                           if (!selectAnyDay || rangeMatches)
                           {
                              foundDateRangeEnd = true;
                           }
                           else
                           {
                              AutomationElement nextButton = this.ElementInfo.AutomationElement.FindFirst(TreeScope.Children,
                                 new PropertyCondition(AutomationElement.AutomationIdProperty, "NextButton"));
                              if (nextButton != null)
                              {
                                 InvokePattern invokePattern = SilverlightElement.GetInvokePattern(nextButton);
                                 invokePattern.Invoke();
                              }
                              else
                              {
                                 // If we did not find the end of a range after we added everything in the calendar, we should exit the loop
                                 // so we don't keep flipping the months.
                                 foundDateRangeEnd = true;
                              }
                           }
                        }
                     }
                  }
               }

               if (rangeMatches)
               {
                  result = CompositeNotFullyPopulated;
               }
               else
               {
                  result = RangeDidNotMatch;
               }
            }
            else
            {
               result = RangeDidNotMatch;
            }
         }
         catch (InvalidOperationException)
         {
            result = SilverlightOperationFailed;
         }
         catch (ArgumentException)
         {
            result = SilverlightOperationFailed;
         }
         catch (IndexOutOfRangeException)
         {
            result = SilverlightOperationFailed;
         }
         catch (FormatException)
         {
            result = SilverlightOperationFailed;
         }
         catch (NullReferenceException)
         {
            result = SilverlightOperationFailed;
         }
         catch (COMException)
         {
            result = SilverlightOperationFailed;
         }
         catch (ElementNotAvailableException)
         {
            result = SilverlightOperationFailed;
         }

         return result;
      }

      /// <summary>
      /// Runs code to set a particular calendar specified by a passed automation element to the specified date.
      /// </summary>
      /// <param name="calendar">The calendar automation element.</param>
      /// <param name="dateToSet">The date to set.</param>
      /// <param name="performValidation">True, to check that the calendar shows the date afterwards.</param>
      /// <returns>True if the date was set (or validation was skipped); otherwise false.</returns>
      public static bool PerformSetDateControlCommandImpl(AutomationElement calendar, DateTime dateToSet, bool performValidation)
      {
         bool result = false;

         // Cast the custom SilverlightCalendar address as a multi-view pattern object, as the calendar supports this pattern.
         MultipleViewPattern multipleViewPattern = null;

         int totalTimeWaiting = 0;
         bool retry = true;
         while (retry)
         {
            multipleViewPattern = SilverlightElement.GetMultipleViewPattern(calendar);
            if (multipleViewPattern == null)
            {
               // More-slow down when performing this, because this control appears to take some time to warm-up.
               Thread.Sleep(50); // Control commands are time sensitive and should run quickly
               totalTimeWaiting += 50;
            }

            if (multipleViewPattern != null)
            {
               retry = false;
            }
            else if (totalTimeWaiting >= 4000)
            {
               retry = false;
            }
         }

         // Perform the set date control command, which requires the usage of the
         // multiple view pattern to first choose the year, then the month, and
         // finally the day.
         SilverlightCalendar.SetYearInControl(calendar, multipleViewPattern, dateToSet.Year);
         SilverlightCalendar.SetMonthInControl(calendar, multipleViewPattern, dateToSet);
         SilverlightCalendar.SetDayInControl(calendar, multipleViewPattern, dateToSet);

         // Validate that the date in the calendar matches the date which
         // we attempted to set.
         if (performValidation)
         {
            string currentDateText = calendar.Current.Name;
            DateTime currentDate = DateTime.Parse(currentDateText);
            result = (currentDate.Year == dateToSet.Year &&
               currentDate.Month == dateToSet.Month &&
               currentDate.Day == dateToSet.Day);
         }
         else
         {
            result = true;
         }

         return result;
      }

      /// <summary>
      /// Sets year of calendar control.
      /// </summary>
      /// <param name="calendar">The calendar automation element.</param>
      /// <param name="multipleViewPattern">The calendar's multiple view pattern.</param>
      /// <param name="yearToSet">The year to select.</param>
      private static void SetYearInControl(AutomationElement calendar, MultipleViewPattern multipleViewPattern, int yearToSet)
      {
         // Navigate to the Year selection view.
         multipleViewPattern.SetCurrentView(2);

         // Get date string selector; should be unambiguous at the year level.
         string dateString = yearToSet.ToString();

         // Provides us with a way of detecting if the same heading was visited twice (circular dependence possible).
         HashSet<string> yearsVisited = new HashSet<string>(StringComparer.CurrentCulture);

         bool keepIterating = true;
         while (keepIterating)
         {
            keepIterating = false;
            bool madeSelection = false;
            bool actedOnEnd = false;

            AutomationElement headerButton = calendar.FindFirst(
               TreeScope.Children,
               new PropertyCondition(AutomationElement.AutomationIdProperty, "HeaderButton"));
            if (headerButton != null)
            {
               // Header button should denote the range of years over which the calendar shows selection options;
               // Example: 2015 - 2034.
               string yearRangeText = headerButton.Current.Name;
               if(yearsVisited.Add(yearRangeText))
               {
                  string[] years = yearRangeText.Split('-');
                  if (years.Length == 2)
                  {
                     try
                     {
                        int yearStart = int.Parse(years[0]);
                        int yearEnd = int.Parse(years[1]);

                        // Find the previous or next button.
                        AutomationElement pageChangeButton = null;
                        if(yearToSet < yearStart)
                        {
                           pageChangeButton = calendar.FindFirst(
                              TreeScope.Children,
                              new PropertyCondition(AutomationElement.AutomationIdProperty, "PreviousButton"));
                        }
                        else if(yearToSet > yearEnd)
                        {
                           pageChangeButton = calendar.FindFirst(
                              TreeScope.Children,
                              new PropertyCondition(AutomationElement.AutomationIdProperty, "NextButton"));
                        }
                        else
                        {
                           actedOnEnd = true;

                           pageChangeButton = calendar.FindFirst(
                              TreeScope.Children, 
                              new AndCondition(
                                 new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
                                 new PropertyCondition(AutomationElement.NameProperty, dateString)));
                        }

                        if (pageChangeButton != null)
                        {
                           InvokePattern invokePattern = SilverlightElement.GetInvokePattern(pageChangeButton);
                           invokePattern.Invoke();
                           madeSelection = true;
                        }
                     }
                     catch (ArgumentException)
                     {
                     }
                     catch (OverflowException)
                     {
                     }
                     catch (FormatException)
                     {
                     }
                  }
               }
            }

            // Only tell this loop to keep iterating if we managed to operate inside it, and we haven't yet
            // discovered the end of the loop.
            if(madeSelection && !actedOnEnd)
            {
               keepIterating = true;
            }
         }
      }

      /// <summary>
      /// Sets month of calendar being manipulated.
      /// </summary>
      /// <param name="calendar">The calendar automation element.</param>
      /// <param name="multipleViewPattern">The calendar's multiple view pattern.</param>
      /// <param name="dateToSet">The date whose month is selected.</param>
      private static void SetMonthInControl(AutomationElement calendar, MultipleViewPattern multipleViewPattern, DateTime dateToSet)
      {
         // Navigate to the month selection view.
         multipleViewPattern.SetCurrentView(1);

         // Should be unambiguous at the month level.
         string dateString = dateToSet.ToString("Y"); // Return the month and year pattern (i.e. October 2014)
         string monthString = dateToSet.ToString("MMM"); // Return the abbreviated month (i.e. Oct)

         AutomationElement dayButton = calendar.FindFirst(
            TreeScope.Children,
            new AndCondition(
               new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
               new OrCondition(
                  new PropertyCondition(AutomationElement.NameProperty, dateString),
                  new PropertyCondition(AutomationElement.NameProperty, monthString))));
         if (dayButton != null)
         {
            // Interact with this automation element by clicking it.
            InvokePattern invokePattern = SilverlightElement.GetInvokePattern(dayButton);
            invokePattern.Invoke();
         }
      }

      /// <summary>
      /// Sets day of calendar being manipulated.
      /// </summary>
      /// <param name="calendar">The calendar automation element.</param>
      /// <param name="multipleViewPattern">The calendar's multiple view pattern.</param>
      /// <param name="dateToSet">The date whose day is selected.</param>
      private static void SetDayInControl(AutomationElement calendar, MultipleViewPattern multipleViewPattern, DateTime dateToSet)
      {
         // We need to get into the day-level selection view for this to work.  (Go one more level deep in the tree.)
         multipleViewPattern.SetCurrentView(0);

         string dateString1 = dateToSet.ToString("dddd, MMMM d, yyyy");
         string dateString2 = dateToSet.Day.ToString();

         // Look for buttons with either of the above formats for the date we want to select.
         AutomationElement dayButton = calendar.FindFirst(
            TreeScope.Children,
            new AndCondition(
               new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Button),
               new OrCondition(
                  new PropertyCondition(AutomationElement.NameProperty, dateString1),
                  new PropertyCondition(AutomationElement.NameProperty, dateString2))));
         if (dayButton != null)
         {
            // Interact with this automation element by selecting it.
            SelectionItemPattern sip = SilverlightElement.GetSelectionItemPattern(dayButton);
            sip.Select();
         }
      }
   }
}
