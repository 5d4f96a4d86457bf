/*
 * Runs the authorization check and the mail-reading job end to end and checks their results with
 * direct SQL. The constructor creates the per-test database, and Dispose removes its folder. Sql
 * opens its own short connection on each call, so rows it inserts are already committed when a job
 * reads them. Helpers build company parameters and mail folders on disk before each job runs.
 */
using GeneXus.Application;
using GeneXus.Programs;
using Microsoft.Data.Sqlite;
using System;
using System.IO;
using System.Threading;
using Xunit;

// Each test runs on its own database made from schema.sql, named by GX_CONNECTION_DEFAULT as the jobs read it.
public class JobsTests : IDisposable
{
   readonly string dir = Directory.CreateTempSubdirectory().FullName;

   public JobsTests()
   {
      Environment.SetEnvironmentVariable("GX_CONNECTION_DEFAULT", "Data Source=" + Path.Combine(dir, "app.db"));
      Sql(File.ReadAllText("schema.sql"));
   }

   public void Dispose( )
   {
      // Pooled connections keep app.db open; clearing them lets the folder be deleted where open
      // files block deletion.
      SqliteConnection.ClearAllPools();
      Directory.Delete(dir, true);
   }

   static object Sql(string sql)
   {
      using SqliteConnection connection = new SqliteConnection(Environment.GetEnvironmentVariable("GX_CONNECTION_DEFAULT"));
      connection.Open();
      // Returns the first column of the first row; SQLite integers come back as long, hence 0L in
      // the assertions.
      return new SqliteCommand(sql, connection).ExecuteScalar();
   }

   static bool Authorized(string gxObject)
   {
      new isauthorized().execute(gxObject, out bool authorized);
      return authorized;
   }

   [Fact]
   public void IsAuthorizedAnswersForTheRoleInTheSession()
   {
      // Role 2 may run task 1, wpclientes.aspx, and role 3 task 2. The asserts expect an exact
      // match on the object name plus .aspx, so wpclient is refused although it is a prefix.
      Sql("INSERT INTO Tareas VALUES (1, 'wpclientes.aspx'), (2, 'wpfacturas.aspx'); INSERT INTO RolesTarea VALUES (2, 1), (3, 2)");
      GxWebSession session = new GxContext().GetSession();
      session.Set("Context", "{\"RolId\":2}");
      Assert.True(Authorized("wpclientes"));
      Assert.False(Authorized("wpfacturas"));
      Assert.False(Authorized("wpclient"));
      session.Set("Context", "{\"RolId\":3}");
      Assert.False(Authorized("wpclientes"));
      // Empty Context leaves Rolid at zero, which no RolesTarea row has, so access is refused.
      session.Set("Context", "");
      Assert.False(Authorized("wpclientes"));
      TextWriter error = Console.Error;
      StringWriter log = new StringWriter();
      Console.SetError(log);
      // With the table gone, the failure is expected on standard error; SpinUntil waits up to 10
      // seconds, so the message may arrive after executeSubmit returns.
      Sql("DROP TABLE RolesTarea");
      new isauthorized().executeSubmit("wpclientes", out bool authorized);
      Assert.True(SpinWait.SpinUntil(() => log.ToString().Contains("no such table: RolesTarea"), 10000));
      Console.SetError(error);
   }

   void Company(long empresaId)
   {
      // Three EmpresaParm rows: MAILSDIRECTORY pointing at the mails folder under the test folder,
      // MAILSLEEDISCOCANT set to 6 and MAILSBORRAR set to 1.
      Sql($"INSERT INTO EmpresaParm VALUES ({empresaId}, 'MAILSDIRECTORY', '{Path.Combine(dir, "mails")}'), ({empresaId}, 'MAILSLEEDISCOCANT', '6'), ({empresaId}, 'MAILSBORRAR', '1')");
   }

