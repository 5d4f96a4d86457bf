/*
 * Returns the value of one company parameter, found by company id and parameter code, or an empty
 * string when no row matches. execute stores the inputs, builds the data store provider in
 * initialize, then runs the single SELECT cursor that prcgetempresaparm__default defines. The
 * helper binds the two inputs in order and reads column 1 into a one-slot buffer, which the
 * procedure copies to its output.
 */
using GeneXus.Application;
using GeneXus.Data.NTier;
using GeneXus.Procedure;
using System;
using System.Data;
namespace GeneXus.Programs {
   public class prcgetempresaparm : GXProcedure
   {
      public prcgetempresaparm( IGxContext context )
      {
         this.context = context;
         IsMain = false;
      }

      public void execute( long aP0_EmpresaId ,
                           string aP1_EmpresaParmCodigo ,
                           out string aP2_EmpresaParmValor )
      {
         this.AV8EmpresaId = aP0_EmpresaId;
         this.AV9EmpresaParmCodigo = aP1_EmpresaParmCodigo;
         // Stays the result when the cursor finds no row.
         this.AV10EmpresaParmValor = "" ;
         initialize();
         executePrivate();
         aP2_EmpresaParmValor=this.AV10EmpresaParmValor;
      }

      void executePrivate( )
      {
         /* Using cursor P00022 */
         pr_default.execute(0, new Object[] {AV8EmpresaId, AV9EmpresaParmCodigo});
         // Status 101 means there is no current row. The break takes only the first row read, so
         // when duplicates exist one value is returned, and which one is unspecified because the
         // SELECT has no ORDER BY.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A3EmpresaParmValor = P00022_A3EmpresaParmValor[0] ;
            AV10EmpresaParmValor = A3EmpresaParmValor ;
            break;
         }
         // Runs whether or not a row was found, releasing the cursor.
         pr_default.close(0);
      }

      public override void initialize( )
      {
         // Slot 0 receives the value that getResults reads for cursor 0.
         P00022_A3EmpresaParmValor = new string[] {""} ;
         pr_default = new DataStoreProvider(context, new prcgetempresaparm__default(),
            new Object[][] {
                new Object[] {
               P00022_A3EmpresaParmValor
               }
            }
         );
      }

      private long AV8EmpresaId ;
      private string AV9EmpresaParmCodigo ;
      private string AV10EmpresaParmValor ;
      private string A3EmpresaParmValor ;
      private IDataStoreProvider pr_default ;
      private string[] P00022_A3EmpresaParmValor ;
   }

   public class prcgetempresaparm__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         };
      }

      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         // Built on the first getCursors call; later instances reuse the static array.
         if ( def == null )
         {
            Object[] prmP00022;
            prmP00022 = new Object[] {
            new Object[] {"@AV8EmpresaId",SqlDbType.Decimal,18,0} ,
            new Object[] {"@AV9EmpresaParmCodigo",SqlDbType.VarChar,40,0}
            };
            // WITH (NOLOCK) makes SQL Server read without shared locks, so a value written by an
            // uncommitted transaction can be returned.
            def= new CursorDef[] {
                new CursorDef("P00022", "SELECT [EmpresaParmValor] FROM [EmpresaParm] WITH (NOLOCK) WHERE [EmpresaId] = @AV8EmpresaId and [EmpresaParmCodigo] = @AV9EmpresaParmCodigo ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP00022,1, GxCacheFrequency.OFF ,false,true )
             };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               // Reads column 1, EmpresaParmValor, into slot 0 of the string array that initialize
               // created.
               case 0 :
                  ((string[]) buf[0])[0] = rslt.getVarchar(1);
                  return;
         }
      }

      public void setParameters( int cursor ,
                                 IFieldSetter stmt ,
                                 Object[] parms )
      {
         switch ( cursor )
         {
               case 0 :
                  // parms[0] must be a boxed long and parms[1] a string, in the order
                  // executePrivate passes them.
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  return;
         }
      }

   }

}
