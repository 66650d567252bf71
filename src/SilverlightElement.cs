/*
 * Represents one UI Automation element, reached through SilverlightElementInfo, as a
 * CaptureElement node. The constructor snapshots identity, focus, enabled and visible state and
 * bounds. CollectInformation publishes these as properties, and PerformControlCommands advertises
 * Focus and ScrollIntoViewSimple commands and runs any that are requested. DoPrePostProcessing
 * fills a list of children with invalid archetypes, and DoPostProcessing later consumes that list,
 * so the two must run in that order. The filtering, adopt and find helpers reshape the tree by
 * walking childControls with predicates, while the pattern getters and scroll-bar synthesis turn
 * UI Automation failures into null results.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Automation;
using Capture.DNET2;
using System.Windows;

namespace Capture.Silverlight
{
	/// <summary>
	/// Its control ID is built in the base constructor call from the window handle and the UIA
	/// runtime ID, so two wrappers of the same live element in the same window get equal IDs.
	/// </summary>
	internal class SilverlightElement : CaptureElement
	{
		public readonly SilverlightElementInfo ElementInfo;
		public readonly string AutomationId = string.Empty;
		public readonly string UIAName = string.Empty;
		public readonly string UIAClassName = string.Empty;
		/// <summary>
		/// Left writable, unlike the other snapshot fields; it stays Empty unless the UIA bounds
		/// are finite and non-empty.
		/// </summary>
		public System.Drawing.Rectangle ScreenRelativeRectangle = System.Drawing.Rectangle.Empty;
		public readonly System.Windows.Rect UIABoundingRectangle = System.Windows.Rect.Empty;

		public readonly bool IsFocused;
		public readonly bool IsKeyboardFocusable;
		public readonly bool IsEnabled;
		public readonly bool IsVisible;

		/// <summary>
		/// Filled only by DoPrePostProcessing and read and pruned by DoPostProcessing; while null,
		/// the post-processing fix-up is skipped.
		/// </summary>
		private ArrayList postProcessingChildrenWithInvalidArchetypes;

		public SilverlightElement(SilverlightElementInfo elementInfo, string archetype)
			: base(ControlIdFromElementInfo(elementInfo), archetype)
		{
			ElementInfo = elementInfo;
			UIABoundingRectangle = ElementInfo.AutomationElement.Current.BoundingRectangle;
			AutomationId = ElementInfo.AutomationId;
			UIAName = ElementInfo.UIAName;
			UIAClassName = ElementInfo.UIAClassName;
			// An element counts as focused only when UIA reports keyboard focus and its hosting
			// window also has focus, so a focused element in a background window reads false.
			IsFocused = ElementInfo.AutomationElement.Current.HasKeyboardFocus && ElementInfo.WindowHandleInfo.HasFocus;
			IsKeyboardFocusable = ElementInfo.AutomationElement.Current.IsKeyboardFocusable;
			IsEnabled = ElementInfo.AutomationElement.Current.IsEnabled;
			IsVisible = ElementInfo.WindowHandleInfo.IsVisible;

			// The three null checks normalise missing UIA strings to empty, so later property
			// writes and comparisons never see null.
			if (null == AutomationId)
			{
				AutomationId = string.Empty;
			}

			if (null == UIAName)
			{
				UIAName = string.Empty;
			}

			if (null == UIAClassName)
			{
				UIAClassName = string.Empty;
			}

			ScreenRelativeRectangle = System.Drawing.Rectangle.Empty;

			try
			{
				// Rect.Empty carries infinite sizes, and UIA can report NaN or infinity for
				// off-screen elements, so every component is checked before casting. Casting
				// truncates toward zero: X=10.7, Width=99.9 becomes X=10, Width=99.
				if (!UIABoundingRectangle.IsEmpty &&
					!double.IsInfinity(UIABoundingRectangle.X) &&
					!double.IsInfinity(UIABoundingRectangle.Y) &&
					!double.IsInfinity(UIABoundingRectangle.Width) &&
					!double.IsInfinity(UIABoundingRectangle.Height) &&
					!double.IsNaN(UIABoundingRectangle.X) &&
					!double.IsNaN(UIABoundingRectangle.Y) &&
					!double.IsNaN(UIABoundingRectangle.Width) &&
					!double.IsNaN(UIABoundingRectangle.Height))
				{
					ScreenRelativeRectangle = new System.Drawing.Rectangle((int)UIABoundingRectangle.X, (int)UIABoundingRectangle.Y, (int)UIABoundingRectangle.Width, (int)UIABoundingRectangle.Height);
				}
			}
			catch (System.InvalidCastException)
			{
				ScreenRelativeRectangle = System.Drawing.Rectangle.Empty;
			}
		}

		/// <summary>
		/// Prefixes the archetype, so an archetype of "Button" yields "Silverlight Button".
		/// </summary>
		public override string GetSubType()
		{
			string ret = "Silverlight " + GetArchetype();
			return ret;
		}

		/// <summary>
		/// Adds properties only when the base collection returns 0. Whatever the base returns is
		/// passed back unchanged.
		/// </summary>
		public override int CollectInformation(IntPtr captureConfigHandle)
		{
			int retVal = base.CollectInformation(captureConfigHandle);

			if (retVal == 0)
			{
				// Until post-collect filtering or scroll-bar capture runs, the client rectangle
				// equals the full rectangle. Those steps later replace the "Screen Relative Client
				// Rectangle" property with a shrunk one.
				System.Drawing.Rectangle screenRelativeClientRectangle = ScreenRelativeRectangle;
				base.AddBaseProperties(IsEnabled, IsVisible, IsFocused, false, ScreenRelativeRectangle, screenRelativeClientRectangle, false, false);

				base.AddProperty("UIA Class Name", false, UIAClassName);
				base.AddProperty("UIA Name", false, UIAName);
				base.AddProperty("UIA Class Path By Index", false, ElementInfo.UIAClassPathByIndex);
				base.AddProperty("UIA Class Path By Automation Id", false, ElementInfo.UIAClassPathByAutomationId);
				base.AddProperty("Name", false, AutomationId);
				base.AddProperty("Automation Id", false, AutomationId);
			}

			return retVal;
		}

		/// <summary>
		/// First advertises the commands this element supports, then runs each requested command
		/// from the configuration in order, stopping at the first non-zero result.
		/// </summary>
		public override int PerformControlCommands(IntPtr captureConfigHandle)
		{
			int retVal = base.PerformControlCommands(captureConfigHandle);

			if (retVal == 0)
			{
				// Virtual, so subclasses can change when Focus is offered. By default it follows
				// IsKeyboardFocusable from the constructor snapshot.
				if (IsFocusControlCommandSupported())
				{
					base.AddSupportedControlCommand("Focus");
				}

				// Fetched once and reused in the loop. A null here means ScrollIntoViewSimple is
				// neither advertised nor runnable.
				System.Windows.Automation.ScrollItemPattern scrollItemPattern = this.GetScrollItemPattern();

				if (null != scrollItemPattern)
				{
					base.AddSupportedControlCommand("ScrollIntoViewSimple");
				}

				// These flags are declared outside the loop, so once set by one command they stay
				// set for the commands that follow.
				bool retrieveLatest = false;
				bool controlProcessed = false;

				ArrayList controlCommands = CaptureConfiguration.GetControlCommandInfo(controlID, captureConfigHandle);

				foreach (ControlCommandInfo controlCommandInfo in controlCommands)
				{
					// A failed SetFocus is swallowed and still marks the command processed but not
					// retrieveLatest. The command is rewritten to NoOp, retVal stays 0, and the
					// loop moves on to the next command.
					if (controlCommandInfo.Name == "Focus")
					{
						try
						{
							ElementInfo.AutomationElement.SetFocus();
							controlProcessed = true;
							retrieveLatest = true;
						}
						catch (System.InvalidOperationException)
						{
							controlProcessed = true;
						}
						catch (System.Runtime.InteropServices.COMException)
						{
							controlProcessed = true;
						}
						catch (System.Windows.Automation.ElementNotAvailableException)
						{
							controlProcessed = true;
						}
					}

					// Unlike Focus, any failure or a missing pattern sets -335. That skips the
					// NoOp rewrite and ends the loop through the break below.
					if (controlCommandInfo.Name == "ScrollIntoViewSimple")
					{
						if (null != scrollItemPattern)
						{
							try
							{
								scrollItemPattern.ScrollIntoView();
								controlProcessed = true;
								retrieveLatest = true;
							}
							catch (InvalidOperationException)
							{
								retVal = -335;
							}
							catch (System.Runtime.InteropServices.COMException)
							{
								retVal = -335;
							}
							catch (System.Windows.Automation.ElementNotAvailableException)
							{
								retVal = -335;
							}
						}
						else
						{
							retVal = -335;
						}
					}

					if (0 == retVal)
					{
						if (controlProcessed)
						{
							// Rewrites the handled command in the configuration as a NoOp that
							// keeps the original command name, so it is not acted on again.
							CaptureConfiguration.UpdateControlCommand(captureConfigHandle, controlCommandInfo, "NoOp", controlCommandInfo.Name, "STRING");

						}
					}

					if (0 == retVal)
					{
						if (retrieveLatest)
						{
							// Signals the caller that a command changed the live UI, so the
							// configuration should be updated. Being non-zero, it also triggers
							// the break below.
							retVal = ErrorCodes.CAPTURE_SUCCESSFUL_HANDLED_UPDATE_CONFIG;
						}
					}
					// Break out of control command loop if we encountered any error.
					if (0 != retVal)
					{
						break;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Records the invalid-archetype children before post-processing runs, so DoPostProcessing
		/// can tell which of them were rebuilt under a combo or list box.
		/// </summary>
		protected override int DoPrePostProcessing()
		{
			int retVal = base.DoPrePostProcessing();

			if (retVal == 0)
			{
				postProcessingChildrenWithInvalidArchetypes = GetChildrenItemsWithInvalidArchetypes();
			}

			return retVal;
		}

		protected override int DoPostProcessing()
		{
			int retVal = base.DoPostProcessing();

			if (retVal == 0 &&
				null != postProcessingChildrenWithInvalidArchetypes)
			{
				// Archetype matching is exact and case-sensitive, and only direct children are
				// examined.
				Predicate<SilverlightElement> shouldApplyFn = new Predicate<SilverlightElement>(se => se.GetArchetype() == "ComboBox" || se.GetArchetype() == "ListBox");
				List<SilverlightElement> comboBoxOrListBoxElements = new List<SilverlightElement>(FindAllChildren(shouldApplyFn));

				// For each child where the post processing indicates an invalid archetype, check the child control tree to see if this was one of the combo
				// or list boxes that we just re-created. If so, discard the original.
				if (comboBoxOrListBoxElements.Count > 0)
				{
					System.Collections.Generic.List<CaptureElement> discardList = new List<CaptureElement>();
					foreach (CaptureElement postProcessed in postProcessingChildrenWithInvalidArchetypes)
					{
						foreach (SilverlightElement comboOrListElement in comboBoxOrListBoxElements)
						{
							string controlIdToMatch = postProcessed.ControlID;
							// FindFirstChild looks only at the combo or list box's direct
							// children, matching by ControlID. For example, an invalid child with
							// ID "1234:42 7" is discarded if some ComboBox child holds a child
							// with that same ID.
							Predicate<SilverlightElement> fn = se => (se.ControlID == controlIdToMatch);
							SilverlightElement foundMatch = comboOrListElement.FindFirstChild(fn);
							if (null != foundMatch)
							{
								discardList.Add(postProcessed);
								break;
							}
						}
					}

					// Removal happens after both loops, so neither the tracked list nor
					// childControls changes while being enumerated.
					foreach (CaptureElement discardElement in discardList)
					{
						postProcessingChildrenWithInvalidArchetypes.Remove(discardElement);
						RemoveChild(discardElement);
					}
				}

				// Anything left over has been erroneously reported with an invalid type and should be fixed.
				foreach (CaptureElement reportedWithInvalidArchetype in postProcessingChildrenWithInvalidArchetypes)
				{
					reportedWithInvalidArchetype.SetArchetype("GenericControl");
				}


			}

			return retVal;
		}

		/// <summary>
		/// Public entry point to the virtual filtering step, so callers outside the hierarchy can
		/// trigger it and subclasses can override it.
		/// </summary>
		public int FilterPostCollect(IntPtr captureConfigHandle)
		{
			int retVal = DoPostCollectFiltering(captureConfigHandle);

			return retVal;
		}

		/// <summary>
		/// Removes by reference from this node's direct children only. A child that is not present
		/// leaves the list unchanged.
		/// </summary>
		public void RemoveChild(CaptureElement childCapElement)
		{
			childControls.Remove(childCapElement);
		}

		protected virtual bool IsFocusControlCommandSupported()
		{
			return IsKeyboardFocusable;
		}

		/// <summary>
		/// Folds scroll-bar children into this element and moves child windows to the end. It
		/// always returns 0.
		/// </summary>
		protected virtual int DoPostCollectFiltering(IntPtr captureConfigHandle)
		{
			SilverlightScrollBar vScrollBar = null;
			SilverlightScrollBar hScrollBar = null;

			// Keeps only the first qualifying vertical bar and the first qualifying horizontal bar
			// in child order. Later ones stay ordinary children.
			foreach (CaptureElement childControl in childControls)
			{
				SilverlightScrollBar ssb = childControl as SilverlightScrollBar;

				if (null != ssb)
				{
					// There ARE controls with zero height/width reported as visible.
					if (ssb.IsVisible && ssb.ScreenRelativeRectangle.Width > 0 && ssb.ScreenRelativeRectangle.Height > 0)
					{
						if (ssb.IsVertical)
						{
							if (null == vScrollBar)
							{
								vScrollBar = ssb;
							}
						}
						else
						{
							if (null == hScrollBar)
							{
								hScrollBar = ssb;
							}
						}
					}
				}
			}

			System.Drawing.Rectangle clientRectangle = ScreenRelativeRectangle;
			bool shrinkChild = false;

			// The bar is attached only if TouchesBorder accepts it for this rectangle. The client
			// area then loses the bar's thickness: a 300x200 element with a 17-wide vertical bar
			// gets a 283x200 client rectangle.
			if (null != vScrollBar && vScrollBar.TouchesBorder(ScreenRelativeRectangle))
			{
				clientRectangle.Width -= vScrollBar.ScreenRelativeRectangle.Width;
				this.VerticalScrollBar = vScrollBar.VerticalScrollBar;
				// Once attached to this element, the bar's info is flagged as not standalone.
				this.VerticalScrollBar.IsStandaloneControl = false;
				AdoptChildren(vScrollBar);
				shrinkChild = true;
			}

			if (null != hScrollBar && hScrollBar.TouchesBorder(ScreenRelativeRectangle))
			{
				clientRectangle.Height -= hScrollBar.ScreenRelativeRectangle.Height;
				this.HorizontalScrollBar = hScrollBar.HorizontalScrollBar;
				this.HorizontalScrollBar.IsStandaloneControl = false;
				AdoptChildren(hScrollBar);
				shrinkChild = true;
			}

			if (shrinkChild)
			{
				AddUpdateScrollBarProperties();
				// The existing property is removed before the new value is added, so the client
				// rectangle is replaced rather than duplicated.
				RemoveProperty("Screen Relative Client Rectangle");
				AddProperty("Screen Relative Client Rectangle", false, clientRectangle);
			}

			// Capture any windows and make sure they are within us.
			List<SilverlightElement> childSilverlightWindows = new List<SilverlightElement>(ApplyToAllDescendantsByCriteria(null, se => (se is SilverlightWindow), 1));
			foreach (SilverlightElement childSilverlightWindow in childSilverlightWindows)
			{
				childControls.Remove(childSilverlightWindow);
			}

			this.childControls.AddRange(childSilverlightWindows);

			return 0;
		}

		/// <summary>
		/// Matches direct children whose AutomationId equals any given ID. Each match is passed
		/// with this element to AdoptChildOfSilverlightElement, and the matched children are
		/// returned.
		/// </summary>
		protected IEnumerable<SilverlightElement> AdoptGrandChildrenOfAllChildrenByAutomationId(IEnumerable<string> automationIds)
		{
			Predicate<SilverlightElement> shouldApplyFn = childSilverlightElement =>
			{
				bool matches = false;
				foreach (string automationId in automationIds)
				{
					if (automationId == childSilverlightElement.AutomationId)
					{
						matches = true;
						break;
					}
				}

				return matches;
			};

			IEnumerable<SilverlightElement> reparentedChildren = ApplyToAllDescendantsByCriteria(AdoptChildOfSilverlightElement, shouldApplyFn, 1);

			return reparentedChildren;
		}

		/// <summary>
		/// Like the ID variant, but a child matches when it is an instance of any listed type,
		/// including derived types.
		/// </summary>
		protected IEnumerable<SilverlightElement> AdoptGrandChildrenOfAllChildrenByType(params IEnumerable<Type> childTypes)
		{
			Predicate<SilverlightElement> shouldApplyFn = childSilverlightElement =>
			{
				bool matches = false;
				foreach (Type childType in childTypes)
				{
					if (childType.IsInstanceOfType(childSilverlightElement))
					{
						matches = true;
						break;
					}
				}

				return matches;
			};

			IEnumerable<SilverlightElement> reparentedChildren = ApplyToAllDescendantsByCriteria(AdoptChildOfSilverlightElement, shouldApplyFn, 1);

			return reparentedChildren;
		}

		/// <summary>
		/// Like the ID variant, but it compares archetypes with a case-sensitive, ordinal-style
		/// string.Compare against each given name.
		/// </summary>
		protected IEnumerable<SilverlightElement> AdoptGrandChildrenOfAllChildrenByArchetype(params IEnumerable<string> archetypes)
		{
			Predicate<SilverlightElement> shouldApplyFn = childSilverlightElement =>
			{
				bool matches = false;
				foreach (string archetype in archetypes)
				{
					if (0 == string.Compare(archetype, childSilverlightElement.GetArchetype(), false))
					{
						matches = true;
						break;
					}
				}

				return matches;
			};

			IEnumerable<SilverlightElement> reparentedChildren = ApplyToAllDescendantsByCriteria(AdoptChildOfSilverlightElement, shouldApplyFn, 1);

			return reparentedChildren;
		}

		/// <summary>
		/// Action for the adopt helpers: the walk passes the matched child first and the walking
		/// element second, and the second adopts the first.
		/// </summary>
		protected static void AdoptChildOfSilverlightElement(SilverlightElement silverlightElement, SilverlightElement parentSilverlightElement)
		{
			parentSilverlightElement.AdoptChildren(silverlightElement);
		}

		/// <summary>
		/// Wraps a plain predicate so that descent is always requested. How deep the walk goes then
		/// depends only on maxDepth.
		/// </summary>
		protected IEnumerable<SilverlightElement> ApplyToAllDescendantsByCriteria(SilverlightElementActionFn actionFn, Predicate<SilverlightElement> shouldApplyFn, int maxDepth)
		{
			ShouldApplyFn descendingShouldApplyFn = delegate(SilverlightElement silverlightElement, ref bool continueChildDescent)
			{
				continueChildDescent = true;
				return shouldApplyFn(silverlightElement);
			};

			IEnumerable<SilverlightElement> ret = ApplyToAllDescendantsByCriteria(actionFn, descendingShouldApplyFn, maxDepth);

			return ret;
		}

		/// <summary>
		/// Walks childControls, skipping non-SilverlightElement nodes. The predicate decides both
		/// whether to act on a child and whether to recurse into it. The result lists matches at
		/// every depth, each child's match followed by its own descendants' matches.
		/// </summary>
		protected IEnumerable<SilverlightElement> ApplyToAllDescendantsByCriteria(SilverlightElementActionFn actionFn, ShouldApplyFn shouldApplyFn, int maxDepth)
		{
			List<SilverlightElement> allReparentedList = new List<SilverlightElement>();
			List<SilverlightElement> doActionList = new List<SilverlightElement>();

			if (0 != maxDepth)
			{
				// A negative maxDepth never reaches 0, so the walk is unbounded. With maxDepth 2,
				// children are checked at 2, grandchildren at 1, and great-grandchildren get 0 and
				// are not examined.
				int childMaxDepth = maxDepth < 0 ? maxDepth : maxDepth - 1;

				foreach (CaptureElement ce in this.childControls)
				{
					SilverlightElement childSilverlightElement = ce as SilverlightElement;

					if (null != childSilverlightElement)
					{
						bool shouldDoAction, shouldDescendChild;

						shouldDoAction = false;
						shouldDescendChild = false;

						if (null != shouldApplyFn)
						{
							shouldDoAction = shouldApplyFn(childSilverlightElement, ref shouldDescendChild);
						}

						if (shouldDoAction)
						{
							doActionList.Add(childSilverlightElement);
							allReparentedList.Add(childSilverlightElement);
						}

						if (shouldDescendChild)
						{
							// Recursion runs inside the loop, so a child's own descendants are
							// acted on, with that child as parent, before this level's actions
							// run.
							IEnumerable<SilverlightElement> childDescendents = childSilverlightElement.ApplyToAllDescendantsByCriteria(actionFn, shouldApplyFn, childMaxDepth);
							allReparentedList.AddRange(childDescendents);
						}
					}
				}
			}

			// Actions run only after the child loop ends, so an action can change this element's
			// child list without disturbing the enumeration. Each action receives this element as
			// the parent.
			foreach (SilverlightElement doActionSilverlightElement in doActionList)
			{
				if (null != actionFn)
				{
					actionFn(doActionSilverlightElement, this);
				}
			}

			return allReparentedList;
		}

		/// <summary>
		/// Searches direct children only and returns the first match in child order, or null.
		/// </summary>
		public SilverlightElement FindFirstChild(Predicate<SilverlightElement> childMatchesFn)
		{
			SilverlightElement ret = null;
			foreach (CaptureElement ce in this.childControls)
			{
				SilverlightElement childSilverlightElement = ce as SilverlightElement;

				if ((null != childSilverlightElement) && childMatchesFn(childSilverlightElement))
				{
					ret = childSilverlightElement;
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Searches direct children only and returns every match in child order, or an empty list.
		/// </summary>
		public IEnumerable<SilverlightElement> FindAllChildren(Predicate<SilverlightElement> childMatchesFn)
		{
			List<SilverlightElement> ret = new List<SilverlightElement>();
			foreach (CaptureElement ce in this.childControls)
			{
				SilverlightElement childSilverlightElement = ce as SilverlightElement;

				if ((null != childSilverlightElement) && childMatchesFn(childSilverlightElement))
				{
					ret.Add(childSilverlightElement);
				}
			}
			return ret;
		}

		/// <summary>
		/// Each protected getter below reads the pattern from this element's own AutomationElement.
		/// Each public static overload does the same for any element, and all return null when the
		/// pattern is unavailable.
		/// </summary>
		protected InvokePattern GetInvokePattern()
		{
			InvokePattern ret = GetInvokePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static InvokePattern GetInvokePattern(AutomationElement automationElement)
		{
			InvokePattern ret = GetPattern<InvokePattern>(automationElement, InvokePattern.Pattern);

			return ret;
		}

		protected TogglePattern GetTogglePattern()
		{
			TogglePattern ret = GetTogglePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static TogglePattern GetTogglePattern(AutomationElement automationElement)
		{
			TogglePattern ret = GetPattern<TogglePattern>(automationElement, TogglePattern.Pattern);

			return ret;
		}

		protected SelectionItemPattern GetSelectionItemPattern()
		{
			SelectionItemPattern ret = GetSelectionItemPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static SelectionItemPattern GetSelectionItemPattern(AutomationElement automationElement)
		{
			SelectionItemPattern ret = GetPattern<SelectionItemPattern>(automationElement, SelectionItemPattern.Pattern);

			return ret;
		}

		protected ExpandCollapsePattern GetExpandCollapsePattern()
		{
			ExpandCollapsePattern ret = GetExpandCollapsePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static ExpandCollapsePattern GetExpandCollapsePattern(AutomationElement automationElement)
		{
			ExpandCollapsePattern ret = GetPattern<ExpandCollapsePattern>(automationElement, ExpandCollapsePattern.Pattern);

			return ret;
		}

		protected RangeValuePattern GetRangeValuePattern()
		{
			RangeValuePattern ret = GetRangeValuePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static RangeValuePattern GetRangeValuePattern(AutomationElement automationElement)
		{
			RangeValuePattern ret = GetPattern<RangeValuePattern>(automationElement, RangeValuePattern.Pattern);

			return ret;
		}

		protected ScrollPattern GetScrollPattern()
		{
			ScrollPattern ret = GetScrollPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static ScrollPattern GetScrollPattern(AutomationElement automationElement)
		{
			ScrollPattern ret = GetPattern<ScrollPattern>(automationElement, ScrollPattern.Pattern);

			return ret;
		}

		protected SelectionPattern GetSelectionPattern()
		{
			SelectionPattern ret = GetSelectionPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static SelectionPattern GetSelectionPattern(AutomationElement automationElement)
		{
			SelectionPattern ret = GetPattern<SelectionPattern>(automationElement, SelectionPattern.Pattern);

			return ret;
		}

		protected ScrollItemPattern GetScrollItemPattern()
		{
			ScrollItemPattern ret = GetScrollItemPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static ScrollItemPattern GetScrollItemPattern(AutomationElement automationElement)
		{
			ScrollItemPattern ret = GetPattern<ScrollItemPattern>(automationElement, ScrollItemPattern.Pattern);

			return ret;
		}

		protected ValuePattern GetValuePattern()
		{
			ValuePattern ret = GetValuePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static ValuePattern GetValuePattern(AutomationElement automationElement)
		{
			ValuePattern ret = GetPattern<ValuePattern>(automationElement, ValuePattern.Pattern);

			return ret;
		}

		protected TransformPattern GetTransformPattern()
		{
			TransformPattern ret = GetTransformPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static TransformPattern GetTransformPattern(AutomationElement automationElement)
		{
			TransformPattern ret = GetPattern<TransformPattern>(automationElement, TransformPattern.Pattern);

			return ret;
		}

		protected WindowPattern GetWindowPattern()
		{
			WindowPattern ret = GetWindowPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static WindowPattern GetWindowPattern(AutomationElement automationElement)
		{
			WindowPattern ret = GetPattern<WindowPattern>(automationElement, WindowPattern.Pattern);

			return ret;
		}

		public static MultipleViewPattern GetMultipleViewPattern(AutomationElement automationElement)
		{
			MultipleViewPattern ret = GetPattern<MultipleViewPattern>(automationElement, MultipleViewPattern.Pattern);

			return ret;
		}

		protected GridPattern GetGridPattern()
		{
			GridPattern ret = GetGridPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static GridPattern GetGridPattern(AutomationElement automationElement)
		{
			GridPattern ret = GetPattern<GridPattern>(automationElement, GridPattern.Pattern);

			return ret;
		}

		protected GridItemPattern GetGridItemPattern()
		{
			GridItemPattern ret = GetGridItemPattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static GridItemPattern GetGridItemPattern(AutomationElement automationElement)
		{
			GridItemPattern ret = GetPattern<GridItemPattern>(automationElement, GridItemPattern.Pattern);

			return ret;
		}

		protected TablePattern GetTablePattern()
		{
			TablePattern ret = GetTablePattern(ElementInfo.AutomationElement);

			return ret;
		}

		public static TablePattern GetTablePattern(AutomationElement automationElement)
		{
			TablePattern ret = GetPattern<TablePattern>(automationElement, TablePattern.Pattern);

			return ret;
		}

		/// <summary>
		/// Returns null when the element is null, when the pattern is not supported, or when one of
		/// the listed UIA exceptions is thrown. Other exception types still propagate to the
		/// caller.
		/// </summary>
		static T GetPattern<T>(AutomationElement automationElement, AutomationPattern staticAutomationPattern) where T : BasePattern
		{
			T ret = default(T);

			if (null != automationElement)
			{
				try
				{
					object o = null;
					if (automationElement.TryGetCurrentPattern(staticAutomationPattern, out o))
					{
						// The as-cast also yields null if UIA hands back an object of a different
						// pattern type.
						ret = o as T;
					}
				}
				catch (System.InvalidOperationException)
				{
					ret = default(T);
				}
				catch (System.Runtime.InteropServices.COMException)
				{
					ret = default(T);
				}
				catch (System.Windows.Automation.ElementNotAvailableException)
				{
					ret = default(T);
				}
				catch (System.Windows.Automation.NoClickablePointException)
				{
					ret = default(T);
				}
			}

			return ret;
		}

		/// <summary>
		/// Builds scroll-bar geometry from ScrollPattern percentages, using a fixed 0 to 100 range,
		/// system bar sizes and the control's rectangle. A null pattern, or one not scrollable in a
		/// direction, leaves that side null in the returned pair.
		/// </summary>
		protected static ScrollBarPair CaptureScrollBarsByScrollPattern(ScrollPattern scrollPattern,
			System.Drawing.Rectangle controlRectangle,
			bool controlIsEnabled)
		{
			ScrollBarMixin vsbm = null;
			ScrollBarMixin hsbm = null;

			if (null != scrollPattern)
			{
				if (scrollPattern.Current.VerticallyScrollable)
				{
					double verticalScrollPercent = scrollPattern.Current.VerticalScrollPercent;
					double verticalViewSize = scrollPattern.Current.VerticalViewSize;
					int verticalScrollBarWidth = NativeUtils.GetSystemVerticalScrollBarWidth();
					int verticalScrollBarArrowHeight = NativeUtils.GetSystemVerticalScrollBarArrowHeight();

					// The percent is truncated before the test, so 0.5 percent counts as at the
					// minimum and the thumb sits directly under the top arrow.
					bool isMinScroll = (int)verticalScrollPercent <= 0;

					vsbm = new ScrollBarMixin(ScrollBarMixin.Orientation.Vertical, false);
					// The bar is placed flush with the control's right edge and spans its full
					// height.
					vsbm.ScrollBarRectangle = System.Drawing.Rectangle.FromLTRB(controlRectangle.Right - verticalScrollBarWidth, controlRectangle.Top, controlRectangle.Right, controlRectangle.Bottom);
					vsbm.ScrollBarVisible = vsbm.ScrollBarRectangle.Width > 0 && vsbm.ScrollBarRectangle.Height > 0;
					vsbm.ScrollBarEnabled = controlIsEnabled;
					vsbm.ScrollPos = (int)verticalScrollPercent;
					vsbm.ScrollTrackPos = vsbm.ScrollPos;
					vsbm.MinScrollPos = 0;
					vsbm.MaxScrollPos = 100;
					vsbm.PageSize = (int)verticalViewSize;

					vsbm.TopLeftArrowRectangle = System.Drawing.Rectangle.FromLTRB(vsbm.ScrollBarRectangle.Left, vsbm.ScrollBarRectangle.Top, vsbm.ScrollBarRectangle.Right, vsbm.ScrollBarRectangle.Top + verticalScrollBarArrowHeight);
					vsbm.TopLeftArrowVisible = vsbm.ScrollBarVisible;
					vsbm.TopLeftArrowEnabled = vsbm.ScrollBarEnabled;
					vsbm.BottomRightArrowRectangle = System.Drawing.Rectangle.FromLTRB(vsbm.ScrollBarRectangle.Left, vsbm.ScrollBarRectangle.Bottom - verticalScrollBarArrowHeight, vsbm.ScrollBarRectangle.Right, vsbm.ScrollBarRectangle.Bottom);
					vsbm.BottomRightArrowVisible = vsbm.ScrollBarVisible;
					vsbm.BottomRightArrowEnabled = vsbm.ScrollBarEnabled;

					// The track lies between the two arrows, clamped to 0 when the arrows overlap
					// on a short control. For a control from 0,0 to 200,100 with 17-pixel bar and
					// arrows, the bar is 183..200 wide, the arrows cover 0..17 and 83..100, and
					// the track is 66 high.
					int rangeAreaHeight = vsbm.BottomRightArrowRectangle.Top - vsbm.TopLeftArrowRectangle.Bottom;

					if (rangeAreaHeight < 0)
					{
						rangeAreaHeight = 0;
					}

					// The thumb size is the visible share of the track. With a view size of 50,
					// 50/100*66 gives 33.
					int thumbHeight = (int)(verticalViewSize / 100 * rangeAreaHeight);

					if (thumbHeight < 0)
					{
						thumbHeight = 0;
					}

					int rangeWidthBeforeThumbStart = 0;

					if (!isMinScroll)
					{
						// The thumb offset is the scroll share of the free track. At 40 percent,
						// 0.4*(66-33)=13.2 truncates to 13, giving page-up 17..30, thumb 30..63
						// and page-down 63..83.
						rangeWidthBeforeThumbStart = (int)(verticalScrollPercent / 100 * (rangeAreaHeight - thumbHeight));
					}

					vsbm.PageUpLeftRegionRectangle = System.Drawing.Rectangle.FromLTRB(vsbm.ScrollBarRectangle.Left, vsbm.TopLeftArrowRectangle.Bottom, vsbm.ScrollBarRectangle.Right, vsbm.TopLeftArrowRectangle.Bottom + rangeWidthBeforeThumbStart);
					vsbm.PageUpLeftRegionVisible = vsbm.ScrollBarVisible && rangeWidthBeforeThumbStart > 0;
					vsbm.PageUpLeftRegionEnabled = vsbm.ScrollBarEnabled;


					vsbm.ThumbRectangle = System.Drawing.Rectangle.FromLTRB(vsbm.ScrollBarRectangle.Left, vsbm.PageUpLeftRegionRectangle.Bottom, vsbm.ScrollBarRectangle.Right, vsbm.PageUpLeftRegionRectangle.Bottom + thumbHeight);
					vsbm.ThumbVisible = vsbm.ScrollBarVisible && thumbHeight > 0;
					vsbm.ThumbEnabled = vsbm.ScrollBarEnabled;


					vsbm.PageDownRightRegionRectangle = System.Drawing.Rectangle.FromLTRB(vsbm.ScrollBarRectangle.Left, vsbm.ThumbRectangle.Bottom, vsbm.ScrollBarRectangle.Right, vsbm.BottomRightArrowRectangle.Top);
					vsbm.PageDownRightRegionVisible = vsbm.ScrollBarVisible && vsbm.PageDownRightRegionRectangle.Height > 0;
					vsbm.PageDownRightRegionEnabled = vsbm.ScrollBarEnabled;
				}

				// The horizontal bar mirrors the vertical one: it runs along the bottom edge,
				// across the full width, with the arrows at the left and right ends.
				if (scrollPattern.Current.HorizontallyScrollable)
				{
					double horizontalScrollPercent = scrollPattern.Current.HorizontalScrollPercent;
					double horizontalViewSize = scrollPattern.Current.HorizontalViewSize;
					int horizontalScrollBarHeight = NativeUtils.GetSystemHorizontalScrollBarHeight();
					int horizontalScrollBarArrowWidth = NativeUtils.GetSystemHorizontalScrollBarArrowWidth();

					bool isMinScroll = (int)horizontalScrollPercent <= 0;

					hsbm = new ScrollBarMixin(ScrollBarMixin.Orientation.Horizontal, false);
					hsbm.ScrollBarRectangle = System.Drawing.Rectangle.FromLTRB(controlRectangle.Left, controlRectangle.Bottom - horizontalScrollBarHeight, controlRectangle.Right, controlRectangle.Bottom);
					hsbm.ScrollBarVisible = hsbm.ScrollBarRectangle.Width > 0 && hsbm.ScrollBarRectangle.Height > 0;
					hsbm.ScrollBarEnabled = controlIsEnabled;
					hsbm.ScrollPos = (int)horizontalScrollPercent;
					hsbm.ScrollTrackPos = hsbm.ScrollPos;
					hsbm.MinScrollPos = 0;
					hsbm.MaxScrollPos = 100;
					hsbm.PageSize = (int)horizontalViewSize;

					hsbm.TopLeftArrowRectangle = System.Drawing.Rectangle.FromLTRB(hsbm.ScrollBarRectangle.Left, hsbm.ScrollBarRectangle.Top, hsbm.ScrollBarRectangle.Left + horizontalScrollBarArrowWidth, hsbm.ScrollBarRectangle.Bottom);
					hsbm.TopLeftArrowVisible = hsbm.ScrollBarVisible;
					hsbm.TopLeftArrowEnabled = hsbm.ScrollBarEnabled;
					hsbm.BottomRightArrowRectangle = System.Drawing.Rectangle.FromLTRB(hsbm.ScrollBarRectangle.Right - horizontalScrollBarArrowWidth, hsbm.ScrollBarRectangle.Top, hsbm.ScrollBarRectangle.Right, hsbm.ScrollBarRectangle.Bottom);
					hsbm.BottomRightArrowVisible = hsbm.ScrollBarVisible;
					hsbm.BottomRightArrowEnabled = hsbm.ScrollBarEnabled;

					int rangeAreaWidth = hsbm.BottomRightArrowRectangle.Left - hsbm.TopLeftArrowRectangle.Right;

					if (rangeAreaWidth < 0)
					{
						rangeAreaWidth = 0;
					}

					int thumbWidth = (int)(horizontalViewSize / 100 * rangeAreaWidth);

					if (thumbWidth < 0)
					{
						thumbWidth = 0;
					}

					int rangeWidthBeforeThumbStart = 0;

					if (!isMinScroll)
					{
						rangeWidthBeforeThumbStart = (int)(horizontalScrollPercent / 100 * (rangeAreaWidth - thumbWidth));
					}

					hsbm.PageUpLeftRegionRectangle = System.Drawing.Rectangle.FromLTRB(hsbm.TopLeftArrowRectangle.Right, hsbm.ScrollBarRectangle.Top, hsbm.TopLeftArrowRectangle.Right + rangeWidthBeforeThumbStart, hsbm.ScrollBarRectangle.Bottom);
					hsbm.PageUpLeftRegionVisible = hsbm.ScrollBarVisible && rangeWidthBeforeThumbStart > 0;
					hsbm.PageUpLeftRegionEnabled = hsbm.ScrollBarEnabled;

					hsbm.ThumbRectangle = System.Drawing.Rectangle.FromLTRB(hsbm.PageUpLeftRegionRectangle.Right, hsbm.ScrollBarRectangle.Top, hsbm.PageUpLeftRegionRectangle.Right + thumbWidth, hsbm.ScrollBarRectangle.Bottom);
					hsbm.ThumbVisible = hsbm.ScrollBarVisible && thumbWidth > 0;
					hsbm.ThumbEnabled = hsbm.ScrollBarEnabled;

					hsbm.PageDownRightRegionRectangle = System.Drawing.Rectangle.FromLTRB(hsbm.ThumbRectangle.Right, hsbm.ScrollBarRectangle.Top, hsbm.BottomRightArrowRectangle.Left, hsbm.ScrollBarRectangle.Bottom);
					hsbm.PageDownRightRegionVisible = hsbm.ScrollBarVisible && hsbm.PageDownRightRegionRectangle.Width > 0;
					hsbm.PageDownRightRegionEnabled = hsbm.ScrollBarEnabled;
				}
			}

			ScrollBarPair ret = new ScrollBarPair(vsbm, hsbm);

			return ret;
		}

		/// <summary>
		/// Applies CaptureScrollBarsByScrollPattern to this element. Each bar found reduces the
		/// client rectangle by its thickness and replaces the client-rectangle property, and with
		/// no scroll pattern nothing changes.
		/// </summary>
		protected void CaptureScrollBarsByScrollPatternAndUpdate()
		{
			ScrollBarPair scrollBarPair =
			SilverlightElement.CaptureScrollBarsByScrollPattern(this.GetScrollPattern(),
				this.ScreenRelativeRectangle,
				this.IsEnabled);

			bool updateScrollBarProperties = false;
			System.Drawing.Rectangle clientRectangle = this.ScreenRelativeRectangle;

			if (null != scrollBarPair.VScrollBarInfo)
			{
				this.VerticalScrollBar = scrollBarPair.VScrollBarInfo;
				clientRectangle.Width -= scrollBarPair.VScrollBarInfo.ScrollBarRectangle.Width;
				updateScrollBarProperties = true;
			}

			if (null != scrollBarPair.HScrollBarInfo)
			{
				this.HorizontalScrollBar = scrollBarPair.HScrollBarInfo;
				clientRectangle.Height -= scrollBarPair.HScrollBarInfo.ScrollBarRectangle.Height;
				updateScrollBarProperties = true;
			}

			if (updateScrollBarProperties)
			{
				this.AddUpdateScrollBarProperties();
				this.RemoveProperty("Screen Relative Client Rectangle");
				this.AddProperty("Screen Relative Client Rectangle", false, clientRectangle);
			}
		}

		/// <summary>
		/// Returns true only if the pattern exists and ScrollIntoView completes. Any exception
		/// yields false.
		/// </summary>
		public bool ScrollSelfIntoView()
		{
			bool ret = false;

			try
			{
				ScrollItemPattern scrollItemPattern = this.GetScrollItemPattern();

				if (null != scrollItemPattern)
				{
					scrollItemPattern.ScrollIntoView();
					ret = true;
				}
			}
			catch (Exception)
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// Expands unless the state is already Expanded, so collapsed, partially expanded and leaf
		/// states all attempt Expand. Any exception is swallowed, so a failure goes unreported.
		/// </summary>
		public void ExpandIfPossible()
		{
			try
			{
				ExpandCollapsePattern expandCollapsePattern = this.GetExpandCollapsePattern();

				if (null != expandCollapsePattern)
				{
					if (expandCollapsePattern.Current.ExpandCollapseState != ExpandCollapseState.Expanded)
					{
						expandCollapsePattern.Expand();
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Inserts the elements right after the given child, in collection order: with the child at
		/// index 2, they take indexes 3, 4 and so on. Does nothing if the child is not a direct
		/// child.
		/// </summary>
		public void InsertRangeAfterChild(SilverlightElement childSilverlightElement, ICollection elementsToInsert)
		{
			int index = this.childControls.IndexOf(childSilverlightElement);

			if (-1 != index)
			{
				int insertIndex = index + 1;

				this.childControls.InsertRange(insertIndex, elementsToInsert);
			}
		}

		/// <summary>
		/// Depth-first search that stops at the first focused node. It reads the captured "Focused"
		/// property rather than live UIA state, so an element without that property counts as
		/// unfocused.
		/// </summary>
		protected bool IsAnyDescendantFocused(bool ignoreSelf)
		{
			bool ret = false;

			if (!ignoreSelf)
			{
				CapturedProperty focused = base.GetProperty("Focused");

				if (null != focused)
				{
					bool f = (bool)focused.PropertyValue;
					if (f)
					{
						ret = f;
					}
				}
			}

			if (!ret)
			{
				foreach (CaptureElement ce in this.childControls)
				{
					SilverlightElement childSilverlightElement = ce as SilverlightElement;

					if (null != childSilverlightElement)
					{
						// ignoreSelf applies only to the starting element. Each descendant is
						// passed false, so it checks its own property.
						ret = childSilverlightElement.IsAnyDescendantFocused(false);

						if (ret)
						{
							break;
						}
					}
				}
			}


			return ret;
		}

		/// <summary>
		/// Produces the window handle, a colon, then the runtime ID parts separated by spaces.
		/// Handle 1234 with runtime ID [42, 7, 3] gives "1234:42 7 3", and an empty runtime ID
		/// gives just "1234".
		/// </summary>
		static string ControlIdFromElementInfo(SilverlightElementInfo elementInfo)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append(elementInfo.WindowHandleInfo.WindowHandle.ToString());

			int[] runtimeIds = elementInfo.AutomationElement.GetRuntimeId();
			if (runtimeIds.Length > 0)
			{
				sb.Append(":");
				for (int ii = 0; ii < runtimeIds.Length; ii++)
				{
					sb.Append(runtimeIds[ii].ToString());
					if (ii != runtimeIds.Length - 1)
					{
						sb.Append(" ");
					}
				}
			}

			string s = sb.ToString();

			return s;
		}

		/// <summary>
		/// False when either element is null. Otherwise it compares the two runtime IDs read at
		/// call time.
		/// </summary>
		public static bool EqualRuntimeIds(AutomationElement lhs, AutomationElement rhs)
		{
			bool ret = false;

			if (null != lhs && null != rhs)
			{
				ret = EqualRuntimeIds(lhs.GetRuntimeId(), rhs.GetRuntimeId());
			}

			return ret;
		}

		/// <summary>
		/// Equal only when both arrays are non-null, have the same length and match at every
		/// position. Two empty arrays compare equal, while [1,2] and [1,2,3] do not.
		/// </summary>
		public static bool EqualRuntimeIds(int[] runtimeIdLHS, int[] runtimeIdRHS)
		{
			bool ret = false;

			if (null != runtimeIdLHS && null != runtimeIdRHS)
			{
				if (runtimeIdLHS.Length == runtimeIdRHS.Length)
				{
					ret = true;

					for (int ii = 0; ii < runtimeIdLHS.Length; ii++)
					{
						if (runtimeIdLHS[ii] != runtimeIdRHS[ii])
						{
							ret = false;
							break;
						}
					}
				}
			}

			return ret;
		}

		protected delegate void SilverlightElementActionFn(SilverlightElement silverlightElement, SilverlightElement parentSilverlightElement);
		/// <summary>
		/// The return value decides whether to act on the element. The ref flag, which starts
		/// false, decides whether the walk recurses into its children.
		/// </summary>
		protected delegate bool ShouldApplyFn(SilverlightElement silverlightElement, ref bool continueChildDescent);

	}
}
