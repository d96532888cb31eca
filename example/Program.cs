// The game's part, played through the stand-in in stubs/: loads the plug-in, runs mod init, opens
// its options, makes a player and a pup and drives their graphics, and prints what came back.
using System;
using System.Linq;
using System.Reflection;
using Birdlike;
using Menu.Remix.MixedUI;
using UnityEngine;

// Reads the plug-in's BepInPlugin attribute by reflection; its GUID is the key the options are
// looked up under two lines down.
var info = typeof(Plugin).GetCustomAttribute<BepInEx.BepInPlugin>();
var plugin = new Plugin();
// Awake must come first, because OnModsInit runs whatever hooks are on On.RainWorld.OnModsInit at
// that moment. An unregistered GUID gives null, and GetType below then throws.
plugin.Awake();
new RainWorld().OnModsInit();
var options = MachineConnector.GetRegisteredOI(info.GUID);
Console.WriteLine($"load: {info.Name} {info.Version}; options registered for {info.GUID}: {options.GetType().FullName}");

// Tabs is null until an Initialize override fills it.
options.Initialize();
foreach (var item in options.Tabs.Single().items)
{
    // Any item that is not a checkbox is cast to OpLabel.
    Console.WriteLine(item is OpCheckBox box ? $"options: checkbox {box.cfgEntry.key} = {box.cfgEntry.Value}" : $"options: label \"{((OpLabel)item).text}\"");
}

ModManager.MSC = true;
var rCam = new RoomCamera();
var palette = new RoomPalette { blackColor = new(0.02f, 0.02f, 0.05f) };
// Only the player's tuple is driven by Tick; the pup is just printed.
var (player, graphics, sLeaser) = Make("player", new Player { SlugCatClass = new("Yellow", new(1f, 0.8f, 0.35f)) });
Make("pup", new Player { isNPC = true, SlugCatClass = MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Slugpup, npcColor = new(0.12f, 0.1f, 0.18f) });

var firstFeather = Base(sLeaser);
for (var tick = 0; tick < 30; tick++)
{
    // After 30 steps of 2, the body chunk sits at (160, 120).
    Tick(new Vector2(2f, 0f));
}
Console.WriteLine($"ticks: body at {player.mainBodyChunk.pos}, head at {graphics.head.pos}, sprite 9 visible: {sLeaser.sprites[9].isVisible}");
foreach (var i in new[] { 0, 15, 29 })
{
    // Offsets 0, 15 and 29 are the first, middle and last of the 30 feathers before the eyes.
    var feather = sLeaser.sprites[firstFeather + i];
    Console.WriteLine($"ticks: feather {i} from ({feather.x:0.0}, {feather.y:0.0}) to {Tip(feather)}");
}
// Each eye takes three sprites, so +30 and +33 start the two eyes; +36 is the upper beak half and
// vertex 3 its tip.
Console.WriteLine($"ticks: eyes at ({sLeaser.sprites[firstFeather + 30].x:0.0}, {sLeaser.sprites[firstFeather + 30].y:0.0}) and ({sLeaser.sprites[firstFeather + 33].x:0.0}, {sLeaser.sprites[firstFeather + 33].y:0.0}), beak tip at {((TriangleMesh)sLeaser.sprites[firstFeather + 36]).vertices[3]}");

player.BiteEdibleObject(false);
// There is no Update in between, so the angle printed is the one straight after the bite.
graphics.DrawSprites(sLeaser, rCam, 1f, Vector2.zero);
Console.Write($"bite: beak open {BeakOpening():0.0} degrees");
for (var tick = 1; tick <= 12; tick++)
{
    Tick(Vector2.zero);
    Console.Write(tick % 3 == 0 ? $", after {tick} ticks {BeakOpening():0.0}" : "");
}
Console.WriteLine();

foreach (var chunk in player.bodyChunks)
{
    chunk.pos += new Vector2(300f, 0f);
}
// The chunks jumped 300 with no Update. Reset puts both draw positions and the head on them, so
// nothing is interpolated from the old spot.
graphics.Reset();
Tick(Vector2.zero);
Console.WriteLine($"reset: body at {player.mainBodyChunk.pos}; feather tips start at {string.Join(", ", new[] { 0, 15, 29 }.Select(i => Tip(sLeaser.sprites[firstFeather + i])))}");

// Turns the setting off through the checkbox's own Configurable; the pup made next shows its
// effect.
options.Tabs[0].items.OfType<OpCheckBox>().Single(box => box.cfgEntry.key == "enable_pup").cfgEntry.Value = false;
Make("pup with Bird Pups off", new Player { isNPC = true, SlugCatClass = MoreSlugcats.MoreSlugcatsEnums.SlugcatStatsName.Slugpup, npcColor = new(0.9f, 0.6f, 0.3f) });

(Player, PlayerGraphics, RoomCamera.SpriteLeaser) Make(string who, Player character)
{
    character.bodyChunks[0].pos = new(100f, 120f);
    character.bodyChunks[1].pos = new(100f, 100f);
    var g = new PlayerGraphics(character);
    var s = new RoomCamera.SpriteLeaser();
    g.InitiateSprites(s, rCam);
    g.ApplyPalette(s, rCam, palette);
    var first = Base(s);
    // ReturnFContainer caches one container per name, so reference equality with it works.
    var inMidground = s.sprites.All(sprite => sprite.container == rCam.ReturnFContainer("Midground"));
    Console.WriteLine($"{who}: body {g.player.ShortCutColor()}, {first} sprites of the game, {s.sprites.Length} in all, all in Midground: {inMidground}");
    if (first < s.sprites.Length)
    {
        Console.WriteLine($"{who}: feathers {s.sprites[first].color}, beak {s.sprites[first + 36].color}, eye ring {s.sprites[first + 30].color}, white {s.sprites[first + 31].color}, pupil {s.sprites[first + 32].color}");
    }
    return (character, g, s);
}

// The sprites before the plug-in's first feather are the game's own.
static int Base(RoomCamera.SpriteLeaser s) => s.sprites.TakeWhile(sprite => sprite.element != "KrakenTusk0").Count();

void Tick(Vector2 move)
{
    foreach (var chunk in player.bodyChunks)
    {
        chunk.pos += move;
        chunk.vel = move;
    }
    graphics.Update();
    // A timeStacker of 0.5 draws each part midway between its last and current tick positions.
    graphics.DrawSprites(sLeaser, rCam, 0.5f, Vector2.zero);
}

// Where a feather sprite ends: its height along its own up direction.
static Vector2 Tip(FSprite feather) => feather.LocalToOther(new(0f, feather.height), feather.container);

// The angle between the two beak halves' tips, seen from the middle of the beak's base.
float BeakOpening()
{
    var top = (TriangleMesh)sLeaser.sprites[firstFeather + 36];
    var bottom = (TriangleMesh)sLeaser.sprites[firstFeather + 37];
    var root = (top.vertices[1] + top.vertices[2]) / 2f;
    return Vector2.Angle(top.vertices[3] - root, bottom.vertices[3] - root);
}
