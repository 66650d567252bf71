/*
 * Builds a tree of capture elements from the UI Automation tree under one plugin window.
 * GenerateSnapshot resolves the window to an automation element on a helper thread.
 * ProcessAutomationElement then walks it depth-first and turns each element into a
 * SilverlightElementInfo, which is cached for the walk, and hands that info to the factory. Each
 * created element is attached to its nearest created ancestor, runs its commands, collects its
 * information, recurses into its children and then filters. An element that throws is removed and
 * reported as a restart: parents absorb it, but at the top it discards the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Automation;
using Capture.DNET2;

namespace Capture.Silverlight
{
    internal class SilverlightSnapshotGenerator
    {
        /// <summary>
        /// Written only through RootSilverlightElement, so that rootSilverlightElementControlId
        /// always matches it.
        /// </summary>
        private SilverlightElement rootSilverlightElement;
        /// <summary>
        /// Passed into every SilverlightElementInfo that is created. It stays empty while the root
        /// element itself is being built, because the root is assigned only after the factory
        /// returns it.
        /// </summary>
        private string rootSilverlightElementControlId = String.Empty;
        private readonly WindowHandleInfo windowHandleInfo;
        private readonly SilverlightElementFactory elementFactory = new SilverlightElementFactory();

        /// <summary>
        /// The same handle goes to PerformControlCommands, CollectInformation and FilterPostCollect
        /// on every element of the walk.
        /// </summary>
        public readonly IntPtr CaptureConfigurationHandle = IntPtr.Zero;
        // use a dictionary to track the silverlight elements instead of using the Automation Element as a property.
        // doing this seems to greatly reduce the number of COM Exceptions we receive during the automation element tree walking
        private Dictionary<AutomationElement, SilverlightElementInfo> processedAutomationElements = new Dictionary<AutomationElement, SilverlightElementInfo>();

        public SilverlightSnapshotGenerator(WindowHandleInfo windowHandleInfo, IntPtr captureConfigHandle)
        {
            this.windowHandleInfo = windowHandleInfo;
            CaptureConfigurationHandle = captureConfigHandle;
        }

        /// <summary>
        /// Setting null also resets the cached control ID to empty. Otherwise it copies ControlID,
        /// so later infos see the new root's ID.
        /// </summary>
        public SilverlightElement RootSilverlightElement
        {
            get { return rootSilverlightElement; }
            set
            {
                rootSilverlightElement = value;
                if (rootSilverlightElement == null)
                {
                    rootSilverlightElementControlId = string.Empty;
                }
                else
                {
                    rootSilverlightElementControlId = rootSilverlightElement.ControlID;
                }
            }
        }

        /// <summary>
        /// Always returns CAPRETURN_OK unless a non-restart error code comes back from an element.
        /// A restart or a caught exception both leave RootSilverlightElement null and still report
        /// OK, so the caller sees an empty capture rather than a failure.
        /// </summary>
        public int GenerateSnapshot()
        {
            int returnVal = Defines.CAPRETURN_OK;
            try
            {
                // Paired with ClearUnreferencedTabItemsFromCache in the finally block. The tab
                // item cache is swept after every walk, including one that throws.
                SilverlightTabItem.MarkTabItemsInCacheAsUnreferenced();
                // Returns null on timeout or when the element is unavailable. In that case no walk
                // happens, the root stays as it was, and the result is OK.
                AutomationElement controlElement = AutomationElementFromWindowHandle(windowHandleInfo.WindowHandle);
                if (controlElement != null)
                {
                    // The raw view walker is stored in every SilverlightElementInfo built during
                    // this walk.
                    TreeWalker walker = TreeWalker.RawViewWalker;
                    returnVal = ProcessAutomationElement(controlElement, null, walker);
                    // A restart reaches this level only when the top element itself failed. The
                    // partial tree is dropped and the restart is turned into OK.
                    if (returnVal == Defines.CAPRETURN_ELEM_RESTART)
                    {
                        // element is out of date. start over.
                        RootSilverlightElement = null;
                        returnVal = Defines.CAPRETURN_OK;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                RootSilverlightElement = null;
            }
            catch (COMException)
            {
                RootSilverlightElement = null;
            }
            // new exception seen on some random environments
            catch (ElementNotAvailableException)
            {
                RootSilverlightElement = null;
            }
            catch (NoClickablePointException)
            {
                RootSilverlightElement = null;
            }
            finally
            {
                // Done in finally so that no AutomationElement keys survive into the next call,
                // even after an exception.
                processedAutomationElements.Clear();
                SilverlightTabItem.ClearUnreferencedTabItemsFromCache();
            }
            return returnVal;
        }

        /// <summary>
        /// Recursive, depth-first and pre-order for creation but post-order for filtering: an
        /// element is created, attached, commanded and collected before its children, while
        /// FilterPostCollect runs only after every child has been processed. Returns
        /// CAPRETURN_ELEM_RESTART when any listed automation exception escapes while this element
        /// or its subtree is handled.
        /// </summary>
        private int ProcessAutomationElement(AutomationElement automationElement, SilverlightElement parentSilverlightElement, TreeWalker walker)
        {
            int returnVal = Defines.CAPRETURN_OK;

            SilverlightElement silverlightElement = null;
            bool exceptionCaught = false;

            try
            {
                // Offscreen windows, data items and header items are skipped with their whole
                // subtree. The method then returns OK with nothing created.
                if (ShouldProcessAutomationElement(automationElement))
                {
                    // May return a cached info when the same AutomationElement was already seen in
                    // this walk.
                    SilverlightElementInfo silverlightElementInfo = ElementInfoFromAutomationElement(automationElement, parentSilverlightElement, walker);
                    if (silverlightElementInfo != null)
                    {
                        // The factory may return null. Then nextParent stays the incoming parent,
                        // so this element's children attach to the nearest created ancestor
                        // instead. For example, a null wrapper under a pane puts the wrapper's
                        // children directly under the pane.
                        silverlightElement = elementFactory.CreateSilverlightElement(silverlightElementInfo);
                        SilverlightElement nextParent = parentSilverlightElement;
                        if (silverlightElement != null)
                        {
                            nextParent = silverlightElement;
                            if (parentSilverlightElement != null)
                            {
                                parentSilverlightElement.AddChildControl(silverlightElement);
                            }
                            else
                            {
                                // An element created with no created ancestor becomes the root,
                                // which also updates the control ID given to all infos built
                                // afterwards.
                                RootSilverlightElement = silverlightElement;
                            }
                            // CollectInformation runs only when the commands report OK. Any other
                            // code skips collection, children and filtering and is returned as-is.
                            returnVal = silverlightElement.PerformControlCommands(CaptureConfigurationHandle);

                            if (returnVal == Defines.CAPRETURN_OK)
                            {
                                returnVal = silverlightElement.CollectInformation(CaptureConfigurationHandle);
                            }
                        }

                        if (returnVal == Defines.CAPRETURN_OK)
                        {
                            // A restart from a child means that child already removed itself from
                            // nextParent. The loop absorbs it and goes on with the next sibling.
                            // Any other non-OK code stops the loop and skips filtering.
                            foreach (AutomationElement child in silverlightElementInfo.AutomationElementChildren)
                            {
                                returnVal = ProcessAutomationElement(child, nextParent, walker);
                                if (returnVal == Defines.CAPRETURN_ELEM_RESTART)
                                {
                                    // we can swallow restart errors at this level.
                                    returnVal = Defines.CAPRETURN_OK;
                                }
                                else if(returnVal != Defines.CAPRETURN_OK && returnVal != Defines.CAPRETURN_ELEM_RESTART)
                                {
                                    break;
                                }
                            }
                        }

                        // Filtering runs only for a created element whose whole subtree finished
                        // OK, so it sees the final child list.
                        if (silverlightElement != null && returnVal == Defines.CAPRETURN_OK)
                        {
                            returnVal = silverlightElement.FilterPostCollect(CaptureConfigurationHandle);
                        }
                    }
                }
            }
            // this exception seem to occur in some environments.
            catch (InvalidOperationException)
            {
                exceptionCaught = true;
            }
            // COM Exceptions can occur when the target automation element is no longer available
            catch (COMException)
            {
                exceptionCaught = true;
            }
            // new exception seen on some random environments
            catch (ElementNotAvailableException)
            {
                exceptionCaught = true;
            }
            catch (NoClickablePointException)
            {
                exceptionCaught = true;
            }

            // silverlightElement is still null when the failure happened before or inside
            // creation. Returning a restart lets the parent keep its other children, while at the
            // top level GenerateSnapshot drops the root.
            if (exceptionCaught)
            {
                if (parentSilverlightElement != null)
                {
                    parentSilverlightElement.RemoveChild(silverlightElement);
                }
                returnVal = Defines.CAPRETURN_ELEM_RESTART;
            }

            return returnVal;
        }

        private SilverlightElementInfo ElementInfoFromAutomationElement(AutomationElement automationElement, SilverlightElement parentSilverlightElement, TreeWalker walker)
        {
            SilverlightElementInfo silverlightElementInfo = this.GetAutomationElementInfo(automationElement);
            // A cache hit skips all the reads below. Those reads are Current property calls that
            // can throw when the element has gone away.
            if (silverlightElementInfo == null && automationElement != null)
            {
                string urlAddress = string.Empty;
                string parentControlId = string.Empty;
                SilverlightElementInfo parentElementInfo = null;

                // parentControlId stays empty for the top element, and so does urlAddress unless
                // the lookup below sets it.
                if (parentSilverlightElement != null)
                {
                    parentElementInfo = parentSilverlightElement.ElementInfo;
                    parentControlId = parentSilverlightElement.ControlID; // this is used for checking the owner references
                    if (parentElementInfo != null)
                    {
                        urlAddress = parentElementInfo.RootWindowUrl;
                    }
                }

                string uiaElementName;
                string uiaClassName = automationElement.Current.ClassName;
                // Only the element without a parent info is renamed. The same class-name test
                // appears in SilverlightCaptureModule.IsNETControl, so the root path always starts
                // with "MicrosoftSilverlight".
                if (parentElementInfo == null)
                {
                    if (uiaClassName == "GeckoPluginWindow" || (uiaClassName.StartsWith("ATL:") && uiaClassName.EndsWith("2ED8")))
                    {
                        // patch the class name because it is different at the root
                        // Root element class name is 'ATL:2ED8'...don't know why!!
                        uiaClassName = "MicrosoftSilverlight";
                    }
                }

                string uiaAutoId = automationElement.Current.AutomationId;

                // The top element always gets index 1, so its paths are "MicrosoftSilverlight[1]"
                // when its class was patched.
                int classNameIndex = 1;
                if (parentElementInfo != null)
                {
                    classNameIndex = parentElementInfo.GetChildClassNameIndex(automationElement);
                }

                StringBuilder stringBuilder = new StringBuilder();
                if (parentElementInfo != null)
                {
                    stringBuilder.Append(parentElementInfo.UIAClassPathByIndex);
                    stringBuilder.Append(@"/");
                }
                stringBuilder.Append(uiaClassName);
                stringBuilder.Append("[");
                stringBuilder.Append(classNameIndex);
                stringBuilder.Append("]");

                StringBuilder stringBuilderAutomationId = new StringBuilder();
                if (parentElementInfo != null)
                {
                    // strip off the AutomationId if this element has a parent
                    // This is important for matching controls based by containing the automation id at the end.
                    stringBuilderAutomationId.Append(parentElementInfo.UIAClassPathByAutomationId);
                    stringBuilderAutomationId.Append(@"/");
                }
                stringBuilderAutomationId.Append(uiaClassName);
                // The top element never uses its AutomationId, even when it has one. Its
                // AutomationId path therefore always ends in an index, the same as its class path.
                if (parentElementInfo != null && !string.IsNullOrEmpty(uiaAutoId))
                {
                    stringBuilderAutomationId.Append("[@AutomationId='");
                    stringBuilderAutomationId.Append(uiaAutoId);
                    stringBuilderAutomationId.Append("']");
                }
                else
                {
                    stringBuilderAutomationId.Append("[");
                    stringBuilderAutomationId.Append(classNameIndex);
                    stringBuilderAutomationId.Append("]");
                }

                string uiaClassPath = stringBuilder.ToString();
                string uiaClassPathByAutomationId = stringBuilderAutomationId.ToString();

                bool isFirefoxContentElement = false;

                // The comparison is case-sensitive and must match the whole name. Any other name
                // keeps the parent's URL and leaves isFirefoxContentElement false.
                uiaElementName = automationElement.Current.Name;
                // patch - Work-around for Firefox
                // Firefox 4 seems to not return the correct thing when we ask for the value of the Silverlight.
                // The hierarchy is like the following:
                // ...MozillaContentWindowClass - ...<various>... - GeckoPluginWindow(name = Silverlight Control) - XamlContainer() - WindowsForms10.Window.8.app.0.<various>...(value == url address)
                // we will go up the automation element tree until we find the 'MozillaContentWindowClass'
                if (String.Compare(uiaElementName, "Silverlight Control") == 0)
                {
                    isFirefoxContentElement = true;
                    AutomationElement foundFirefoxElement = null;
                    // Climbs the window-handle chain from this generator's window, not from the
                    // automation element, and stops at the first ancestor with one of the two
                    // class names or when no parent is left.
                    WindowHandleInfo topWindowHandleInfo = windowHandleInfo;
                    while (topWindowHandleInfo != null && foundFirefoxElement == null)
                    {
                        topWindowHandleInfo = topWindowHandleInfo.GetParentWindowHandleInfo();
                        if (topWindowHandleInfo != null)
                        {
                            if (topWindowHandleInfo.WindowClassName == "Internet Explorer_Server" ||
                                topWindowHandleInfo.WindowClassName == "MozillaContentWindowClass")
                            {
                                // we found where to stop. this because some users need the AutomationElement instead of the trimmed AutomationElementInfo to get the value.
                                foundFirefoxElement = AutomationElement.FromHandle(topWindowHandleInfo.WindowHandle);
                            }
                        }
                    }

                    // Fallback when no such ancestor exists: the top-level window is searched only
                    // when its class name contains "Mozilla".
                    if (foundFirefoxElement == null)
                    {
                        // HACK: Firefox WebParts support
                        // there are situations where we cannot go up the tree to the 'MozillaContentWindowClass', but rather we stop at 'MozillaWindowClass'
                        // we need to find the 'Document' type automation element in the 'MozillaWindowClass' hierarchy and from there get the Uri.
                        WindowHandleInfo rootWindowHandleInfo = windowHandleInfo.GetTopLevelWindowHandleInfo();
                        if (rootWindowHandleInfo != null)
                        {
                            if (rootWindowHandleInfo.WindowClassName.Contains("Mozilla"))
                            {
                                // An InvalidOperationException here is swallowed, so
                                // foundFirefoxElement stays null and the inherited URL is kept.
                                try
                                {
                                    AutomationElement rootFirefoxElement = AutomationElement.FromHandle(rootWindowHandleInfo.WindowHandle);
                                    foundFirefoxElement = FindActiveFirefoxContentElement(rootFirefoxElement);
                                }
                                catch (InvalidOperationException)
                                { }
                            }
                        }
                    }

                    if (foundFirefoxElement != null)
                    {
                        // If the element has no ValuePattern, urlAddress keeps the parent's value.
                        // A null Value is stored as empty. isFirefoxContentElement stays true even
                        // when no URL was found.
                        try
                        {
                            ValuePattern valuePattern = null;
                            object foundPattern;
                            // TryGetCurrentPattern will work for the patterns that are cached.
                            if (foundFirefoxElement.TryGetCurrentPattern(ValuePattern.Pattern, out foundPattern))
                            {
                                valuePattern = foundPattern as ValuePattern;
                            }
                            if (valuePattern != null)
                            {
                                urlAddress = valuePattern.Current.Value;
                                if (urlAddress == null)
                                {
                                    urlAddress = string.Empty;
                                }
                            }
                        }
                        catch (InvalidOperationException)
                        { }
                    }
                }

                // Built only on a cache miss. The same walker, window info and root control ID are
                // shared by all infos of this walk.
                silverlightElementInfo = new SilverlightElementInfo(automationElement, uiaElementName,
                                                                    uiaClassName, uiaAutoId,
                                                                    windowHandleInfo, uiaClassPath,
                                                                    uiaClassPathByAutomationId, walker,
                                                                    rootSilverlightElementControlId, parentControlId,
                                                                    urlAddress, isFirefoxContentElement);
            }

            // Also rewrites the entry on a cache hit. The null-key check means a null element is
            // never stored.
            UpdateAutomationElementInfo(automationElement, silverlightElementInfo);

            return silverlightElementInfo;
        }

        /// <summary>
        /// Onscreen elements are always processed. Offscreen ones are processed unless their
        /// control type is Window, DataItem or HeaderItem.
        /// </summary>
        private bool ShouldProcessAutomationElement(AutomationElement automationElement)
        {
            bool shouldDescend = true;
            if (automationElement.Current.IsOffscreen)
            {
                // ignore specific element control types that are offscreen
                ControlType ctrlType = automationElement.Current.ControlType;
                if (ctrlType == ControlType.Window)
                {
                    shouldDescend = false;
                }
                else if (ctrlType == ControlType.DataItem)
                {
                    shouldDescend = false;
                }
                else if (ctrlType == ControlType.HeaderItem)
                {
                    shouldDescend = false;
                }
            }

            return shouldDescend;
        }

        private void UpdateAutomationElementInfo(AutomationElement automationElement, SilverlightElementInfo elementInfo)
        {
            if (automationElement != null)
            {
                // i intentionally want to overwrite stale values. The reason being: If an AutomationElement is 'bad', GetAutomationElementInfo will
                // return null and a new SilverlightElementInfo will be created and reassigned to that AutomationElement key.
                processedAutomationElements[automationElement] = elementInfo;
            }
        }

        /// <summary>
        /// Returns null for an element not yet seen in this walk, which makes
        /// ElementInfoFromAutomationElement build a new info.
        /// </summary>
        private SilverlightElementInfo GetAutomationElementInfo(AutomationElement automationElement)
        {
            SilverlightElementInfo foundInfo = null;
            if (processedAutomationElements.ContainsKey(automationElement))
            {
                foundInfo = processedAutomationElements[automationElement];
            }

            return foundInfo;
        }

        /// <summary>
        /// Runs FromHandle on a separate background MTA thread so that a hung automation call
        /// cannot block the walk for more than 5000 ms. Being a background thread, it does not keep
        /// the process alive.
        /// </summary>
        private static AutomationElement AutomationElementFromWindowHandle(IntPtr windowHandle)
        {
            AutomationElement rootAutomationElement = null;
            Exception fromHandleException = null;

            // The lambda writes the captured locals. After a successful Join the caller reads the
            // value the thread set, or null if the element was unavailable; any other exception is
            // thrown again here, for GenerateSnapshot's handlers.
            ThreadStart startFromHandleThread = new ThreadStart(() =>
            {
                try
                {
                    rootAutomationElement = AutomationElement.FromHandle(windowHandle);
                }
                catch (ElementNotAvailableException)
                { }
                catch (Exception ex)
                {
                    fromHandleException = ex;
                }
            });

            Thread fromHandleThread = new Thread(startFromHandleThread);
            fromHandleThread.IsBackground = true;
            fromHandleThread.Name = "GetAutomationElementFromWindowHandleThread";
            fromHandleThread.SetApartmentState(ApartmentState.MTA);
            fromHandleThread.Start();
            // On timeout the thread is aborted and null is returned, whatever the thread may have
            // assigned.
            if (!fromHandleThread.Join(5000))
            {
                // handle the case if the automation framework is hung. If it times out we can't get the AutomationElement; so abort.
                fromHandleThread.Abort();
                rootAutomationElement = null;
            }
            else if (fromHandleException != null)
            {
                throw fromHandleException;
            }

            return rootAutomationElement;
        }

        /// <summary>
        /// Searches depth-first for the first onscreen Document child that has a ValuePattern. It
        /// checks the direct children first, then recurses into each onscreen Custom child in
        /// order. The first hit wins, and null means nothing matched anywhere under those Custom
        /// chains.
        /// </summary>
        private static AutomationElement FindActiveFirefoxContentElement(AutomationElement parentAutomationElement)
        {
            // HACK: Firefox WebParts support
            // This is part of a Firefox work-around.  In newer versions of firefox we get the hierarchy as:
            // MozillaWindowClass(2) -> XXX(n*1) -> XXX(n*1) -> MozillaContentWindowClass -> Document(Type)

            AutomationElement foundFirefoxElement = null;

            if (parentAutomationElement != null)
            {
                AutomationElement foundAutoElement = parentAutomationElement.FindFirst(
                                                        TreeScope.Children,
                                                        new AndCondition(
                                                            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Document),
                                                            new PropertyCondition(AutomationElement.IsOffscreenProperty, false),
                                                            new PropertyCondition(AutomationElement.IsValuePatternAvailableProperty, true)
                                                            ));

                if (foundAutoElement == null)
                {
                    // note that we are brute forcing this. with the above condition we cannot match on the AutomationElement.ClassNameProperty to look for the 'MozillaWindowClass'
                    // so we resort to matching on ControlType.Custom and then we need to descend into each and look for the proper ControlType.Document that we care about.
                    // there may be multiple matches so we may have to descend into multiple nodes here and try the processing.

                    AutomationElementCollection elementCollection = parentAutomationElement.FindAll(TreeScope.Children,
                                                        new AndCondition(
                                                            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.Custom),
                                                            new PropertyCondition(AutomationElement.IsOffscreenProperty, false)
                                                            ));
                    // Each Custom child is searched fully, including its own Custom descendants,
                    // before the next sibling is tried.
                    if (elementCollection != null)
                    {
                        foreach (AutomationElement foundchildAutomationElement in elementCollection)
                        {
                            foundFirefoxElement = FindActiveFirefoxContentElement(foundchildAutomationElement);
                            if (foundFirefoxElement != null)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    foundFirefoxElement = foundAutoElement;
                }
            }

            return foundFirefoxElement;
        }
    }
}
