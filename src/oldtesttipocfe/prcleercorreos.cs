/*
 * Imports mail messages that were stored as folders on disk for one company. executePrivate reads
 * the company's mail address and three company parameters through prcgetempresaparm: the mail
 * directory, how many folders to read and whether to delete them. It then walks the subfolders of
 * that directory, using each folder name as the message's unique id. A folder whose id is not yet
 * in MailMensaje and that holds XML files goes to S1179. S1179 reads the text files, builds an
 * SdtMailMensaje with the XML files as attachments, saves it and commits or rolls back. Fields
 * shared by both methods (AV63commit, AV34creado, AV65end) then decide whether the folder is
 * deleted.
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
   public class prcleercorreos : GXProcedure
   {
      /// <summary>
      /// Standalone entry: own context, and IsMain true makes cleanup close the connections at the
      /// end.
      /// </summary>
      public prcleercorreos( )
      {
         context = new GxContext(  );
         DataStoreUtil.LoadDataStores( context);
         dsDefault = context.GetDataStore("Default");
         IsMain = true;
         context.SetDefaultTheme("Classic");
      }

      /// <summary>
      /// Nested call on the caller's context; IsMain false leaves its connections open after
      /// cleanup.
      /// </summary>
      public prcleercorreos( IGxContext context )
      {
         this.context = context;
         IsMain = false;
         dsDefault = context.GetDataStore("Default");
      }

      public void release( )
      {
      }

      public void execute( long aP0_EmpresaID )
      {
         this.AV29EmpresaID = aP0_EmpresaID;
         initialize();
         executePrivate();
      }

      public void executeSubmit( long aP0_EmpresaID )
      {
         // Runs on a new instance seeded from this context and queued on the thread pool; this
         // method returns without waiting.
         prcleercorreos objprcleercorreos;
         objprcleercorreos = new prcleercorreos();
         objprcleercorreos.AV29EmpresaID = aP0_EmpresaID;
         objprcleercorreos.context.SetSubmitInitialConfig(context);
         objprcleercorreos.initialize();
         ThreadPool.QueueUserWorkItem( new WaitCallback( executePrivateCatch ),objprcleercorreos);
      }

      /// <summary>
      /// Thread-pool callback that logs any exception under "Design" instead of letting it escape
      /// the pool thread.
      /// </summary>
      void executePrivateCatch( object stateInfo )
      {
         try
         {
            ((prcleercorreos)stateInfo).executePrivate();
         }
         catch ( Exception e )
         {
            GXUtil.SaveToEventLog( "Design", e);
         }
      }

      void executePrivate( )
      {
         /* Using cursor P002A2 */
         pr_default.execute(0, new Object[] {AV29EmpresaID});
         // Only the first matching Empresa row is used: its address is copied and the loop breaks.
         while ( (pr_default.getStatus(0) != 101) )
         {
            A1EmpresaId = P002A2_A1EmpresaId[0] ;
            A174EmpresaCorreo = P002A2_A174EmpresaCorreo[0] ;
            AV54mailMensajeFrom = A174EmpresaCorreo ;
            break;
         }
         pr_default.close(0);
         new prcgetempresaparm(context ).execute(  AV29EmpresaID,  "MAILSDIRECTORY", out  AV68directorySource) ;
         new prcgetempresaparm(context ).execute(  AV29EmpresaID,  "MAILSLEEDISCOCANT", out  GXt_char1) ;
         // The parameter text is converted to a number and cast to short; for example "5" gives 5.
         AV69mailsCant = (short)(NumberUtil.Val( GXt_char1, ".")) ;
         new prcgetempresaparm(context ).execute(  AV29EmpresaID,  "MAILSBORRAR", out  GXt_char1) ;
         AV70mailsBorrar = (short)(NumberUtil.Val( GXt_char1, ".")) ;
         // An empty MAILSDIRECTORY falls back to a fixed path, so the Exists check below decides
         // whether anything is read at all.
         if ( StringUtil.StrCmp(AV68directorySource, "") == 0 )
         {
            AV68directorySource = "c:\\DIRECTORIODEERRORPARABORRAR\\" ;
         }
         AV45directory.Source = AV68directorySource;
         if ( AV45directory.Exists() )
         {
            AV71j = 0;
            AV75GXV1 = AV45directory.GetDirectories();
            AV76GXV2 = 1;
            // Collection items are numbered from 1, so the index runs from 1 to ItemCount.
            while ( AV76GXV2 <= AV75GXV1.ItemCount )
            {
               AV47oneDirectory = ((GxDirectory)AV75GXV1.Item(AV76GXV2));
               // The limit is checked before the current folder is counted. With AV69mailsCant =
               // 3, folders 1 to 3 are processed and the loop stops on the fourth; a value of 0
               // processes none.
               if ( AV71j == AV69mailsCant )
               {
                  break;
               }
               else
               {
                  AV71j = (short)(AV71j+1);
               }
               // The folder name is the unique id compared with MailMensajeUniqueId for this
               // company.
               AV27UID = AV47oneDirectory.GetName();
               new prcdebugfile(context ).execute(  AV77Pgmname,  "Mail:") ;
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV47oneDirectory.GetName()) ;
               if ( ! String.IsNullOrEmpty(StringUtil.RTrim( AV27UID)) )
               {
                  // Stays 0 when cursor P002A3 returns no row, which is how "not stored yet" is
                  // detected after the loop.
                  AV78GXLvl36 = 0;
                  /* Using cursor P002A3 */
                  pr_default.execute(1, new Object[] {AV29EmpresaID, AV27UID});
                  while ( (pr_default.getStatus(1) != 101) )
                  {
                     A295MailMensajeUniqueId = P002A3_A295MailMensajeUniqueId[0] ;
                     A1EmpresaId = P002A3_A1EmpresaId[0] ;
                     A282MailMensajeId = P002A3_A282MailMensajeId[0] ;
                     AV78GXLvl36 = 1;
                     new prcdebugfile(context ).execute(  AV77Pgmname,  "ya existe") ;
                     AV34creado = true;
                     pr_default.readNext(1);
                  }
                  pr_default.close(1);
                  if ( AV78GXLvl36 == 0 )
                  {
                     AV34creado = false;
                  }
               }
               else
               {
                  // A blank folder name is treated as not stored, so such a folder can still be
                  // saved by S1179.
                  AV34creado = false;
               }
               new prcdebugfile(context ).execute(  AV77Pgmname,  "UID: ") ;
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV27UID) ;
               // EndSaveMail.txt marks the folder as complete; only complete folders can be
               // deleted further down.
               if ( AV47oneDirectory.GetFiles("EndSaveMail.txt").ItemCount > 0 )
               {
                  AV65end = true;
               }
               else
               {
                  AV65end = false;
               }
               // With no XML files, or with an id that is already stored, there is nothing to
               // save, so the folder counts as committed. Otherwise S1179 saves it and sets
               // AV63commit from the outcome.
               if ( AV47oneDirectory.GetFiles("*.XML").ItemCount <= 0 || AV34creado )
               {
                  AV63commit = true;
               }
               else
               {
                  new prcdebugfile(context ).execute(  AV77Pgmname,  "XML EN EL DIRECTORIO") ;
                  S1179 ();
                  if ( returnInSub )
                  {
                     cleanup();
                     return;
                  }
               }
               // Deletion needs both a committed folder and the end marker, and happens only when
               // MAILSBORRAR evaluates to 1. The files returned by GetFiles go first, then the
               // folder itself.
               if ( AV63commit && AV65end )
               {
                  if ( AV70mailsBorrar == 1 )
                  {
                     AV79GXV3 = AV47oneDirectory.GetFiles("");
                     AV80GXV4 = 1;
                     while ( AV80GXV4 <= AV79GXV3.ItemCount )
                     {
                        AV62file = ((GxFile)AV79GXV3.Item(AV80GXV4));
                        AV62file.Delete();
                        AV80GXV4 = AV80GXV4+1;
                     }
                     AV47oneDirectory.Delete();
                  }
               }
               AV76GXV2 = AV76GXV2+1;
            }
         }
         cleanup();
      }

      /// <summary>
      /// Reads MailFrom.txt, FechaHoraEnvio.txt, Subject.txt and BodyHtml.txt when present, and a
      /// missing file yields an empty string. A read error from prccargararchivo logs its message,
      /// sets AV63commit false and returns before the message is built, which also keeps the folder
      /// on disk.
      /// </summary>
      protected void S1179( )
      {
         if ( AV47oneDirectory.GetFiles("MailFrom.txt").ItemCount > 0 )
         {
            new prcdebugfile(context ).execute(  AV77Pgmname,  "Encontro mail from") ;
            AV56DataFile = ((GxFile)(AV47oneDirectory.GetFiles("MailFrom.txt").Item(1)));
            new prccargararchivo(context ).execute(  AV56DataFile.GetAbsoluteName(), out  AV57datoString, out  AV58FEError, out  AV11error) ;
            if ( AV11error )
            {
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV58FEError) ;
               AV63commit = false;
               return;
            }
         }
         else
         {
            AV57datoString = "";
         }
         // Replaces the company address read at the start, also when MailFrom.txt is missing and
         // the string is empty.
         AV54mailMensajeFrom = AV57datoString;
         if ( AV47oneDirectory.GetFiles("FechaHoraEnvio.txt").ItemCount > 0 )
         {
            AV56DataFile = ((GxFile)(AV47oneDirectory.GetFiles("FechaHoraEnvio.txt").Item(1)));
            new prccargararchivo(context ).execute(  AV56DataFile.GetAbsoluteName(), out  AV57datoString, out  AV58FEError, out  AV11error) ;
            if ( AV11error )
            {
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV58FEError) ;
               AV63commit = false;
               return;
            }
         }
         else
         {
            AV57datoString = "";
         }
         // The text of FechaHoraEnvio.txt is parsed once and used for both the reception and the
         // send date.
         AV66MailMensajeFechaHoraRecepcion = context.localUtil.CToT( AV57datoString, 2);
         AV67MailMensajeFechaHoraEnvio = AV66MailMensajeFechaHoraRecepcion;
         if ( AV47oneDirectory.GetFiles("Subject.txt").ItemCount > 0 )
         {
            AV56DataFile = ((GxFile)(AV47oneDirectory.GetFiles("Subject.txt").Item(1)));
            new prccargararchivo(context ).execute(  AV56DataFile.GetAbsoluteName(), out  AV57datoString, out  AV58FEError, out  AV11error) ;
            if ( AV11error )
            {
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV58FEError) ;
               AV63commit = false;
               return;
            }
         }
         else
         {
            AV57datoString = "";
         }
         AV61MailMensajeSubject = AV57datoString;
         if ( AV47oneDirectory.GetFiles("BodyHtml.txt").ItemCount > 0 )
         {
            AV56DataFile = ((GxFile)(AV47oneDirectory.GetFiles("BodyHtml.txt").Item(1)));
            new prccargararchivo(context ).execute(  AV56DataFile.GetAbsoluteName(), out  AV57datoString, out  AV58FEError, out  AV11error) ;
            if ( AV11error )
            {
               new prcdebugfile(context ).execute(  AV77Pgmname,  AV58FEError) ;
               AV63commit = false;
               return;
            }
         }
         else
         {
            AV57datoString = "";
         }
         AV59MailMensajeBodyHTML = AV57datoString;
         AV36MailMensaje = new SdtMailMensaje(context);
         AV36MailMensaje.gxTpr_Empresaid = AV29EmpresaID;
         AV36MailMensaje.gxTpr_Mailmensajefrom = AV54mailMensajeFrom;
         // AV60mailMensajeTo is set to an empty string in initialize and is not assigned anywhere
         // else in this class.
         AV36MailMensaje.gxTpr_Mailmensajeto = AV60mailMensajeTo;
         AV36MailMensaje.gxTpr_Mailmensajefechahoraenvio = AV67MailMensajeFechaHoraEnvio;
         AV36MailMensaje.gxTpr_Mailmensajefechahorarecepcion = AV66MailMensajeFechaHoraRecepcion;
         // Fixed values mark the message as incoming ("E") with processed status 0.
         AV36MailMensaje.gxTpr_Mailmensajeentradasalida = "E";
         AV36MailMensaje.gxTpr_Mailmensajeprocesado = 0;
         AV36MailMensaje.gxTpr_Mailmensajesubject = AV61MailMensajeSubject;
         AV36MailMensaje.gxTpr_Mailmensajebodyhtml = AV59MailMensajeBodyHTML;
         AV36MailMensaje.gxTpr_Mailmensajeuniqueid = AV27UID;
         // Attachment ids count from 1 in the order GetFiles returns the XML files.
         AV18i = 0;
         AV81GXV5 = AV47oneDirectory.GetFiles("*.XML");
         AV82GXV6 = 1;
         while ( AV82GXV6 <= AV81GXV5.ItemCount )
         {
            AV53xmlFile = ((GxFile)AV81GXV5.Item(AV82GXV6));
            AV18i = (short)(AV18i+1);
            AV24MailMensajeAdjunto = new SdtMailMensaje_Adjuntos(context);
            AV24MailMensajeAdjunto.gxTpr_Mailmensajebodyattachmentid = AV18i;
            AV24MailMensajeAdjunto.gxTpr_Mailmensajebodyattachmentfile = AV53xmlFile.GetAbsoluteName();
            // The name is stored upper-cased with ".XML" removed; for example "cfe_0001.xml"
            // becomes "CFE_0001".
            AV24MailMensajeAdjunto.gxTpr_Mailmensajebodyattachmentfilename = StringUtil.StringReplace( StringUtil.Upper( AV53xmlFile.GetName()), ".XML", "");
            AV24MailMensajeAdjunto.gxTpr_Mailmensajebodyattachmentfiletype = "XML";
            AV36MailMensaje.gxTpr_Adjuntos.Add(AV24MailMensajeAdjunto, 0);
            AV82GXV6 = AV82GXV6+1;
         }
         AV36MailMensaje.Save();
         new prcdebugfile(context ).execute(  AV77Pgmname,  "Se hace el save del mail") ;
         // On failure the first message's description is logged, the data stores are rolled back,
         // and AV63commit false keeps the folder from being deleted. On success the data stores
         // are committed.
         if ( ! AV36MailMensaje.Success() )
         {
            new prcdebugfile(context ).execute(  AV77Pgmname,  "error al grabar") ;
            new prcdebugfile(context ).execute(  AV77Pgmname,  ((SdtMessages_Message)AV36MailMensaje.GetMessages().Item(1)).gxTpr_Description) ;
            context.RollbackDataStores("prcLeerCorreos");
            AV63commit = false;
         }
         else
         {
            context.CommitDataStores("prcLeerCorreos");
            AV63commit = true;
         }
      }

      /// <summary>
      /// Called at the end of executePrivate; connections are closed only for a standalone run
      /// (IsMain).
      /// </summary>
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
      /// Must run before executePrivate: creates the row buffers for both cursors, in cursor order,
      /// plus the directory, file and message objects used while walking the folders.
      /// </summary>
      public override void initialize( )
      {
         P002A2_A1EmpresaId = new long[1] ;
         P002A2_A174EmpresaCorreo = new string[] {""} ;
         A174EmpresaCorreo = "";
         AV54mailMensajeFrom = "";
         AV68directorySource = "";
         AV45directory = new GxDirectory(context.GetPhysicalPath());
         GXt_char1 = "";
         AV75GXV1 = new GxDirectoryCollection();
         AV47oneDirectory = new GxDirectory(context.GetPhysicalPath());
         AV27UID = "";
         P002A3_A295MailMensajeUniqueId = new string[] {""} ;
         P002A3_A1EmpresaId = new long[1] ;
         P002A3_A282MailMensajeId = new long[1] ;
         A295MailMensajeUniqueId = "";
         AV79GXV3 = new GxFileCollection();
         AV62file = new GxFile(context.GetPhysicalPath());
         AV56DataFile = new GxFile(context.GetPhysicalPath());
         AV57datoString = "";
         AV58FEError = "";
         AV66MailMensajeFechaHoraRecepcion = DateTime.MinValue;
         AV67MailMensajeFechaHoraEnvio = DateTime.MinValue;
         AV61MailMensajeSubject = "";
         AV59MailMensajeBodyHTML = "";
         AV36MailMensaje = new SdtMailMensaje(context);
         AV60mailMensajeTo = "";
         AV81GXV5 = new GxFileCollection();
         AV53xmlFile = new GxFile(context.GetPhysicalPath());
         AV24MailMensajeAdjunto = new SdtMailMensaje_Adjuntos(context);
         pr_default = new DataStoreProvider(context, new prcleercorreos__default(),
            new Object[][] {
                new Object[] {
               P002A2_A1EmpresaId, P002A2_A174EmpresaCorreo
               }
               , new Object[] {
               P002A3_A295MailMensajeUniqueId, P002A3_A1EmpresaId, P002A3_A282MailMensajeId
               }
            }
         );
         // Program name passed as the first argument to every prcdebugfile call.
         AV77Pgmname = "prcLeerCorreos";
         context.Gx_err = 0;
      }

      private short AV69mailsCant ;
      private short AV70mailsBorrar ;
      private short AV71j ;
      private short AV78GXLvl36 ;
      private short AV18i ;
      private int AV76GXV2 ;
      private int AV80GXV4 ;
      private int AV82GXV6 ;
      private long AV29EmpresaID ;
      private long A1EmpresaId ;
      private long A282MailMensajeId ;
      private string GXt_char1 ;
      private string AV27UID ;
      private string AV77Pgmname ;
      private DateTime AV66MailMensajeFechaHoraRecepcion ;
      private DateTime AV67MailMensajeFechaHoraEnvio ;
      /// <summary>
      /// True when the folder's id already exists in MailMensaje for this company, which skips
      /// saving.
      /// </summary>
      private bool AV34creado ;
      private bool AV65end ;
      private bool returnInSub ;
      /// <summary>
      /// Outcome of the folder's processing; together with AV65end it allows deletion.
      /// </summary>
      private bool AV63commit ;
      private bool AV11error ;
      private string AV57datoString ;
      private string AV59MailMensajeBodyHTML ;
      private string A174EmpresaCorreo ;
      private string AV54mailMensajeFrom ;
      private string AV68directorySource ;
      private string A295MailMensajeUniqueId ;
      private string AV58FEError ;
      private string AV61MailMensajeSubject ;
      private string AV60mailMensajeTo ;
      private IGxDataStore dsDefault ;
      private IDataStoreProvider pr_default ;
      private long[] P002A2_A1EmpresaId ;
      private string[] P002A2_A174EmpresaCorreo ;
      private string[] P002A3_A295MailMensajeUniqueId ;
      private long[] P002A3_A1EmpresaId ;
      private long[] P002A3_A282MailMensajeId ;
      private GxFile AV62file ;
      private GxFile AV56DataFile ;
      private GxFile AV53xmlFile ;
      private GxDirectory AV45directory ;
      private GxDirectory AV47oneDirectory ;
      private GxFileCollection AV79GXV3 ;
      private GxFileCollection AV81GXV5 ;
      private GxDirectoryCollection AV75GXV1 ;
      private SdtMailMensaje AV36MailMensaje ;
      private SdtMailMensaje_Adjuntos AV24MailMensajeAdjunto ;
   }

   /// <summary>
   /// Supplies the SQL and binding for cursor 0 (company address, P002A2) and cursor 1 (existing
   /// message lookup, P002A3).
   /// </summary>
   public class prcleercorreos__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new ForEachCursor(def[1])
         };
      }

      /// <summary>
      /// Static, so the definitions are built on the first getCursors call and shared by every
      /// instance.
      /// </summary>
      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmP002A2;
            prmP002A2 = new Object[] {
            new Object[] {"@AV29EmpresaID",SqlDbType.Decimal,18,0}
            };
            Object[] prmP002A3;
            // The unique id is bound as a 200-character Char parameter alongside the company id.
            prmP002A3 = new Object[] {
            new Object[] {"@AV29EmpresaID",SqlDbType.Decimal,18,0} ,
            new Object[] {"@AV27UID",SqlDbType.Char,200,0}
            };
            def= new CursorDef[] {
                new CursorDef("P002A2", "SELECT [EmpresaId], [EmpresaCorreo] FROM [Empresa] WITH (NOLOCK) WHERE [EmpresaId] = @AV29EmpresaID ORDER BY [EmpresaId] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP002A2,1, GxCacheFrequency.OFF ,false,true )
               ,new CursorDef("P002A3", "SELECT [MailMensajeUniqueId], [EmpresaId], [MailMensajeId] FROM [MailMensaje] WITH (NOLOCK) WHERE [EmpresaId] = @AV29EmpresaID and [MailMensajeUniqueId] = @AV27UID ORDER BY [EmpresaId], [MailMensajeUniqueId] ",false, GxErrorMask.GX_NOMASK | GxErrorMask.GX_MASKLOOPLOCK, false, this,prmP002A3,100, GxCacheFrequency.OFF ,true,false )
             };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               case 0 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
                  ((string[]) buf[1])[0] = rslt.getVarchar(2);
                  return;
               // Columns map by position into the buffers given in initialize: unique id, company
               // id, message id.
               case 1 :
                  ((string[]) buf[0])[0] = rslt.getVarchar(1);
                  ((long[]) buf[1])[0] = rslt.getLong(2);
                  ((long[]) buf[2])[0] = rslt.getLong(3);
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
                  stmt.SetParameter(1, (long)parms[0]);
                  return;
               // Parameter order follows executePrivate: company id first, then the folder name
               // used as unique id.
               case 1 :
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  return;
         }
      }

   }

}
