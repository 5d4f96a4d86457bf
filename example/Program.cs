// Starts the two jobs as the web application does; the database is the one GX_CONNECTION_DEFAULT names.
using GeneXus.Application;
using GeneXus.Programs;
using System;

// Only RolId goes into the session Context text, and a RolId that is not a number or does not fit
// a short makes short.Parse throw.
if ( args.Length >= 2 && args[0] == "isauthorized" )
{
   // The host's part: the application's login keeps the signed-in user's Context in the session.
   new GxContext().GetSession().Set("Context", "{\"RolId\":" + short.Parse(args[1]) + "}");
   // Arguments from index 2 on are object names, all checked against the role set above.
   for ( int i = 2; i < args.Length; i++ )
   {
      new isauthorized().execute(args[i], out bool authorized);
      Console.WriteLine(args[i] + ": " + authorized);
   }
}
else if ( args.Length == 2 && args[0] == "leercorreos" )
{
   new prcleercorreos().execute(long.Parse(args[1]));
}
else
{
   Console.Error.WriteLine("usage: example isauthorized <RolId> <object> [<object>...] | leercorreos <EmpresaId>");
   return 1;
}
return 0;
