/*
 * Provides two on/off settings, one for NPC slugcats and one for all other players, and builds a
 * one-tab options page with a labelled checkbox for each. IsFeathered reads the current values to
 * decide whether a given Player gets the bird look.
 */
using Menu.Remix.MixedUI;
using UnityEngine;

namespace Birdlike;

public class Config : OptionInterface
{
    public readonly Configurable<bool> BirdPlayers;
    public readonly Configurable<bool> BirdPups;

    public Config()
    {
        BirdPlayers = config.Bind("enable_player", true);
        BirdPups = config.Bind("enable_pup", true);
    }

    public bool IsFeathered(Player player)
    {
        // An NPC is judged only by the pup setting, and any other player only by the player
        // setting.
        return player.isNPC && BirdPups.Value ||
            !player.isNPC && BirdPlayers.Value;
    }

    public override void Initialize()
    {
        base.Initialize();
        Tabs = new OpTab[]
        {
            new OpTab(this),
        };

        Tabs[0].AddItems(
            new OpLabel(new(180f, 492f), new(240f, 21f), "Bird Skin Settings"),
            new OpCheckBox(BirdPlayers, new(245f, 442f)),
            new OpLabel(new(281f, 442f), new(200f, 24f), "Bird Players"),
            new OpCheckBox(BirdPups, new(245f, 412f)),
            new OpLabel(new(281f, 412f), new(200f, 24f), "Bird Pups"));
    }
}
