namespace Capture.Silverlight
{
   using System.Windows.Automation;
   

   /// <summary>
   /// Derived class which represents a Silverlight check box control (which is also a type of SilverlightToggleButton).
   /// </summary>
   internal class SilverlightCheckBox : SilverlightToggleButton
   {
      /// <summary>
      /// Initializes a new instance of the SilverlightCheckBox type.
      /// </summary>
      /// <param name="elementInfo">The SilverlightElementInfo representing the control to be captured.</param>
      public SilverlightCheckBox(SilverlightElementInfo elementInfo)
         : base(elementInfo, "CheckButton", true)
      {
      }
   }

}
