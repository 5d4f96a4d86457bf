/*
 * Returns the signed-in user's Context, parsed from the session's Context entry. initialize runs
 * on each execute, so every call returns a new SdtContext, and an empty entry gives Rolid zero.
 */
using GeneXus.Application;
using GeneXus.Procedure;
namespace GeneXus.Programs {
   public class loadcontext : GXProcedure
   {
      public loadcontext( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( out SdtContext aP0_Context )
      {
         initialize();
         executePrivate();
         aP0_Context=this.AV8Context;
      }

      void executePrivate( )
      {
         AV9Session = context.GetSession();
         AV8Context.FromJSonString(AV9Session.Get("Context"));
      }

      public override void initialize( )
      {
         AV8Context = new SdtContext(context);
      }

      private GxWebSession AV9Session ;
      private SdtContext AV8Context ;
   }

}
