using UnityEngine;

/// <summary>
/// A button in the editor's spawn menus. Clicking it picks its part for placing; while the pointer
/// is over it, LevelEditor's hover text shows the part's description. hoverTextAmt counts the
/// icons under the pointer, so moving from one icon onto the next never blanks the text.
/// </summary>
public class SpawnIcon : MonoBehaviour
{
    public string spawnString;
    public string descrption;

    private bool hovered;

    public void Clicked()
    {
        LevelEditor.main.SelectObj(spawnString);
    }

    private void Update()
    {
        // The menus sit on a screen-space overlay canvas, whose world units are screen pixels,
        // the same space as Input.mousePosition (LevelEditor moves hoverText to it that way).
        RectTransform rect = (RectTransform)transform;
        bool over = rect.rect.Contains(rect.InverseTransformPoint(Input.mousePosition));
        if (over != hovered)
        {
            SetHovered(over);
        }
    }

    private void OnDisable()
    {
        // A menu closed under the pointer must not leave its text showing.
        if (hovered)
        {
            SetHovered(false);
        }
    }

    private void SetHovered(bool over)
    {
        hovered = over;
        LevelEditor editor = LevelEditor.main;
        if (over)
        {
            editor.hoverTextAmt++;
            editor.hoverText.text = descrption;
        }
        else
        {
            editor.hoverTextAmt = Mathf.Max(0, editor.hoverTextAmt - 1);
        }
        editor.hoverText.gameObject.SetActive(editor.hoverTextAmt > 0);
    }
}
