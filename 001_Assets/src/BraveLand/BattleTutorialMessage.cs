/*
 * Tutorial message with a text label. Close destroys it and sets isClosed once; later calls do
 * nothing.
 */
using UnityEngine;

public class BattleTutorialMessage : MonoBehaviour
{
    public PPTextMesh label;

    public string text
    {
        get { return label ? label.text : null; }
        set { if (label) label.text = value; }
    }

    public bool isClosed { get; private set; }

    public void Close()
    {
        if (isClosed)
            return;

        isClosed = true;
        Destroy(gameObject);
    }
}
