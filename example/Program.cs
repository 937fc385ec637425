// The example host: loads the plugin as BepInEx does, boots the game stand-in's menu, then reads
// host console commands from standard input, one a line (see HostConsole).
using BelteTra.CombatModes.Example;

var host = new HostConsole(Console.Out);
host.Start();
string line;
while ((line = Console.ReadLine()) != null && !host.QuitRequested)
{
    host.Run(line);
}
