/*
 * Fills one save-list row with a name and three click callbacks. Share stays visible, while play
 * and delete show only when buttonActive is true. Listeners are added rather than replaced, so a
 * row expects to be set up once, as the freshly instantiated rows are.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VeldeFen.Highwater.BattleSystem.AutoPlay.UI
{
    public class SaveListItem : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI text;
        [SerializeField] private Button playButton;
        [SerializeField] private Button shareButton;
        [SerializeField] private Button deleteButton;

        public void SetupItem(string saveName, UnityAction onPlayClick, UnityAction onShareClick, UnityAction onDeleteClick, bool buttonActive)
        {
            text.text = saveName;
            playButton.onClick.AddListener(onPlayClick);
            shareButton.onClick.AddListener(onShareClick);
            deleteButton.onClick.AddListener(onDeleteClick);

            playButton.gameObject.SetActive(buttonActive);
            deleteButton.gameObject.SetActive(buttonActive);
        }
    }
}
