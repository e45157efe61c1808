/*
 * Marks where a player's hero stands in battle. Find looks up a spot by location among loaded
 * spots, and Cast plays the cast sprite. Say and SayText replace any current bubble with a new one
 * made from the battle scene's prototype.
 */
using UnityEngine;

public class BattleHeroSpot : MonoBehaviour
{
    public PlayerLocation location;
    public PPSprite hero;
    public string castSprite = "cast";
    public Vector3 bubbleOffset;

    private BattleHeroBubble _bubble;

    public static BattleHeroSpot Find(PlayerLocation location)
    {
        // Searches the loaded objects on every call and returns the first match, or null.
        var spots = FindObjectsOfType<BattleHeroSpot>();
        for (var i = 0; i < spots.Length; i++)
        {
            if (spots[i].location == location)
                return spots[i];
        }

        return null;
    }

    public void Cast()
    {
        if (hero)
            hero.TryPlay(castSprite);
    }

    public void Say(string key, bool keep)
    {
        SayText(RalteNex.Localization.GetMessage(key), keep);
    }

    public void SayText(string text, bool keep)
    {
        // The old bubble is destroyed even when no new one can be created below.
        if (_bubble)
            _bubble.Close();

        var prototype = BattleScene.current ? BattleScene.current.battleHeroBubblePrototype : null;
        if (!prototype)
            return;

        _bubble = Instantiate(prototype, transform);
        _bubble.transform.localPosition = bubbleOffset;
        _bubble.Show(text, keep);
    }
}
