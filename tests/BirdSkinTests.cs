using System;
using System.Linq;
using JollyCoop;
using Menu.Remix.MixedUI;
using MoreSlugcats;
using UnityEngine;
using Xunit;

namespace Birdlike.Tests;

/// <summary>
/// The game loads the plug-in once per process, so the hooks it adds are shared; each test starts
/// with both settings on and MSC off, and drives the stand-in's graphics as the game does.
/// </summary>
public class BirdSkinTests
{
    /// <summary>
    /// Sprite layout: 12 base sprites, feathers at 12 to 41, two eyes of three sprites each (ring,
    /// white, pupil) at 42 to 47, and beak halves at 48 and 49.
    /// </summary>
    private const int Feathers = 12, Eyes = 42, Beak = 48;
    /// <summary>
    /// A static initializer, so Awake and mod init run once and hooks are not added twice.
    /// </summary>
    private static readonly Plugin _plugin = Load();
    private static readonly RoomCamera _rCam = new();
    private static readonly RoomPalette _palette = new() { blackColor = new(0.02f, 0.02f, 0.05f) };
    /// <summary>
    /// A light character (HSL lightness 0.675) and a dark one (0.125) for the eye-colour theory.
    /// </summary>
    private static readonly SlugcatStats.Name _yellow = new("Yellow", new(1f, 0.8f, 0.35f)), _dark = new("Dark", new(0.1f, 0.1f, 0.15f));

    public BirdSkinTests()
    {
        _plugin.config.BirdPlayers.Value = _plugin.config.BirdPups.Value = true;
        ModManager.MSC = false;
    }

    private static Plugin Load()
    {
        var plugin = new Plugin();
        plugin.Awake();
        new RainWorld().OnModsInit();
        return plugin;
    }

    private static (Player, PlayerGraphics, RoomCamera.SpriteLeaser) Make(Player player = null)
    {
        player ??= new Player { SlugCatClass = _yellow };
        player.bodyChunks[0].pos = new(100f, 120f);
        player.bodyChunks[1].pos = new(100f, 100f);
        var graphics = new PlayerGraphics(player);
        var sLeaser = new RoomCamera.SpriteLeaser();
        graphics.InitiateSprites(sLeaser, _rCam);
        graphics.ApplyPalette(sLeaser, _rCam, _palette);
        return (player, graphics, sLeaser);
    }

    /// <summary>
    /// A timeStacker of 1 draws exactly at the current tick's positions.
    /// </summary>
    private static void Tick(PlayerGraphics graphics, RoomCamera.SpriteLeaser sLeaser, int ticks)
    {
        for (var i = 0; i < ticks; i++)
        {
            graphics.Update();
            graphics.DrawSprites(sLeaser, _rCam, 1f, Vector2.zero);
        }
    }

    private static Vector2 Tip(FSprite feather) => feather.LocalToOther(new(0f, feather.height), feather.container);

    private static float BeakOpening(RoomCamera.SpriteLeaser sLeaser)
    {
        var top = (TriangleMesh)sLeaser.sprites[Beak];
        var bottom = (TriangleMesh)sLeaser.sprites[Beak + 1];
        var root = (top.vertices[1] + top.vertices[2]) / 2f;
        return Vector2.Angle(top.vertices[3] - root, bottom.vertices[3] - root);
    }

    [Fact]
    public void ModInitRegistersTheOptionsUnderTheModId()
    {
        Assert.IsType<Config>(_plugin.config);
        // The options registered for the mod id are the very config object the plug-in holds.
        Assert.Same(_plugin.config, MachineConnector.GetRegisteredOI("telvarex.birdlike"));
    }

    [Fact]
    public void OptionsOpenOnOneTabWithBothCheckboxesOnByDefault()
    {
        var options = MachineConnector.GetRegisteredOI(Plugin.MOD_ID);
        options.Initialize();

        var items = Assert.Single(options.Tabs).items;
        Assert.Equal(new[] { "Bird Skin Settings", "Bird Players", "Bird Pups" }, items.OfType<OpLabel>().Select(label => label.text));
        Assert.Equal(new[] { "enable_player", "enable_pup" }, items.OfType<OpCheckBox>().Select(box => box.cfgEntry.key));
        // The checkbox holds the config's own Configurable, so changing the checkbox changes the
        // setting.
        Assert.Same(_plugin.config.BirdPups, items.OfType<OpCheckBox>().Last().cfgEntry);
        var fresh = new Config();
        Assert.True(fresh.BirdPlayers.Value && fresh.BirdPups.Value);
    }

