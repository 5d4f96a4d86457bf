/*
 * Stores one mail and its attachments as rows of MailMensaje and MailMensajeAdjuntos. A caller
 * fills the public properties and the Adjuntos collection, calls Save, then reads Success or
 * GetMessages. Save runs the mail insert first and takes the new identity from that statement's
 * trailing SELECT SCOPE_IDENTITY(). It then passes that identity as the parent key of each
 * attachment insert. SdtMailMensaje__default holds both statements and maps their parameters and
 * results by cursor index: 0 is the mail, 1 is an attachment.
 */
using GeneXus.Application;
using GeneXus.Data.NTier;
using GeneXus.Utils;
using System;
using System.Data;
namespace GeneXus.Programs {
   public class SdtMailMensaje
   {
      public SdtMailMensaje( IGxContext context )
      {
         this.context = context;
         // Starts empty, so Save's attachment loop runs zero times when the caller adds nothing.
         gxTpr_Adjuntos = new GXBaseCollection<SdtMailMensaje_Adjuntos>();
         // Set here as well as in Save, so Success is true and GetMessages is empty before any
         // Save.
         AnyError = new GXBaseCollection<SdtMessages_Message>();
      }

      /* Inserts the mail and its attachments in the caller's transaction: the caller commits or rolls back. */
      public void Save( )
      {
         // Reset on each Save, so an error from an earlier call does not make a later successful
         // Save report failure.
         AnyError = new GXBaseCollection<SdtMessages_Message>();
         // One-slot buffer that getResults fills with the identity column; it is buffer row 0
         // because the mail insert is cursor 0.
         BC000Z2_A282MailMensajeId = new long[1] ;
         // The buffer rows follow cursor order: row 0 holds the identity slot for the mail insert,
         // and row 1 is empty because the attachment insert returns nothing.
         pr_default = new DataStoreProvider(context, new SdtMailMensaje__default(),
            new Object[][] {
                new Object[] {
               BC000Z2_A282MailMensajeId
               }
               , new Object[] {
               }
            }
         );
         try
         {
            /* Using cursor BC000Z2 */
            pr_default.execute(0, new Object[] {gxTpr_Empresaid, gxTpr_Mailmensajefrom, gxTpr_Mailmensajeto, gxTpr_Mailmensajefechahoraenvio, gxTpr_Mailmensajefechahorarecepcion, gxTpr_Mailmensajeentradasalida, gxTpr_Mailmensajeprocesado, gxTpr_Mailmensajesubject, gxTpr_Mailmensajebodyhtml, gxTpr_Mailmensajeuniqueid});
            // Copied out of the buffer that getResults filled for cursor 0, before the cursor is
            // closed.
            A282MailMensajeId = BC000Z2_A282MailMensajeId[0] ;
            pr_default.close(0);
            // Each attachment row gets the new mail id as its first parameter; with two
            // attachments, cursor 1 runs twice with the same id.
            foreach ( SdtMailMensaje_Adjuntos AV9Adjunto in gxTpr_Adjuntos )
            {
               /* Using cursor BC000Z3 */
               pr_default.execute(1, new Object[] {A282MailMensajeId, AV9Adjunto.gxTpr_Mailmensajebodyattachmentid, AV9Adjunto.gxTpr_Mailmensajebodyattachmentfile, AV9Adjunto.gxTpr_Mailmensajebodyattachmentfilename, AV9Adjunto.gxTpr_Mailmensajebodyattachmentfiletype});
            }
         }
         catch ( Exception e )
         {
            // The first exception ends the remaining inserts and becomes the single message; rows
            // already inserted are left to the caller's transaction.
            AnyError.Add(new SdtMessages_Message { gxTpr_Description = e.Message }, 0);
         }
      }

      public bool Success( )
      {
         // True only when no exception was caught since the last reset of AnyError.
         return AnyError.ItemCount == 0 ;
      }

      public GXBaseCollection<SdtMessages_Message> GetMessages( )
      {
         return AnyError ;
      }

      public long gxTpr_Empresaid { get; set; }
      public string gxTpr_Mailmensajefrom { get; set; }
      public string gxTpr_Mailmensajeto { get; set; }
      public DateTime gxTpr_Mailmensajefechahoraenvio { get; set; }
      public DateTime gxTpr_Mailmensajefechahorarecepcion { get; set; }
      public string gxTpr_Mailmensajeentradasalida { get; set; }
      public short gxTpr_Mailmensajeprocesado { get; set; }
      public string gxTpr_Mailmensajesubject { get; set; }
      public string gxTpr_Mailmensajebodyhtml { get; set; }
      public string gxTpr_Mailmensajeuniqueid { get; set; }
      public GXBaseCollection<SdtMailMensaje_Adjuntos> gxTpr_Adjuntos { get; set; }
      /// <summary>
      /// Identity of the mail row just inserted, the parent key for its attachments.
      /// </summary>
      private long A282MailMensajeId ;
      private long[] BC000Z2_A282MailMensajeId ;
      private GXBaseCollection<SdtMessages_Message> AnyError ;
      private IDataStoreProvider pr_default ;
      private IGxContext context ;
   }

   public class SdtMailMensaje_Adjuntos
   {
      public SdtMailMensaje_Adjuntos( IGxContext context )
      {
      }

      public short gxTpr_Mailmensajebodyattachmentid { get; set; }
      public string gxTpr_Mailmensajebodyattachmentfile { get; set; }
      public string gxTpr_Mailmensajebodyattachmentfilename { get; set; }
      public string gxTpr_Mailmensajebodyattachmentfiletype { get; set; }
   }

