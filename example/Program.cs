// Does the host's part for one request: dotnet run --project example -- <database.sqlite> <request.json>
if (args.Length != 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <database.sqlite> <request.json>");
    return 1;
}
Example.Host.Start(args[0]);
Console.WriteLine(await Example.Host.RunAsync(File.ReadAllText(args[1])));
return 0;