    /// <summary>
    /// Each row switches the setting that does not apply, showing it has no effect. For example, a
    /// player with BirdPlayers on and BirdPups off is a bird, while a pup with the same settings is
    /// not.
    /// </summary>
    [Theory]
    [InlineData(false, true, false, true)]
    [InlineData(false, false, true, false)]
    [InlineData(true, false, true, true)]
    [InlineData(true, true, false, false)]
    public void PlayersAndPupsAreBirdsByTheirOwnSetting(bool npc, bool birdPlayers, bool birdPups, bool bird)
    {
        _plugin.config.BirdPlayers.Value = birdPlayers;
        _plugin.config.BirdPups.Value = birdPups;

        var (_, graphics, sLeaser) = Make(new Player { isNPC = npc, SlugCatClass = npc ? MoreSlugcatsEnums.SlugcatStatsName.Slugpup : _yellow });

        // 50 is 12 base sprites plus 30 feathers, 6 eye sprites and 2 beak halves.
        Assert.Equal(bird ? 50 : 12, sLeaser.sprites.Length);
        Assert.Equal(bird, graphics.tail[0].rad < graphics.tail[^1].rad);
        Assert.Equal(bird ? 3.5f : 7f, graphics.tail[0].connectionRad);
    }

    [Fact]
    public void BirdSpritesFollowTheBaseSpritesIntoTheirContainer()
    {
        var (_, graphics, sLeaser) = Make();

        Assert.All(sLeaser.sprites[Feathers..Eyes], feather => Assert.Equal("KrakenTusk0", feather.element));
        Assert.All(sLeaser.sprites[Eyes..Beak], eye => Assert.Equal("Circle20", eye.element));
        Assert.All(sLeaser.sprites[Beak..], half => Assert.IsType<TriangleMesh>(half));
        Assert.All(sLeaser.sprites, sprite => Assert.Same(_rCam.ReturnFContainer("Midground"), sprite.container));

        graphics.AddToContainer(sLeaser, _rCam, _rCam.ReturnFContainer("Foreground"));
        Assert.All(sLeaser.sprites, sprite => Assert.Same(_rCam.ReturnFContainer("Foreground"), sprite.container));
    }

