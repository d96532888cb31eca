// Stand-in for the game's classes that src/ uses, written from how it calls them. Nothing is
// simulated or rendered: the bodies build, move, place and draw the player's graphics only as far
// as the plug-in's hooks need, and each hookable method runs the hooks of On.* around its body.
// The HSL conversion and the RWCustom.Custom helpers compute for real.
using System;
using System.Collections.Generic;
using Menu.Remix.MixedUI;
using RWCustom;
using UnityEngine;

public class RainWorld
{
    public void OnModsInit() => On.RainWorld.CallOnModsInit(this, self => { });
}

public static class ModManager
{
    /// <summary>Whether the More Slugcats expansion is enabled.</summary>
    public static bool MSC;
}

/// <summary>The options of each mod, by mod id, where the options menu finds them.</summary>
public static class MachineConnector
{
    private static readonly Dictionary<string, OptionInterface> _registered = new();

    public static void SetRegisteredOI(string modID, OptionInterface oi) => _registered[modID] = oi;

    public static OptionInterface GetRegisteredOI(string modID) => _registered.TryGetValue(modID, out var oi) ? oi : null;
}

public class SlugcatStats
{
    /// <summary>A character, with the body colour the game draws it in.</summary>
    public class Name
    {
        public readonly string value;
        public readonly Color color;

        public Name(string value, Color color)
        {
            this.value = value;
            this.color = color;
        }
    }
}

public class BodyChunk
{
    public Vector2 pos, vel;
}

public class PhysicalObject
{
    public BodyChunk[] bodyChunks = { new(), new() };
    public object graphicsModule;
}

public class Player : PhysicalObject
{
    public enum BodyModeIndex { Default, Crawl, CorridorClimb }

    public class Tongue
    {
        public bool Free, Attached;
        public Vector2 pos, lastPos;
    }

    public bool isNPC, exhausted, lungsExhausted, Consious = true;
    public SlugcatStats.Name SlugCatClass;
    /// <summary>The colour the game gave this pup; a player's shortcut colour is its character's.</summary>
    public Color npcColor;
    public BodyModeIndex bodyMode;
    public Tongue tongue;
    public float sleepCurlUp, aerobicLevel, Submersion, EffectiveRoomGravity = 1f;
    public int flipDirection = 1, swallowAndRegurgitateCounter;

    public BodyChunk mainBodyChunk => bodyChunks[0];

    public Color ShortCutColor() => isNPC ? npcColor : PlayerGraphics.SlugcatColor(SlugCatClass);

    public void BiteEdibleObject(bool eu) => On.Player.CallBiteEdibleObject(this, eu, (self, e) => { });
}

public class GenericBodyPart
{
    public Vector2 pos, lastPos;
}

public class TailSegment
{
    public float rad, connectionRad;
}

public class PlayerGraphics
{
    /// <summary>How many sprites the game's own InitiateSprites makes.</summary>
    private const int _baseSprites = 12;

    public Player player;
    /// <summary>[0, *] the body, [1, *] the hips; [*, 0] now, [*, 1] the tick before.</summary>
    public Vector2[,] drawPositions = new Vector2[2, 2];
    public GenericBodyPart head = new();
    public TailSegment[] tail;
    public Vector2 lookDirection, lastLookDir;
    public float breath, lastBreath;
    public int blink;
    public SlugcatStats.Name CharacterForColor;

    public PlayerGraphics(PhysicalObject ow) => On.PlayerGraphics.Callctor(this, ow, (self, o) => self.Build(o));

    private void Build(PhysicalObject ow)
    {
        player = (Player)ow;
        player.graphicsModule = this;
        CharacterForColor = player.SlugCatClass;
        tail = new TailSegment[4];
        for (var i = 0; i < tail.Length; i++)
        {
            tail[i] = new() { rad = 6f - 1.5f * i, connectionRad = 7f };
        }
        PlaceOnBody();
    }

    public static Color SlugcatColor(SlugcatStats.Name name) => name.color;

    private Vector2 HeadOnBody() => player.bodyChunks[0].pos + Custom.DirVec(player.bodyChunks[1].pos, player.bodyChunks[0].pos) * 5f;

    public void Reset() => On.PlayerGraphics.CallReset(this, self => self.PlaceOnBody());

    private void PlaceOnBody()
    {
        for (var i = 0; i < 2; i++)
        {
            drawPositions[i, 0] = drawPositions[i, 1] = player.bodyChunks[i].pos;
        }
        head.pos = head.lastPos = HeadOnBody();
    }

    public void Update() => On.PlayerGraphics.CallUpdate(this, self => self.FollowBody());

    private void FollowBody()
    {
        for (var i = 0; i < 2; i++)
        {
            drawPositions[i, 1] = drawPositions[i, 0];
            drawPositions[i, 0] = player.bodyChunks[i].pos;
        }
        head.lastPos = head.pos;
        head.pos = HeadOnBody();
        lastBreath = breath;
        breath += 1f / 40f;
    }

    public void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        => On.PlayerGraphics.CallInitiateSprites(this, sLeaser, rCam, (self, l, c) => self.MakeSprites(l, c));

