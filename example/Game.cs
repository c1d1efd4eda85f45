using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VeldeFen.Highwater.BattleSystem;
using VeldeFen.Highwater.BattleSystem.AutoPlay;
using VeldeFen.Highwater.BattleSystem.AutoPlay.UI;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI;

namespace VeldeFen.Highwater.Example
{
    public class Game
    {
        public readonly GameObject root = new GameObject("AutoPlay");
        private readonly GameObject panel;
        private readonly GameObject dialog;
        private readonly TextMeshProUGUI openCloseText;
        private readonly TextMeshProUGUI recordText;
        private readonly TextMeshProUGUI playingText;
        private readonly TextMeshProUGUI messageText;
        private readonly TextMeshProUGUI optionAText;
        private readonly TextMeshProUGUI optionBText;
        private readonly TMP_InputField input;
        private readonly Transform saveList;
        private BattleManager battle;
        private UIManager uiManager;

        public Game()
        {
            AutoPlayController controller = root.AddComponent<AutoPlayController>();
            panel = Child(root, "Options");
            AutoPlayOptions options = panel.AddComponent<AutoPlayOptions>();
            openCloseText = Add<TextMeshProUGUI>(Button(root, "OpenClose", options.Switch).gameObject, "Text");
            openCloseText.text = "A";
            GameObject recordLine = Child(panel, "RecordLine");
            recordText = Add<TextMeshProUGUI>(recordLine, "Text");
            Button(recordLine, "Record", options.SwitchRecord);
            playingText = Add<TextMeshProUGUI>(panel, "Playing");
            saveList = Child(Child(panel, "Saves"), "List").transform;
            GameObject item = Child(root, "SaveListItem");
            SaveListItem itemPrefab = Wire(item.AddComponent<SaveListItem>(), "text", Add<TextMeshProUGUI>(item, "Text"),
                "playButton", Button(item, "Play", null), "shareButton", Button(item, "Share", null), "deleteButton", Button(item, "Delete", null));
            dialog = Child(root, "Dialog");
            SimpleDialog simpleDialog = dialog.AddComponent<SimpleDialog>();
            messageText = Add<TextMeshProUGUI>(dialog, "Message");
            optionAText = Add<TextMeshProUGUI>(Button(dialog, "OptionA", simpleDialog.OnOptionAClicked).gameObject, "Text");
            optionBText = Add<TextMeshProUGUI>(Button(dialog, "OptionB", simpleDialog.OnOptionBClicked).gameObject, "Text");
            input = Add<TMP_InputField>(dialog, "Input");
            Wire(simpleDialog, "messageText", messageText, "optionAText", optionAText, "optionBText", optionBText, "inputField", input);
            Wire(options, "openCloseButton", openCloseText, "listItemPrefab", itemPrefab, "saveListPanel", saveList,
                "simpleDialog", simpleDialog, "shouldRecord", recordText, "currentlyPlaying", playingText);
            Wire(controller, "simpleDialog", simpleDialog);
            panel.SetActive(false);
            dialog.SetActive(false);
        }

