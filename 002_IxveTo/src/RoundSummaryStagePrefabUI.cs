/*
 * A stage tab that swaps its background sprite between selected and normal; the caller decides
 * which tab is selected.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RoundSummaryStagePrefabUI : MonoBehaviour
{
    public TextMeshProUGUI stageNameText;
    public Button button;

    public Image backgroundImage;
    public Sprite selectedSprite;
    public Sprite normalSprite;

    public void SetSelected(bool isSelected)
    {
        backgroundImage.sprite = isSelected ? selectedSprite : normalSprite;
    }
}
