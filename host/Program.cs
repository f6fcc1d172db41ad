// Start: `dotnet run --project host [-- --save DIR] [--offline] [--log]`, then type commands (see README).
using System;
using AlvoRo.Host;

string save = "save";
bool offline = false, log = false;
for (int i = 0; i < args.Length; i++)
{
	if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
	else if (args[i] == "--offline") offline = true;
	else if (args[i] == "--log") log = true;
}

Game.Start(save, offline, log);
string line;
while (!Game.Quit && (line = Console.ReadLine()) != null)
{
	Console.Write(Game.Run(line));
}
if (!Game.Quit) Game.Run("quit");