   public class SdtMailMensaje__default : DataStoreHelperBase, IDataStoreHelper
   {
      public ICursor[] getCursors( )
      {
         cursorDefinitions();
         return new Cursor[] {
          new ForEachCursor(def[0])
         ,new UpdateCursor(def[1])
         };
      }

      /// <summary>
      /// Static, so the statements are built once and shared by every helper instance.
      /// </summary>
      private static CursorDef[] def;
      private void cursorDefinitions( )
      {
         if ( def == null )
         {
            Object[] prmBC000Z2;
            // Entries follow the VALUES placeholders and the setParameters indices 1 to 10, each
            // as name, SQL type, length and scale.
            prmBC000Z2 = new Object[] {
            new Object[] {"@EmpresaId",SqlDbType.Decimal,18,0} ,
            new Object[] {"@MailMensajeFrom",SqlDbType.VarChar,200,0} ,
            new Object[] {"@MailMensajeTo",SqlDbType.VarChar,200,0} ,
            new Object[] {"@MailMensajeFechaHoraEnvio",SqlDbType.DateTime,8,5} ,
            new Object[] {"@MailMensajeFechaHoraRecepcion",SqlDbType.DateTime,8,5} ,
            new Object[] {"@MailMensajeEntradaSalida",SqlDbType.Char,1,0} ,
            new Object[] {"@MailMensajeProcesado",SqlDbType.SmallInt,4,0} ,
            new Object[] {"@MailMensajeSubject",SqlDbType.VarChar,1000,0} ,
            new Object[] {"@MailMensajeBodyHTML",SqlDbType.VarChar,2097152,0} ,
            new Object[] {"@MailMensajeUniqueId",SqlDbType.Char,200,0}
            };
            Object[] prmBC000Z3;
            prmBC000Z3 = new Object[] {
            new Object[] {"@MailMensajeId",SqlDbType.Decimal,18,0} ,
            new Object[] {"@MailMensajeBodyAttachmentId",SqlDbType.SmallInt,4,0} ,
            new Object[] {"@MailMensajeBodyAttachmentFile",SqlDbType.VarChar,1000,0} ,
            new Object[] {"@MailMensajeBodyAttachmentFileName",SqlDbType.VarChar,200,0} ,
            new Object[] {"@MailMensajeBodyAttachmentFileType",SqlDbType.Char,20,0}
            };
            // BC000Z2 uses the long constructor with the one-row flag because it returns the
            // identity; BC000Z3 returns no rows.
            def= new CursorDef[] {
                new CursorDef("BC000Z2", "INSERT INTO [MailMensaje]([EmpresaId], [MailMensajeFrom], [MailMensajeTo], [MailMensajeFechaHoraEnvio], [MailMensajeFechaHoraRecepcion], [MailMensajeEntradaSalida], [MailMensajeProcesado], [MailMensajeSubject], [MailMensajeBodyHTML], [MailMensajeUniqueId]) VALUES(@EmpresaId, @MailMensajeFrom, @MailMensajeTo, @MailMensajeFechaHoraEnvio, @MailMensajeFechaHoraRecepcion, @MailMensajeEntradaSalida, @MailMensajeProcesado, @MailMensajeSubject, @MailMensajeBodyHTML, @MailMensajeUniqueId); SELECT SCOPE_IDENTITY()",false, GxErrorMask.GX_NOMASK, false, this,prmBC000Z2,1, GxCacheFrequency.OFF ,false,true )
               ,new CursorDef("BC000Z3", "INSERT INTO [MailMensajeAdjuntos]([MailMensajeId], [MailMensajeBodyAttachmentId], [MailMensajeBodyAttachmentFile], [MailMensajeBodyAttachmentFileName], [MailMensajeBodyAttachmentFileType]) VALUES(@MailMensajeId, @MailMensajeBodyAttachmentId, @MailMensajeBodyAttachmentFile, @MailMensajeBodyAttachmentFileName, @MailMensajeBodyAttachmentFileType)", GxErrorMask.GX_NOMASK,prmBC000Z3)
             };
         }
      }

      public void getResults( int cursor ,
                              IFieldGetter rslt ,
                              Object[] buf )
      {
         switch ( cursor )
         {
               // Cursor 0 copies result column 1, the identity, into slot 0 of the long array that
               // Save built; cursor 1 has no results, so it has no case.
               case 0 :
                  ((long[]) buf[0])[0] = rslt.getLong(1);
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
                  // Positions follow the array Save passes; each unbox must match the property
                  // type exactly, so a boxed int where a long is expected throws
                  // InvalidCastException.
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (string)parms[1]);
                  stmt.SetParameter(3, (string)parms[2]);
                  stmt.SetParameter(4, (DateTime)parms[3]);
                  stmt.SetParameter(5, (DateTime)parms[4]);
                  stmt.SetParameter(6, (string)parms[5]);
                  stmt.SetParameter(7, (short)parms[6]);
                  stmt.SetParameter(8, (string)parms[7]);
                  stmt.SetParameter(9, (string)parms[8]);
                  stmt.SetParameter(10, (string)parms[9]);
                  return;
               case 1 :
                  // parms[0] is A282MailMensajeId; the rest come from one attachment in collection
                  // order.
                  stmt.SetParameter(1, (long)parms[0]);
                  stmt.SetParameter(2, (short)parms[1]);
                  stmt.SetParameter(3, (string)parms[2]);
                  stmt.SetParameter(4, (string)parms[3]);
                  stmt.SetParameter(5, (string)parms[4]);
                  return;
         }
      }

   }

}
