-- The tables that isauthorized and prcleercorreos read and write (SQLite, standing in for SQL Server).
CREATE TABLE [Empresa] ([EmpresaId] BIGINT PRIMARY KEY, [EmpresaCorreo] VARCHAR(200));
CREATE TABLE [EmpresaParm] ([EmpresaId] BIGINT, [EmpresaParmCodigo] VARCHAR(40), [EmpresaParmValor] VARCHAR(1000),
   PRIMARY KEY ([EmpresaId], [EmpresaParmCodigo]));
CREATE TABLE [MailMensaje] ([MailMensajeId] INTEGER PRIMARY KEY, [EmpresaId] BIGINT NOT NULL REFERENCES [Empresa] ([EmpresaId]),
   [MailMensajeFrom] VARCHAR(200), [MailMensajeTo] VARCHAR(200), [MailMensajeFechaHoraEnvio] DATETIME,
   [MailMensajeFechaHoraRecepcion] DATETIME, [MailMensajeEntradaSalida] CHAR(1), [MailMensajeProcesado] SMALLINT,
   [MailMensajeSubject] VARCHAR(1000), [MailMensajeBodyHTML] TEXT, [MailMensajeUniqueId] CHAR(200));
CREATE TABLE [MailMensajeAdjuntos] ([MailMensajeId] BIGINT, [MailMensajeBodyAttachmentId] SMALLINT,
   [MailMensajeBodyAttachmentFile] VARCHAR(1000), [MailMensajeBodyAttachmentFileName] VARCHAR(200),
   [MailMensajeBodyAttachmentFileType] CHAR(20), PRIMARY KEY ([MailMensajeId], [MailMensajeBodyAttachmentId]));
CREATE TABLE [Tareas] ([TareaId] SMALLINT PRIMARY KEY, [TareaObjeto] VARCHAR(100));
CREATE TABLE [RolesTarea] ([RolId] SMALLINT, [TareaId] SMALLINT, PRIMARY KEY ([RolId], [TareaId]));
