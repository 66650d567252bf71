/*
 * Captures a Silverlight window as a "Window" element with subtype "Silverlight Window". At
 * construction it reads move and resize ability from the transform pattern, the visual state from
 * the window pattern, and the root-handle flag and URL from its element info. CollectInformation
 * writes text, URL and state properties, with MDI fixed to false and border sizes to zero.
 * PerformControlCommands forwards to the base at most once per instance. Post-processing makes a
 * root window whose descendant has focus report itself unfocused, and post-collect filtering
 * derives title bar properties for movable windows from a close button and a label carrying the
 * window's name.
 */
using System;
using System.Drawing;
using System.Windows.Automation;
using System.Linq;
using Capture.DNET2;

namespace Capture.Silverlight
{
    /// <summary>
    /// Represents a Silverlight window.
    /// </summary>
    internal class SilverlightWindow : SilverlightElement
    {
        private readonly bool canMove;
        private readonly bool canResize;
        private readonly bool isMaximized;
        private readonly bool isMinimized;
        /// <summary>
        /// Defaults to true, so a window without a window pattern reads as restored rather than
        /// maximized or minimized.
        /// </summary>
        private readonly bool isRestored = true;
        private readonly string url;
        private readonly bool isRootSilverlightWindowHandle;
        private bool alreadyPerformedControlCommands;

        public SilverlightWindow(SilverlightElementInfo elementInfo)
            : base(elementInfo, "Window")
        {
            var transformPattern = GetTransformPattern();
            if (transformPattern != null)
            {
                this.canMove = transformPattern.Current.CanMove;
                this.canResize = transformPattern.Current.CanResize;
            }

            var windowPattern = GetWindowPattern();
            if (windowPattern != null)
            {
                var visualState = windowPattern.Current.WindowVisualState;
                // The three visual states exclude each other, so when the pattern exists at most
                // one of these flags becomes true.
                this.isRestored = visualState == WindowVisualState.Normal;
                this.isMaximized = visualState == WindowVisualState.Maximized;
                this.isMinimized = visualState == WindowVisualState.Minimized;
            }
            isRootSilverlightWindowHandle = ElementInfo.IsRootSilverlightWindowHandle;
            url = ElementInfo.RootWindowUrl;
        }

        public override string GetSubType()
        {
            return "Silverlight Window";
        }

        public override int CollectInformation(System.IntPtr captureConfigHandle)
        {
            var errorCode = base.CollectInformation(captureConfigHandle);
            if (errorCode == 0)
            {
                var text = this.UIAName;
                // These values are fixed: every Silverlight window is reported as non-MDI with
                // zero border height and width.
                const bool mdi = false;
                const int borderHeight = 0;
                const int borderWidth = 0;
                // The URL property is added only when the element info supplied one.
                if (url != null)
                {
                    CapturedProperty prop = new CapturedProperty("URL", false, url, true);
                    this.AddProperty(prop);
                }
                this.AddProperty("Text", false, text);
                this.AddProperty("Window Is Maximized", false, this.isMaximized);
                this.AddProperty("Window Is Minimized", false, this.isMinimized);
                this.AddProperty("Window Is Restored", false, this.isRestored);
                this.AddProperty("Can Resize", false, this.canResize);
                this.AddProperty("MDI", true, mdi);
                this.AddProperty("Border Height", false, borderHeight);
                this.AddProperty("Border Width", false, borderWidth);
            }
            return errorCode;
        }

        public override int PerformControlCommands(System.IntPtr captureConfigHandle)
        {
            int errorCode = 0;
            if (!alreadyPerformedControlCommands)
            {
                try
                {
                    errorCode = base.PerformControlCommands(captureConfigHandle);
                }
                finally
                {
                    // Set in finally, so even a throwing base call is not retried, and every later
                    // call returns 0 without doing anything.
                    alreadyPerformedControlCommands = true;
                }
            }
            return errorCode;
        }

        protected override int DoPostProcessing()
        {
            int errorCode = base.DoPostProcessing();
            if (errorCode == 0)
            {
                // Only root-handle windows are adjusted. Their Focused property is replaced with
                // false when IsAnyDescendantFocused reports a focused descendant.
                if (isRootSilverlightWindowHandle &&
                    this.IsAnyDescendantFocused(true))
                {
                    this.RemoveProperty("Focused");
                    this.AddProperty("Focused", false, false);
                }
            }
            return errorCode;
        }