   string Mail(string uniqueId, bool complete, params string[] xmlFiles)
   {
      // One folder per unique id with the mail's text files and the named XML files;
      // EndSaveMail.txt is written only when complete is true.
      string folder = Directory.CreateDirectory(Path.Combine(dir, "mails", uniqueId)).FullName;
      File.WriteAllText(Path.Combine(folder, "MailFrom.txt"), "ana@proveedor.com");
      File.WriteAllText(Path.Combine(folder, "FechaHoraEnvio.txt"), "25/03/2024 14:05:00");
      File.WriteAllText(Path.Combine(folder, "Subject.txt"), "Factura " + uniqueId);
      File.WriteAllText(Path.Combine(folder, "BodyHtml.txt"), "<p>" + uniqueId + "</p>");
      foreach ( string xmlFile in xmlFiles )
      {
         File.WriteAllText(Path.Combine(folder, xmlFile), "<CFE/>");
      }
      if ( complete )
      {
         File.WriteAllText(Path.Combine(folder, "EndSaveMail.txt"), "");
      }
      return folder;
   }

   [Fact]
   public void LeerCorreosStoresTheCompanysMails()
   {
      Company(1);
      Sql("INSERT INTO Empresa VALUES (1, 'recepcion@empresa.com'); INSERT INTO MailMensaje ([EmpresaId], [MailMensajeUniqueId]) VALUES (1, 'm5')");
      string m1 = Mail("m1", true, "A.XML", "b.xml");
      string m2 = Mail("m2", true, "c.xml");
      string m3 = Mail("m3", false, "d.xml");
      Mail("m4", true);
      Mail("m5", true, "e.xml");
      string m6 = Mail("m6", true, "f.xml");
      File.Delete(Path.Combine(m6, "Subject.txt"));
      File.CreateSymbolicLink(Path.Combine(m6, "Subject.txt"), Path.Combine(dir, "gone.txt"));
      string m7 = Mail("m7", true, "g.xml");
      new prcleercorreos().execute(1);
      // Expects rows only for m5, which was inserted beforehand and keeps zero attachments, and
      // for m1, m2 and m3 with one attachment per XML file. m4, m6 and m7 get no row.
      Assert.Equal("m5:0 m1:2 m2:1 m3:1", Sql("SELECT group_concat(MailMensajeUniqueId || ':' || (SELECT COUNT(*) FROM MailMensajeAdjuntos A WHERE A.MailMensajeId = M.MailMensajeId), ' ') FROM MailMensaje M"));
      Assert.Equal("ana@proveedor.com|Factura m1|<p>m1</p>|2024-03-25 14:05:00|E", Sql("SELECT MailMensajeFrom || '|' || MailMensajeSubject || '|' || MailMensajeBodyHTML || '|' || MailMensajeFechaHoraEnvio || '|' || MailMensajeEntradaSalida FROM MailMensaje WHERE MailMensajeUniqueId = 'm1'"));
      // MailMensajeId is 2 because the m5 row took 1. Each stored name is the upper-case file name
      // without its extension, so A.XML gives A and b.xml gives B.
      Assert.Equal("A " + Path.Combine(m1, "A.XML") + " B " + Path.Combine(m1, "b.xml"), Sql("SELECT group_concat(MailMensajeBodyAttachmentFileName || ' ' || MailMensajeBodyAttachmentFile, ' ') FROM MailMensajeAdjuntos WHERE MailMensajeId = 2"));
      // The folders of stored mails m1 and m2 are expected to be deleted, while m3, m6 and m7
      // stay.
      Assert.False(Directory.Exists(m1) || Directory.Exists(m2));
      Assert.True(Directory.Exists(m3) && Directory.Exists(m6) && Directory.Exists(m7));
   }

   [Fact]
   public void LeerCorreosWithoutTheCompanyRowStoresNothing()
   {
      // Company 9 has its parameters but no Empresa row; the job is expected to store nothing and
      // leave the folder in place.
      Company(9);
      string m1 = Mail("m1", true, "a.xml");
      new prcleercorreos().execute(9);
      Assert.Equal(0L, Sql("SELECT COUNT(*) FROM MailMensaje"));
      Assert.True(Directory.Exists(m1));
   }
}
