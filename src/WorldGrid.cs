using UnityEngine;

/// <summary>
/// The island's ground. A tap on it (not a drag, not through the UI) tells the WorldManager.
/// </summary>
public class WorldGrid : MonoBehaviour
{
    // Pixels a press may move and still count as a tap.
    const float MaxTapDistance = 10;

    public GameObject gridHighlight;

    private bool mouseDownFlag;
    private Vector3 mouseDownPos;

    void OnMouseDown()
    {
        mouseDownFlag = !UtilsUnity.IsPointerOverUIObject();
        mouseDownPos = Input.mousePosition;
    }

    void OnMouseUpAsButton()
    {
        if (mouseDownFlag && Vector3.Distance(Input.mousePosition, mouseDownPos) < MaxTapDistance)
        {
            WorldManager.GetInstance().OnGridClicked();
        }
        mouseDownFlag = false;
    }
}
