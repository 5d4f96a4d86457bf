/*
 * Appends the text plus a line break to a log file named after the trimmed program name plus .log,
 * in the folder GetPhysicalPath gives; " pgm " writes to pgm.log there. File errors are not
 * caught.
 */
using GeneXus.Application;
using GeneXus.Procedure;
using GeneXus.Utils;
using System;
using System.IO;
namespace GeneXus.Programs {
   public class prcdebugfile : GXProcedure
   {
      public prcdebugfile( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( string aP0_Pgmname ,
                           string aP1_Texto )
      {
         this.AV8Pgmname = aP0_Pgmname;
         this.AV9Texto = aP1_Texto;
         executePrivate();
      }

      void executePrivate( )
      {
         AV10FileName = Path.Combine(context.GetPhysicalPath(), StringUtil.Trim( AV8Pgmname) + ".log") ;
         File.AppendAllText(AV10FileName, AV9Texto + Environment.NewLine);
      }

      private string AV8Pgmname ;
      private string AV9Texto ;
      private string AV10FileName ;
   }

}
