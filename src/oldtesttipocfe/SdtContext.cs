/*
 * Reads the role id out of a session's JSON text into Rolid. Null or empty text, or text with no
 * RolId property, leaves Rolid at its earlier value, which is zero on a new object.
 */
using GeneXus.Application;
using System;
using System.Text.Json;
namespace GeneXus.Programs {
   public class SdtContext
   {
      public SdtContext( IGxContext context )
      {
      }

      public void FromJSonString( string s )
      {
         if ( String.IsNullOrEmpty(s) )
         {
            return;
         }
         using JsonDocument json = JsonDocument.Parse(s);
         if ( json.RootElement.TryGetProperty("RolId", out JsonElement rolId) )
         {
            gxTpr_Rolid = rolId.GetInt16();
         }
      }

      public short gxTpr_Rolid { get; set; }
   }

}
