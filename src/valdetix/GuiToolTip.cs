/*
 * Defines an attribute that attaches a tooltip string to whatever it decorates.
 */
namespace valdetix {

   //--
   public class GuiToolTip : System.Attribute {
      private string _toolTip;
      
      public GuiToolTip(string toolTip) { 
         _toolTip = toolTip;
      }
      public string ToolTip {get {return _toolTip;}}
   }
}
