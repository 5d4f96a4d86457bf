/*
 * Decides whether the current user's role may open a given web object. executePrivate first loads
 * the session context through loadcontext. It then turns the object name into a LIKE pattern
 * ending in ".aspx" and runs cursor P000U2 from isauthorized__default, which joins RolesTarea with
 * Tareas for that role. Any returned row sets the result to true, and no rows leave it false.
 * Callers use execute or executeUdp synchronously, or executeSubmit to run a fresh instance on the
 * thread pool. Each path calls initialize before executePrivate, because initialize creates the
 * row buffers and the DataStoreProvider the cursor needs.
 */
using GeneXus;
using GeneXus.Application;
using GeneXus.Data;
using GeneXus.Data.NTier;
using GeneXus.Data.NTier.ADO;
using GeneXus.Procedure;
using GeneXus.Utils;
using System;
using System.Data;
using System.Threading;
namespace GeneXus.Programs {
   public class isauthorized : GXProcedure
   {
      /// <summary>
      /// Standalone entry: builds its own context and loads the data stores, and IsMain true makes
      /// cleanup close the connections when the run ends.
      /// </summary>
      public isauthorized( )
      {
         context = new GxContext(  );
         DataStoreUtil.LoadDataStores( context);
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Nested call: reuses the caller's context, so IsMain false keeps cleanup from closing
      /// connections the caller still uses.
      /// </summary>
      public isauthorized( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      public void execute( string aP0_GxObject ,
                           out bool aP1_Authorized )
      {
         this.GxObject = aP0_GxObject;
         this.AV9Authorized = false ;
         initialize();
         executePrivate();
         aP1_Authorized=this.AV9Authorized;
      }

      /// <summary>
      /// Same steps as execute but returns the flag, so it can be used as an expression.
      /// </summary>
      public bool executeUdp( string aP0_GxObject )
      {
         this.GxObject = aP0_GxObject;
         this.AV9Authorized = false ;
         initialize();
         executePrivate();
         return AV9Authorized ;
      }

      public void executeSubmit( string aP0_GxObject ,
                                 out bool aP1_Authorized )
      {
         // Works on a separate instance whose context is seeded from this one, and queues its
         // executePrivate on the thread pool without waiting for it to finish.
         isauthorized objisauthorized;
         objisauthorized = new isauthorized();
         objisauthorized.GxObject = aP0_GxObject;
         objisauthorized.AV9Authorized = false ;
         objisauthorized.context.SetSubmitInitialConfig(context);
         objisauthorized.initialize();
         ThreadPool.QueueUserWorkItem( new WaitCallback( executePrivateCatch ),objisauthorized);
         aP1_Authorized=this.AV9Authorized;
      }

      /// <summary>
      /// Thread-pool callback: an exception from the worker is written to the event log under
      /// "Design" instead of escaping the pool thread.
      /// </summary>
      void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((isauthorized)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
         }
      }

      void executePrivate( )
      {
         AV9Authorized = false ;
         // The role id used as the first query parameter comes from the context loaded here.
         new GeneXus.Programs.loadcontext(context ).execute( out  AV10Context) ;
         AV11Objeto = StringUtil.Trim( GxObject) + ".aspx" ;
         // Padding with '%' up to 40 characters makes the LIKE a prefix match. "Clientes" becomes
         // "Clientes.aspx" (13 characters) followed by 27 '%' signs, which matches any TareaObjeto
         // starting with "Clientes.aspx". The width equals the 40-character VarChar parameter
         // declared for the cursor.
         lV11Objeto = StringUtil.PadR( StringUtil.RTrim( AV11Objeto), 40, "%") ;
         /* Using cursor P000U2 */
         pr_default.execute(0, new Object[] {AV10Context.gxTpr_Rolid, lV11Objeto});
         // Status 101 ends the loop once no row is left; every row only sets the flag again, so a
         // single row is enough for true.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A463TareaId = P000U2_A463TareaId[0] ;
            A465TareaObjeto = P000U2_A465TareaObjeto[0] ;
            n465TareaObjeto = P000U2_n465TareaObjeto[0] ;
            A471RolId = P000U2_A471RolId[0] ;
            AV9Authorized = true ;
            pr_default.readNext(0);
         }
         pr_default.close(0);
         cleanup();
      }

