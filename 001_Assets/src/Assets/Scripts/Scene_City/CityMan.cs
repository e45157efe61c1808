/*
 * A person figure in the city scene. Awake hides it unless isActive is set. Init shows or hides
 * it, sets its name label and plays the male or female sprite. CreateBubble spawns an invite
 * bubble, and ShowStaticBubble fades it in, holds it, then fades it out and destroys it.
 */
using System.Collections;
using RalteNex;
using UnityEngine;

public class CityMan : MonoBehaviour
{
    public bool isActive;
    public string id;
    public string invName;
    public bool isFemale;

    public PPSprite figure;
    public string maleSprite = "man";
    public string femaleSprite = "woman";
    public PPTextMesh nameLabel;
    public ManBubble bubblePrototype;
    public Vector3 bubbleOffset;

    void Awake()
    {
        if (!isActive)
            gameObject.SetActive(false);
    }

    public void Init()
    {
        gameObject.SetActive(isActive);
        if (nameLabel)
            nameLabel.text = invName;
        if (figure)
            figure.Play(isFemale ? femaleSprite : maleSprite);
    }

    public ManBubble CreateBubble()
    {
        ManBubble bubble = Instantiate(bubblePrototype, transform);
        // Copies the prototype's name so the clone has no "(Clone)" suffix.
        bubble.name = bubblePrototype.name;
        bubble.transform.localPosition = bubbleOffset;
        bubble.gameObject.SetActive(true);
        // The text is the same localized invite message on every bubble, whoever speaks.
        bubble.text.text = Localization.GetMessage("CityMan.Invite");
        return bubble;
    }

    public IEnumerator ShowStaticBubble(ManBubble bubble, float seconds)
    {
        yield return bubble.Fade(1.0f);
        yield return new WaitForSeconds(seconds);
        // The bubble may be destroyed during the wait; the fade-out and destroy are then skipped.
        if (!bubble)
            yield break;
        yield return bubble.Fade(0.0f);
        Destroy(bubble.gameObject);
    }
}
