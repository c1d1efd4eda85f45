using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using VeldeFen.Highwater.BattleSystem.AutoPlay;
using VeldeFen.Highwater.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VeldeFen.Highwater.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly StringWriter output = new StringWriter();
        protected readonly Game game;

        protected GameTest()
        {
            Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
            PlayerPrefs.SetInt("RecordOn", 1);
            AutoPlayController.replayFile = null;
            AutoPlayController.battleCounter = -1;
            Console.SetOut(output);
            game = new Game();
        }

        protected void Run(params string[] commands)
        {
            Array.ForEach(commands, game.Run);
        }

        protected static string PathOf(string file)
        {
            return Path.Combine(Application.persistentDataPath, file);
        }

        protected static void Write(string file, params string[] lines)
        {
            File.WriteAllLines(PathOf(file), lines);
        }

        public void Dispose()
        {
            SceneManager.LoadScene("");
            UnityEngine.Object.Destroy(game.root);
            EngineLoop.Run(EngineLoop.FrameTime);
        }
    }
}