        public void Run(string line)
        {
            string[] words = line.Trim().Split(' ', 2);
            string argument = words.Length > 1 ? words[1] : null;
            switch (words[0])
            {
                case "battle":
                    LoadBattle();
                    break;
                case "options":
                    Click(root, "OpenClose");
                    break;
                case "record":
                    Click(panel, "RecordLine", "Record");
                    break;
                case "play":
                case "share":
                case "delete":
                    Transform item = saveList.Cast<Transform>().FirstOrDefault(listed => ItemName(listed) == argument);
                    Click(item?.gameObject, char.ToUpper(words[0][0]) + words[0].Substring(1));
                    break;
                case "a":
                    input.text = argument ?? input.text;
                    Click(dialog, "OptionA");
                    break;
                case "b":
                    Click(dialog, "OptionB");
                    break;
                case "unit":
                    battle.SelectUnitByName(argument);
                    break;
                case "action":
                    uiManager.SelectAction(argument);
                    break;
                case "movetype":
                    uiManager.SelectMoveType(argument);
                    break;
                case "move":
                    battle.SelectMovePhase();
                    battle.MoveToNode(argument);
                    break;
                case "attack":
                    battle.SelectAttackPhase();
                    battle.AttackToNode(argument);
                    break;
                case "skip":
                    battle.SkipTurn();
                    break;
                case "use":
                    battle.ActivateBoosterItem(argument);
                    break;
                case "prop":
                    string[] nodeAndAction = argument.Split(' ');
                    battle.ActivateProp(nodeAndAction[0], nodeAndAction[1]);
                    break;
                case "wait":
                    EngineLoop.Run(float.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                default:
                    Console.WriteLine("unknown command: " + line);
                    break;
            }
            EngineLoop.Run(EngineLoop.FrameTime);
            Console.Write(Screen());
        }

        public string Screen()
        {
            string screen = "[" + openCloseText.text + "]\n";
            if (dialog.activeSelf)
            {
                screen += $"dialog: {messageText.text} [{optionAText.text}] [{optionBText.text}]" + (input.gameObject.activeSelf ? " input: " + input.text : "") + "\n";
            }
            if (panel.activeSelf)
            {
                screen += string.Concat(new[] { recordText, playingText }.Where(Shown).Select(text => text.text + "\n"));
                foreach (Transform item in saveList.Cast<Transform>().Where(Shown))
                {
                    string buttons = string.Join(" ", item.Cast<Transform>().Skip(1).Where(Shown).Select(button => button.gameObject.name));
                    screen += $"  {ItemName(item)} ({buttons})\n";
                }
            }
            return screen;
        }

        private static T Wire<T>(T target, params object[] fields)
        {
            for (int i = 0; i < fields.Length; i += 2)
            {
                FieldInfo field = null;
                for (Type type = target.GetType(); field == null; type = type.BaseType)
                {
                    field = type.GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                }
                field.SetValue(target, fields[i + 1]);
            }
            return target;
        }

        private void LoadBattle()
        {
            SceneManager.LoadScene("battle");
            battle = Wire(new GameObject("Battle").AddComponent<BattleManager>(), "battleName", "Flooded Mill", "battleVersion", "1",
                "units", new List<Unit> { NewUnit("Ada", "N1", false), NewUnit("Bo", "N2", false), NewUnit("Grim", "N5", true), NewUnit("Hex", "N6", true) },
                "items", new List<AttackItemAction> { Wire(new AttackItemAction(), "name", "Potion") },
                "props", new List<Prop> { Wire(new Prop(), "node", "N4") });
            uiManager = Wire(new GameObject("UI").AddComponent<UIManager>(), "battleSystem", battle);
            battle.OnPlayerTurnStarted += (isHuman, _) => Console.WriteLine(isHuman ? "Your turn: " + battle.SelectedUnitName : "Enemy turn");
            battle.OnUnitMove += (unit, node) => Console.WriteLine($"{unit.UnitName} moves to {node}");
            battle.OnUnitDo += (unit, node) => Console.WriteLine($"{unit.UnitName} attacks {node}");
            battle.OnSkip += unit => Console.WriteLine($"{unit.UnitName} skips");
            battle.OnBoosterItemUsed += (unit, item) => Console.WriteLine($"{unit.UnitName} uses {item.Name}");
            battle.OnActivate += (unit, action, node) => Console.WriteLine($"{unit.UnitName} does {action} at {node}");
            battle.OnGameResult += won => Console.WriteLine(won ? "Battle won" : "Battle lost");
        }

        private static Unit NewUnit(string name, string node, bool isEnemy)
        {
            return Wire(new Unit(), "unitName", name, "node", node, "isEnemy", isEnemy);
        }

        private static string ItemName(Transform item)
        {
            return Find(item.gameObject, "Text").GetComponent<TextMeshProUGUI>().text;
        }

        private static bool Shown(Component component)
        {
            return component.gameObject.activeInHierarchy;
        }

        private static GameObject Find(GameObject parent, string name)
        {
            return parent?.transform.Cast<Transform>().FirstOrDefault(child => child.gameObject.name == name)?.gameObject;
        }

        private static void Click(GameObject parent, params string[] path)
        {
            GameObject button = path.Aggregate(parent, Find);
            if (button != null && button.activeInHierarchy)
            {
                try
                {
                    button.GetComponent<Button>().onClick.Invoke();
                }
                catch (Exception exception)
                {
                    Debug.Log(exception.Message);
                }
            }
            else
            {
                Console.WriteLine("no such button");
            }
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static T Add<T>(GameObject parent, string name) where T : Component, new()
        {
            return Child(parent, name).AddComponent<T>();
        }

        private static Button Button(GameObject parent, string name, UnityAction onClick)
        {
            Button button = Add<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
        }
    }
}
