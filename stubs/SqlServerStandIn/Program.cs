// Starts the plain SQL Server stand-in (not a server) on 127.0.0.1 and prints each statement it
// gets, until Enter or Ctrl+C. Usage: dotnet run --project stubs/SqlServerStandIn -- 14330
using VelraTix.Sql;

using var standIn = new SqlServerStandIn(args.Length > 0 ? int.Parse(args[0]) : 0, Console.WriteLine);
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{standIn.Port}; Enter stops it.");
Console.ReadLine();
