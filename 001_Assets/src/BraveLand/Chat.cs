/*
 * Dialogue box. SpeakLeft shows text and a face on the left speaker, and its coroutine finishes on
 * the next tap. Close destroys the box one frame later. The static skipChats makes every Speak end
 * at once without changing the label.
 */
using System.Collections;
using UnityEngine;

public class Chat : MonoBehaviour
{
    public static bool skipChats;

    public PPButtonBase button;
    public PPSprite leftFace;
    public PPTextMesh label;

    private bool _tapped;

    private void Start()
    {
        if (button)
            button.Tap = b => _tapped = true;
    }

    public YieldInstruction SpeakLeft(string face, string text)
    {
        return StartCoroutine(Speak(leftFace, face, text));
    }

    public YieldInstruction Close()
    {
        return StartCoroutine(CloseCoroutine());
    }

    private IEnumerator Speak(PPSprite speaker, string face, string text)
    {
        if (skipChats)
            yield break;

        if (speaker)
            speaker.Play(face);

        label.text = text;
        // Reset before waiting so a tap on earlier text does not skip this line.
        _tapped = false;
        while (!_tapped)
            yield return null;
    }

    private IEnumerator CloseCoroutine()
    {
        // Waits one frame before destroying, so the caller's yield on Close returns first.
        yield return null;
        Destroy(gameObject);
    }
}
