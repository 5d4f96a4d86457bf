/*
 * Reads a whole text file and reports failure through outputs instead of exceptions. On success,
 * Texto holds the contents and FEError is empty. When reading throws, Texto stays empty, Error is
 * true and FEError holds a message with the file name and the exception text.
 */
using GeneXus.Application;
using GeneXus.Procedure;
using System;
using System.IO;
namespace GeneXus.Programs {
   public class prccargararchivo : GXProcedure
   {
      public prccargararchivo( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( string aP0_FileName ,
                           out string aP1_Texto ,
                           out string aP2_FEError ,
                           out bool aP3_Error )
      {
         this.AV8FileName = aP0_FileName;
         // Outputs are reset on each call, so a failure never returns text or an error left from
         // an earlier call.
         this.AV9Texto = "" ;
         this.AV10FEError = "" ;
         this.AV11Error = false ;
         executePrivate();
         aP1_Texto=this.AV9Texto;
         aP2_FEError=this.AV10FEError;
         aP3_Error=this.AV11Error;
      }

      void executePrivate( )
      {
         try
         {
            AV9Texto = File.ReadAllText(AV8FileName);
         }
         catch ( Exception e )
         {
            AV10FEError = "No se pudo leer el archivo " + AV8FileName + ": " + e.Message ;
            AV11Error = true ;
         }
      }

      private string AV8FileName ;
      private string AV9Texto ;
      private string AV10FEError ;
      private bool AV11Error ;
   }

}