        protected override int DoPostCollectFiltering(System.IntPtr captureConfigHandle)
        {
            int errorCode = base.DoPostCollectFiltering(captureConfigHandle);
            if (errorCode == 0)
            {
                var titleBarMixin = new TitleBarMixin();
                // Windows that cannot move skip the search entirely, so TitleBarVisible keeps the
                // value TitleBarMixin starts with.
                if (canMove)
                {
                    SilverlightElement titleTextLabel = null, closeButton = null;
                    foreach (CaptureElement childControl in childControls)
                    {
                        var childControlSilverlight = childControl as SilverlightElement;
                        if (childControlSilverlight != null)
                        {
                            //check for close button
                            if (childControlSilverlight.AutomationId == SilverlightConstants.AUTOMATIONID_CLOSEBUTTON)
                            {
                                // The close button is matched by automation id. In the else
                                // branch, a title label needs both the window's UI Automation name
                                // and the Label archetype, so an element matching the close id is
                                // never taken as the title. The loop stops as soon as both are
                                // set.
                                closeButton = childControlSilverlight;
                            }
                            //check for title bar
                            else if (childControlSilverlight.UIAName == this.UIAName &&
                                childControlSilverlight.GetArchetype() == "Label")
                            {
                                titleTextLabel = childControlSilverlight;
                            }

                            if (closeButton != null && titleTextLabel != null)
                            {
                                // Setting this only when both were found keeps the later uses of
                                // closeButton and titleTextLabel non-null. The bar rectangle is
                                // their union: for example, close (380, 5, 20, 20) and label (10,
                                // 5, 100, 20) give (10, 5, 390, 20).
                                titleBarMixin.TitleBarVisible = true;
                                break;
                            }
                        }
                    }

                    //check title bar
                    if (titleBarMixin.TitleBarVisible)
                    {
                        //title bar rectangle
                        titleBarMixin.TitleBarRectangle = Rectangle.Union(closeButton.ScreenRelativeRectangle,
                                                                          titleTextLabel.ScreenRelativeRectangle);

                        //has exit (close) button
                        titleBarMixin.CloseButtonEnabled = closeButton.IsEnabled;
                        titleBarMixin.HasCloseButton = true;
                        titleBarMixin.CloseButtonRectangle = closeButton.ScreenRelativeRectangle;
                    }
                }

                // Title Bar Visible is always written; the remaining title bar properties are
                // written only when it is true.
                this.AddProperty("Title Bar Visible", false, titleBarMixin.TitleBarVisible);
                if (titleBarMixin.TitleBarVisible)
                {
                    this.AddProperty("Title Bar Rectangle", false, titleBarMixin.TitleBarRectangle);
                    // Nothing in this method sets minimize, maximize or help button data, so those
                    // properties report whatever TitleBarMixin holds after construction.
                    this.AddProperty("Title Bar Has Minimize Button", false, titleBarMixin.HasMinimizeButton);
                    if (titleBarMixin.HasMinimizeButton)
                    {
                        this.AddProperty("Title Bar Minimize Button Enabled", false, titleBarMixin.MinimizeButtonEnabled);
                        this.AddProperty("Title Bar Minimize Button Rectangle", false, titleBarMixin.MinimizeButtonRectangle);
                    }
                    this.AddProperty("Title Bar Has Maximize Button", false, titleBarMixin.HasMaximizeRestoreButton);
                    if (titleBarMixin.HasMaximizeRestoreButton)
                    {
                        this.AddProperty("Title Bar Maximize Button Enabled", false, titleBarMixin.MaximizeRestoreButtonEnabled);
                        this.AddProperty("Title Bar Maximize Button Rectangle", false, titleBarMixin.MaximizeRestoreButtonRectangle);
                    }
                    this.AddProperty("Title Bar Has Help Button", false, titleBarMixin.HasHelpButton);
                    if (titleBarMixin.HasHelpButton)
                    {
                        this.AddProperty("Title Bar Help Button Enabled", false, titleBarMixin.HelpButtonEnabled);
                        this.AddProperty("Title Bar Help Button Rectangle", false, titleBarMixin.HelpButtonRectangle);
                    }
                    this.AddProperty("Title Bar Has Close Button", false, titleBarMixin.HasCloseButton);
                    if (titleBarMixin.HasCloseButton)
                    {
                        this.AddProperty("Title Bar Close Button Enabled", false, titleBarMixin.CloseButtonEnabled);
                        this.AddProperty("Title Bar Close Button Rectangle", false, titleBarMixin.CloseButtonRectangle);
                    }
                }
            }
            return errorCode;
        }
    }
}