    [Fact]
    public void AddToContainerLeavesACharacterWithoutBirdSpritesAsPlaced()
    {
        _plugin.config.BirdPlayers.Value = false;
        var (_, graphics, sLeaser) = Make();

        // With no bird sprites, the hook must leave the array at 12 and move only those.
        graphics.AddToContainer(sLeaser, _rCam, _rCam.ReturnFContainer("Foreground"));

        Assert.Equal(12, sLeaser.sprites.Length);
        Assert.All(sLeaser.sprites, sprite => Assert.Same(_rCam.ReturnFContainer("Foreground"), sprite.container));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void FeathersTakeTheNearBlackColourAndEyesARingAWhiteAndABrighterPupil(bool dark)
    {
        var character = dark ? _dark : _yellow;
        var (_, _, sLeaser) = Make(new Player { SlugCatClass = character });

        // For yellow this is about (0.069, 0.059, 0.065), 95% of the way to the palette black.
        var featherColor = Color.Lerp(character.color, _palette.blackColor, 0.95f);
        // Base sprites 0 to 9, all feathers and both beak halves share that colour; sprite 10
        // stays white and sprite 11 is not checked.
        var tinted = sLeaser.sprites[..10].Concat(sLeaser.sprites[Feathers..Eyes]).Concat(sLeaser.sprites[Beak..]);
        Assert.All(tinted, sprite => Assert.Equal(featherColor, sprite.color));
        Assert.Equal(Color.white, sLeaser.sprites[10].color);
        var pupil = sLeaser.sprites[Eyes + 2].color;
        Assert.True(JollyCustom.RGB2HSL(pupil).lightness > JollyCustom.RGB2HSL(character.color).lightness);
        Assert.True(JollyCustom.RGB2HSL(pupil).saturation >= JollyCustom.RGB2HSL(character.color).saturation);
        for (var eye = Eyes; eye < Beak; eye += 3)
        {
            Assert.Equal(featherColor, sLeaser.sprites[eye].color);
            // The white is the body colour for a light character, and the pupil blended 80% toward
            // white for a dark one.
            Assert.Equal(dark ? Color.Lerp(pupil, Color.white, 0.8f) : character.color, sLeaser.sprites[eye + 1].color);
            Assert.Equal(pupil, sLeaser.sprites[eye + 2].color);
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void APupTakesItsShortcutColourUnderMsc(bool msc)
    {
        ModManager.MSC = msc;
        var pupColor = new Color(0.9f, 0.3f, 0.2f);

        var (_, _, sLeaser) = Make(new Player { isNPC = true, SlugCatClass = MoreSlugcatsEnums.SlugcatStatsName.Slugpup, npcColor = pupColor });

        // With MSC the pup's own npcColor wins; without it, the pup takes the Slugpup class colour
        // (0.85, 0.9, 0.75).
        var body = msc ? pupColor : MoreSlugcatsEnums.SlugcatStatsName.Slugpup.color;
        Assert.Equal(Color.Lerp(body, _palette.blackColor, 0.95f), sLeaser.sprites[0].color);
        Assert.Equal(body, sLeaser.sprites[Eyes + 1].color);
    }

    [Fact]
    public void EachTickFeathersSpringBackAndEachFrameTheFaceIsRedrawn()
    {
        var (player, graphics, sLeaser) = Make();
        // Sixty still ticks let the feathers settle; rest records each tip's offset from its root.
        Tick(graphics, sLeaser, 60);
        var rest = sLeaser.sprites[Feathers..Eyes].Select(feather => Tip(feather) - new Vector2(feather.x, feather.y)).ToArray();

        // In the settled pose, sprite 9 is hidden, head sprite 3 is renamed BodyA, body and hips
        // are scaled to 0.8 across, and the beak tip is over 10 right of the head, since
        // flipDirection starts at 1.
        Assert.False(sLeaser.sprites[9].isVisible);
        Assert.Equal("BodyA", sLeaser.sprites[3].element);
        Assert.Equal(new[] { 0.8f, 0.8f }, new[] { sLeaser.sprites[0].scaleX, sLeaser.sprites[1].scaleX });
        Assert.True(((TriangleMesh)sLeaser.sprites[Beak]).vertices[3].x > graphics.head.pos.x + 10f);
        Assert.True(sLeaser.sprites[Eyes + 2].isVisible);

        foreach (var chunk in player.bodyChunks)
        {
            chunk.pos += new Vector2(20f, 0f);
        }
        player.flipDirection = -1;
        // One tick after a 20 jump and a flip, every tip must trail its rest offset by more than 5
        // in x.
        Tick(graphics, sLeaser, 1);
        for (var i = 0; i < rest.Length; i++)
        {
            var feather = sLeaser.sprites[Feathers + i];
            Assert.True(Tip(feather).x - feather.x < rest[i].x - 5f, $"feather {i} lags behind the body");
        }

        graphics.blink = 5;
        Tick(graphics, sLeaser, 60);
        for (var i = 0; i < rest.Length; i++)
        {
            var feather = sLeaser.sprites[Feathers + i];
            Assert.True(Vector2.Distance(Tip(feather) - new Vector2(feather.x, feather.y), rest[i]) < 0.1f, $"feather {i} is back at rest");
        }
        // Facing left now, the beak tip must be more than 10 left of the head.
        Assert.True(((TriangleMesh)sLeaser.sprites[Beak]).vertices[3].x < graphics.head.pos.x - 10f);
        Assert.False(sLeaser.sprites[Eyes + 2].isVisible);
    }

    [Fact]
    public void BitingOpensTheBeakWideThenItEasesBack()
    {
        var (player, graphics, sLeaser) = Make();
        Tick(graphics, sLeaser, 40);
        Assert.True(BeakOpening(sLeaser) < 0.1f);

        // Drawing with no Update after the bite measures the opening at once: 45 to 46 degrees,
        // then partly shut after 3 ticks and under 0.1 after 20 more.
        player.BiteEdibleObject(false);
        graphics.DrawSprites(sLeaser, _rCam, 1f, Vector2.zero);
        var bitten = BeakOpening(sLeaser);
        Tick(graphics, sLeaser, 3);
        var easing = BeakOpening(sLeaser);
        Tick(graphics, sLeaser, 20);

        Assert.InRange(bitten, 45f, 46f);
        Assert.InRange(easing, 1f, bitten - 1f);
        Assert.True(BeakOpening(sLeaser) < 0.1f);
    }

    [Fact]
    public void ResetClosesTheBeakAndPutsTheFeatherTipsOnTheBody()
    {
        var (player, graphics, sLeaser) = Make();
        Tick(graphics, sLeaser, 20);
        player.BiteEdibleObject(false);

        foreach (var chunk in player.bodyChunks)
        {
            chunk.pos += new Vector2(300f, 0f);
        }
        // Reset right after a bite and a 300 jump must shut the beak and pull every feather tip
        // onto the body chunk before any Update.
        graphics.Reset();
        graphics.DrawSprites(sLeaser, _rCam, 1f, Vector2.zero);

        Assert.True(BeakOpening(sLeaser) < 0.1f);
        Assert.All(sLeaser.sprites[Feathers..Eyes], feather => Assert.True(Vector2.Distance(Tip(feather), player.mainBodyChunk.pos) < 0.01f));
    }

    [Fact]
    public void EachFeatherRunsOutFromItsOwnSideOfTheBody()
    {
        var (player, graphics, sLeaser) = Make();
        graphics.DrawSprites(sLeaser, _rCam, 1f, Vector2.zero);
        var firstFrame = sLeaser.sprites[Feathers..Eyes].Select(Tip).ToArray();
        Tick(graphics, sLeaser, 1);
        for (var i = 0; i < firstFrame.Length; i++)
        {
            Assert.True(Vector2.Distance(firstFrame[i], Tip(sLeaser.sprites[Feathers + i])) < 0.01f, $"feather {i} is drawn before the first tick in the rest shape that Update gives it");
        }
        Tick(graphics, sLeaser, 59);

        var axis = player.mainBodyChunk.pos.x;
        // Feathers whose root is within 0.01 of the body's axis have no side, so they are skipped.
        foreach (var feather in sLeaser.sprites[Feathers..Eyes].Where(feather => Math.Abs(feather.x - axis) > 0.01f))
        {
            Assert.Equal(Math.Sign(feather.x - axis), Math.Sign(Tip(feather).x - axis));
        }
    }
}
