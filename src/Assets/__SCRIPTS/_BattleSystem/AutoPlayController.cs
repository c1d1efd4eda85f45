/*
 * Records a player's battle actions into the temp play file, and replays a saved file by driving
 * the battle system through the same selections. It is a scene-surviving singleton that subscribes
 * once to the UI and battle-start events, and to each battle's own events from start to finish.
 * While recording, each action handler increments the static battleCounter and appends a
 * colon-separated line. AI turn starts add ENEMY_TURN, and the end adds FINISHED:W or FINISHED:L
 * before offering to save. Replay runs the steps one at a time as coroutines, each waiting on a
 * flag that a battle event handler clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VeldeFen.Highwater.BattleSystem.AutoPlay.UI;
using VeldeFen.Highwater.BattleSystem.BattleItems;
using VeldeFen.Highwater.BattleSystem.Core;
using VeldeFen.Highwater.BattleSystem.Units;
using VeldeFen.Highwater.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay
{
    public class AutoPlayController : MonoBehaviour
    {
        private const string ENEMY_TURN = "ENEMY_TURN";
        private const string BATTLE_FINISHED = "FINISHED";
        private const string SKIP = "SKIP";
        private const string MOVE = "MOVE";
        private const string ATTACK = "ATTACK";
        /// <summary>
        /// Accepted during replay as a second attack keyword; recording always writes ATTACK.
        /// </summary>
        private const string OLD_ATTACK = "DO";
        private const string USE = "USE";
        private const string PROP_ACTION = "ACTIVATE";

        /// <summary>
        /// Cached waits shared by the coroutines: a half-second pause after each selection, a
        /// one-second poll for the waiting flags, and a fixed three-second pause after Activate
        /// prop actions.
        /// </summary>
        private static readonly WaitForSeconds _INPUT_DELAY = new WaitForSeconds(0.5f);
        private static readonly WaitForSeconds _CHECK_INTERVAL = new WaitForSeconds(1f); 
        private static readonly WaitForSeconds _ACTIVATION_DELAY = new WaitForSeconds(3f);

        [SerializeField] private BattleControlSystem battleSystem;

        [SerializeField] private SimpleDialog simpleDialog;

        /// <summary>
        /// Stays at -1 until a battle starts, is reset to 0 by BattleStarted, and is incremented by
        /// every action handler whether or not recording is on. A value of 0 therefore means a
        /// battle is running with no action taken yet, the only state in which replay and
        /// mid-battle recording may start. It is static so AutoPlayOptions can read it.
        /// </summary>
        public static int battleCounter = -1;

        private string selectedActionName;
        private string selectedMoveType;
        /// <summary>
        /// A non-empty value switches the options panel into replay mode.
        /// </summary>
        public static string replayFile;

        /// <summary>
        /// Each flag is set by a replay coroutine before it issues a command and cleared by the
        /// matching battle event handler. The coroutines poll these flags once per second.
        /// </summary>
        private bool isWaitingEnemyTurn;
        private bool isWaitingForNextCharacter;
        private bool isWaitingForMovement;
        private bool isWaitingBattleEnd;

        /// <summary>
        /// Empty from battle start until BattleFinished stores W or L; CheckResult waits while it
        /// is empty.
        /// </summary>
        private string battleResult;

        private IActivate currentProp;

        private bool shouldRecord;
        private static AutoPlayController _INSTANCE;

        private void Awake()
        {
            // Any later instance is destroyed before it subscribes, so each static event gets one
            // handler and actions are not written twice.
            if (_INSTANCE != null && _INSTANCE != this)
            {
                Destroy(gameObject);
                return;
            }
            _INSTANCE = this;
            
            DontDestroyOnLoad(gameObject);
            
            AutoPlayOptions.RecordValueChanged += RecordValueChanged;
            AutoPlayOptions.PlayPlayThrough += PlayPlayThrough;
            
            UIManager.OnActionSelected += ActionSelected;
            UIManager.OnMoveTypeSelected += MoveTypeSelected;
            
            UIManagerPC.OnActionSelected += ActionSelected;
            UIManagerPC.OnMoveTypeSelected += MoveTypeSelected;

            BattleManager.BattleStarted += OnBattleStarted;
        }

        /// <summary>
        /// Also runs for a destroyed duplicate; removing handlers that were never added has no
        /// effect.
        /// </summary>
        private void OnDestroy()
        {
            AutoPlayOptions.RecordValueChanged -= RecordValueChanged;
            AutoPlayOptions.PlayPlayThrough -= PlayPlayThrough;
            UIManager.OnActionSelected -= ActionSelected;
            UIManager.OnMoveTypeSelected -= MoveTypeSelected;
            UIManagerPC.OnActionSelected -= ActionSelected;
            UIManagerPC.OnMoveTypeSelected -= MoveTypeSelected;
            BattleManager.BattleStarted -= OnBattleStarted;
            UnsubscribeFromBattle();
        }

        private void OnBattleStarted(BattleManager battleManager)
        {
            // The started battle becomes the target of both the recording subscriptions and the
            // replay commands. Subscribing happens before BattleStarted so handlers are attached
            // when recording begins.
            battleSystem = battleManager;
            SubscribeToBattle();
            BattleStarted();
        }

        private void BattleFinished(bool isPlayerWon)
        {
            // Detaches from the finished battle, so later battles are tracked only through
            // OnBattleStarted.
            UnsubscribeFromBattle();
            battleSystem = null;
            
            // Clearing these flags ends any CheckResult or WaitForMyTurn loop. The coroutine
            // resumes only on its next poll, by which time battleResult below has been set.
            if (isWaitingBattleEnd)
            {
                isWaitingBattleEnd = false;
            }

            if (isWaitingEnemyTurn)
            {
                isWaitingEnemyTurn = false;
            }

            // Stored even when not recording, because a replay's CheckResult compares against it.
            battleResult = CalculateBattleOutcome(isPlayerWon);

            if (!shouldRecord)
            {
                return;
            }

            // Written as FINISHED:W or FINISHED:L, which ExecuteStep later splits into the keyword
            // and the expected result.
            PlayFile.WriteLineTemp("FINISHED:" + battleResult);
            
            ShowSavePlayThroughDialog("Would you like to save this battle play-through?");
        }

        #region BATTLE SYSTEM SUBSCRIPTIONS

        private void SubscribeToBattle()
        {
            battleSystem.OnPlayerTurnStarted += PlayerTurnStarted;
            battleSystem.OnUnitTurnFinished += UnitTurnFinished;
            battleSystem.OnUnitMoveFinished += UnitMoveFinished;
            
            battleSystem.OnGameResult += BattleFinished;
            
            battleSystem.OnUnitMove += UnitMove;
            battleSystem.OnUnitDo += OnUnitDo;
            battleSystem.OnSkip += Skip;
            battleSystem.OnBoosterItemUsed += InventoryItemUsed;
            battleSystem.OnPropInteraction += PropInteraction;
            battleSystem.OnActivate += Activate;
        }

        private void UnsubscribeFromBattle()
        {
            // OnDestroy calls this even when no battle is attached.
            if (battleSystem == null)
            {
                return;
            }
            
            battleSystem.OnPlayerTurnStarted -= PlayerTurnStarted;
            battleSystem.OnUnitTurnFinished -= UnitTurnFinished;
            battleSystem.OnUnitMoveFinished -= UnitMoveFinished;
            
            battleSystem.OnGameResult -= BattleFinished;
            
            battleSystem.OnUnitMove -= UnitMove;
            battleSystem.OnUnitDo -= OnUnitDo;
            battleSystem.OnSkip -= Skip;
            battleSystem.OnBoosterItemUsed -= InventoryItemUsed;
            battleSystem.OnPropInteraction -= PropInteraction;
            battleSystem.OnActivate -= Activate;
        }

        #endregion
        
        #region PLAYBACK
        
        private void PlayPlayThrough(string saveFileName)
        {
            // Replay starts only when a battle is running with no action taken yet (counter 0).
            if (battleCounter != 0)
            {
                return;
            }

            // Recording is switched off so the replayed actions are not written back into the temp
            // file.
            shouldRecord = false;
                
            replayFile = saveFileName;
            StartCoroutine(StartReplay());
        }


        private IEnumerator StartReplay()
        {
            List<string> steps = PlayFile.ReadAllSteps(replayFile);

            int currentStep = 0;
            while (currentStep < steps.Count)
            {
                // Yielding the nested coroutine waits for each step to finish, so steps never
                // overlap.
                yield return StartCoroutine(ExecuteStep(steps[currentStep]));
                currentStep++;
            }
        }

        private IEnumerator ExecuteStep(string step)
        {
            // ENEMY_TURN has no colon, so it must be matched before split[2] is read; a step
            // matching no keyword does nothing.
            if (step.Equals(ENEMY_TURN))
            {
                yield return StartCoroutine(WaitForMyTurn());
                yield break;
            }

            // For example, '3:Hero:MOVE:Walk:B4' splits into counter 3, character Hero, keyword
            // MOVE, move type Walk and node B4, and goes to ExecuteMove. A SKIP line has only
            // three parts.
            string[] split = step.Split(':');
            // FINISHED lines have only two parts, so they are matched before split[2] is read.
            if (BATTLE_FINISHED.Equals(split[0]))
            {
                yield return StartCoroutine(CheckResult(split[1]));
                yield break;
            }

            // 1 battle round, 2 character, 3 action, 4 value, 5 node
            if (SKIP.Equals(split[2]))
            {
                yield return StartCoroutine(ExecuteSkip(split[1]));
                yield break;
            }

            if (MOVE.Equals(split[2]))
            {
                yield return StartCoroutine(ExecuteMove(split[1], split[3], split[4]));
                yield break;
            }

            if (ATTACK.Equals(split[2]) || OLD_ATTACK.Equals(split[2]))
            {
                yield return StartCoroutine(ExecuteAttack(split[1], split[3], split[4]));
                yield break;
            }

            if (USE.Equals(split[2]))
            {
                yield return StartCoroutine(UseItem(split[1], split[3]));
                yield break;
            }

            if (PROP_ACTION.Equals(split[2]))
            {
                // A prop line may end without a node; with four parts the node is empty.
                yield return StartCoroutine(ExecutePropAction(split[1], split[3], split.Length > 4 ? split[4] : ""));
            }
        }
        
        private IEnumerator ExecutePropAction(string characterName, string actionName, string node)
        {
            // Each selection is issued only when the current state differs, and is followed by a
            // half-second pause before the next command.
            if (!battleSystem.SelectedUnitName.Equals(characterName))
            {
                battleSystem.SelectUnitByName(characterName);
                yield return _INPUT_DELAY;
            }

            if (battleSystem.SelectedPhase != TBPlayer.PlayerSelectedAction.ATTACK)
            {
                battleSystem.SelectAttackPhase();
                yield return _INPUT_DELAY;
            }

            // Set before the command, so a turn-finished event raised during the call still clears
            // it.
            isWaitingForNextCharacter = true;
            battleSystem.ActivateProp(node, actionName);

            // Prop actions whose id starts with Activate get a fixed three-second wait instead of
            // waiting for the turn to end.
            if (actionName.StartsWith("Activate"))
            {
                yield return _ACTIVATION_DELAY;
            }
            else
            {
                yield return StartCoroutine(WaitForCharacterFinishStep());
            }
        }

        private IEnumerator ExecuteAttack(string characterName, string actionName, string node)
        {
            if (!battleSystem.SelectedUnitName.Equals(characterName))
            {
                battleSystem.SelectUnitByName(characterName);
                yield return _INPUT_DELAY;
            }

            // selectedActionName follows the last OnActionSelected event from either UI manager.
            if (!actionName.Equals(selectedActionName))
            {
                battleSystem.SelectActionByName(actionName);
                yield return _INPUT_DELAY;
            }

            if (battleSystem.SelectedPhase != TBPlayer.PlayerSelectedAction.ATTACK)
            {
                battleSystem.SelectAttackPhase();
                yield return _INPUT_DELAY;
            }

            isWaitingForNextCharacter = true;
            battleSystem.AttackToNode(node);
            
            yield return StartCoroutine(WaitForCharacterFinishStep());
        }

        private IEnumerator ExecuteMove(string characterName, string moveType, string node)
        {
            if (!battleSystem.SelectedUnitName.Equals(characterName))
            {
                battleSystem.SelectUnitByName(characterName);
                yield return _INPUT_DELAY;
            }

            if (battleSystem.SelectedPhase != TBPlayer.PlayerSelectedAction.MOVE)
            {
                battleSystem.SelectMovePhase();
                yield return _INPUT_DELAY;
            }

            if (!moveType.Equals(selectedMoveType))
            {
                battleSystem.SelectMoveTypeByName(moveType);
                yield return _INPUT_DELAY;
            }

            // Movement completion is signalled by UnitMoveFinished rather than by the
            // turn-finished event.
            isWaitingForMovement = true;
            battleSystem.MoveToNode(node);
            yield return StartCoroutine(WaitForEndOfMovement());
        }

        private IEnumerator UseItem(string characterName, string itemName)
        {
            if (!battleSystem.SelectedUnitName.Equals(characterName))
            {
                battleSystem.SelectUnitByName(characterName);
                yield return _INPUT_DELAY;
            }

            // Item use has no completion flag, so only the fixed half-second pause separates it
            // from the next step.
            battleSystem.ActivateBoosterItem(itemName);
            yield return _INPUT_DELAY;
        }

        private IEnumerator WaitForEndOfMovement()
        {
            while (isWaitingForMovement)
            {
                yield return _CHECK_INTERVAL;
            }
        }

        private IEnumerator ExecuteSkip(string characterName)
        {
            if (!battleSystem.SelectedUnitName.Equals(characterName))
            {
                battleSystem.SelectUnitByName(characterName);
                yield return _INPUT_DELAY;
            }

            isWaitingForNextCharacter = true;
            
            // Skip gets an extra half-second pause before polling for the turn to finish.
            battleSystem.SkipTurn();
            yield return _INPUT_DELAY;
            
            yield return StartCoroutine(WaitForCharacterFinishStep());
        }

        private IEnumerator WaitForCharacterFinishStep()
        {
            while (isWaitingForNextCharacter)
            {
                yield return _CHECK_INTERVAL;
            }
        }

        private IEnumerator CheckResult(string expectedResult)
        {
            // If the battle has not ended yet, this polls until BattleFinished clears the flag; by
            // then battleResult holds W or L.
            if (string.IsNullOrEmpty(battleResult))
            {
                isWaitingBattleEnd = true;
                while (isWaitingBattleEnd)
                {
                    yield return _CHECK_INTERVAL;
                }
            }

            // Compares the recorded letter with the actual one; for example, expected W but got L
            // produces the mismatch message.
            string messageToSend = expectedResult.Equals(battleResult) ? "Result OK" : "Result not OK, expected " + expectedResult + " got " + battleResult;
            // Both buttons only close the dialog, since SimpleDialog accepts null callbacks.
            simpleDialog.ShowMessage(messageToSend, "Close", null, "Close", null);
        }

        private IEnumerator WaitForMyTurn()
        {
            // Cleared by PlayerTurnStarted when a human turn begins, or by BattleFinished. Two
            // more one-second waits follow before the next step.
            isWaitingEnemyTurn = true;
            while (isWaitingEnemyTurn)
            {
                yield return _CHECK_INTERVAL;
            }
            yield return _CHECK_INTERVAL;
            yield return _CHECK_INTERVAL;
        }
        #endregion
        
        #region RECORD
        private void RecordValueChanged()
        {
            // Turning recording on takes effect only before the first action of a running battle.
            // Any other change, including turning it off, stops recording without touching the
            // temp file.
            if (AutoPlaySettings.IsRecordOn() && battleCounter == 0)
            {
                PrepareRecordingFile();
                shouldRecord = true;
            }
            else
            {
                shouldRecord = false;
            }
        }
        
        private void UnitMoveFinished()
        {
            // Releases the WaitForEndOfMovement loop.
            isWaitingForMovement = false;
        }
        
        private void UnitTurnFinished()
        {
            // Releases the WaitForCharacterFinishStep loop.
            isWaitingForNextCharacter = false;
        }
        
        private void BattleStarted()
        {
            // An empty result makes CheckResult wait, and counter 0 opens the window for replay
            // and recording.
            battleResult = "";
            battleCounter = 0;
            
            // The stored preference is read again at every battle start.
            shouldRecord = AutoPlaySettings.IsRecordOn();
            if (!shouldRecord)
            {
                return;
            }

            PrepareRecordingFile();
        }
        
        private void PrepareRecordingFile()
        {
            // A temp file with recorded steps is offered for saving first, and either dialog
            // answer then writes a new header. Otherwise the header is written straight away,
            // replacing an empty or header-only file.
            if (PlayFile.HasTempPlay())
            {
                ShowSavePlayThroughDialog("You have unsaved play-through, do you want to save it?");
            }
            else
            {
                CreateNewTempFileForRecording();
            }
        }

        private void ShowSavePlayThroughDialog(string message)
        {
            DateTime now = DateTime.Now;
            // Save copies the temp file under the typed name plus .hw, while Delete empties it;
            // either way a fresh header follows. The suggested name is the active scene, a hyphen,
            // then the two-digit year, month and day, a dot, and hour, minute and second, each
            // zero-padded.
            simpleDialog.ShowMessageWithInput(message, 
                "Save", inputValue => 
                        {
                            PlayFile.Save(inputValue + ".hw");
                            CreateNewTempFileForRecording();
                        }, 
                "Delete", _ =>
                        {
                            PlayFile.CleanTempFile();
                            CreateNewTempFileForRecording();
                        },
            $"{SceneManager.GetActiveScene().name}-{now.Year-2000:00}{now.Month:00}{now.Day:00}.{now.Hour:00}{now.Minute:00}{now.Second:00}");
        }

        private void CreateNewTempFileForRecording()
        {
            // After BattleFinished, battleSystem is null, so the null-conditional calls yield null
            // and the header's battle name and version lines end empty.
            PlayFile.OpenNewTempFile(SceneManager.GetActiveScene().name, battleSystem?.GetBattleName(), battleSystem?.GetBattleVersion());
        }
        #endregion

        #region ACTIONS

        private void ActionSelected(string actionName)
        {
            selectedActionName = actionName;
        }

        private void MoveTypeSelected(string moveType)
        {
            selectedMoveType = moveType;
        }

        /// <summary>
        /// Every action handler increments battleCounter even when not recording, so the replay and
        /// recording gates see that an action happened.
        /// </summary>
        private void Skip(IUnit unit)
        {
            battleCounter++;
            if (!shouldRecord)
            {
                return;
            }
            
            // For example '2:Hero:SKIP', with no value or node.
            PlayFile.WriteLineTemp($"{battleCounter}:{unit.UnitName}:{SKIP}");
        }

        private void OnUnitDo(IUnit unit, string node)
        {
            battleCounter++;
            if (!shouldRecord)
            {
                return;
            }
            // The action name is the last one selected in the UI, not a value taken from the
            // event.
            PlayFile.WriteLineTemp($"{battleCounter}:{unit.UnitName}:{ATTACK}:{selectedActionName}:{node}");
        }

        private void UnitMove(IUnit unit, string node)
        {
            battleCounter++;
            if (!shouldRecord)
            {
                return;
            }
            // The move type likewise comes from the last UI selection.
            PlayFile.WriteLineTemp($"{battleCounter}:{unit.UnitName}:{MOVE}:{selectedMoveType}:{node}");
        }

        private void InventoryItemUsed(IUnit unit, AttackItemAction item)
        {
            battleCounter++;
            if (!shouldRecord)
            {
                return;
            }
            // Item lines have four parts, and UseItem reads the item name from the fourth.
            PlayFile.WriteLineTemp($"{battleCounter}:{unit.UnitName}:{USE}:{item.Name}");
        }

        private void PropInteraction(IUnit unit, IActivate activate)
        {
            currentProp = activate;
        }

        private void Activate(IUnit unit, string actionId, string nodeName)
        {
            battleCounter++;
            if (!shouldRecord)
            {
                return;
            }
            
            // The action id and node map onto ExecutePropAction's actionName and node.
            PlayFile.WriteLineTemp($"{battleCounter}:{unit.UnitName}:{PROP_ACTION}:{actionId}:{nodeName}");
        }
        #endregion
        
        #region OTHER BATTLE METHODS
        
        private static string CalculateBattleOutcome(bool isPlayerWon)
        {
            // Single letters written after FINISHED: and compared as text in CheckResult.
            return isPlayerWon ? "W" : "L";
        }

        private void PlayerTurnStarted(bool isHuman, Action onFinish)
        {
            // A human turn start ends the WaitForMyTurn loop.
            if (isHuman && isWaitingEnemyTurn)
            {
                isWaitingEnemyTurn = false;
            }

            if (!shouldRecord)
            {
                return;
            }

            // Only AI turn starts are written, one ENEMY_TURN line each, which replay turns into a
            // wait for the next human turn.
            if (!isHuman)
            {
                PlayFile.WriteLineTemp(ENEMY_TURN);
            }
        }
        #endregion
    }
}
