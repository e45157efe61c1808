using UnityEngine;

/// <summary>
/// Where a side's hero stands beside the field: it casts the side's spells and says its lines in bubbles.
/// </summary>
public class BattleHeroSpot : MonoBehaviour
{
    public PlayerLocation location;
    public PPSprite hero;
    public string castSprite = "cast";
    public Vector3 bubbleOffset;

    private BattleHeroBubble _bubble;

    public static BattleHeroSpot Find(PlayerLocation location)
    {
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

    /// <summary>Says the line of the key in a bubble; a kept bubble stays until the next line.</summary>
    public void Say(string key, bool keep)
    {
        SayText(RalteNex.Localization.GetMessage(key), keep);
    }

    /// <summary>Says the text as it is (a player's own chat message) in a bubble.</summary>
    public void SayText(string text, bool keep)
    {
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