    private void MakeSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        sLeaser.sprites = new FSprite[_baseSprites];
        for (var i = 0; i < _baseSprites; i++)
        {
            sLeaser.sprites[i] = new FSprite(i == 3 ? "HeadA0" : "Futile_White");
        }
        AddToContainer(sLeaser, rCam, null);
    }

    public void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        => On.PlayerGraphics.CallAddToContainer(this, sLeaser, rCam, newContatiner, (self, l, c, n) => self.PlaceSprites(l, c, n));

    private void PlaceSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Midground");
        for (var i = 0; i < _baseSprites; i++)
        {
            newContatiner.AddChild(sLeaser.sprites[i]);
        }
    }

    public void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        => On.PlayerGraphics.CallApplyPalette(this, sLeaser, rCam, palette, (self, l, c, p) => { });

    public void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        => On.PlayerGraphics.CallDrawSprites(this, sLeaser, rCam, timeStacker, camPos, (self, l, c, t, p) => self.Draw(l, t, p));

    /// <summary>Sets each base sprite afresh: the hips, the head, the rest on the body, turned along it.</summary>
    private void Draw(RoomCamera.SpriteLeaser sLeaser, float timeStacker, Vector2 camPos)
    {
        var body = Vector2.Lerp(drawPositions[0, 1], drawPositions[0, 0], timeStacker);
        var hips = Vector2.Lerp(drawPositions[1, 1], drawPositions[1, 0], timeStacker);
        for (var i = 0; i < _baseSprites; i++)
        {
            var sprite = sLeaser.sprites[i];
            sprite.SetPosition((i == 1 ? hips : i == 3 ? Vector2.Lerp(head.lastPos, head.pos, timeStacker) : body) - camPos);
            sprite.rotation = Custom.AimFromOneVectorToAnother(hips, body);
            sprite.scale = 1f;
        }
    }
}

public class RoomCamera
{
    public class SpriteLeaser
    {
        public FSprite[] sprites;
    }

    private readonly Dictionary<string, FContainer> _containers = new();

    public FContainer ReturnFContainer(string layerName)
        => _containers.TryGetValue(layerName, out var container) ? container : _containers[layerName] = new FContainer();
}

public class RoomPalette
{
    public Color blackColor;
}

/// <summary>A colour as hue, saturation and lightness, each from 0 to 1.</summary>
public struct HSLColor
{
    public float hue, saturation, lightness;

    public Color rgb
    {
        get
        {
            if (saturation == 0f)
                return new(lightness, lightness, lightness);
            var q = lightness < 0.5f ? lightness * (1f + saturation) : lightness + saturation - lightness * saturation;
            var p = 2f * lightness - q;
            return new(Channel(p, q, hue + 1f / 3f), Channel(p, q, hue), Channel(p, q, hue - 1f / 3f));
        }
    }

    private static float Channel(float p, float q, float t)
    {
        t -= (float)Math.Floor(t);
        return t < 1f / 6f ? p + (q - p) * 6f * t : t < 0.5f ? q : t < 2f / 3f ? p + (q - p) * (2f / 3f - t) * 6f : p;
    }
}

namespace JollyCoop
{
    public static class JollyCustom
    {
        public static HSLColor RGB2HSL(Color color)
        {
            float max = Math.Max(color.r, Math.Max(color.g, color.b)), min = Math.Min(color.r, Math.Min(color.g, color.b));
            var hsl = new HSLColor { lightness = (max + min) / 2f };
            var d = max - min;
            if (d == 0f)
                return hsl;
            hsl.saturation = hsl.lightness > 0.5f ? d / (2f - max - min) : d / (max + min);
            hsl.hue = (max == color.r ? (color.g - color.b) / d + (color.g < color.b ? 6f : 0f)
                : max == color.g ? (color.b - color.r) / d + 2f
                : (color.r - color.g) / d + 4f) / 6f;
            return hsl;
        }
    }
}

namespace MoreSlugcats
{
    public static class MoreSlugcatsEnums
    {
        public static class SlugcatStatsName
        {
            public static readonly SlugcatStats.Name Slugpup = new("Slugpup", new(0.85f, 0.9f, 0.75f));
        }
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static Vector2 DirVec(Vector2 from, Vector2 to) => (to - from).normalized;

        /// <summary>The direction turned a quarter counterclockwise.</summary>
        public static Vector2 PerpendicularVector(Vector2 v) => new Vector2(-v.y, v.x).normalized;

        /// <summary>Turns a vector clockwise by degrees, as sprites turn.</summary>
        public static Vector2 RotateAroundOrigo(Vector2 vec, float degrees)
        {
            var radians = degrees * Math.PI / 180.0;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            return new(vec.x * cos + vec.y * sin, vec.y * cos - vec.x * sin);
        }

        public static Vector2 RotateAroundVector(Vector2 vec, Vector2 origin, float degrees) => RotateAroundOrigo(vec - origin, degrees) + origin;

        /// <summary>The rotation in degrees, clockwise from up, of the direction from one point to the other.</summary>
        public static float AimFromOneVectorToAnother(Vector2 from, Vector2 to) => (float)(Math.Atan2(to.x - from.x, to.y - from.y) * 180.0 / Math.PI);

        /// <summary>Moves a share of the way to the target, then a further fixed step, never past it.</summary>
        public static float LerpAndTick(float from, float to, float lerp, float tick)
        {
            from = Mathf.Lerp(from, to, lerp);
            return from < to ? Math.Min(from + tick, to) : Math.Max(from - tick, to);
        }

        public static float LerpMap(float value, float fromA, float fromB, float toA, float toB) => Mathf.Lerp(toA, toB, Mathf.InverseLerp(fromA, fromB, value));
    }
}