      public void cleanup( )
      {
         CloseOpenCursors();
         if ( IsMain )
         {
            context.CloseConnections();
         }
         exitApplication();
      }

      protected void CloseOpenCursors( )
      {
      }

      /// <summary>
      /// Must run before executePrivate: creates the one-element arrays the cursor overwrites for
      /// each row and hands them, in cursor order, to the DataStoreProvider whose helper is
      /// isauthorized__default.
      /// </summary>
      public override void initialize( )
      {
         AV10Context = new SdtContext(context);
         AV11Objeto = "";
         lV11Objeto = "";
         P000U2_A463TareaId = new short[1] ;
         P000U2_A465TareaObjeto = new string[] {""} ;
         P000U2_n465TareaObjeto = new bool[] {false} ;
         P000U2_A471RolId = new short[1] ;
         A465TareaObjeto = "";
         pr_default = new DataStoreProvider(context, new isauthorized__default(),
            new Object[][] {
                new Object[] {
               P000U2_A463TareaId, P000U2_A465TareaObjeto, P000U2_n465TareaObjeto, P000U2_A471RolId
               }
            }
         );
         context.Gx_err = 0;
      }

      private short A463TareaId ;
      private short A471RolId ;
      private bool AV9Authorized ;
      private bool n465TareaObjeto ;
      private string GxObject ;
      private string AV11Objeto ;
      private string lV11Objeto ;
      private string A465TareaObjeto ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private short[] P000U2_A463TareaId ;
      private string[] P000U2_A465TareaObjeto ;
      private bool[] P000U2_n465TareaObjeto ;
      private short[] P000U2_A471RolId ;
      private SdtContext AV10Context ;
   }

   /// <summary>
   /// Supplies the SQL text, parameter binding and column reading for cursor 0 (P000U2) used by
   /// isauthorized.
   /// </summary>
   public class isauthorized__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         };
      }

      /// <summary>
      /// Static, so the definitions are built on the first getCursors call and shared by every
      /// instance afterwards.
      /// </summary>
      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmP000U2;
            prmP000U2 = new Object[] {
            new Object[] {"@AV10Context__Rolid",SqlDbType.SmallInt,4,0} ,
            new Object[] {"@lV11Objeto",SqlDbType.VarChar,40,0}
            };
            def= new CursorDef[] {
                new CursorDef("P000U2", "SELECT T1.[TareaId], T2.[TareaObjeto], T1.[RolId] FROM ([RolesTarea] T1 WITH (NOLOCK) INNER JOIN [Tareas] T2 WITH (NOLOCK) ON T2.[TareaId] = T1.[TareaId]) WHERE (T1.[RolId] = @AV10Context__Rolid) AND (T2.[TareaObjeto] like @lV11Objeto) ORDER BY T1.[RolId] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP000U2,100, GxCacheFrequency.OFF ,false,false )
             };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               // Columns map by position into the buffers given in initialize; wasNull on column 2
               // records a NULL TareaObjeto in the boolean buffer.
               case 0 :
                  ((short[]) buf[0])[0] = rslt.getShort(1);
                  ((string[]) buf[1])[0] = rslt.getVarchar(2);
                  ((bool[]) buf[2])[0] = rslt.wasNull(2);
                  ((short[]) buf[3])[0] = rslt.getShort(3);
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
                  // Parameter order follows the object array built in executePrivate: role id
                  // first, then the LIKE pattern.
                  stmt.SetParameter(1, (short)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  return;
         }
      }

   }

}
