namespace Capture.Silverlight
{
   using System;
   using System.Windows.Automation;

   /// <summary>
   /// Derived class which represents a Silverlight toggle button control (which is also a kind of Silverlight button,
   /// represented by the SilverlightButton type).
   /// </summary>
   internal class SilverlightToggleButton : SilverlightButtonBase
   {
      private readonly bool treatAsCheckBox;

      /// <summary>
      /// Initializes a new instance of the SilverlightToggleButton type.
      /// </summary>
      /// <param name="elementInfo">The SilverlightElementInfo representing the control to be captured.</param>
      public SilverlightToggleButton(SilverlightElementInfo elementInfo)
         : base(elementInfo, "CheckButton")
      {
         this.treatAsCheckBox = true;
      }

      /// <summary>
      /// Initializes a new instance of the SilverlightToggleButton type.
      /// </summary>
      /// <param name="elementInfo">The SilverlightElementInfo representing the control to be captured.</param>
      /// <param name="archetype">The archetype name to be used for this control.</param>
      /// <param name="treatAsCheckBox">True, to record toggle button state.</param>
      protected SilverlightToggleButton(SilverlightElementInfo elementInfo, string archetype, bool treatAsCheckBox)
         : base(elementInfo, archetype)
      {
         this.treatAsCheckBox = treatAsCheckBox;
      }

      /// <summary>
      /// Collects information about the SilverlightToggleButton control.
      /// </summary>
      /// <param name="captureConfigHandle">Handle of a CaptureConfig object in which to store the information.</param>
      /// <returns>Error code (0 is success; all other values are failure).  Refer to the CaptureConfiguration.ResultString
      /// function for the translation of error codes into human readable strings.</returns>
      public override int CollectInformation(IntPtr captureConfigHandle)
      {
         int result = base.CollectInformation(captureConfigHandle);
         if (result == 0 && this.treatAsCheckBox)
         {
            bool isChecked = false;
            bool isIndeterminate = false;

            TogglePattern togglePattern = this.GetTogglePattern();
            if (togglePattern != null)
            {
               ToggleState toggleState = togglePattern.Current.ToggleState;
               isChecked = toggleState == ToggleState.On;
               isIndeterminate = toggleState == ToggleState.Indeterminate;
            }

            AddProperty("Checked", false, isChecked);
            AddProperty("Indeterminate", false, isIndeterminate);
         }

         return result;
      }
   }
}
