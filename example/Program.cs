using System;
using System.IO;
using UnityEngine;
using VeldeFen.Highwater.Example;

Application.persistentDataPath = Path.GetFullPath(args.Length > 0 ? args[0] : "saves");
Directory.CreateDirectory(Application.persistentDataPath);
var game = new Game();
for (string line; (line = Console.ReadLine()) != null;)
{
    game.Run(line);
}
