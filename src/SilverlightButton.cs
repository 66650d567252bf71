namespace Capture.Silverlight
{
   using System.Windows.Automation;

   /// <summary>
   /// Derived class which represents a Silverlight button control.
   /// </summary>
   internal class SilverlightButton : SilverlightButtonBase
   {
      /// <summary>
      /// Initializes a new instance of the SilverlightButton type.
      /// </summary>
      /// <param name="elementInfo">The SilverlightElementInfo representing the control to be captured.</param>
      public SilverlightButton(SilverlightElementInfo elementInfo)
         : base(elementInfo, "PushButton")
      {
      }
   }
}
