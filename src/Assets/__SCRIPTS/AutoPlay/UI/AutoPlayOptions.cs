/*
 * Drives the auto-play options panel. Opening it refreshes the record label, the list of saved
 * play-throughs and the replay banner, all of which depend on AutoPlayController's static
 * replayFile and battleCounter. While replayFile is set, the record toggle and save list are
 * hidden and only the banner shows. Choices leave the panel through two static events, which
 * AutoPlayController handles: one after the record flag flips, and one carrying the save name to
 * replay.
 */
using System;
using TMPro;
using UnityEngine;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay.UI
{
    public class AutoPlayOptions : MonoBehaviour
    {
        public static event Action RecordValueChanged;
        public static event Action<string> PlayPlayThrough;

        [SerializeField] private TextMeshProUGUI openCloseButton;
        
        [SerializeField] private SaveListItem listItemPrefab;
        [SerializeField] private Transform saveListPanel;
        
        [SerializeField] private SimpleDialog simpleDialog;

        [SerializeField] [Space]
        private TextMeshProUGUI shouldRecord;

        [SerializeField] private TextMeshProUGUI currentlyPlaying;

        /// <summary>
        /// Values are refreshed before the panel is activated, so it never opens with stale data.
        /// The button text swaps between the open and close labels.
        /// </summary>
        public void Switch()
        {
            if (gameObject.activeInHierarchy)
            {
                gameObject.SetActive(false);
                openCloseButton.text = "A";
            }
            else
            {
                PopulateValues();
                gameObject.SetActive(true);
                openCloseButton.text = "X";
            }
        }

        private void PopulateValues()
        {
            SetRecordOnValue();
            SetOldRecords();
            SetCurrentlyPlaying();
        }

        private void SetCurrentlyPlaying()
        {
            if (string.IsNullOrEmpty(AutoPlayController.replayFile))
            {
                currentlyPlaying.gameObject.SetActive(false);
            }
            else
            {
                currentlyPlaying.gameObject.SetActive(true);
                currentlyPlaying.text = "Replaying battle: "+ AutoPlayController.replayFile;
            }
        }

        private void SetOldRecords()
        {
            if (string.IsNullOrEmpty(AutoPlayController.replayFile))
            {
                saveListPanel.transform.parent.gameObject.SetActive(true);
                // Old rows are destroyed first, so reopening the panel or deleting a save does not
                // stack duplicate rows.
                foreach (Transform child in saveListPanel.transform)
                {
                    Destroy(child.gameObject);
                }

                // Play and delete are offered only when a battle is running with no action taken
                // yet (counter 0). Before any battle the counter is -1, so they stay hidden.
                bool active = AutoPlayController.battleCounter == 0;
                foreach (string save in PlayFile.GetAllSaves())
                {
                    // Each lambda captures its own foreach variable, so every row acts on its own
                    // save name.
                    Instantiate(listItemPrefab, saveListPanel.transform)
                        .SetupItem(save,
                            () => { Play(save); },
                            () => { Share(save); },
                            () => { Delete(save); },
                            active);
                }
            }
            else
            {
                saveListPanel.transform.parent.gameObject.SetActive(false);
            }
        }

        private void Play(string save)
        {
            PlayPlayThrough?.Invoke(save);
            // Switch closes the panel here, because the panel is necessarily open while a row can
            // be clicked.
            Switch();
        }

        private void Share(string save)
        {
            Debug.Log("Share "+ save);
        }

        private void Delete(string save)
        {
            simpleDialog.ShowMessage("Are you sure you want to delete "+ save,
                "Yes", _ => {
                    PlayFile.Delete(save);
                    // The list is rebuilt only after Yes; the No callback does nothing.
                    SetOldRecords();
                }, 
                "No", _ => {});
        }

        public void SwitchRecord()
        {
            AutoPlaySettings.SwitchRecordValue();
            // The label is refreshed from the stored preference before the controller is notified.
            SetRecordOnValue();
            RecordValueChanged?.Invoke();
        }

        private void SetRecordOnValue()
        {
            if (string.IsNullOrEmpty(AutoPlayController.replayFile))
            {
                shouldRecord.transform.parent.gameObject.SetActive(true);
                shouldRecord.text = "Record play-through: " + (AutoPlaySettings.IsRecordOn() ? "ON" : "OFF");
            }
            else
            {
                shouldRecord.transform.parent.gameObject.SetActive(false);
            }
        }
    }
}
