/*
 * Text bubble over a hero that destroys itself after showTime seconds unless keep is set; with
 * keep, Close must be called.
 */
using System.Collections;
using UnityEngine;

public class BattleHeroBubble : MonoBehaviour
{
    public PPTextMesh label;
    public float showTime = 3f;

    public void Show(string text, bool keep)
    {
        if (label)
            label.text = text;

        if (!keep)
            StartCoroutine(CloseLater());
    }

    public void Close()
    {
        Destroy(gameObject);
    }

    private IEnumerator CloseLater()
    {
        yield return new WaitForSeconds(showTime);
        Close();
    }
}
